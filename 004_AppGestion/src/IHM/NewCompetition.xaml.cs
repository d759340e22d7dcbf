/*
 * Builds a competition from a form filled in by hand, from a competition file (XML, CSV or XLSX),
 * or from an event fetched over the API after choosing a structure. Three BackgroundWorkers do the
 * slow work: the first lists the events of the chosen structure, the second downloads the chosen
 * event's file and loads it through LoadCompet, and the third runs on save to download clubs and
 * licensees. The third worker merges the judoka XML into DialogControleur.DC.ListJudoka and its
 * file, then its completion copies the form into CurrentCompetition and closes the window. Worker
 * threads show the busy indicator through AfficheLoading, and each completion handler, on the UI
 * thread, hides it.
 */
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Schema;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM
{
    /// <summary>
    /// Logique d'interaction pour NewCompetition.xaml
    /// </summary>
    public partial class NewCompetition : Window
    {
        /// <summary>
        /// Fetches the event list for a structure; started by CB_Structure_SelectionChanged,
        /// handled by LoginWork then LoginCompleted.
        /// </summary>
        private BackgroundWorker _worker1 = null;
        /// <summary>
        /// Downloads the selected event's file; started by CB_Competition_SelectionChanged, handled
        /// by CompetWork then CompetCompleted.
        /// </summary>
        private BackgroundWorker _worker2 = null;
        /// <summary>
        /// Downloads clubs and licensees on save. It has no relaunch flag: a save click while it is
        /// busy is simply ignored.
        /// </summary>
        private BackgroundWorker _worker3 = null;
        // A selection made while its worker is busy is run again once that worker completes.
        private bool _relanceWorker1 = false;
        private bool _relanceWorker2 = false;
        /// <summary>
        /// Starts as a fresh initialised Competition. LoadCompet fills it, MiseAjour may swap in
        /// the one held by DialogControleur.DC, and ChargementCompleted writes the form values back
        /// into it.
        /// </summary>
        public Competition CurrentCompetition = new Competition();
        /// <summary>
        /// Path of the last file passed to LoadCompet, including files downloaded by the second
        /// worker. It stays empty when nothing was loaded.
        /// </summary>
        public string FileName = "";

        public NewCompetition()
        {
            InitializeComponent();
            // Init runs once here, so a window that never loads a file still holds an initialised
            // competition.
            CurrentCompetition.Init();

            // Structures are sorted by ordre, then by nom. Picking one fires
            // CB_Structure_SelectionChanged and so starts the first worker.
            CB_Structure.ItemsSource = LectureStructures.GetStructures().OrderBy(o => o.ordre).ThenBy(o => o.nom);

            // None of the workers reports progress or supports cancellation. Progress text goes
            // through AfficheLoading instead.
            _worker1 = new BackgroundWorker();
            _worker1.WorkerReportsProgress = false;
            _worker1.WorkerSupportsCancellation = false;
            _worker1.DoWork += new DoWorkEventHandler(LoginWork);
            _worker1.RunWorkerCompleted += LoginCompleted;

            _worker2 = new BackgroundWorker();
            _worker2.WorkerReportsProgress = false;
            _worker2.WorkerSupportsCancellation = false;
            _worker2.DoWork += new DoWorkEventHandler(CompetWork);
            _worker2.RunWorkerCompleted += CompetCompleted;

            _worker3 = new BackgroundWorker();
            _worker3.WorkerReportsProgress = false;
            _worker3.WorkerSupportsCancellation = false;
            _worker3.DoWork += new DoWorkEventHandler(ChargementWork);
            _worker3.RunWorkerCompleted += ChargementCompleted;

            // In dev mode the credentials are prefilled from NetworkTools constants; otherwise
            // both fields start empty.
            TextBoxLogin.Text = global::Tools.Enum.NetworkTools.dev ? global::Tools.Enum.NetworkTools.MelnerixApiLogin_Admin : string.Empty;
            TextBoxMDP.Password = global::Tools.Enum.NetworkTools.dev ? global::Tools.Enum.NetworkTools.MelnerixApiPassword_Admin : string.Empty;
        }

        // Affichage du Loading dans le Thread UI
        private void AfficheLoading(string message)
        {
            // Called from DoWork handlers on worker threads, so the busy indicator is only touched
            // through a UI-thread dispatch at Background priority.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
            {
                loading.IsIndeterminate = true;
                loading.BusyContent = message;
                loading.IsBusy = true;
            }, DispatcherPriority.Background);
        }

        // Lorsqu'on revient que cette compétition est déjà chargée ou bien la charger par défaut.
        private void MiseAjour()
        {
            // Runs on Window_Loaded. When DC already holds a competition, that same object becomes
            // CurrentCompetition and its name, place and date fill the form. Its types are not
            // pushed to the combo boxes here.
            if (DialogControleur.DC.competition != null)
            {
                CurrentCompetition = DialogControleur.DC.competition;
                TextBoxNom.Text = CurrentCompetition.nom;
                TextBoxLieu.Text = CurrentCompetition.lieu;
                DatePiker1.SelectedDate = CurrentCompetition.date;
            }
        }

        private void ButEnregistre_Click(object sender, RoutedEventArgs e)
        {
            // Validation minimale
            if (string.IsNullOrWhiteSpace(TextBoxNom.Text))
            {
                return;
            }

            // Prevents a second run while a save is still loading.
            if (_worker3.IsBusy)
            {
                return;
            }

            string login = TextBoxLogin.Text;
            string mdp = TextBoxMDP.Password;
            string structureId = CB_Structure.SelectedItem != null ? ((Structure)CB_Structure.SelectedItem).id : "";
            bool clubs = CK_Club.IsChecked ?? false;
            bool licencies = CK_Licencie.IsChecked ?? false;

            // Credentials and a structure are required only when a box is ticked. With both boxes
            // unticked, the worker still runs but its DoWork does nothing, so completion only
            // copies the form and closes.
            if ((licencies || clubs) && (string.IsNullOrWhiteSpace(login) || string.IsNullOrWhiteSpace(mdp) || string.IsNullOrWhiteSpace(structureId)))
            {
                string message = "Pour charger les licenciés de l'OTD ou les clubs, il faut que les champs login, mdp et structure soient renseignés.\nVeuillez les renseigner ou décocher les coches bloquantes.";
                LogTools.Alert(message, "Erreur", "OK");
                return;
            }

            AfficheLoading("Chargement ...");
            // The array order must match the indices 0 to 4 read in ChargementWork.
            _worker3.RunWorkerAsync(new object[] { login, mdp, structureId, clubs, licencies });
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MiseAjour();
        }

        // Ouverture fichier Competition XML/CSV via intermediaire ButFichier
        // Chargement du fichier correspondant au format
        private void ButFichierCompet_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.OpenFileDialog openFileDialog1 = new Microsoft.Win32.OpenFileDialog();
            openFileDialog1.Filter = "Fichier compétition (*.xml, *.csv, *.xlsx)|*.xml; *.csv; *.xlsx";

            if (openFileDialog1.ShowDialog() == true)
            {
                string filename = openFileDialog1.FileName;
                LoadCompet(filename);
            }
        }

        private void LoadCompet(string filename)
        {
            // A blank name comes from a cleared selection or from a failed download in the second
            // worker. It resets the form: CbxType is cleared and CbxType2 goes to index 1, which
            // is stored later as type2 = 2. FileName is left unchanged.
            if (string.IsNullOrWhiteSpace(filename))
            {
                TextBoxNom.Text = "";
                TextBoxLieu.Text = "";
                DatePiker1.SelectedDate = null;
                CbxType.SelectedIndex = -1;
                CbxType2.SelectedIndex = 1;
                return;
            }

            // VerifieFormat signals a bad file by throwing. Its message is shown and nothing is
            // loaded.
            try { OutilsChargement.VerifieFormat(filename); }
            catch (Exception ex)
            {
                LogTools.Alert(ex.Message, "Attention", "OK");
                return;
            }

            // The extension must match exactly. Any other extension leaves CurrentCompetition as
            // it was, yet the form is still refreshed from it and FileName is still recorded.
            var ext = new FileInfo(filename).Extension;
            switch (ext)
            {
                case ".xml":
                    var myXml = XDocument.Load(filename);
                    CurrentCompetition.LoadXml(myXml);
                    break;
                case ".xlsx":
                    CurrentCompetition.LoadExcel(filename);
                    break;
                case ".csv":
                    CurrentCompetition.LoadCSV(filename);
                    break;
            }

            TextBoxNom.Text = CurrentCompetition.nom;
            TextBoxLieu.Text = CurrentCompetition.lieu;
            DatePiker1.SelectedDate = CurrentCompetition.date;
            // Types start at 1 while combo indexes start at 0. Type 3 selects index 2, and type 0
            // gives -1, which clears the selection.
            CbxType.SelectedIndex = CurrentCompetition.type - 1;
            CbxType2.SelectedIndex = CurrentCompetition.type2 - 1;

            FileName = filename;
        }

        // Sauvegarde dans des fichiers spécifique 
        private void ButFichierCSVTemp_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog openFileDialog1 = new Microsoft.Win32.SaveFileDialog();
            // One handler serves both template buttons, and the sender's name picks the format.
            // Another sender gets a dialog with no filter.
            if (((Telerik.Windows.Controls.RadButton)sender).Name == ButFichierCSVTemp.Name)
            {
                openFileDialog1.DefaultExt = ".csv";
                openFileDialog1.Filter = "Fichier CSV|*.csv";
            }
            else if (((Telerik.Windows.Controls.RadButton)sender).Name == ButFichierExcelTemp.Name)
            {
                openFileDialog1.DefaultExt = ".xlsx";
                openFileDialog1.Filter = "Fichier Excel|*.xlsx";
            }

            if (openFileDialog1.ShowDialog() == true)
            {
                string filename = openFileDialog1.FileName;

                // On créer les fichiers spécifiques (csv / xlsx)
                OutilsChargement.CreerMask(filename);
            }
        }

        // Gestion annonce sur les recherches sur structure
        private void CbxType2_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged can fire while InitializeComponent is still building the controls,
            // before the label exists.
            if (LabelAvertissment == null)
                return;

            if (CbxType2.SelectedIndex != 1)
            {
                LabelAvertissment.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                LabelAvertissment.Visibility = System.Windows.Visibility.Hidden;
            }
        }

        // Selection de la compétitition
        private void CB_Competition_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            int competId = 0;

            if (CB_Competition.SelectedItem != null)
            {
                // The event id is held as a string and parsed to an int for the API call.
                competId = int.Parse(((Event)CB_Competition.SelectedItem).id);

                // Chargement des données de cette compétition
                if (_worker2.IsBusy)
                {
                    _relanceWorker2 = true;
                    return;
                }
                _worker2.RunWorkerAsync(new object[] { competId });
            }
            else
            {
                // A null selection, for example after LoginCompleted replaces the list, clears the
                // form through LoadCompet(null).
                LoadCompet(null);
            }
        }

        // Selection de la structure --> Récupération des compétitions (Si Login + Password)
        private void CB_Structure_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Credentials are read when the selection changes. Login or password typed afterwards
            // take effect only on the next structure change or relaunch.
            string login = TextBoxLogin.Text;
            string mdp = TextBoxMDP.Password;
            string structureId = "";
            if ((Structure)CB_Structure.SelectedItem != null)
            {
                structureId = ((Structure)CB_Structure.SelectedItem).id;
            }
            // Attend qu'il n'y a pas d'autre tâche : relancé par LoginCompleted
            if (_worker1.IsBusy)
            {
                _relanceWorker1 = true;
                return;
            }
            _worker1.RunWorkerAsync(new object[] { login, mdp, structureId });
        }

        /// <summary>
        /// worker 1: Recuperation des competitions
        /// </summary>
        private void LoginWork(object s, DoWorkEventArgs args)
        {
            // This runs on the worker thread; AfficheLoading dispatches the display.
            AfficheLoading("Chargement des compétitions ...");

            // On recupere le login et mot de passe
            string login = (args.Argument as object[]).ElementAt(0) as string;
            string mdp = (args.Argument as object[]).ElementAt(1) as string;
            string structure = (args.Argument as object[]).ElementAt(2) as string;

            try
            {
                // The async call is waited on synchronously, which keeps this background thread
                // blocked until the XML arrives.
                XmlDocument res = ApiTools.GetCompetitionsAsync(login, mdp, structure).GetAwaiter().GetResult();

                args.Result = res;
            }
            catch (Exception ex)
            {
                // On failure, Result stays null and LoginCompleted receives a null document.
                Console.WriteLine("ERREUR API LOGIN: " + ex.Message);
            }
        }

        /// <summary>
        /// worker 1: Recuperation des competitions
        /// </summary>
        private void LoginCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // On retire le busyIndicate
            loading.IsBusy = false;

            // si out: on remplie la liste
            XmlDocument docVal = args.Result as XmlDocument;

            // Runs on the UI thread. Replacing ItemsSource can clear the event selection, which
            // fires CB_Competition_SelectionChanged.
            CB_Competition.ItemsSource = LectureEvent.GetEventsFromCompetitions(docVal).OrderBy(o => o.date);

            // Replays a structure change that arrived while this worker was busy, reading the
            // current combo and text values.
            if (_relanceWorker1)
            {
                _relanceWorker1 = false;
                CB_Structure_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// worker pour recuperer la competition
        /// </summary>
        private void CompetWork(object s, DoWorkEventArgs args)
        {
            AfficheLoading("Chargement de la compétition sélectionnée ...");

            // The id was boxed as an int in CB_Competition_SelectionChanged, so a direct unbox is
            // used.
            int competitionId = (int)(args.Argument as object[]).ElementAt(0);

            try
            {
                // Only the competition id is sent, with null login and password. The result is the
                // path of a file that LoadCompet can read.
                string fileName = ApiTools.GetInscriptionAsync(null, null, competitionId).GetAwaiter().GetResult();
                // If the call throws, Result stays null and CompetCompleted resets the form
                // through LoadCompet(null).
                args.Result = fileName;
            }
            catch (Exception ex)
            {
                Console.WriteLine("ERREUR API LOGIN: " + ex.Message);
            }
        }

        /// <summary>
        /// worker pour recuperer la competition
        /// </summary>
        private void CompetCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // On retire le busyIndicate
            loading.IsBusy = false;

            // si out: on remplie la liste
            string filename = args.Result as string;
            LoadCompet(filename);

            // Replays a selection made while this download was running.
            if (_relanceWorker2)
            {
                _relanceWorker2 = false;
                CB_Competition_SelectionChanged(null, null);
            }
        }

        /// <summary>
        /// worker pour recuperer les licencies
        /// </summary>
        private void ChargementWork(object sender, DoWorkEventArgs args)
        {
            // Indices 0 to 4 match the array built in ButEnregistre_Click.
            string login = (args.Argument as object[]).ElementAt(0) as string;
            string mdp = (args.Argument as object[]).ElementAt(1) as string;
            string structure = (args.Argument as object[]).ElementAt(2) as string;
            bool clubs = (bool)(args.Argument as object[]).ElementAt(3);
            bool licencies = (bool)(args.Argument as object[]).ElementAt(4);

            if (clubs)
            {
                AfficheLoading("Chargement des clubs...");
                // The returned value is discarded here. An exception from this call is not caught
                // in this method and reaches ChargementCompleted as args.Error.
                ApiTools.GetListeClubsAsync(null, null, false).GetAwaiter().GetResult();
            }
            if (licencies)
            {
                // The file is deleted first, so the later File.Exists check finds it only if
                // something during the downloads recreates it.
                FileAndDirectTools.DeleteFile(ConstantFile.Extra_JudokasFile);

                var structures = LectureStructures.GetStructures();
                var currentStructure = structures.FirstOrDefault(o => o.id == structure);
                IList<Structure> traitSt = new List<Structure>();
                // The set of comités to download depends on the chosen structure. A comité gives
                // itself, a ligue gives the comités whose id starts with the ligue's id, and
                // national gives every comité. Any other type, or an id not found, gives an empty
                // list and no download.
                if (currentStructure != null && currentStructure.type == TypeStructureEnum.Comite)
                {
                    traitSt.Add(currentStructure);
                }
                else if (currentStructure != null && currentStructure.type == TypeStructureEnum.Ligue)
                {
                    traitSt = structures.Where(o => o.id.StartsWith(currentStructure.id) && o.type == TypeStructureEnum.Comite).ToList();
                }
                else if (currentStructure != null && currentStructure.type == TypeStructureEnum.National)
                {
                    traitSt = structures.Where(o => o.type == TypeStructureEnum.Comite).ToList();
                }

                int refStructure = 0;
                int nbStructureATraiter = traitSt.Count;
                var documentsJudokasConcurrent = new ConcurrentBag<XmlDocument>();

                // Comités are downloaded in parallel, so everything touched inside the lambda must
                // be thread-safe.
                Parallel.ForEach(traitSt, traitement =>
                {
                    try
                    {
                        // Substring(4) removes the first four characters of the structure id
                        // before the call. An id shorter than that throws, and the catch below
                        // absorbs it.
                        XmlDocument judokaDoc = ApiTools.GetJudokasAsync(null, null, traitement.id.Substring(4)).GetAwaiter().GetResult();
                        if (judokaDoc != null)
                        {
                            bool errors = false;
                            var xTest = XMLTools.ToXDocument(judokaDoc);
                            // Each document is validated against the XSD embedded as an assembly
                            // resource. A document with any validation event is dropped and a
                            // warning is logged.
                            using (XmlReader reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.XSDJudokas)))
                            {
                                var schema = new System.Xml.Schema.XmlSchemaSet();
                                schema.Add("", reader);
                                // The callback fires once per issue, and a single issue is enough
                                // to reject the document.
                                xTest.Validate(schema, (o, valide) => { errors = true; });
                            }
                            if (!errors)
                            {
                                // A ConcurrentBag takes adds from several threads at once. Its
                                // enumeration order does not follow the order of traitSt.
                                documentsJudokasConcurrent.Add(judokaDoc);
                            }
                            else
                            {
                                LogTools.Log(new Exception("Le XML des judokas pour la structure " + traitement.nom + " n'est pas valide."), LogTools.Level.WARN);
                            }
                        }

                        // Interlocked keeps the shared counter exact across threads. With three
                        // comités the messages read 1/3, 2/3, 3/3 in completion order, whether
                        // each document was kept, rejected or null.
                        int current = Interlocked.Increment(ref refStructure);
                        AfficheLoading($"Chargement des licenciés {traitement.nom} ({current}/{nbStructureATraiter})");
                    }
                    catch (Exception ex)
                    {
                        // A failure for one comité is logged and counted without stopping the
                        // others.
                        LogTools.Log(ex, LogTools.Level.WARN);
                        int current = Interlocked.Increment(ref refStructure);
                        AfficheLoading($"Chargement des licenciés {traitement.nom} ({current}/{nbStructureATraiter})");
                        return;
                    }
                });

                try
                {
                    // Paired with ReleaseFile in the finally block, so the file is released even
                    // when the merge throws.
                    FileAndDirectTools.NeedAccessFile(ConstantFile.Extra_JudokasFile);

                    // If the file exists, every kept document is merged into it. Otherwise the
                    // first enumerated document becomes the base for the merge.
                    if (File.Exists(ConstantFile.Extra_JudokasFile))
                    {
                        // On recupere le fichier
                        DialogControleur.DC.ListJudoka = new XmlDocument();
                        DialogControleur.DC.ListJudoka.Load(ConstantFile.Extra_JudokasFile);

                        foreach (var documentsJudokas in documentsJudokasConcurrent)
                        {
                            if (documentsJudokas != null && documentsJudokas.DocumentElement != null)
                            {
                                var j = documentsJudokas.DocumentElement.SelectSingleNode("descendant::judokas");
                                var j2 = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode("descendant::judokas");
                                if (j != null && j2 != null)
                                {
                                    // Appending InnerXml concatenates the children of the first
                                    // judokas node, and below that of the first clubs node.
                                    // Nothing is deduplicated, so a judoka present in two comités
                                    // appears twice.
                                    j2.InnerXml += j.InnerXml;
                                }
                                j = documentsJudokas.DocumentElement.SelectSingleNode("descendant::clubs");
                                j2 = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode("descendant::clubs");
                                if (j != null && j2 != null)
                                {
                                    j2.InnerXml += j.InnerXml;
                                }
                            }
                        };

                        // On sauvegarde tout
                        DialogControleur.DC.ListJudoka.Save(ConstantFile.Extra_JudokasFile);
                        // On recharge le document qui sera utilisé après
                        DialogControleur.DC.ListJudoka = new XmlDocument();
                        DialogControleur.DC.ListJudoka.Load(ConstantFile.Extra_JudokasFile);
                    }
                    else
                    {
                        // With no kept document and no file, ListJudoka is left untouched and no
                        // file is written.
                        if (documentsJudokasConcurrent.Count > 0)
                        {
                            // The base document is modified in place. The loop skips the first
                            // enumerated item, which is treated as the base.
                            var first = documentsJudokasConcurrent.First();
                            DialogControleur.DC.ListJudoka = first;
                            bool isFirst = true;
                            // On concatene
                            foreach (var ll in documentsJudokasConcurrent)
                            {
                                if (isFirst)
                                {
                                    isFirst = false; continue;
                                }
                                if (ll != null && ll.DocumentElement != null)
                                {
                                    var j = ll.DocumentElement.SelectSingleNode("descendant::judokas");
                                    var j2 = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode("descendant::judokas");
                                    if (j != null && j2 != null)
                                    {
                                        j2.InnerXml += j.InnerXml;
                                    }
                                    j = ll.DocumentElement.SelectSingleNode("descendant::clubs");
                                    j2 = DialogControleur.DC.ListJudoka.DocumentElement.SelectSingleNode("descendant::clubs");
                                    if (j != null && j2 != null)
                                    {
                                        j2.InnerXml += j.InnerXml;
                                    }
                                }
                            };
                            // On sauve
                            DialogControleur.DC.ListJudoka.Save(ConstantFile.Extra_JudokasFile);
                            // On recharge le document qui sera utilisé après
                            DialogControleur.DC.ListJudoka = new XmlDocument();
                            DialogControleur.DC.ListJudoka.Load(ConstantFile.Extra_JudokasFile);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogTools.Log(ex, LogTools.Level.WARN);
                }
                finally
                {
                    FileAndDirectTools.ReleaseFile(ConstantFile.Extra_JudokasFile);
                }
            }
        }

        /// <summary>
        /// B workerpour recuperer les licencies
        /// </summary>
        private void ChargementCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            // On retire le busyIndicate
            loading.IsBusy = false;

            // An exception that escapes ChargementWork, such as one from the clubs download,
            // arrives here. The alert is shown and the window stays open.
            if (args.Error != null)
            {
                LogTools.Alert(args.Error.Message, "Erreur", "OK");
                return;
            }

            // ListJudoka is reloaded from disk on the UI thread. A load failure is ignored, which
            // keeps whatever DoWork assigned.
            if (File.Exists(ConstantFile.Extra_JudokasFile))
                try
                {
                    DialogControleur.DC.ListJudoka = new XmlDocument();
                    DialogControleur.DC.ListJudoka.Load(ConstantFile.Extra_JudokasFile);
                }
                catch { }

            // On remet à jour les données de competitions temporaire
            CurrentCompetition.nom = TextBoxNom.Text;
            CurrentCompetition.lieu = TextBoxLieu.Text;
            // An empty date picker keeps the competition's existing date.
            CurrentCompetition.date = DatePiker1.SelectedDate ?? CurrentCompetition.date;
            // The combo box indexes start at 0 while type and type2 start at 1. For example,
            // "Individuelle" at index 1 is stored as type 2.
            CurrentCompetition.type = CbxType.SelectedIndex + 1;
            CurrentCompetition.type2 = CbxType2.SelectedIndex + 1;

            // Setting DialogResult closes a window shown with ShowDialog. It throws when the
            // window is not modal, which the empty catch absorbs.
            try { DialogResult = true; } catch { }
        }
    }
}
