/*
 * Builds a browsable list of team events grouped by competition and then by age category, and
 * shows the detail control of the event the user clicks. InitTree clears every container and calls
 * ModifyEpreuve once per event. For each event, ModifyEpreuve refreshes the cached judoka list,
 * creates any missing competition or category container, removes the event's existing entry and,
 * unless deleting, inserts a new EpreuveControl at an ordered position. The import and export
 * buttons run background workers that show file dialogs on the UI thread through the dispatcher
 * and exchange an XML file with the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;


using Tools.Outils;

using AppGestion.noyau.model;
using System.Data;
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Epreuves;

namespace AppGestion.IHM.Equipes.Epreuves {
    public partial class ListeEpreuvesControl : UserControl {

        /// <summary>
        /// Maps an event id to its detail control. The click handler indexes this map without
        /// checking, so every event placed in a list box must have an entry here.
        /// </summary>
        private IDictionary<int, EpreuveControl> _epreuves = new Dictionary<int, EpreuveControl >();

        // Les différents controls utilisé poru la gestion des éprteuves
        private List<ListCompetitionStruct> _controls = new List<ListCompetitionStruct>();

        // Permet de retourner le contrôle contenant la description de l'épreuve
        public EpreuveControl GetEpreuve(int epreuve_equipe_Id) {
            // Returns null when no control was built for that id.
            if (_epreuves.ContainsKey(epreuve_equipe_Id)) {
                return _epreuves[epreuve_equipe_Id];
            } else return null;
        }

        /// <summary>
        /// One entry per competition in _controls, which is kept sorted by nom. Each entry owns one
        /// child panel of Tree at the same index, so the list order and the Tree order must stay
        /// aligned.
        /// </summary>
        private class ListCompetitionStruct {
            public int competition {
                get;
                set;
            }
            public string nom {
                get;
                set;
            }
            public RadPanelBar panelCompet {
                get;
                set;
            }
            public List<ListCateAgeStruct> cateage {
                get;
                set;
            }

        }

        /// <summary>
        /// One group per age category inside a competition. Its listBox.ItemsSource is always set
        /// to an ObservableCollection in ModifyEpreuve, and the casts elsewhere rely on that.
        /// </summary>
        private class ListCateAgeStruct {
            public int categorieAge {
                get;
                set;
            }
            public RadListBox listBox {
                get;
                set;
            }
            public List<vue_epreuve_equipe> epreuves_equipe {
                get;
                set;
            }
        }


        public ListeEpreuvesControl(OutilsTools.MontreInformation1 MI) {
            this.InitializeComponent();
        }

        /// <summary>
        /// Rebuilds the whole list without progress reporting.
        /// </summary>
        public void UpdateControls(JudoEntities DC) {
            InitTree(DC, null);
        }

        /// <summary>
        /// Clears the map, the group list and Tree together so that no stale container or control
        /// survives the rebuild. Events are read from DialogControleur.DC, while competitions are
        /// looked up in the DC argument.
        /// </summary>
        public void InitTree(JudoEntities DC, OutilsTools.MontreInformation1 MI) {
            _epreuves.Clear();
            _controls.Clear();
            Tree.Children.Clear();

            ICollection<vue_epreuve_equipe> lcg1 = DialogControleur.DC.vepreuves_equipe.ToList();
            int count2 = (int)0;
            int count3 = lcg1.Count;
            foreach (vue_epreuve_equipe epreuve_equipe in lcg1) {
                if (MI != null) {
                    count2++;
                    // The progress value uses integer arithmetic from 20 to 100. With 40 events,
                    // the 10th gives 10*80/40+20 = 40 and the last gives 100. An empty list never
                    // enters the loop, so there is no division by zero.
                    MI(count2 * 80/count3+20,100, "Chargement des " + epreuve_equipe.ToString());
                }
                ModifyEpreuve(epreuve_equipe, false, DC);
            }            
        }

        private Telerik.Windows.Controls.RadPanelBar CreatePanelCompetition(Competition competition, int index) {

            StackPanel panel0 = new StackPanel();
            panel0.Orientation= Orientation.Vertical;

            // Insertion at index keeps the Tree children in the same order as _controls, and
            // ModifyEpreuve computes that index.
            Tree.Children.Insert(index, panel0);

            StackPanel panel = new StackPanel();
            panel.VerticalAlignment = VerticalAlignment.Top;
            TextBlock Competition2 = new TextBlock();
            Competition2.Text = competition.nom;
            Competition2.Style = this.Resources["Header1TextStyle"] as Style;
            panel.Children.Add(Competition2);
            panel0.Children.Add(panel);

            // Age category items are later added to this panel bar, which sits under the
            // competition title.
            Telerik.Windows.Controls.RadPanelBar panelBar=new RadPanelBar();
            StyleManager.SetTheme(panelBar, new Telerik.Windows.Controls.Expression_DarkTheme());
            panel0.Children.Add(panelBar);
            return panelBar;
        }

        private RadListBox CreatePanelCategorieAge(vue_epreuve_equipe epreuve_equipe,RadPanelBar panelBar) {

            CategorieAge cateage = DialogControleur.DC.cateAges.FirstOrDefault<CategorieAge>(o => o.id == epreuve_equipe.categorieAge);

            RadPanelBarItem main = new RadPanelBarItem();
            main.Header = epreuve_equipe.nom_cateage;
            main.ExpandAll();
            panelBar.Items.Add(main);

            RadListBox listBox = new RadListBox();
            StyleManager.SetTheme(listBox, new Telerik.Windows.Controls.Expression_DarkTheme());

            listBox.ItemTemplate = this.Resources["ListEpreuveTemplate"] as DataTemplate;
            main.Items.Add(listBox);
            // A single handler serves the whole list box and finds the clicked item from the event
            // source.
            listBox.MouseUp += new MouseButtonEventHandler(CatePoids_Click);

            return listBox;
        }

        /// <summary>
        /// Adds, replaces or (with delete true) removes one event in the display. It returns early,
        /// and adds no control, when the event's competition cannot be found in DC. Competition and
        /// category containers are created even when delete is true.
        /// </summary>
        public void ModifyEpreuve(vue_epreuve_equipe epreuve_equipe,bool delete, JudoEntities DC) {

            // Toutes les épreuves
            if (DialogControleur.DC.vjudokas_epreuve.ContainsKey(epreuve_equipe.id)) {
                // Dropping the cached list first means a deleted event leaves no entry, and the
                // Add further down cannot hit a duplicate key.
                DialogControleur.DC.vjudokas_epreuve.Remove(epreuve_equipe.id);
            }



            if (!delete) { 
                List<vue_judoka> listJudoka = new List<vue_judoka>();
                // Collects the judokas of every individual event linked to this team event while
                // holding the lock on the shared judoka collection.
                lock (DialogControleur.DC.vjudokas) {
                    // Mise à jour liste des judokas 
                    foreach (vue_epreuve epreuve in DialogControleur.DC.vepreuves.Where(o => o.id_epreuve_equipe == epreuve_equipe.id)) {
                        listJudoka = listJudoka.Concat(DialogControleur.DC.vjudokas.Where(o => o.idepreuve == epreuve.id)).ToList();
                    }
                }
                DialogControleur.DC.vjudokas_epreuve.Add(epreuve_equipe.id, listJudoka);
            }



            // Insertion des Competitions matches
            // On cherche la competeition
            ListCompetitionStruct competitionstruct = _controls.FirstOrDefault<ListCompetitionStruct>(o => o.competition == epreuve_equipe.competition);
            // A competition that is not yet shown gets a new panel at its sorted position.
            if (competitionstruct == null) { 
                // On cherche la Competition
                Competition Competition2 = DC.Competition.FirstOrDefault<Competition>(o => o.id == epreuve_equipe.competition);
                if (Competition2 == null) {
                    return; // Impossible c'est une alerte de bug
                }
                int Cidx = 0;
                // Finds the first existing name greater than the new one. For example, with
                // existing names A and C and a new name B, A compares lower so Cidx becomes 1,
                // then C compares higher and the loop stops, so B is inserted at 1.
                foreach(ListCompetitionStruct cm in _controls) {
                    if (cm.nom.CompareTo(epreuve_equipe.nom_compet) > 0)
                        break;
                    Cidx++;

                }
                
                competitionstruct = new ListCompetitionStruct { competition=epreuve_equipe.competition, nom = epreuve_equipe.nom_compet, panelCompet = CreatePanelCompetition(Competition2,Cidx),
                cateage = new List<ListCateAgeStruct>()};
                _controls.Insert(Cidx, competitionstruct);

            } 
            
            // On insert les cateageStruct
            ListCateAgeStruct cateageStruct = competitionstruct.cateage.FirstOrDefault<ListCateAgeStruct>(o => o.categorieAge == epreuve_equipe.categorieAge);
            if (cateageStruct == null) {
                
                // Insertion poids
                RadListBox catePoidBox = CreatePanelCategorieAge(epreuve_equipe,  competitionstruct.panelCompet);
                // The observable collection makes every later Insert or Remove update the list box
                // directly.
                catePoidBox.ItemsSource = new System.Collections.ObjectModel.ObservableCollection<vue_epreuve_equipe>();
                cateageStruct = new ListCateAgeStruct { categorieAge = epreuve_equipe.categorieAge, listBox = catePoidBox, epreuves_equipe = new List<vue_epreuve_equipe>() };
                competitionstruct.cateage.Add(cateageStruct);
            }

            // On modifie l'épreuve
            if (_epreuves.ContainsKey(epreuve_equipe.id)) {
                _epreuves.Remove(epreuve_equipe.id);
                foreach (ListCompetitionStruct ics in _controls) {
                    foreach (ListCateAgeStruct ics2 in ics.cateage) {
                        vue_epreuve_equipe vep = ((System.Collections.ObjectModel.ObservableCollection<vue_epreuve_equipe>)ics2.listBox.ItemsSource).FirstOrDefault<vue_epreuve_equipe>(o=>o.id== epreuve_equipe.id);
                        if (vep != null) {
                            ((System.Collections.ObjectModel.ObservableCollection<vue_epreuve_equipe>)ics2.listBox.ItemsSource).Remove(vep);
                            Epreuve_Equipe ct= DC.Epreuve_Equipe.FirstOrDefault(o => o.id == vep.id);
                            if (delete && ct != null) {
                                DC.Epreuve_Equipe.Remove(ct);
                            }
                        }
                    }
                }
            }

            // The position nb is the number of events of the same competition and category that
            // come before this one in DialogControleur.DC.vepreuves_equipe. For example, in the
            // order X(c1,a1), Y(c2,a1), Z(c1,a1), inserting Z gives nb = 1. During InitTree the
            // events arrive in that same order, so nb equals the current item count.
            if (!delete) { 
                // On va insérer à la bonne place 
                int nb = 0;
                foreach(vue_epreuve_equipe epF in DialogControleur.DC.vepreuves_equipe) {
                    if (epF.competition == epreuve_equipe.competition && epreuve_equipe.categorieAge == epF.categorieAge) {
                       if (epF.id == epreuve_equipe.id) {
                            break;
                        }
                        nb++;
                    }
                }

                // Insertion
                EpreuveControl epreuve = new EpreuveControl(epreuve_equipe, false);
                // Gestion des épreuves
                _epreuves.Add(epreuve_equipe.id, epreuve);
                // Synchronisation 
                epreuve.InitControls(epreuve_equipe, "Inscription");
                ((System.Collections.ObjectModel.ObservableCollection<vue_epreuve_equipe>)cateageStruct.listBox.ItemsSource).Insert(nb, epreuve_equipe);
            }

        }

        /// <summary>
        /// ParentOfType walks up the visual tree from the clicked element. A click outside any item
        /// yields null and does nothing.
        /// </summary>
        private void CatePoids_Click(object sender, MouseButtonEventArgs e) {
            FrameworkElement element2 = e.OriginalSource as FrameworkElement;
            RadListBoxItem item = element2.ParentOfType<RadListBoxItem>();
            if (item != null) {
                vue_epreuve_equipe epreuve_equipe = ((FrameworkElement)item).DataContext as vue_epreuve_equipe;
                foreach (ListeEpreuvesControl.ListCompetitionStruct ics in _controls) {
                    foreach (ListeEpreuvesControl.ListCateAgeStruct ics2 in ics.cateage) {
                        // Clears the selection in every list box except the one for the clicked
                        // event's competition and category, so only one group shows a selection.
                        if (!(ics.competition == epreuve_equipe.competition) || !(ics2.categorieAge == epreuve_equipe.categorieAge)) {
                            ics2.listBox.SelectedItems.Clear();
                        }
                    }
                }                

                DialogControleur.windows_equipe.Epreuve_Name.Content = epreuve_equipe.nom;

                // Throws KeyNotFoundException if the event was never registered by ModifyEpreuve.
                EpreuveControl epreuve = _epreuves[epreuve_equipe.id];
                TransitionPanel.Content = epreuve;                
            }
        }


        
        /// <summary>
        /// Runs on a worker thread, so the file dialog is shown through Dispatcher.Invoke and its
        /// bool? result is cast back. Cancelling the dialog does nothing. The loading indicator
        /// turned on here is turned off in RunWorkerCompleted. Exceptions such as a missing file or
        /// invalid XML reach RunWorkerCompleted through args.Error.
        /// </summary>
        void Importer(object sender, DoWorkEventArgs args) {
            BackgroundWorker worker = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Chargement ...");
            Microsoft.Win32.OpenFileDialog dlg = new Microsoft.Win32.OpenFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";
            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog())) == true) {
                string fileName = dlg.FileName;
                using(System.IO.Stream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Open)) {
                        System.Xml.Linq.XDocument doc = System.Xml.Linq.XDocument.Load(stream);

                    // Takes the first serverjudo element found anywhere in the document.
                    System.Xml.Linq.XElement ele = doc.Descendants("serverjudo").FirstOrDefault<System.Xml.Linq.XElement>();

                    if (ele == null) {
                        string msg = "Le format de fichier est incorect !";
                        string caption = "Imporation";
                        // The alert is marshalled to the UI thread before returning.
                        Dispatcher.Invoke(new Action(() => LogTools.Alert(msg, caption, "OK")));
                        return;
                    }

                    IList<Judoka>  JudokaPeseeAll = new List<Judoka>();
                    // Mise à jour de la base de donnée
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                        DialogControleur.DC.GestionClients.Server.TraitementPesee.SaveResultatInscription(ele, DC, ref JudokaPeseeAll,false);
                    }
                    DialogControleur.DC.Update_Judoka(JudokaPeseeAll, null);

                }

            }
        }

        /// <summary>
        /// Runs after either worker finishes and always hides the loading indicator, whether or not
        /// the work failed.
        /// </summary>
        private void RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args) {
            DialogControleur.DC.MI_In(false, "Chargement ...");
            if (args.Error != null) {
                LogTools.Alert("Erreur : " + args.Error.Message, "Erreur", "OK");
            }
        }

        /// <summary>
        /// Runs the import off the UI thread.
        /// </summary>
        private void ButImporter_Click_1(object sender, RoutedEventArgs e) {
            BackgroundWorker bgWorker = new BackgroundWorker();

            bgWorker.DoWork += new DoWorkEventHandler(Importer);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            bgWorker.WorkerReportsProgress = false;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.RunWorkerAsync();



        }

        /// <summary>
        /// The XML document is built from a fresh context before the dialog opens, so it is
        /// discarded if the user cancels. FileMode.Create overwrites an existing file.
        /// </summary>
        void Exporter(object sender, DoWorkEventArgs args) {
            BackgroundWorker worker = sender as BackgroundWorker;
            DialogControleur.DC.MI_In(true, "Chargement ...");
            System.Xml.Linq.XDocument doc = null;

            // Mise à jour de la base de donnée
            using (AppGestion.noyau.model.JudoEntities DC = new AppGestion.noyau.model.JudoEntities(DialogControleur.DC.ChaineConnexion)) {
                doc= AppGestion.Server.Communication.Common.ExportPesee( DC);
            }


            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.DefaultExt = ".xml";
            dlg.Filter = "Fichier de sauvegarde |*.xml";

            if ((bool?)Dispatcher.Invoke(new Func<bool?>(() => dlg.ShowDialog())) == true) {
                string fileName = dlg.FileName;
                using (System.IO.Stream stream = new System.IO.FileStream(fileName, System.IO.FileMode.Create)) {
                    doc.Save(stream);
                }
            }


        }

        /// <summary>
        /// Runs the export off the UI thread.
        /// </summary>
        private void ButExporter_Click_1(object sender, RoutedEventArgs e) {
            BackgroundWorker bgWorker = new BackgroundWorker();

            bgWorker.DoWork += new DoWorkEventHandler(Exporter);
            bgWorker.RunWorkerCompleted += new RunWorkerCompletedEventHandler(RunWorkerCompleted);
            bgWorker.WorkerReportsProgress = false;
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Shows the tree, swaps in the collapse button and lays the menu out horizontally.
        /// </summary>
        private void ButExpand_Click_1(object sender, RoutedEventArgs e) {
            Tree.Visibility=Visibility.Visible;
            ButColapse.Visibility = Visibility.Visible;
            ButExpand.Visibility = Visibility.Collapsed;
            MenuPanel.Orientation = Orientation.Horizontal;
        }

        /// <summary>
        /// Reverses the expand handler: it hides the tree, restores the expand button and stacks
        /// the menu vertically.
        /// </summary>
        private void ButColapse_Click_1(object sender, RoutedEventArgs e) {
            Tree.Visibility = Visibility.Collapsed;
            ButColapse.Visibility = Visibility.Collapsed;
            ButExpand.Visibility = Visibility.Visible;
            MenuPanel.Orientation = Orientation.Vertical;
        }
    }
}
