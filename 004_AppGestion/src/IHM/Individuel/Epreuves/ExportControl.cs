/*
 * Lets the user pick an export for one event and phase and runs it, either in a BackgroundWorker
 * or directly on the UI thread. The list of export kinds depends on the constructor's type and the
 * phase type. Setting Epreuve or Phase rebuilds that list. Both buttons fill an ExportStruct from
 * the selection, the logo checkbox, the mat and the print flag, then close the window.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using System.Data.Entity;
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Epreuves;
using AppGestion.IHM.Individuel.Epreuves.Tirage;
using AppGestion.noyau.Export;
using AppGestion.noyau.Struct;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using Tools.Struct;

namespace AppGestion.IHM.Individuel.Epreuves
{
    public partial class ExportControl : RadWindow
    {
        /// <summary>
        /// Wired in the constructor to ExportWorker.ExportWork and ExportCompleted, with no
        /// progress reporting or cancellation.
        /// </summary>
        private BackgroundWorker WorkerExport = null;

        private vue_epreuve _epreuve;
        /// <summary>
        /// Setting this re-runs init_window, which rebuilds the export list.
        /// </summary>
        public vue_epreuve Epreuve
        {
            get { return _epreuve; }
            set
            {
                _epreuve = value;
                init_window();
            }
        }

        private Phase _phase;

        public Phase Phase
        {
            get { return _phase; }
            set
            {
                _phase = value;
                init_window();
            }
        }

        private int _type;
        public int? _tapis;

        public int? Tapis
        {
            get { return _tapis; }
            set { _tapis = value; }
        }

        public bool _print = false;

        public bool Print
        {
            get { return _print; }
            set { _print = value; }
        }

        /// <summary>
        /// The type is kept for init_window, which passes it to GetExportItem.
        /// </summary>
        public ExportControl(int type)
        {
            this.InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            _type = type;

            WorkerExport = new BackgroundWorker();

            WorkerExport.WorkerReportsProgress = false;
            WorkerExport.WorkerSupportsCancellation = false;
            WorkerExport.DoWork += new DoWorkEventHandler(ExportWorker.ExportWork);
            WorkerExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportWorker.ExportCompleted);
            init_window();
        }

        private void init_window()
        {
            // With no phase set yet, the list for an ELIMINATOIRE phase is shown.
            ExportType.ItemsSource = ExportTools.GetExportItem(CompetitionTypeEnum.INDIVIDUELLE, _type, _phase!=null? (TypePhaseEnum)_phase.typePhase:TypePhaseEnum.ELIMINATOIRE);
        }

        private void Button3_Click_1(object sender, RoutedEventArgs e)
        {
            // With nothing selected or an export still running, the window just closes without
            // exporting.
            if (ExportType.SelectedItem == null || this.WorkerExport.IsBusy)
                this.Close();
            else
            {

                ExportStruct s = new ExportStruct();
                // IsChecked is a bool?, so comparing with true treats an indeterminate box as
                // false.
                s.WithLogo = CheckBoxLogo.IsChecked == true;
                s.Selected = (ExportEnum)((ExportItemStruct)ExportType.SelectedItem).Value;
                s.Landscape = false;
                s.Epreuves = new List<vue_epreuve_interface>() { _epreuve };
                s.Phases = new List<Phase>() { _phase };
                s.Tapis = _tapis;
                s.Print = _print;
                // The export runs in the background with the struct as argument; since the window
                // closes right away, results come only through ExportCompleted.
                this.WorkerExport.RunWorkerAsync(s);

                this.Close();

            }
        }

        private void Button3_Click_1_test(object sender, RoutedEventArgs e)
        {

            // With nothing chosen, the first listed export is used, so this path closes without
            // exporting only when the list is empty.
            if (ExportType.SelectedItem == null && ExportType.Items.Count > 0)
                ExportType.SelectedItem = ExportType.Items[0];
            
            if (ExportType.SelectedItem == null)
                this.Close();
            else
                {

                    ExportStruct s = new ExportStruct();
                    s.WithLogo = CheckBoxLogo.IsChecked == true;
                    s.Selected = (ExportEnum)((ExportItemStruct)ExportType.SelectedItem).Value;
                    s.Landscape = false;
                    s.Epreuves = new List<vue_epreuve_interface>() { _epreuve };
                    s.Phases = new List<Phase>() { _phase };
                    s.Tapis = _tapis;
                    s.Print = _print;

                    // Même export que le worker (types, épreuves et phases pris dans la compétition lue)
                    s.ResultPDF = ExportWorker.Exporter(s);


                    // The PDF produced is sent to the printer when Print is set, otherwise opened
                    // for viewing.
                    if (_print)
                    {
                        OutilsTools.PrintPDF(s.ResultPDF);
                    }
                    else
                    {
                        OutilsTools.OpenPDF(s.ResultPDF);
                    }

                    this.Close();
                }
        }
    }
}
