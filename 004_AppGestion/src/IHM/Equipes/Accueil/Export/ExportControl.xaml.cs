/*
 * Lets the user pick a team-competition export and its options, then runs that export on a
 * background thread. The constructor wires a BackgroundWorker to ExportWorker's work and
 * completion handlers, then fills the lists: structures, diploma backgrounds, export types, team
 * events, competitions and mats. Choosing an export type shows only the lists and panels that type
 * uses. The button click packs every option into one ExportStruct and passes it as the worker
 * argument. Separate handlers keep the orientation check boxes exclusive, preview the diploma
 * background and toggle the extranet panel.
 */
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using Telerik.Windows.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Imaging;
using Tools.Enum;
using AppGestion.noyau.Export;
using Tools.Export;
using Tools.Struct;
using AppGestion.noyau;

namespace AppGestion.IHM.Equipes.Accueil.Export
{
    /// <summary>
    /// Logique d'interaction pour ExportControl.xaml
    /// </summary>
    public partial class ExportControl : UserControl
    {
        /// <summary>
        /// One worker serves every export request; the click handler returns while it is busy, so
        /// only one export runs at a time.
        /// </summary>
        private BackgroundWorker WorkerExport = null;

        public ExportControl()
        {
            InitializeComponent();
            WorkerExport = new BackgroundWorker();
            // No progress reporting or cancellation is offered, so a started export runs to its
            // end and only the completion handler reports back.
            WorkerExport.WorkerReportsProgress = false;
            WorkerExport.WorkerSupportsCancellation = false;
            WorkerExport.DoWork += new DoWorkEventHandler(ExportWorker.ExportWork);
            WorkerExport.RunWorkerCompleted += new RunWorkerCompletedEventHandler(ExportWorker.ExportCompleted);
            // Runs after InitializeComponent because it writes to the named controls that call
            // creates.
            InitialisationControl();
        }
        public void InitialisationControl()
        {
            // Structures are sorted by their ordre value, and by nom when two share the same
            // ordre.
            CB_Structure.ItemsSource = LectureStructures.GetStructures().OrderBy(o => o.ordre).ThenBy(o => o.nom);

            // The image combo holds enum names as plain strings; the click and preview handlers
            // append them to the diploma style directory as file name stems.
            foreach (DiplomeTypeEnum d in Enum.GetValues(typeof(DiplomeTypeEnum)))
            {
                CB_Image.Items.Add(d.ToString());
            }
            // These lists start hidden and are shown by ListExportType_SelectionChanged only for
            // export types that use them.
            ListEpreuve.Visibility = Visibility.Hidden;
            PanelTitleEpreuve.Visibility = Visibility.Hidden;
            ListCompetition.Visibility = Visibility.Hidden;
            PanelTitleCompetition.Visibility = Visibility.Hidden;
            ListExportType.ItemsSource = ExportTools.GetExportItem(CompetitionTypeEnum.Equipe);
            ListEpreuve.ItemsSource = DialogControleur.DC.vepreuves_equipe;
            using (JudoEntities model = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // ToList reads the competitions while the context is still open; a deferred query
                // would only run after the using block has disposed the context.
                this.ListCompetition.ItemsSource = model.Competition.ToList();
            }
            ListTapis.Visibility = Visibility.Hidden;
            PanelTitleTapis.Visibility = Visibility.Hidden;
            List<TapisStruct> ListT = new List<TapisStruct>();

            // Mats are numbered from 1: nbTapis = 3 gives "Tapis n°1", "Tapis n°2" and "Tapis
            // n°3", and nbTapis = 0 gives an empty list.
            for (int i = 1; i <= DialogControleur.DC.competition.nbTapis; i++)
            {
                ListT.Add(new TapisStruct() {name = "Tapis n°" + i, numero = i });
            }
            this.ListTapis.ItemsSource = ListT;
            // Competitions of type IndiviEquipeNational start in landscape; every other type
            // starts in portrait, and mixed mode always starts unchecked.
            if(DialogControleur.DC.competition.type == (int)CompetitionTypeEnum.IndiviEquipeNational)
            { 
                CheckBoxPortrait.IsChecked = false;
                CheckBoxLandscape.IsChecked = true;
            }
            else
            { 
                CheckBoxPortrait.IsChecked = true;
                CheckBoxLandscape.IsChecked = false;
            }
            CheckBoxMixte.IsChecked = false;
        }
        private void ListExportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (ListExportType.SelectedItem == null)
                return;
            // Every optional list and panel is hidden first, so the switch below only has to show
            // what the selected type needs; a type with no case leaves them all hidden.
            ListEpreuve.Visibility = Visibility.Hidden;
            PanelTitleEpreuve.Visibility = Visibility.Hidden;
            ListCompetition.Visibility = Visibility.Hidden;
            PanelTitleCompetition.Visibility = Visibility.Hidden;
            PanelDiplome.Visibility = Visibility.Hidden;
            PanelPesee.Visibility = Visibility.Hidden;
            PanelExtranet.Visibility = Visibility.Hidden;
            PanelParam.Visibility = Visibility.Hidden;
            ListTapis.Visibility = Visibility.Hidden;
            PanelTitleTapis.Visibility = Visibility.Hidden;
            // The export type list is filled from ExportTools.GetExportItem, whose items are
            // ExportItemStruct values holding the ExportEnum as an int.
            switch ((ExportEnum)(((ExportItemStruct)ListExportType.SelectedItem).Value))
            {
                case ExportEnum.ExcelEquipiers:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.FeuilleMargeEquipe:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;

                case ExportEnum.IndiceTapisEquipePDF:
                    PanelParam.Visibility = Visibility.Visible;
                    ListTapis.Visibility = Visibility.Visible;
                    PanelTitleTapis.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.ListeEpreuveEquipe:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.ListeEquipeEpreuve:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.DiplomeEquipe:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelDiplome.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.PeseeEquipe:
                    PanelPesee.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.DiplomeIndividuelEquipe:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.ExcelMedaille:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.ExcelListeParticipantCompetitionEquipe:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.ExcelListeEquipeCompetitionEquipe:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                // These two competition-based exports show the competition list but not the
                // parameter panel.
                case ExportEnum.ListeExcelCompetitionIndividuelleEquipe:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    break;
                case ExportEnum.CompetitionIndividuelleAvecFlag:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    break;
                // The extranet export also shows the extranet panel, whose inner PanelEXT1 is
                // toggled by Extranet_Checked.
                case ExportEnum.ExportXMLDialogOrganisateurEquipe:
                    ListCompetition.Visibility = Visibility.Visible;

                    PanelTitleCompetition.Visibility = Visibility.Visible;

                    PanelExtranet.Visibility = Visibility.Visible;

                    break;
            }
            // The parameter title is made visible for every type except the mat index PDF; this
            // method never hides it.
            if (((ExportItemStruct)ListExportType.SelectedItem).Value != (int)ExportEnum.IndiceTapisEquipePDF)
            {
                PanelTitleParam.Visibility = Visibility.Visible;
            }
        }

        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            if (ListExportType.SelectedItem == null)
                return;
            // RunWorkerAsync throws InvalidOperationException on a busy worker, so a second click
            // during an export is ignored instead.
            if (WorkerExport.IsBusy)
                return;
            ExportStruct exportstruct = new ExportStruct();
            exportstruct.Selected = (ExportEnum)(((ExportItemStruct)ListExportType.SelectedItem).Value);
            // IsChecked is a nullable bool; an indeterminate (null) box counts as unchecked.
            exportstruct.WithLogo = CheckBoxLogo.IsChecked == null ? false : (bool)CheckBoxLogo.IsChecked;
            exportstruct.Landscape = CheckBoxLandscape.IsChecked == null ? false : (bool)CheckBoxLandscape.IsChecked;
            // Landscape wins over mixed, and portrait is the fallback, including when all three
            // boxes are unchecked.
            if (CheckBoxLandscape.IsChecked == true)
            {
                exportstruct.DisplayMode = ExportDisplayModeEnum.Landscape;
            }
            else if (CheckBoxMixte.IsChecked == true)
            {
                exportstruct.DisplayMode = ExportDisplayModeEnum.Mixte;
            }
            else
            {
                exportstruct.DisplayMode = ExportDisplayModeEnum.Portrait;
            }
            exportstruct.Epreuves = ListEpreuve.SelectedItems.Cast<vue_epreuve_interface>().ToList<vue_epreuve_interface>();
            exportstruct.Competition = ListCompetition.SelectedItem as Competition;
            exportstruct.ListTapis = ListTapis.SelectedItems.Cast<global::Tools.Struct.TapisStruct>().ToList<global::Tools.Struct.TapisStruct>();
            // The boxes are tested in a fixed order and each checked one overwrites the value:
            // Ligue and Club both checked gives 4, none checked gives 0.
            int selext = 0;
            if ((bool)Epreuve.IsChecked)
            {
                selext = 1;
            }
            if ((bool)Ligue.IsChecked)
            {
                selext = 2;
            }
            if ((bool)Comite.IsChecked)
            {
                selext = 3;
            }
            if ((bool)Club.IsChecked)
            {
                selext = 4;
            }
            exportstruct.Type_pesee = selext;
            exportstruct.Login = TextBoxLogin.Text;
            exportstruct.Mdp = TextBoxMDP.Password;
            // With no structure selected the filter stays an empty string.
            string structfilter = "";
            if (CB_Structure.SelectedItem != null)
            {
                structfilter = (CB_Structure.SelectedItem as Structure).id;
            }
            exportstruct.Structure = structfilter;


