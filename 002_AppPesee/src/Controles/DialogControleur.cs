/*
 * Coordinates the weigh-in station through one controller, reached through the static DC and
 * paired with the window held in CS. When built, it loads an optional extra judoka XML file. It
 * sends each registration to the server and keeps a local record of it, and it runs imports of
 * competition data on a background worker. When an import completes, the first competition's type
 * decides which window class is used, and then the judokas are bound to the window in CS. On
 * application exit it stops the network client and closes the weighing connection.
 */
using KernelImpl.Noyau;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Xml;
using System.Xml.Linq;
using AppPesee.Controles;
using AppPesee.Tools;
using AppPesee.noyau;
using KernelManager;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using AppPesee.IHM.Commissaire;

namespace AppPesee.Controles
{
    public class DialogControleur
    {
        /// <summary>
        /// Holds the one shared controller so windows and handlers can reach it without passing it
        /// around; import completion reads its data through DC rather than through this.
        /// </summary>
        private static DialogControleur currentControleur = null;
        public static DialogControleur DC { get { return DialogControleur.currentControleur; } set { DialogControleur.currentControleur = value; } }

        private BackgroundWorker import_Worker;

        public static KernelManager.Manager Manager
        {
            get { return manager; }
        }

        private static ICommissaireWindow windows_main = null;
        /// <summary>
        /// RunImport and its completion handler read the busy indicator and call BindJudoka on this
        /// window, so CS must be set before any import starts.
        /// </summary>
        public static ICommissaireWindow CS { get { return DialogControleur.windows_main; } set { DialogControleur.windows_main = value; } }

        private GestionConnection _connection = new GestionConnection();
        public GestionConnection Connection
        {
            get { return _connection; }
        }

        /// <summary>
        /// Static fields are initialised before any instance exists, so ServerData below can read
        /// this manager's data when each controller is built.
        /// </summary>
        private static KernelManager.Manager manager = KernelManager.Manager.manager;
        public KernelImpl.JudoData ServerData = manager.m_JudoData;
        public GestionPesee Gestion_Pesee = null;

        public GestionWebCam Gestion_WebCam = null;
        public XmlDocument XmlJudokas = null;

        public DialogControleur()
        {
            FileAndDirectTools.InitDataDirectories();

            LogTools.HeaderType = "PC PESEE";
            Gestion_Pesee = new GestionPesee();
            Gestion_WebCam = new GestionWebCam();
            InitListeJudoka();

            // Subscribes to Exit through the UI dispatcher at background priority, so Current_Exit
            // runs its cleanup when the application shuts down.
            OutilsTools.ExecOnUiThread(Application.Current, () =>
                {
                    Application.Current.Exit += Current_Exit;
                }, System.Windows.Threading.DispatcherPriority.Background
            );
        }

