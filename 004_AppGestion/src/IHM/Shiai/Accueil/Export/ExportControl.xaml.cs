/*
 * Lets the user pick an export type and its options and then runs that export on a background
 * worker. The constructor wires the worker to ExportWorker's handlers and calls
 * InitialisationControl, which fills the lists of structures, diploma images, events, competitions
 * and mats and sets the default page orientation. Changing the export type shows only the panels
 * that type uses. The export button reads every control into one ExportStruct and passes it to the
 * worker. The orientation check boxes act as one exclusive group through a shared click handler.
 */
using AppGestion.Controles;
using AppGestion.noyau.Export;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using log4net;
using Tools;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using Tools.Struct;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;


namespace AppGestion.IHM.Shiai.Accueil.Export
{
    /// <summary>
    /// Logique d'interaction pour ExportControl.xaml
    /// </summary>
    public partial class ExportControl : UserControl
    {
        /// <summary>
        /// Kept for the life of the control so Button3_Click can check IsBusy and refuse a second
        /// export while one is still running.
        /// </summary>
        private System.ComponentModel.BackgroundWorker WorkerExport = null;

        public ExportControl()
        {
            this.InitializeComponent();

            //Créer le worker pour l'export
            WorkerExport = new System.ComponentModel.BackgroundWorker();
            // With no progress reports and no cancellation, a started export runs until
            // ExportCompleted fires.
            WorkerExport.WorkerReportsProgress = false;
            WorkerExport.WorkerSupportsCancellation = false;
            // ExportWork receives the ExportStruct given to RunWorkerAsync as its argument.
            WorkerExport.DoWork += ExportWorker.ExportWork;
            WorkerExport.RunWorkerCompleted += ExportWorker.ExportCompleted;

            InitialisationControl();
        }

        public void InitialisationControl()
        {
            //Gestion de la liste des structures
            CB_Structure.ItemsSource = LectureStructures.GetStructures().OrderBy(o => o.ordre).ThenBy(o => o.nom);

            //Afficher les images de diplome
            foreach (DiplomeTypeEnum b in Enum.GetValues(typeof(DiplomeTypeEnum)))
            {
                CB_Image.Items.Add(b.ToString());
            }

            //Masquer listepreuve
            ListEpreuve.Visibility = Visibility.Collapsed;
            PanelTitleEpreuve.Visibility = Visibility.Collapsed;
            ListCompetition.Visibility = Visibility.Collapsed;
            PanelTitleCompetition.Visibility = Visibility.Collapsed;

            //Peupler la combobox en fonction du type de compétition
            ListExportType.ItemsSource = ExportTools.GetExportItem(CompetitionTypeEnum.ShiaiJudo, null, TypePhaseEnum.Undefined);

            ListEpreuve.ItemsSource = DialogControleur.DC.vepreuves;

            // ToList reads every competition before the context is disposed at the end of the
            // using block, so the list can still be enumerated afterwards.
            using (JudoEntities db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                ListCompetition.ItemsSource = db.Competition.ToList();
            }

            //Masquer la liste des tapis
            ListTapis.Visibility = Visibility.Collapsed;
            PanelTitleTapis.Visibility = Visibility.Collapsed;

            // Builds one entry per mat, numbered from 1; for example nbTapis = 3 gives "Tapis n°1"
            // to "Tapis n°3", and 0 gives an empty list.
            List<TapisStruct> tapis = new List<TapisStruct>();
            for (int ii = 1; ii <= DialogControleur.DC.competition.nbTapis; ii++)
            {
                tapis.Add(new TapisStruct { name = "Tapis n°" + ii, numero = ii });
            }
            ListTapis.ItemsSource = tapis;

            //Orientation par défaut selon le type de compétition
            if (DialogControleur.DC.competition.type == (int)CompetitionTypeEnum.ShiaiJudo)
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

            /// <summary>
            /// Afficher les options selon le type d'export choisi
            /// </summary>
            /// <param name="sender"></param>
            /// <param name="e"></param>
        private void ListExportType_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The selection can become null, for example when it is cleared, and the cast below
            // needs an item.
            if (ListExportType.SelectedItem == null) return;

            //Masquer listepreuve
            ListEpreuve.Visibility = Visibility.Collapsed;
            PanelTitleEpreuve.Visibility = Visibility.Collapsed;
            ListCompetition.Visibility = Visibility.Collapsed;
            PanelTitleCompetition.Visibility = Visibility.Collapsed;

            PanelDiplome.Visibility = Visibility.Collapsed;
            PanelPesee.Visibility = Visibility.Collapsed;

            PanelExtranet.Visibility = Visibility.Collapsed;

            PanelParam.Visibility = Visibility.Collapsed;

            ListTapis.Visibility = Visibility.Collapsed;
            PanelTitleTapis.Visibility = Visibility.Collapsed;

            // Export types with no case here keep every optional panel hidden.
            switch ((((ExportItemStruct)ListExportType.SelectedItem).Value))
            {
                case (int)ExportEnum.ListeInscriptionKata:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelPesee.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ListeInscriptionShiai:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelPesee.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.GestionResultat:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ConvocationTapis:
                    PanelParam.Visibility = Visibility.Visible;

                    ListTapis.Visibility = Visibility.Visible;
                    PanelTitleTapis.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ResultatKata:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ResultatShiai:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ListeDiplome:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;
                    PanelDiplome.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.TousDiplome:
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.InscriptionKata:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.InscriptionShiai:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ResultatCategorie:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ConvocationTapisByCat:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ExtranetUtilisation:
                    ListCompetition.Visibility = Visibility.Visible;
                    PanelTitleCompetition.Visibility = Visibility.Visible;
                    PanelExtranet.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.PeseeProvisoire:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
                case (int)ExportEnum.ScoreProvisoire:
                    ListEpreuve.Visibility = Visibility.Visible;
                    PanelTitleEpreuve.Visibility = Visibility.Visible;

                    PanelParam.Visibility = Visibility.Visible;
                    break;
            }
            // The parameter title is shown for every type except ConvocationTapis, including types
            // such as ListeDiplome that leave PanelParam hidden.
            if (((ExportItemStruct)ListExportType.SelectedItem).Value != (int)ExportEnum.ConvocationTapis)
            {
                PanelTitleParam.Visibility = Visibility.Visible;
            }
            
        }

