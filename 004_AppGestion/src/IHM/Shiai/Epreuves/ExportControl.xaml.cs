/*
 * A Telerik window that lets the user pick an export format for an event and a phase. It then
 * hands the work to a background worker whose work and completion handlers live in ExportWorker.
 * The list of formats depends on the competition type, the table type passed to the constructor
 * and the phase type. For this reason, setting Epreuve or Phase reloads it. The window closes as
 * soon as the export starts, so the outcome is handled only by the worker's completion handler.
 */
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Tools.Outils;
using Tools.Struct;
using Tools.Enum;
using Tools.Export;
using Telerik.Windows.Controls;
using AppGestion.IHM.Tools;

namespace AppGestion.IHM.Shiai.Epreuves {
    /// <summary>
    /// Interaction logic for ExportControl.xaml
    /// </summary>
    public partial class ExportControl : RadWindow {
        /// <summary>
        /// Epreuve à exporter
        /// </summary>
        private vue_epreuve _epreuve;

        /// <summary>
        /// Phase à exporter
        /// </summary>
        private Phase _phase;

        /// <summary>
        /// Type du tableau à exporter
        /// </summary>
        private int _type;

        /// <summary>
        /// Optional mat number passed on unchanged to the export settings.
        /// </summary>
        public int? _tapis;
        public vue_epreuve Epreuve {
            get { return _epreuve; }
            set { _epreuve = value; init_window(); }
        }
        public Phase Phase {
            get { return _phase; }
            set { _phase = value; init_window(); }
        }
        public int? Tapis {
            get { return _tapis; }
            set { _tapis = value; }
        }

        public bool _print = false;
        public bool Print
        {
            get { return _print; }
            set { _print = value; }
        }

        private BackgroundWorker WorkerExport = null;

        /// <summary>
        /// type is the kind of table to export. It filters the formats offered by
        /// ExportTools.GetExportItem.
        /// </summary>
        public ExportControl(int type) {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            _type = type;

            WorkerExport = new BackgroundWorker();
            WorkerExport.WorkerReportsProgress = false;
            WorkerExport.WorkerSupportsCancellation = false;

            // Register for the DoWork event, where the work takes place
            WorkerExport.DoWork += new DoWorkEventHandler(AppGestion.noyau.Export.ExportWorker.ExportWork);

            // Register for the Completed event to restore the UI after the work is complete or canceled
            WorkerExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(AppGestion.noyau.Export.ExportWorker.ExportCompleted);

            init_window();
        }

        private void init_window() {
            // Without a phase, the EMPTY phase type is used, so the list offers only the formats
            // that do not depend on a phase.
            ExportType.ItemsSource = ExportTools.GetExportItem(CompetitionTypeEnum.SHIAI, _type, _phase != null ? (TypePhaseEnum)_phase.typePhase : TypePhaseEnum.EMPTY);
        }

        private void Button3_Click_1(object sender, RoutedEventArgs e) {

            // If no format is chosen or an export is already running, the window simply closes
            // without starting anything.
            if (ExportType.SelectedItem == null || WorkerExport.IsBusy) { Close(); return; }

            noyau.Struct.ExportStruct ex = new noyau.Struct.ExportStruct();

            ex.WithLogo = CheckBoxLogo.IsChecked.Value;
            ex.Selected = (ExportEnum)((ExportItemStruct)ExportType.SelectedItem).Value;
            ex.Landscape = false;
            ex.DisplayMode = ExportDisplayModeEnum.TOUTES_ROUNDS;
            // Bracket match sheets are printed in landscape with bracket layout. Every other
            // format uses portrait with all rounds.
            if (ex.Selected == ExportEnum.FEUILLE_MATCHS_BRACKET) {
                ex.Landscape = true;
                ex.DisplayMode = ExportDisplayModeEnum.BRACKET;
            }
            ex.Epreuves = new List<vue_epreuve_interface>() { Epreuve };
            ex.Phases = new List<Phase>() { Phase };
            ex.Tapis = Tapis;
            ex.Print = Print;
            // The settings object is the worker argument that ExportWorker.ExportWork receives.
            // Close is called right away, without waiting for the export to finish.
            WorkerExport.RunWorkerAsync(ex);
            Close();
        }
    }
}
