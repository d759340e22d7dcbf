/*
 * Dialog that lets the user pick an export for a team event and phase, then runs it in the
 * background. The list of export kinds depends on the type given to the constructor and on the
 * phase's type, so setting Epreuve or Phase reloads it. The button packs the choices into an
 * ExportStruct, starts ExportWorker on a BackgroundWorker and closes.
 */
using AppGestion.noyau;
using AppGestion.noyau.Export;
using AppGestion.noyau.model;
using System.ComponentModel;
using System.Windows;
using Telerik.Windows.Controls;
using Microsoft.Win32;
using Tools.Outils;
using AppGestion.noyau.Struct;
using Tools.Export;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Epreuves
{
    public partial class ExportControl: RadWindow
    {
        private vue_epreuve_equipe _epreuve = null;
        public vue_epreuve_equipe Epreuve
        {
            get
            {
                return _epreuve;
            }
            set
            {
                _epreuve = value;
                init_window();
            }
        }
        private Phase _phase = null;
        public Phase Phase
        {
            get
            {
                return _phase;
            }
            set
            {
                _phase = value;
                init_window();
            }
        }
        /// <summary>
        /// Export category from the constructor, passed to GetExportItem each time the list is
        /// rebuilt.
        /// </summary>
        private int _type;
        public int? _tapis = null;
        public int? Tapis
        {
            get
            {
                return _tapis;
            }
            set
            {
                _tapis = value;
            }
        }
        public bool _print = false;
        public bool Print
        {
            get
            {
                return _print;
            }
            set
            {
                _print = value;
            }
        }

        private BackgroundWorker WorkerExport = null;

        public ExportControl(int type)
        {
            InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            _type = type;
            // No progress or cancellation; ExportWorker supplies both the work and the completion
            // handler.
            WorkerExport = new BackgroundWorker();
            WorkerExport.WorkerReportsProgress = false;
            WorkerExport.WorkerSupportsCancellation = false;
            WorkerExport.DoWork += ExportWorker.ExportWork;
            WorkerExport.RunWorkerCompleted += ExportWorker.ExportCompleted;
            init_window();
        }

        private void init_window()
        {
            // Until a phase is set, the list is built as for a pool phase; the competition type is
            // always CompetitionIpponShobu.
            ExportType.ItemsSource = global::Tools.Export.ExportTools.GetExportItem(CompetitionTypeEnum.CompetitionIpponShobu, _type, (TypePhaseEnum)(_phase?.typePhase ?? (int)TypePhaseEnum.Poule));
        }

        /// <summary>
        /// Closes without exporting when nothing is selected or an export is still running.
        /// </summary>
        private void Button3_Click_1(object sender, RoutedEventArgs e)
        {
            if (ExportType.SelectedItem == null || WorkerExport.IsBusy)
            {
                Close();
                return;
            }
            ExportStruct structExport = new ExportStruct();
            structExport.WithLogo = CheckBoxLogo.IsChecked.Value;
            structExport.Selected = (ExportEnum)(((global::Tools.Struct.ExportItemStruct)ExportType.SelectedItem).Value);
            // Exports are always portrait here.
            structExport.Landscape = false;
            // Single-item lists, so the export covers only this event and this phase.
            structExport.Epreuves = new System.Collections.Generic.List<vue_epreuve_interface>() { _epreuve };
            structExport.Phases = new System.Collections.Generic.List<Phase>() { _phase };
            structExport.Tapis = _tapis;
            structExport.Print = _print;
            WorkerExport.RunWorkerAsync(structExport);

            // The dialog closes right after starting; the worker carries on independently.
            Close();
        }
    }
}