        /// <summary>
        /// Copies the state of every control into an ExportStruct, whether or not its panel is
        /// visible for the chosen type, and hands it to the worker.
        /// </summary>
        private void Button3_Click(object sender, RoutedEventArgs e)
        {
            if (ListExportType.SelectedItem == null || WorkerExport.IsBusy == true) return;

            ExportStruct export = new ExportStruct();
            export.Selected = (ExportEnum)((ExportItemStruct)ListExportType.SelectedItem).Value;
            export.WithLogo = CheckBoxLogo.IsChecked.Value;
            export.Landscape = CheckBoxLandscape.IsChecked.Value;
            // Landscape takes precedence over mixed; when neither is checked, including when the
            // user has unchecked every box, the mode is Portrait.
            if (CheckBoxLandscape.IsChecked.Value)
            {
                export.DisplayMode = ExportDisplayModeEnum.Landscape;
            }else if (CheckBoxMixte.IsChecked.Value)
            {
                export.DisplayMode = ExportDisplayModeEnum.Mixte;
            }
            else
            {
                export.DisplayMode = ExportDisplayModeEnum.Portrait;
            }
            // The selected items are cast one by one, so an empty selection gives an empty list
            // rather than null.
            export.Epreuves = ((System.Collections.ObjectModel.ObservableCollection<object>)ListEpreuve.SelectedItems).Cast<vue_epreuve_interface>().ToList();
            // Null when no competition is selected.
            export.Competition = ListCompetition.SelectedItem as Competition;
            export.ListTapis = ((System.Collections.ObjectModel.ObservableCollection<object>)ListTapis.SelectedItems).Cast<TapisStruct>().ToList();

            // Later checks overwrite earlier ones, so the last checked box wins; for example
            // Epreuve and Ligue both checked gives 2, and none checked leaves 0.
            int type_pesee = 0;
            if (Epreuve.IsChecked.Value) type_pesee = 1;
            if (Ligue.IsChecked.Value) type_pesee = 2;
            if (Comite.IsChecked.Value) type_pesee = 3;
            if (Club.IsChecked.Value) type_pesee = 4;
            export.Type_pesee = type_pesee;

            export.Login = TextBoxLogin.Text;
            export.Mdp = TextBoxMDP.Password;

            string structure = "";
            // The structure id, or an empty string when no structure is chosen.
            if (CB_Structure.SelectedItem != null) { structure = ((Structure)this.CB_Structure.SelectedItem).id; }
            export.Structure = structure;


            // The diploma background is the style folder followed by the chosen image name, or by
            // "Diplome_1" when none is chosen.
            string fond_ecran = ConstantFile.ExportStyleDiplome_dir;
            if (CB_Image.SelectedItem != null)
            {
                fond_ecran += CB_Image.SelectedItem as string;
            }
            else
            {
                fond_ecran += "Diplome_1";
            }
            export.Fond = fond_ecran;
            export.Diplomepart = RB_Participation.IsChecked.Value;
            export.CompetitionXML = XML.IsChecked.Value;

            // Only reached when the worker is idle, because RunWorkerAsync throws if the worker is
            // already busy.
            WorkerExport.RunWorkerAsync(export);
        }

        private void CB_Image_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The preview path is the style folder, the image name and "_participation.jpg"; a
            // null selection adds nothing for the name.
            ImageTemp.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri(ConstantFile.ExportStyleDiplome_dir + (CB_Image.SelectedItem as string) + "_participation.jpg"));
        }

        

        private void Extranet_Checked(object sender, RoutedEventArgs e)
        {
            // Returns early when the handler runs before PanelEXT1 has been created.
            if (PanelEXT1 == null) return;
            // Choosing XML hides PanelEXT1, and any other choice shows it again.
            if (XML.IsChecked.Value)
            {
                PanelEXT1.Visibility = Visibility.Collapsed;
            }
            else
            {
                PanelEXT1.Visibility = Visibility.Visible;
            }
        }

        private void CheckBoxModeClick(object sender, RoutedEventArgs e)
        {
            // Which box was clicked is decided by its name: a name containing "Landscape" or
            // "Mixte" selects that branch, and any other name is treated as portrait.
            if ((sender as CheckBox).Name.IndexOf("Landscape") != -1)
            {
                // Checking a box clears the other two. Unchecking it changes nothing else, so all
                // three can end up unchecked.
                if (CheckBoxLandscape.IsChecked.Value)
                {
                    CheckBoxPortrait.IsChecked = false;
                    CheckBoxMixte.IsChecked = false;
                }
            }
            else if ((sender as CheckBox).Name.IndexOf("Mixte") != -1)
            {
                if (CheckBoxMixte.IsChecked.Value)
                {
                    CheckBoxPortrait.IsChecked = false;
                    CheckBoxLandscape.IsChecked = false;
                }
            }else
            {
                if (CheckBoxPortrait.IsChecked.Value)
                {
                    CheckBoxLandscape.IsChecked = false;
                    CheckBoxMixte.IsChecked = false;
                }
            }
        }
    }
}