        private void InitListeJudoka()
        {
            try
            {
                // A missing file leaves XmlJudokas null. If Load throws, the error is only logged
                // and XmlJudokas stays as the empty document created just before.
                if (File.Exists(ConstantFile.Extra_JudokasFile))
                {
                    XmlJudokas = new XmlDocument();
                    XmlJudokas.Load(ConstantFile.Extra_JudokasFile);
                }
                else
                {
                    XmlJudokas = null;
                }
            }
            catch (Exception e)
            {
                LogTools.Log(e, LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// Counts failed sends. It is used only so that the lost-connection alert appears once, on
        /// the first failure.
        /// </summary>
        int non_transmi = 0;
        /// <summary>
        /// Keeps every registration handled by SaveInscription since the controller was built;
        /// Exporter reads it back.
        /// </summary>
        public IList<SaveInscription> results = new List<SaveInscription>();

        public void SaveInscription(Judoka j)
        {
            // Looked up outside the try. A judoka with no event entry gives null here, and its XML
            // is then sent without an entry element.
            EpreuveJudoka e = ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == j.id);
            try
            {
                Club club = ServerData.Structures.Clubs.FirstOrDefault(o => o.id == j.club);
                Equipe equipe = ServerData.Participants.Equipes.FirstOrDefault(o => o.id == j.equipe);

                // Everything for one registration is wrapped in a single valeur element: the
                // judoka, then its event entry, club, comité, ligue and team when each exists.
                XElement element = new XElement("valeur");
                XElement eljudoka = j.ToXml(ServerData);

                if (ServerData.competition != null)
                    eljudoka.SetAttributeValue("competitionRemoteId", ServerData.competition.remoteId);

                element.Add(eljudoka);

                if (e != null)
                {
                    XElement elmt = e.ToXml();
                    if (ServerData.competition != null)
                        elmt.SetAttributeValue("competitionRemoteId", ServerData.competition.remoteId);
                    element.Add(elmt);
                }

                if (club != null)
                {
                    element.Add(club.ToXml());
                    // The comité must match both the club's comité id and its ligue, so the same
                    // comité id under two ligues picks the right one.
                    Comite comite = ServerData.Structures.Comites.FirstOrDefault(o => o.id == club.comite && o.ligue == club.ligue);
                    if (comite != null)
                        element.Add(comite.ToXml());

                    Ligue ligue = ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
                    if (ligue != null)
                        element.Add(ligue.ToXml());
                }

                // Only teams with a negative id are sent; Exporter applies the same rule.
                if (equipe != null && equipe.id < 0)
                {
                    element.Add(equipe.ToXml());
                }


                // The record is added after the send on success and in the catch on failure, both
                // with transmis false, so Exporter returns every saved registration either way.
                _connection.Client.SendResultInscrition(element);
                results.Add(new SaveInscription
                {
                    judoka = j,
                    ej = e,
                    transmis = false,
                    competitionRemoteId = ServerData.competition.remoteId
                });
            }
            catch
            {
                results.Add(new SaveInscription
                {
                    judoka = j,
                    ej = e,
                    transmis = false,
                    competitionRemoteId = ServerData.competition.remoteId
                });
                // Only the first failure alerts the user. For example, three failed sends show one
                // alert and leave non_transmi at 3.
                if (non_transmi == 0)
                {
                    string message = "La connexion au serveur à été perdue.\nVeuillez-vous reconnecter afin de pouvoir envoyer les résultats des inscriptions.\n";
                    string title = "Connexion serveur perdu";
                    LogTools.Alert(message, title, "OK");
                }
                ++non_transmi;
            }
            finally
            {
                // Runs whether the send succeeded or failed.
                FileTools.SaveInFile();
            }
        }

        public void Importer(XElement element)
        {
            // The received element is placed in a new document so it can be saved to disk as a
            // whole file.
            XDocument doc = new XDocument();
            doc.Add(element);
            // Descendants on a document includes the root, so an incoming element that is itself
            // named valeur is the one that gets the date.
            XElement fileElement = doc.Descendants("valeur").FirstOrDefault();
            // Stamps today's date as two-digit day, two-digit month and four-digit year, separated
            // by dashes.
            fileElement.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(doc, ConstantFile.FilePeseeAll);
            // The element goes to the worker inside an object array, and import_DoWork receives
            // that array as its argument.
            RunImport(FileTools.import_DoWork, new object[] { element });
        }

        public void RunImport(DoWorkEventHandler import_function, object args)
        {
            CS.RadBusyIndicator1.IsIndeterminate = true;
            CS.RadBusyIndicator1.IsBusy = true;
            CS.RadBusyIndicator1.BusyContent = "Chargement du fichier ...";
            // A new worker is created on every call, and import_Worker keeps only the latest one.
            // Completion is hooked to import_RunWorkerCompleted, which updates the window.
            import_Worker = new BackgroundWorker();
            import_Worker.DoWork += import_function;
            import_Worker.RunWorkerCompleted += import_RunWorkerCompleted;
            import_Worker.WorkerReportsProgress = false;
            import_Worker.WorkerSupportsCancellation = true;
            import_Worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Runs when the import worker finishes; an import that threw shows its error and changes
        /// no window.
        /// </summary>
        private void import_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // The indicator is cleared before the error check, so it is hidden after both success
            // and failure.
            CS.RadBusyIndicator1.IsBusy = false;
            if (args.Error != null)
            {
                LogTools.Alert(args.Error.Message, "Erreur", "OK");
                return;
            }

            var dc = DC;

            // Only the first competition's type is checked. A type matching none of the three
            // branches keeps the current window, and judokas are still bound to it.
            if (dc.ServerData.Organisation.Competitions.FirstOrDefault().type == (int)KernelManager.Enum.TypeCompetition.EQUIPE)
            {
                if (!(CS is EquipeWindow))
                {
                    // A new window is created only when CS is not already of the wanted type, so
                    // repeated imports of the same kind reuse the current window.
                    EquipeWindow equ = new EquipeWindow();
                    Outils.InitDialogControleur(equ);
                }
            }
            else if (dc.ServerData.Organisation.Competitions.FirstOrDefault().type == (int)KernelManager.Enum.TypeCompetition.INDIVIDUEL)
            {
                if (!(CS is IndividuelleWindow))
                {
                    IndividuelleWindow ind = new IndividuelleWindow();
                    Outils.InitDialogControleur(ind);
                }
            }
            else if (dc.ServerData.Organisation.Competitions.FirstOrDefault().type == (int)KernelManager.Enum.TypeCompetition.SHIAI)
            {
                if (!(CS is ShiaiWindow))
                {
                    ShiaiWindow shi = new ShiaiWindow();
                    Outils.InitDialogControleur(shi);
                }
            }

            // Runs after any window switch, so the judoka list goes to whatever window CS holds at
            // this point.
            CS.BindJudoka(dc.ServerData.Participants.Judokas);
        }

        public IList<XElement> Exporter()
        {
            IList<XElement> returnValue = new List<XElement>();

            // Walks every registration and keeps only the ones not marked transmis, returning the
            // athlete, the event entry, the club, its comité and ligue and a negative-id team for
            // each, in that order.
            for (int i = 0; i < results.Count; i++)
            {
                SaveInscription save = results.ElementAt(i);
                if (save.transmis == false)
                {
                    Club club = ServerData.Structures.Clubs.FirstOrDefault(o => o.id == save.judoka.club);
                    Equipe equipe = ServerData.Participants.Equipes.FirstOrDefault(o => o.id == save.judoka.equipe);

                    // Unlike SaveInscription, these elements are added to one flat list with no
                    // valeur wrapper per registration. Nothing here changes transmis.
                    returnValue.Add(save.judoka.ToXml(ServerData));
                    if (save.ej != null)
                    {
                        returnValue.Add(save.ej.ToXml());
                    }

                    if (club != null)
                    {
                        returnValue.Add(club.ToXml());
                        Comite comite = ServerData.Structures.Comites.FirstOrDefault(o => o.id == club.comite && o.ligue == club.ligue);
                        if (comite != null)
                            returnValue.Add(comite.ToXml());
                        Ligue ligue = ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
                        if (ligue != null)
                            returnValue.Add(ligue.ToXml());
                    }

                    if (equipe != null && equipe.id < 0)
                    {
                        returnValue.Add(equipe.ToXml());
                    }
                }
            }

            return returnValue;
        }

        /// <summary>
        /// Exceptions are swallowed so that cleanup cannot interrupt shutdown. If stopping the
        /// client throws, the weighing connection is not closed.
        /// </summary>
        void Current_Exit(object sender, ExitEventArgs e)
        {
            try
            {
                if (_connection.Client != null)
                {
                    _connection.Client.Client.Stop();
                }

                if (this.Gestion_Pesee != null)
                {
                    this.Gestion_Pesee.Pesee.Close();
                }
            }
            catch { }

        }
    }

    /// <summary>
    /// The members each weigh-in window must expose so the controller and its callers can drive the
    /// busy indicator, search, the judoka and team grids and the competition, age-category and
    /// event combos.
    /// </summary>
    public interface ICommissaireWindow
    {
        Window MainWindow { get; }
        RadBusyIndicator RadBusyIndicator1 { get; }
        RadGridView GridView1 { get; }
        System.Windows.Controls.TextBox TBNumLicence1 { get; }
        ObservableCollection<KernelImpl.Noyau.Participants.vue_judoka> ItemsSource { get; set; }
        ObservableCollection<Equipe> ItemsSourceEquipe { get; set; }
        RadComboBox ComboCompétition { get; }
        RadComboBox ComboCateAge { get; }
        RadComboBox ComboEpreuve { get; }

        void Rechercher(DialogControleur DC, string text);
        void CommandBinding_Log(object sender, System.Windows.Input.ExecutedRoutedEventArgs e);
        void CommandBinding_StartStopRecherche(object sender, System.Windows.Input.ExecutedRoutedEventArgs e);
        void BindJudoka(IList<KernelImpl.Noyau.Participants.Judoka> judoakas);
    }
}
