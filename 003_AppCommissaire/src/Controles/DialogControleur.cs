/*
 * Keeps the mat station's shared state and drives what its windows show. The controller and the
 * main and spectator windows are held in static fields and used by every method, so CS must be
 * assigned before any display method runs. An import saves the competition XML, lets the user pick
 * a mat up to the highest "tapis" count found, and loads the data on a background worker. When the
 * load completes, the main window matching the competition type is put in place and the fight list
 * is rebuilt. UpdateListCombat reconciles the window's Combats with the server's fights for this
 * mat, puts unrecorded fights in programmation order and moves the running one to the top.
 * Exporter turns the recorded combat and rencontre results into XML, and the exit handler stops
 * the client and three timers.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using Tools.Outils;
using Tools.Enum;
using AppCommissaire.Tools;
using AppCommissaire.IHM.Commissaire;
using AppCommissaire.IHM.Server;
using AppCommissaire.IHM;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using AppCommissaire.noyau.Struct;
using AppCommissaire.noyau;

namespace AppCommissaire.Controles
{
    public class DialogControleur
    {
        #region attributs
        //gestion des composants
        private GestionConnection _connection = null;
        private GestionCombat _gestionCombat = null;
        private GestionSons _gestionSons = null;
        private GestionJudoTV _gestionJudoTV = null;
        /// <summary>
        /// manager is static, so its initializer has already run when this instance initializer
        /// reads its JudoData.
        /// </summary>
        public KernelImpl.JudoData ServerData = manager.m_JudoData;
        public ConstantCouleur couleur1 = ConstantCouleur.ROUGE;
        public ConstantCouleur couleur2 = ConstantCouleur.BLANC;
        // je suis sur un tapis combien
        private int _tapis = 0;
        //gestion mutli ecrans
        private static DialogControleur currentControleur = null;
        /// <summary>
        /// Most methods below use windows_main without checking it for null, so it must be set
        /// before setTapis, RunImport, UpdateListCombat or the MI_ methods run.
        /// </summary>
        private static ICommissaireWindow windows_main = null;
        private static SpectateurWindow windows_spectateur = null;

        /// <summary>
        /// The keys of these dictionaries are what Exporter serializes, and UpdateListCombat uses
        /// their ids to tell which fights are recorded; the bool values are not read in this class.
        /// </summary>
        private IDictionary<Combat, bool> _resultsCombats = new Dictionary<Combat, bool>();
        private IDictionary<Rencontre, bool> _resultsRencontres = new Dictionary<Rencontre, bool>();
        private IList<Feuille> _resultsFeuilles = new List<Feuille>();
        private IList<CompositionCombatStruct> _compositionCombat = new List<CompositionCombatStruct>();

        /// <summary>
        /// A new worker replaces this one on every RunImport call.
        /// </summary>
        private BackgroundWorker import_Worker;

        //gestion manager
        private static KernelManager.Manager manager = KernelManager.Manager.manager;
        #endregion
        #region getter/setter

        public static DialogControleur DC
        {
            get
            {
                return currentControleur;
            }
            set
            {
                currentControleur = value;
            }
        }

        public static KernelManager.Manager Manager
        {
            get
            {
                return manager;
            }
        }
        public static ICommissaireWindow CS
        {
            get
            {
                return windows_main;
            }
            set
            {
                windows_main = value;
            }
        }

        public static SpectateurWindow SPECT
        {
            get
            {
                return windows_spectateur;
            }
            set
            {
                windows_spectateur = value;
            }
        }

        public GestionConnection Connection
        {
            get
            {
                return _connection;
            }
        }
        public GestionCombat GestionCombat
        {
            get
            {
                return _gestionCombat;
            }
        }
        public GestionSons GestionSons
        {
            get
            {
                return _gestionSons;
            }
        }

        public GestionJudoTV GestionJudoTV
        {
            get
            {
                return _gestionJudoTV;
            }
            set
            {
                _gestionJudoTV = value;
            }
        }

        public Int32 Tapis
        {
            get
            {
                return _tapis;
            }
            // Every assignment saves the mat and refreshes the gong and label through setTapis,
            // even when the value does not change.
            set
            {
                _tapis = value;
                setTapis();
            }
        }

        public IDictionary<Combat, bool> ResultsCombats
        {
            get
            {
                return _resultsCombats;
            }
        }
        public IDictionary<Rencontre, bool> ResultsRencontres
        {
            get
            {
                return _resultsRencontres;
            }
        }
        public IList<Feuille> ResultsFeuilles
        {
            get
            {
                return _resultsFeuilles;
            }
        }

        public IList<CompositionCombatStruct> CompositionCombat
        {
            get
            {
                return _compositionCombat;
            }
        }
        #endregion
        #region variable utiles
        //gestion de la reconnexion
        public Boolean reconnexion = false;
        //pour eviter de flooder notification
        private DateTime _ref = DateTime.Now;
        #endregion
        /// <summary>
        /// The log header and data directories are set up at once, but the helper objects are
        /// created only inside the ExecOnUiThread callback, so the getters return null until that
        /// callback has run.
        /// </summary>
        public DialogControleur()
        {
            LogTools.HeaderType = "PC CS";
            FileAndDirectTools.InitDataDirectories();
            OutilsTools.ExecOnUiThread(App.Current, () =>
            {
                try
                {
                    //creation de la connection
                    _connection = new GestionConnection();
                    _gestionCombat = new GestionCombat();
                    _gestionSons = new GestionSons();
                    _gestionJudoTV = new GestionJudoTV();


                    // The exit handler is subscribed only if all four helpers were built; if one
                    // constructor throws, the exception is logged and swallowed, and the remaining
                    // fields stay null.
                    App.Current.Exit += Current_Exit;
                }
                catch (Exception e1)
                {
                    LogTools.Log(e1, LogTools.Level.ERROR);
                }
               
            }, DispatcherPriority.Background);
        }

        /// <summary>
        /// A null competition gives false here, as it does in the ProLeague and Shiai checks.
        /// </summary>
        public Boolean IsCompetitionEquipe()
        {
            return ServerData.competition != null && ServerData.competition.type == (Int32)CompetitionTypeEnum.TEAM;
        }

        public Boolean IsCompetitionProLeague()
        {
            return ServerData.competition != null && ServerData.competition.IsProLeague();
        }

        public Boolean IsCompetitionShiai()
        {
            return ServerData.competition != null && ServerData.competition.type == (Int32)CompetitionTypeEnum.SHIAI;
        }

        private void setTapis()
        {
            LogTools.HeaderType = "PC CS Tapis " + _tapis;

            // Builds a STOCKCOMMAND document, puts a <tapis> element under serverjudo/valeur and
            // saves it to FileTapis, so the chosen mat is stored on disk.
            XDocument xdoc = JudoClient.Communication.Common.CreateDocument(ServerCommandEnum.STOCKCOMMAND);
            XElement element = new XElement("tapis", _tapis);
            xdoc.Element("serverjudo").Element("valeur").Add(element);
            FileTools.SaveFile(xdoc.Element("serverjudo"), ConstantFile.FileTapis);
            // appeler la fonction à l'instant t
            OutilsTools.ExecOnUiThread(App.Current, () =>
            {
                // Wraps the mat number onto gong indexes 1 to 9: mat 9 gives 8 % 9 + 1 = 9, and
                // mat 10 gives 9 % 9 + 1 = 1. Mat 0 gives -1 % 9 + 1 = 0, because C# keeps the
                // dividend's sign.
                _gestionSons.SetUriGong((_tapis - 1) % 9 + 1);
                windows_main.TextBlockTapis.Text = "T." + _tapis;
            }, DispatcherPriority.Background);
        }


        public void Importer(XElement element)
        {
            // The previous full save is deleted before the new element is written under the same
            // name.
            FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCSAll + ConstantFile.ExtensionXML);
            FileTools.SaveFile(element, ConstantFile.FileCSAll);
            #region recuperation nb tapis
            // Keeps the largest "tapis" attribute over all competition elements, reading 0 when
            // the attribute is missing; competitions with 2 and 4 mats give 4.
            Int32 tapis = 0;
            IEnumerable<XElement> elAdmin = element.Descendants("competition");
            foreach (XElement el in elAdmin)
            {
                Int32 k = XMLTools.LectureInt(el.Attribute("tapis"), 0);
                if (k > tapis)
                {
                    tapis = k;
                }
            }
            #endregion
            OutilsTools.ExecOnUiThread(App.Current, () =>
            {
                ChoixTapis op = new ChoixTapis();
                op.nbTapis = tapis;
                // ShowDialog blocks until the mat picker closes, so the import only starts after
                // the user has chosen.
                op.ShowDialog();
                // The element is wrapped in an object array that reaches FileTools.import_DoWork
                // as the worker's argument.
                RunImport(FileTools.import_DoWork, new Object[] { element });
            }, DispatcherPriority.Normal);
        }

        /// <summary>
        /// Shows the indeterminate busy indicator, then runs the given DoWork handler on a fresh
        /// BackgroundWorker whose completion goes to import_RunWorkerCompleted.
        /// </summary>
        public void RunImport(DoWorkEventHandler import_function,Object args)
        {
            DC.MI_In(true, "Chargement du fichier ...");
            import_Worker = new BackgroundWorker();

            import_Worker.DoWork += import_function;
            import_Worker.RunWorkerCompleted += import_RunWorkerCompleted;
            import_Worker.WorkerReportsProgress = false;
            import_Worker.WorkerSupportsCancellation = true;
            import_Worker.RunWorkerAsync(args);
        }

        /// <summary>
        /// Fonction qui sera appelé a la fin du thread creer precedement
        /// </summary>
        /// <param name="sender">par default</param>
        /// <param name="args">par default</param>
        private void import_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs args)
        {
            // Hides the same busy message that RunImport showed.
            DC.MI_In(false, "Chargement du fichier ...");
            // la on choisie la vue correcte
            switch (currentControleur.ServerData.competition.type)
            {
                // TEAM uses EquipeWindow, while INDIVIDUAL and SHIAI share IndividuelleWindow; a
                // new window is built only when the current one is of the other kind, and any
                // other type keeps the current window.
                case (Int32)CompetitionTypeEnum.TEAM:
                    if (!(windows_main is EquipeWindow))
                    {
                        EquipeWindow w2 = new EquipeWindow();
                        noyau.Outils.InitDialogControleur(w2);
                    }
                    break;
                case (Int32)CompetitionTypeEnum.INDIVIDUAL:
                case (Int32)CompetitionTypeEnum.SHIAI:
                    if (!(windows_main is IndividuelleWindow))
                    {
                        IndividuelleWindow w1 = new IndividuelleWindow();
                        noyau.Outils.InitDialogControleur(w1);
                    }
                    break;
            }
            // Colours and kinzas are refreshed on whichever main window is current after the
            // switch, and the spectator window's colours are refreshed as well.
            windows_main.SetCouleurs();
            windows_main.InitKinzas();
            SPECT.SetCouleurs();

            // on regénère la page
            UpdateListCombat();

            // Marks that at least one import has completed.
            reconnexion = true;
        }

      

        /// <summary>
        /// Pour l'affichage graphique on met a jour la liste des combats présent dans le tapis
        /// </summary>
        public void UpdateListRencontre()
        {
            // Adds rencontres that have no winner, have both judokas and are not yet linked to a
            // combat, in programmation order; it only adds entries to the view and never removes
            // any.
            foreach (Rencontre r in currentControleur.ServerData.Deroulement.Rencontres.Where(o  => !o.vainqueur.HasValue && o.judoka1.HasValue && o.judoka2.HasValue && !o.combat.HasValue).OrderBy(o => o.programmation))
            {
                windows_main.Rencontres.Add(r);
            }
        }
        /// <summary>
        /// Pour l'affichage graphique on met a jour la liste des combats présent dans le tapis
        /// </summary>
        public void UpdateListCombat()
        {
            Int32 index = 0;
            IList<Combat> selectedCombats = null;
            Combat currentCombat;
            // The server's fights for this mat are copied into a list under the collection's
            // SyncRoot lock, so the passes below work on a snapshot.
            using (TimedLock.Lock((ServerData.Deroulement.Combats as ICollection).SyncRoot))
            {
                // When afficheCSA is 1 or 3, unfinished fights are listed even if a participant is
                // still unknown; any other value also requires both participants.
                if (ServerData.competition.afficheCSA == 1 || ServerData.competition.afficheCSA == 3)
                {
                    selectedCombats = ServerData.Deroulement.Combats.Where(o => o.tapis == _tapis && !o.vainqueur.HasValue ).ToList();
                }
                else
                {
                    selectedCombats = ServerData.Deroulement.Combats.Where(o => o.tapis == _tapis && (!o.vainqueur.HasValue && o.participant1.HasValue && o.participant2.HasValue)).ToList();
                }
            }

            // on verifie s'il n'y a pas de combat dans la vue en trop
            foreach(Combat combat in windows_main.Combats.OrderBy(o =>o.programmation).ToList())
            {
                Combat id = selectedCombats.FirstOrDefault(o => o.id == combat.id);
                if (id == null || id.participant1 != combat.participant1 || id.participant2 != combat.participant2 || id.vainqueur!= combat.vainqueur)
                {
                    windows_main.Combats.Remove(combat);
                }
            }
           // on verifie s'il n'y a pas de combat en trop dans le serveur
           foreach(Combat combat in selectedCombats.OrderBy(o => o.programmation).ToList())
           {
               Combat currentCombat1 = windows_main.Combats.FirstOrDefault(o => o.id == combat.id);
               if(currentCombat1 == null)
               {
                    windows_main.Combats.Add(combat);
               }
           }

            currentCombat = _gestionCombat.CurrentCombat;

            // Third pass: fights not yet in _resultsCombats are moved to positions 0, 1, 2 and so
            // on in programmation order, while recorded fights are skipped without taking an
            // index. With A recorded (prog 1), B (prog 2) and C (prog 3), B goes to 0 and C to 1,
            // leaving A after them.
            using (TimedLock.Lock((_resultsCombats as ICollection).SyncRoot))
            {
                foreach (Combat combat in selectedCombats.OrderBy(o => o.programmation).ToList())
                {
                    if (_resultsCombats.Keys.FirstOrDefault(o => o.id == combat.id) != null)
                    {
                    }
                    else
                    {
                        // on verifie si le combat n'est pas le premier combat en cours
                        
                        Combat combat1 =windows_main.Combats.FirstOrDefault(o => o.id == combat.id);
                        if (combat1 == null)
                        {
                            continue;
                        }
                        Int32 aff = windows_main.Combats.IndexOf(combat1);
                        if (index != aff)
                        {
                            windows_main.Combats.Move(aff, index);
                        }
                        index++;
                        
                    }
                }

                //On déplace le(s) combat(s) en cours en premier
                Combat combatInterne = _gestionCombat.CanDeleteCombat();
                if(combatInterne != null)
                {
                    Combat currentCombat1 = windows_main.Combats.FirstOrDefault(o => o.id == combatInterne.id);
                    Int32 aff = windows_main.Combats.IndexOf(currentCombat1);
                    if (aff != 0)
                    {
                        windows_main.Combats.Move(aff, 0);
                    }
                }
            }

            // The list is sent to the TV only when the view holds fights; team competitions send
            // rencontres instead of combats.
            if(windows_main.Combats.Count > 0) //On envoie seulement les rencontres ou les combats s'il y'a des combats a gérer
            {
                if (!DC.IsCompetitionEquipe())
                {
                    DC.GestionJudoTV.EnvoieListCombats();
                }
                else
                {
                    DC.GestionJudoTV.EnvoieListRencontresEquipe();
                }
            }                        

            // An empty view shows the waiting message and hides the fight grid; otherwise the
            // message is cleared and the grid is shown.
            if (windows_main.Combats.Count == 0)
            {
                DC.MI_In(true, "Attente de nouveaux combats ...");
                windows_main.GridCombat.Visibility = Visibility.Hidden;
            }
            else
            {
                DC.MI_In(false, "Attente de nouveaux combats ...");

                windows_main.GridCombat.Visibility = Visibility.Visible;
            }
            windows_main.UpdateAffichageCombats();
        }
        


        /// <summary>
        /// Recorded combats are serialized with ServerData while the Feuilles and results locks are
        /// held, and the rencontres are appended after them without a lock.
        /// </summary>
        public IList<XElement> Exporter()
        {
            IList<XElement> feuilles = new List<XElement>();
            using (TimedLock.Lock((ServerData.Deroulement.Feuilles as ICollection).SyncRoot))
            {
                using (TimedLock.Lock((_resultsCombats as ICollection).SyncRoot))
                {
                    foreach (Combat c in _resultsCombats.Keys)
                    {
                        feuilles.Add(c.ToXml(this.ServerData));
                    }
                }
            }
            foreach (Rencontre r in this._resultsRencontres.Keys)
            {
                feuilles.Add(r.ToXml());
            }
            return feuilles;
        }

        #region methodes affichage

        /// <summary>
        /// Le bandeau d'information, controle du materiel informatique
        /// </summary>
        /// <param name="index"></param>
        /// <param name="maximum"></param>
        /// <param name="info1"></param>
        public void MI_Dert(Int32 index, Int32 maximum,string info1)
        {
            // Updates arriving less than 30 ms after the last one are dropped, unless index equals
            // maximum, so the final call always gets through and hides the indicator.
            if (((DateTime.Now - _ref).TotalMilliseconds < 30) && index != maximum)
            {
                return;
            }
            _ref = DateTime.Now;
            OutilsTools.ExecOnUiThread(App.Current, () =>
            {
                if (index != maximum)
                {
                    global::Telerik.Windows.Controls.StyleManager.SetTheme(windows_main.RadBusyIndicator1, new global::Telerik.Windows.Controls.Expression_DarkTheme());
                    windows_main.RadBusyIndicator1.IsIndeterminate = false;
                    windows_main.RadBusyIndicator1.IsBusy = true;
                    windows_main.RadBusyIndicator1.BusyContent = info1;
                    // Uses integer percent: index 3 of 12 gives 300 / 12 = 25. When maximum is 0,
                    // only index 0 reaches this block, and it takes the hide branch without
                    // dividing.
                    windows_main.RadBusyIndicator1.ProgressValue = (index*100)/maximum;
                }
                else
                {
                    windows_main.RadBusyIndicator1.IsBusy = false;
                }
            }, DispatcherPriority.Background);
            App.DoEvents();
        }

        public void MI_In(Boolean IsBysy, string info1)
        {
            OutilsTools.ExecOnUiThread(App.Current, () =>
            {
                // Switches to the indeterminate theme, so the same text can be passed to show and
                // later hide the indicator.
                global::Telerik.Windows.Controls.StyleManager.SetTheme(windows_main.RadBusyIndicator1, new global::Telerik.Windows.Controls.Windows8Theme());
                windows_main.RadBusyIndicator1.IsIndeterminate = true;
                windows_main.RadBusyIndicator1.IsBusy = IsBysy;
                windows_main.RadBusyIndicator1.BusyContent = info1;
            }, DispatcherPriority.Background);
            App.DoEvents();
        }
        #endregion

        private void Current_Exit(object sender ,ExitEventArgs e)
        {
            try
            {
                // Stops the client if one exists, then timers 0, 1 and 2. Any exception is
                // swallowed so that the application can still exit.
                if (_connection.Client != null)
                {
                    _connection.Client.Client.Stop();
                }
                _gestionCombat.GestionTemps.StopTimer(0, false, true);
                _gestionCombat.GestionTemps.StopTimer(1, false, true);
                _gestionCombat.GestionTemps.StopTimer(2, false, true);
                
            }
            catch { }
        }
    }
}