            // The background path is the style directory plus the chosen image name, or
            // "Diplome_1" when no image is chosen.
            string FondSelect = global::Tools.Enum.ConstantFile.ExportStyleDiplome_dir;
            if (CB_Image.SelectedItem != null)
                FondSelect += CB_Image.SelectedItem as string;
            else
                FondSelect += "Diplome_1";

            exportstruct.Fond = FondSelect;
            exportstruct.Diplomepart = RB_Participation.IsChecked ==null? false : (bool)RB_Participation.IsChecked;
            exportstruct.CompetitionXML = XML.IsChecked == null ? false : (bool)XML.IsChecked;

            // exportstruct becomes DoWorkEventArgs.Argument for ExportWorker.ExportWork, which
            // runs off the UI thread.
            WorkerExport.RunWorkerAsync(exportstruct);
        }

        private void CB_Image_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview always shows the participation variant of the chosen background, that is
            // the name followed by "_participation.jpg".
            string FondSelect = global::Tools.Enum.ConstantFile.ExportStyleDiplome_dir + (CB_Image.SelectedItem as string);
            ImageTemp.Source = new BitmapImage(new Uri(FondSelect + "_participation.jpg"));
        }

        private void Extranet_Checked(object sender, RoutedEventArgs e)
        {
            // The handler can fire while InitializeComponent is still building the tree, before
            // PanelEXT1 has been assigned.
            if (PanelEXT1 == null)
                return;
            // PanelEXT1 is hidden while XML is checked and shown otherwise.
            if(XML.IsChecked == true)
            {
                PanelEXT1.Visibility = Visibility.Hidden;
            }
            else
            {
                PanelEXT1.Visibility = Visibility.Visible;
            }
               
        }


        private void CheckBoxModeClick(object sender, RoutedEventArgs e)
        {
            // The sender is identified by its control name: a name containing "Landscape" or
            // "Mixte" picks that mode, and any other name is treated as the portrait box.
            if ((sender as CheckBox).Name.IndexOf("Landscape") != -1)
            {
                if (CheckBoxLandscape.IsChecked == true)
                {
                    CheckBoxPortrait.IsChecked = false;
                    CheckBoxMixte.IsChecked = false;
                }
            }
            else
            {
                if ((sender as CheckBox).Name.IndexOf("Mixte") != -1)
                {
                    if (CheckBoxMixte.IsChecked == true)
                    {
                        CheckBoxPortrait.IsChecked = false;
                        CheckBoxLandscape.IsChecked = false;
                    }
                }
                else
                {
                    // Checking one mode clears the other two, but unchecking a box changes nothing
                    // else, so all three can end up unchecked.
                    if (CheckBoxPortrait.IsChecked == true)
                    {
                        CheckBoxLandscape.IsChecked = false;
                        CheckBoxMixte.IsChecked = false;
                    }
                }
            }
        }
    }
}
