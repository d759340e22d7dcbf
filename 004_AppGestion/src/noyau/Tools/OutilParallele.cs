/*
 * Loads or creates a competition database on a BackgroundWorker and opens the matching main
 * window, showing progress on the welcome window's busy indicator. LoadWork receives the welcome
 * window and a ChargementStruct and checks any import file. It then creates or updates the
 * database and replaces the shared DialogControleur.DC with a controller for the competition type.
 * Finally it loads or imports data and shows the window on the UI thread. The welcome window sits
 * in a static field read by every progress and completion handler, which leave the UI untouched
 * while it is null. GetDataWork and GetDataCompleted form a second worker pair that refreshes
 * weight categories from a remote API.
 */
using AppGestion.Controles;
using AppGestion.IHM.Individuel;
using AppGestion.noyau.model;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.Tools
{
    /// <summary>
    /// Input for LoadWork. FileNameMDF is the database file, and its directory becomes the save
    /// directory. FileNameNew is an optional import file, read only when IsNew. CurrentCompetion is
    /// the competition added to a new database.
    /// </summary>
    public class ChargementStruct
    {
        public String FileNameMDF { get; set; }

        public String FileNameNew { get; set; }

        public bool IsNew { get; set; }

        public Competition CurrentCompetion { get; set; }
    }

    public static class OutilsChargement
    {
        /// <summary>
        /// Set by LoadWork and GetDataWork from the worker argument and shared by every handler
        /// below.
        /// </summary>
        static IHM.Acceuil.Accueil _acceuil = null;

        /// <summary>
        /// Determinate progress callback. A call made less than 30 ms after the previous accepted
        /// one is dropped, so the last update of a burst may never show. The percentage uses
        /// integer division before the cast: index 1 of 3 gives 33, not 33.3.
        /// </summary>
        public static void MontreInformations(int index, int maximum, string info1)
        {
            if ((DateTime.Now - _ref).TotalMilliseconds < 30) return;
            _ref = DateTime.Now;
            OutilsTools.ExecOnUiThread(Application.Current, () => {
                    if(_acceuil!=null)
                    {
                        _acceuil.loading.IsIndeterminate = false;
                        _acceuil.loading.IsBusy = true;
                        _acceuil.loading.BusyContent = info1;
                        _acceuil.loading.ProgressValue = (double)(index * 100 / maximum);
                    }}, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Switches the indicator to indeterminate mode with the given text, marshalled to the UI
        /// thread at Background priority.
        /// </summary>
        public static void MontreInformations1(bool isbusy, string info1)
        {
            OutilsTools.ExecOnUiThread(Application.Current, () => {
                if (_acceuil != null)
                {
                    _acceuil.loading.IsIndeterminate = true;
                    _acceuil.loading.IsBusy = true;
                    _acceuil.loading.BusyContent = info1;
                } }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Touches the indicator without UI-thread marshalling. BackgroundWorker raises
        /// RunWorkerCompleted on the context it was started from, so this relies on the worker
        /// being started from the UI thread.
        /// </summary>
        public static void LoadCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            if (_acceuil != null)
                _acceuil.loading.IsBusy = false;
        }

        /// <summary>
        /// Shared throttle timestamp of the last accepted MontreInformations update.
        /// </summary>
        static DateTime _ref = DateTime.Now;

        /// <summary>
        /// DoWork handler. args.Argument must be an object[] with the welcome window at index 0 and
        /// a ChargementStruct at index 1. Any exception not handled inside is logged, and the load
        /// ends without opening a window.
        /// </summary>
        public static void LoadWork(object s, DoWorkEventArgs args)
        {
            try
            {
                MontreInformations1(true, "Chargement...");
                BackgroundWorker worker = s as BackgroundWorker;
                _acceuil = (args.Argument as object[]).ElementAt(0) as IHM.Acceuil.Accueil;
                ChargementStruct cs = (args.Argument as object[]).ElementAt(1) as ChargementStruct;

                FileInfo fileMDF = new FileInfo(cs.FileNameMDF);
                // The save directory keeps a trailing backslash because later paths are built by
                // plain concatenation.
                ConstantFile.DirectorySave = fileMDF.DirectoryName + "\\";

                // For a new competition, the import file is validated before CreerNewMDF runs, so
                // a bad file shows an alert and stops before the database file is created.
                if (cs.IsNew)
                {
                    if (!String.IsNullOrWhiteSpace(cs.FileNameNew))
                    {
                        try
                        {
                            VerifieFormat(cs.FileNameNew);
                        }
                        catch(Exception e)
                        {
                            LogTools.Alert(e.Message, "Attention", "OK");
                            return;
                        }
                    }
                    OutilsDataBase.CreerNewMDF(fileMDF.Name);
                }

                String connecString = Outils.CreerChaineDeConnexion(ConstantFile.DirectorySave + fileMDF.Name);

                // A failed connection test shows its message and stops the load before any data
                // context is created.
                TestConnexion cs1 = new TestConnexion(connecString, 300);
                MontreInformations1(true, "Initialisation base de données...");
                try
                {
                    cs1.Tester();
                }
                catch(Exception e)
                {
                    LogTools.Alert(e.Message, "Attention", "OK");
                    return;
                }
                    
                DialogControleur.DC.CreerDataContext(connecString);
                
                

                // Existing files get a schema update, and the data update runs only when
                // MiseAJourShemaBD returns false. New files instead receive age, weight, grade,
                // timing, committee and league reference data for the competition date.
                if (!cs.IsNew)
                {
                    MontreInformations1(true, "Mise à jour base de données...");
                    if (!OutilsDataBase.MiseAJourShemaBD(connecString))
                        OutilsDataBase.MiseAJourDataBD(connecString, false);
                }

                else
                {
                    OutilsDataBase.CreerCateAge(cs.CurrentCompetion.date, connecString, cs.CurrentCompetion.IsShiai());
                    OutilsDataBase.CreerCatePoids(cs.CurrentCompetion.date, connecString);
                    OutilsDataBase.CreerGrades(cs.CurrentCompetion.date, connecString);
                    OutilsDataBase.CreerGestionTemps(cs.CurrentCompetion.date, connecString);
                    OutilsDataBase.CreerComites(cs.CurrentCompetion.date, connecString);
                    OutilsDataBase.CreerLigues(cs.CurrentCompetion.date, connecString);
                }

                MontreInformations1(true, "Initialisation de l'application...");
                using (JudoEntities DC = new JudoEntities(connecString))
                {



                    #region CATEGORIES DE POIDS

                    System.Xml.Linq.XDocument xdocCPAll = new System.Xml.Linq.XDocument();
                    System.Xml.Linq.XElement xliste = new System.Xml.Linq.XElement("liste");
                    xdocCPAll.Add(xliste);

                    System.Xml.Linq.XElement xcategoriesPoids = new System.Xml.Linq.XElement("categoriesPoids");
                    xliste.Add(xcategoriesPoids);
                    
                    foreach (CategoriePoids cp in DC.CategoriePoids
                        .OrderBy(o => o.categorieAge)
                        .ThenBy(o => o.equipe)
                        .ThenBy(o => o.sexe)
                        .ThenBy(o => o.ordre))
                    {
                        xcategoriesPoids.Add(cp.ToXml());
                    }
                    #endregion

                    CreerNewControleur(cs.IsNew);
                    if (cs.IsNew)
                    {
                        // For a new competition, the export folder named after the first 30
                        // characters of the competition name, as processed by TraiteChaine, is
                        // deleted with its contents.
                        string path = ConstantFile.Export_dir;
                        path += OutilsTools.TraiteChaine(OutilsTools.SubString(DialogControleur.DC.competition.nom, 0, 30)) + "\\";
                        FileAndDirectTools.DeleteDirectory(path);
                    }

                    // Repeated because CreerNewControleur replaced DialogControleur.DC, and the
                    // context created earlier belongs to the previous instance.
                    DialogControleur.DC.CreerDataContext(connecString);

                    Outils.InitDialogControleur1(DC);

                    if (!cs.IsNew)
                    {
                        DialogControleur.DC.ChargeDonnee("");

                       // When updatePointsRGC is set, cumulPointsGRCH is recomputed for every
                       // participant of every phase of every event. The flag is then cleared on
                       // the stored competition, and everything is saved in one SaveChanges call.
                       if(DialogControleur.DC.competition.updatePointsRGC)
                        {
                            foreach (Epreuve epreuve in DC.Epreuve.ToList())
                            {
                                foreach (Phase phase in DC.Phase.Where(o => o.epreuve == epreuve.id).ToList())
                                {
                                    foreach (Participant participant in 
                                        DC.Participant
                                        .Where(o => o.phase == phase.id))
                                    {
                                        int cumulRGCH = Outils.CalculCumulGRCH(phase, participant.judoka);

                                        participant.cumulPointsGRCH = cumulRGCH;
                                    }
                                }
                            }
                            Competition compet = DC.Competition.FirstOrDefault(o => o.id == DialogControleur.DC.competition.id);
                            if (compet != null) compet.updatePointsRGC = false;
                            DC.SaveChanges();
                        }
                    }
                    else
                    {
                        // The competition is saved first. The schema update then runs on the new
                        // file as it does for existing ones, and only then is the optional import
                        // file read.
                        DC.Competition.Add(cs.CurrentCompetion);
                        DC.SaveChanges();

                        if (!OutilsDataBase.MiseAJourShemaBD(connecString))
                           OutilsDataBase.MiseAJourDataBD(connecString, false);
                        //si un fichier d'import est donné
                        if (!String.IsNullOrWhiteSpace(cs.FileNameNew))
                        {


                            LectureFichier(DC, cs.FileNameNew);
                        }
                    }
                    
                    // InitDialogControleur1 runs before the data load or import and
                    // InitDialogControleur2 after it. Both use this context, which is disposed
                    // when the block ends.
                    Outils.InitDialogControleur2(DC);

                    LogTools.HeaderCompetition = DialogControleur.DC.competition.nom;
                    OutilsParams.LogParams();
                }

                // Windows are created on the UI thread. Each branch builds the window for the
                // competition type and queues InitialisationControl and SetPesee at Normal
                // priority, so they run after this action finishes. It then stores the window in
                // DialogControleur and shows it. A type outside the three cases opens no window,
                // yet the welcome window is still closed.
                OutilsTools.ExecOnUiThread(Application.Current, () =>
                {
                    try
                    {
                        DialogControleur.DC.InitWebCam();
                        DialogControleur.DC.Site.MiniSite.StartSite();
                        switch ((CompetitionTypeEnum)DialogControleur.DC.competition.type)
                        {
                            case CompetitionTypeEnum.EQUIPE:
                                AppGestion.IHM.Equipes.EquipeWindow ju1= new IHM.Equipes.EquipeWindow(MontreInformations1);
                                ju1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                                {
                                    ju1.InitialisationControl(MontreInformations);
                                    DialogControleur.DC.SetPesee();
                                });
                                
                                DialogControleur.windows_equipe = ju1;
                                ju1.Show();
                                break;
                            case CompetitionTypeEnum.INDIVIDUEL:
                                AppGestion.IHM.Individuel.IndividuelWindow onjIndiv = new IndividuelWindow(MontreInformations1);
                                onjIndiv.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                                {
                                    onjIndiv.InitialisationControl(MontreInformations);
                                    DialogControleur.DC.SetPesee();
                                });
                                DialogControleur.windows_individuel = onjIndiv;
                                onjIndiv.Show();
                                break;
                            case CompetitionTypeEnum.SHIAI:
                                AppGestion.IHM.Shiai.ShiaiWindow onjIndiv1 = new IHM.Shiai.ShiaiWindow(MontreInformations1);
                                onjIndiv1.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Normal, (System.Threading.ThreadStart)delegate
                                {
                                    onjIndiv1.InitialisationControl(MontreInformations);
                                    DialogControleur.DC.SetPesee();
                                });

                                DialogControleur.windows_shiai = onjIndiv1;
                                onjIndiv1.Show();
                                break;
                        }

                        _acceuil.Close();
                    }
                    catch (Exception e)
                    {
                        LogTools.Log(e, LogTools.Level.ERROR);
                    }
                }, System.Windows.Threading.DispatcherPriority.Normal);

                // The database path is appended to the recent-files list only if that list file
                // already exists. It is never created here.
                string nomFileSave = ConstantFile.RecentFiles;

                if (System.IO.File.Exists(nomFileSave))
                    using (StreamWriter sw = new StreamWriter(nomFileSave, true))
                    {
                        sw.WriteLine(ConstantFile.DirectorySave + fileMDF.Name);
                    }
            }
            catch (Exception e)
            {
                LogTools.Log(e, LogTools.Level.ERROR);
            }
        }

        /// <summary>
        /// When the file is not new, refreshes the competition on the current controller. It then
        /// replaces DialogControleur.DC with a controller for the competition type and hands it the
        /// same Competition object. For a type outside the three cases, the current controller is
        /// kept and still receives setCompetition.
        /// </summary>
        private static void CreerNewControleur(bool isNew)
        {
            CompetitionTypeEnum comp_type = CompetitionTypeEnum.INDIVIDUEL;
            if (!isNew) DialogControleur.DC.updateCompetition();
            comp_type = (CompetitionTypeEnum) DialogControleur.DC.competition.type;
            Competition compet = DialogControleur.DC.competition;
            
            switch (comp_type)
            {
                case CompetitionTypeEnum.EQUIPE:
                    DialogControleur.DC = new Controles.ControleurEquipe();
                    break;

                case CompetitionTypeEnum.INDIVIDUEL:
                    DialogControleur.DC = new Controles.ControleurIndividuel();
                    break;

                case CompetitionTypeEnum.SHIAI:
                    DialogControleur.DC = new Controles.ControleurShiai();
                    break;

            }
            DialogControleur.DC.setCompetition(compet);
        }

        /// <summary>
        /// Chooses the reader by exact file extension. The match is case-sensitive, so ".XML" or
        /// any other extension imports nothing. Only the XML reader receives the current
        /// competition.
        /// </summary>
        private static void LectureFichier(JudoEntities DC,string filename)
        {
            FileInfo fi1 = new FileInfo(filename);
            string ext = fi1.Extension;
            switch (ext)
            {
                case ".xml":
                    LectureFile.LectureXML.LectureEpreuves(filename, DC, DialogControleur.DC.competition, MontreInformations);
                    break;

                case ".xlsx":
                    LectureFile.LectureXLSX.LectureEpreuves(filename, DC,MontreInformations);
                    break;

                case ".csv":
                    LectureFile.LectureCSV.LectureEpreuves(filename, DC, MontreInformations);
                    break;
            }
        }

        /// <summary>
        /// Throws when the import file does not match the expected format. An invalid path is
        /// wrapped in XmlFormatException with the file name. Anything thrown by XDocument.Load or
        /// the readers is not wrapped, and unknown extensions pass without checks.
        /// </summary>
        public static void VerifieFormat(string filename)
        {
            string ext = "";
            try
            {
                FileInfo fi1 = new FileInfo(filename);
                ext = fi1.Extension;
            }
            catch (Exception e)
            {
                throw new global::Tools.CustomException.XmlFormatException("Problème format fichier : " + filename, e);
            }
                switch (ext)
            {
                case ".xml":
                    System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(filename);
                    LectureFile.LectureXML.VerifyFormatCompetition(xdoc);
                    break;

                case ".xlsx":
                    LectureFile.LectureXLSX.VerifyFormatCompetition(filename);
                    break;

                case ".csv":
                    LectureFile.LectureCSV.VerifyFormatCompetition(filename);
                    break;
            }
        }

        /// <summary>
        /// Writes an import template. Any existing file is deleted first, then the embedded
        /// resource chosen by extension (.xlsx or .csv) is copied into a new file of the same name.
        /// </summary>
        public static void CreerMask(string filename)
        {
            FileAndDirectTools.DeleteFile(filename);

            FileInfo fi1 = new FileInfo(filename);
            string ext = fi1.Extension;
            string num_ressource = "";
            switch (ext)
            {
                case ".xlsx":
                    num_ressource = ConstantResource.MaskXLS;
                    break;

                case ".csv":
                    num_ressource = ConstantResource.MaskCSV;
                    break;
            }

            Stream strm = ResourcesTools.GetAssembyResource(num_ressource);
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                byte[] buffer = new byte[(int)strm.Length];
                strm.Read(buffer, 0, (int)strm.Length);
                fs.Write(buffer, 0, buffer.Length);
                strm.Close();
            }
        }

        /// <summary>
        /// Completion handler for GetDataWork, marshalled to the UI thread. On error, the failure
        /// is logged and shown and the update button stays enabled. On success, the button is
        /// disabled and a check icon is shown.
        /// </summary>
        public static void GetDataCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            OutilsTools.ExecOnUiThread(Application.Current, () => {
                if (_acceuil != null)
                {
                    _acceuil.loading.IsBusy = false;
                    if (args.Error != null)
                    {
                        LogTools.Log(args.Error, LogTools.Level.ERROR);
                        _acceuil.txtMaj.Text = "Échec de la mise à jour";
                        return;
                    }
                    _acceuil.btnMaj.IsEnabled = false;
                    _acceuil.txtMaj.Text = "Mise à jour terminée";
                    _acceuil.IconMAJ.Source = GetBitmapImage("pack://application:,,,/Tools;component/data/images/icons/green/valid-32.png");
                }
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        static System.Windows.Media.Imaging.BitmapImage GetBitmapImage(string packUri)
        {
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(packUri, UriKind.Absolute));
        }

        /// <summary>
        /// DoWork handler. args.Argument must be an object[] with the welcome window first. The API
        /// call is waited on synchronously, blocking this worker thread, and an exception it throws
        /// reaches GetDataCompleted through args.Error.
        /// </summary>
        public static void GetDataWork(object s, DoWorkEventArgs args)
        {
            BackgroundWorker worker = s as BackgroundWorker;
            _acceuil = (args.Argument as object[]).ElementAt(0) as IHM.Acceuil.Accueil;

            MontreInformations1(true, "Mise à jour des catégories de poids ...");
            var task = ApiTools.GetListeCategoriesPoidsAsync(NetworkTools.MelnerixApiLogin_Admin, NetworkTools.MelnerixApiPassword_Admin, CompetitionDisciplineEnum.JUDO, true);
            var resul = task.GetAwaiter().GetResult();
        }

    }
}
