/*
 * A WPF user control where the user picks an export type, its targets (epreuves, a competition,
 * tapis) and options, then starts the export on a background thread. The constructor wires a
 * BackgroundWorker to handlers on ExportWorker and fills every list before any event can use them.
 * Choosing an export type collapses all optional panels and shows only those that type needs. The
 * export button packs the control state into an ExportStruct and hands it to the worker, so the
 * export itself never runs on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;
using System.ComponentModel;

using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.noyau.Export;
using static AppGestion.Controles.DialogControleur;

using Tools.Struct;
using Tools.Enum;
using Tools.Export;

namespace AppGestion.IHM.Individuel.Accueil.Export
{
    public partial class ExportControl : UserControl
    {
        /// <summary>
        /// Single worker for the lifetime of the control; Button3_Click checks IsBusy so only one
        /// export runs at a time and extra clicks are dropped, not queued.
        /// </summary>
        BackgroundWorker WorkerExport = null;

        #region CONTRUCTION

        public ExportControl()
        {
            InitializeComponent();
            this.WorkerExport = new BackgroundWorker();
            this.WorkerExport.WorkerReportsProgress = false;
            this.WorkerExport.WorkerSupportsCancellation = false;
            // The control only builds the ExportStruct argument; the export work and its
            // completion handling live in the ExportWorker handlers.
            this.WorkerExport.DoWork += new DoWorkEventHandler(ExportWorker.ExportWork);
            this.WorkerExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportWorker.ExportCompleted);
            // Must come after InitializeComponent because it sets the named XAML elements.
            InitialisationControl();
        }

        #endregion

        #region INITIALISATION

        /// <summary>
        /// Reads DC.competition (nbTapis, type) and DC.vepreuves, so those must be set before the
        /// control is created.
        /// </summary>
        public void InitialisationControl()
        {
            //Gestion des strutures
            CB_Structure.ItemsSource = (IEnumerable<Structure>)LectureStructures.GetStructures().OrderBy(o => o.ordre).ThenBy(o => o.nom);

            //Gestion des diplômes
            foreach (DiplomeTypeEnum itemType in Enum.GetValues(typeof(DiplomeTypeEnum)))
            {
                (CB_Image.Items as ItemCollection).Add(itemType.ToString());
            }

            //Gestion des épreuves
            ListEpreuve.Visibility = Visibility.Collapsed;
            // The epreuve, competition and tapis lists start hidden;
            // ListExportType_SelectionChanged reveals them per export type.
            PanelTitleEpreuve.Visibility = Visibility.Collapsed;

            //Gestion des compétions
            ListCompetition.Visibility = Visibility.Collapsed;
            PanelTitleCompetition.Visibility = Visibility.Collapsed;

            // Gestion des types
            ListExportType.ItemsSource = ExportTools.GetExportItem(CompetitionTypeEnum.Individuel, null, TypePhaseEnum.Poule);

            //Gestion des épreuves
            ListEpreuve.ItemsSource = DC.vepreuves;

            //Gestion des compétitions
            using (var ctx = new JudoEntities(DC.ChaineConnexion))
            {
                // ToList runs the query before the context is disposed at the end of the using
                // block, so the list does not depend on a closed connection.
                ListCompetition.ItemsSource = ctx.Competition.ToList();
            }

            //Gestion des tapis
            ListTapis.Visibility = Visibility.Collapsed;
            PanelTitleTapis.Visibility = Visibility.Collapsed;
            List<TapisStruct> list_tapis = new List<TapisStruct>();
            // Tapis are numbered from 1 to nbTapis inclusive: nbTapis = 3 gives "Tapis n°1",
            // "Tapis n°2", "Tapis n°3"; nbTapis = 0 gives an empty list.
            for (int i = 1; i <= DC.competition.nbTapis; i++) list_tapis.Add(new TapisStruct() { name = "Tapis n°" + i, numero = i });
            ListTapis.ItemsSource = list_tapis;

            // For a competition of type 3 the default page mode is landscape, for every other type
            // it is portrait.
            if (DC.competition.type == 3)
            {
                CheckBoxPortrait.IsChecked = false;
                CheckBoxLandscape.IsChecked = true;
            }
            else
            {
                CheckBoxPortrait.IsChecked = true;
                CheckBoxLandscape.IsChecked = false;
            }

            // Mixte starts unchecked, so exactly one mode box is checked after initialisation.
            CheckBoxMixte.IsChecked = false;
        }

        #endregion

        #region EVENEMENT

        /// <summary>
        /// Resets every optional list and panel to collapsed, then the switch turns on only what
        /// the selected type needs; an export type not listed in the switch leaves them all
        /// collapsed.
        /// </summary>
        private void ListExportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListExportType.SelectedItem == null) return;

            //Gestion barème liste épreuve

            ListEpreuve.Visibility = Visibility.Collapsed;
            PanelTitleEpreuve.Visibility = Visibility.Collapsed;
            
            //Gestion barème liste competition
            
            ListCompetition.Visibility = Visibility.Collapsed;
            PanelTitleCompetition.Visibility = Visibility.Collapsed;

            //Gestion des panels

            PanelDiplome.Visibility = Visibility.Collapsed;
            PanelPesee.Visibility = Visibility.Collapsed;
            PanelExtranet.Visibility = Visibility.Collapsed;
            PanelParam.Visibility = Visibility.Collapsed;
            ListTapis.Visibility = Visibility.Collapsed;
            PanelTitleTapis.Visibility = Visibility.Collapsed;

            // SelectedItem is an ExportItemStruct whose int Value is cast back to ExportEnum.
            switch ((ExportEnum)((ExportItemStruct)ListExportType.SelectedItem).Value)
            {
                case ExportEnum.STARTSHEET_EPREUVE:
                case ExportEnum.POINTSHEET_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelPesee.Visibility = Visibility.Visible;
                        PanelParam.Visibility = Visibility.Visible;

                    }
                    break;

                case ExportEnum.RESULT_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.PLANNING_TAPIS:
                    {
                        // Clearing the hidden epreuve selection makes Button3_Click send an empty
                        // Epreuves list for the tapis planning instead of epreuves picked for an
                        // earlier type.
                        ListEpreuve.SelectedItems.Clear();
                        PanelParam.Visibility = Visibility.Visible;

                        ListTapis.Visibility = Visibility.Visible;
                        PanelTitleTapis.Visibility = Visibility.Visible;
                    }
                    break;


                case ExportEnum.EXPADE_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.EXPFFJDA_EPREUVE:
                    {
                        //Gestion barème liste épreuve
                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.DIPLOME_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelDiplome.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.STARTSHEET_COMPETITION:
                    {
                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.POINTSHEET_COMPETITION:
                    {
                        //Gestion barème liste competition

                        ListCompetition.Visibility = Visibility.Visible;
                        PanelTitleCompetition.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.PLANWORKSHEET_COMPETITION:
                    {
                        //Gestion barème liste competition

                        ListCompetition.Visibility = Visibility.Visible;
                        PanelTitleCompetition.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.PLANWORKSHEET_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.STATS_EPREUVE:
                    {
                        //Gestion barème liste épreuve

                        ListEpreuve.Visibility = Visibility.Visible;
                        PanelTitleEpreuve.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelParam.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.RESULT_COMPETITION:
                    {
                        //Gestion barème liste competition

                        ListCompetition.Visibility = Visibility.Visible;
                        PanelTitleCompetition.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.EXPFFJDA_COMPETITION:
                    {
                        //Gestion barème liste competition

                        ListCompetition.Visibility = Visibility.Visible;
                        PanelTitleCompetition.Visibility = Visibility.Visible;
                    }
                    break;

                case ExportEnum.EXPADE_COMPETITION:
                    {
                        //Gestion barème liste competition

                        ListCompetition.Visibility = Visibility.Visible;
                        PanelTitleCompetition.Visibility = Visibility.Visible;

                        //Gestion des panels

                        PanelExtranet.Visibility = Visibility.Visible;
                    }
                    break;
            }

            // PanelTitleParam is shown for every type except PLANNING_TAPIS and is never collapsed
            // in this handler.
            if (((ExportItemStruct)ListExportType.SelectedItem).Value != (int)ExportEnum.PLANNING_TAPIS) //Bug spécifique du date time pour ce type d'export
            {
                PanelTitleParam.Visibility = Visibility.Visible;
            }
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            // Nothing happens without a chosen export type or while a previous export is still
            // running.
            if (ListExportType.SelectedItem == null || this.WorkerExport.IsBusy) return;

            var export = new ExportStruct();
            export.Selected = (ExportEnum)((ExportItemStruct)ListExportType.SelectedItem).Value;
            export.WithLogo = CheckBoxLogo.IsChecked.Value;
            // Landscape is copied as a plain bool, separately from DisplayMode below.
            export.Landscape = CheckBoxLandscape.IsChecked.Value;

            // Landscape takes precedence over mixte, and portrait is the fallback, including when
            // no mode box is checked, which CheckBoxModeClick allows.
            if(CheckBoxLandscape.IsChecked.Value)
            {
                export.DisplayMode = ExportDisplayModeEnum.LANDSCAPE;
            }
            else if(CheckBoxMixte.IsChecked.Value)
            {
                export.DisplayMode = ExportDisplayModeEnum.MIX;
            }
            else
            {
                export.DisplayMode = ExportDisplayModeEnum.PORTRAIT;
            }

            // The selections are copied to new lists, so the worker does not enumerate the live UI
            // collections.
            export.Epreuves = ListEpreuve.SelectedItems.Cast<vue_epreuve_interface>().ToList();
            export.Competition = ListCompetition.SelectedItem as Competition;
            export.ListTapis = ListTapis.SelectedItems.Cast<TapisStruct>().ToList();

            // Later checks overwrite earlier ones, so if several boxes are checked the last one
            // wins: Ligue and Club both checked gives 4; none checked gives 0.
            int type_pesee = 0;
            if (Epreuve.IsChecked.Value) type_pesee = 1;
            if (Ligue.IsChecked.Value) type_pesee = 2;
            if (Comite.IsChecked.Value) type_pesee = 3;
            if (Club.IsChecked.Value) type_pesee = 4;
            export.Type_pesee = type_pesee;

            export.Login = TextBoxLogin.Text;
            export.Mdp = TextBoxMDP.Password;

            // An empty string is sent when no structure is selected.
            string IDstructure = "";
            if (CB_Structure.SelectedItem != null) IDstructure = ((Structure)CB_Structure.SelectedItem).id;
            export.Structure = IDstructure;

            // The background is the diploma directory plus the selected DiplomeTypeEnum name, or
            // "Diplome_1" when nothing is chosen, e.g. ExportStyleDiplome_dir + "Diplome_1".
            string fond_image = ConstantFile.ExportStyleDiplome_dir;
            if (CB_Image.SelectedItem != null) fond_image += CB_Image.SelectedItem as string; else fond_image += "Diplome_1";
            export.Fond = fond_image;
            
            export.Diplomepart = RB_Participation.IsChecked.Value;
            export.CompetitionXML = XML.IsChecked.Value;

            // The ExportStruct reaches the DoWork handler as its Argument.
            this.WorkerExport.RunWorkerAsync(export);
        }

        private void CB_Image_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview loads the participation variant of the chosen background, built as
            // directory + name + "_participation.jpg".
            ImageTemp.Source = new BitmapImage(new Uri(ConstantFile.ExportStyleDiplome_dir + (CB_Image.SelectedItem as string) + "_participation.jpg"));
        }

        private void Extranet_Checked(object sender, RoutedEventArgs e)
        {
            // Checked can be raised while the XAML is still loading, before PanelEXT1 has been
            // assigned, so the handler returns early then.
            if (PanelEXT1 == null) return;
            // The PanelEXT1 fields are hidden when the XML option is chosen and shown otherwise.
            if (XML.IsChecked.Value)
            {
                PanelEXT1.Visibility = Visibility.Collapsed;
            }
            else
            {
                PanelEXT1.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Makes the three mode boxes act like radio buttons by unchecking the other two when one
        /// becomes checked; the sender is identified by a substring of its Name, and any name
        /// without "Landscape" or "Mixte" is treated as portrait.
        /// </summary>
        private void CheckBoxModeClick(object sender, RoutedEventArgs e)
        {
            if (((CheckBox)sender).Name.IndexOf("Landscape") != -1) //Landsape
            {
                if (CheckBoxLandscape.IsChecked.Value)
                {
                    // Only a box that has just become checked clears the others; unchecking the
                    // current box leaves none checked.
                    CheckBoxPortrait.IsChecked = false;
                    CheckBoxMixte.IsChecked = false;
                }
            }
            else if(((CheckBox)sender).Name.IndexOf("Mixte") != -1) //Mxte
            {
                if (CheckBoxMixte.IsChecked.Value)
                {
                    CheckBoxPortrait.IsChecked = false;
                    CheckBoxLandscape.IsChecked = false;
                }
            }
            else //Portrait
            {
                if (CheckBoxPortrait.IsChecked.Value)
                {
                    CheckBoxLandscape.IsChecked = false;
                    CheckBoxMixte.IsChecked = false;
                }
            }

        }
        #endregion
    }
}
