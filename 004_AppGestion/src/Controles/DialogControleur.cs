/*
 * Holds one shared controller, reached through the static DC property, together with the lists of
 * judokas, events, teams, clubs and reference data that the windows read. Concrete subclasses
 * supply the abstract hooks. Setting GestionClients wires the server's weigh-in registration and
 * result-update events to those hooks, and the first read of Scanner wires scan completion. The
 * constructor prepares the data directories and registers an exit handler that closes the
 * weigh-in, the mini site, the scanner and the server. After InitTimer, a timer periodically
 * gathers the exported site files and uploads them by FTP or FTPS. The upload methods only run
 * once ChargeDonnee, updateCompetition or setCompetition has filled
 * ExportTools.default_competition.
 */
using AppGestion.IHM.Individuel;
using AppGestion.IHM.Shiai;
using AppGestion.noyau;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using AppGestion.Server.Communication;
using Tools.Outils;
using log4net;
using SannerBarcode;
using SannerBarcode.Tools;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using Tools.Enum;
using System.IO.Ports;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading.Tasks;
using System.Timers;
using Tools.Export;
using System.Windows.Threading;
using System.Windows;
using Tools.Struct;
using System.Xml;

namespace AppGestion.Controles
{
    public abstract class DialogControleur 
    {
        protected static DialogControleur currentControleur;

        /// <summary>
        /// InitParams, ChargeDonnee and updateCompetition read the connection string, site and
        /// JudoTV manager through this static property rather than through this. An instance must
        /// therefore be assigned here before they run.
        /// </summary>
        public static DialogControleur DC {
            get { return currentControleur; }
            set { currentControleur = value; }
        }

        private Competition _competition = new Competition();
        public Competition competition { get { return _competition; } }
        public String chemin_fichier = "";
        protected String _chaineConnexion = "";
        protected GestionClients _gestionClients = null;
        public static IndividuelWindow  windows_individuel = null;
        public static ShiaiWindow windows_shiai = null;
        public static AppGestion.IHM.Equipes.EquipeWindow windows_equipe = null;
        protected PeseeTools _pesee = new PeseeTools(null);
        protected XmlDocument _xmlJudokas = null;
        protected GestionSite _site = null;
        protected GestionExport _export = null;
        protected GestionDeroulement _deroulement = null;
        protected GestionJudoTV _judoTV = null;
        protected Scanner _scanner = null;
        public IList<vue_judoka> vjudokas = new List<vue_judoka>();
        public IDictionary<int, IList<vue_judoka>> vjudokas_epreuve = new Dictionary<int, IList<vue_judoka>>();
        public virtual IList<vue_epreuve> vepreuves { get; set; }
        public IList<vue_epreuve_equipe> vepreuves_equipe = new List<vue_epreuve_equipe>();
        public ObservableCollection<Equipe> equipes = new ObservableCollection<Equipe>();
        public IList<Club> Clubs = new List<Club>();
        public IList<Comite> Comites = new List<Comite>();
        public IList<Secteur> Secteurs = new List<Secteur>();
        public IList<Ligue> Ligues = new List<Ligue>();
        public IList<Pays> Pays = new List<Pays>();
        public Pays DefaultPays {
            get {
                // Returns the first country whose abr3 or AbrF equals "FRA". It returns null when
                // Pays is empty or has no such entry.
                return Pays.FirstOrDefault(o => o.abr3 == "FRA" || o.AbrF == "FRA");
            }
        }
        public IList<Ceintures> Grades = new List<Ceintures>();
        public IList<GestionTemps> GestionTemps = new List<GestionTemps>();
        public IList<CategorieAge> cateAges = new List<CategorieAge>();
        public IList<CategoriePoids> catePoids = new List<CategoriePoids>();
        
        public GestionClients GestionClients {
            get { return _gestionClients; }
            // The value must not be null, because Server is read with no check. When Server is
            // null, the value is stored but no event handlers are attached.
            set {
                _gestionClients = value;
                
                if (_gestionClients.Server != null)
                {
                    _gestionClients.Server.TraitementPesee.OnInscription += new Server.Communication.TraitementPesee.OnInscriptionHandler(server_OnInscription);
                    _gestionClients.Server.TraitementCS.OnResultUpdate +=  new Server.Communication.TraitementCS.OnResultUpdateHandler(server_OnCombatTermine);
                }
            }
        }
        //Pesee
        public PeseeTools Pesee {
            get { return _pesee; }
            set {
                _pesee = value;
                // The field is stored before the call, so the subclass's SetPesee sees the new
                // PeseeTools.
                SetPesee();
            }
        }
        
        //list judoka
	    public XmlDocument ListJudoka {
            get { return _xmlJudokas; }
            set { 
                _xmlJudokas = value;
            }
        }
        //Scanner
        public Scanner Scanner {
            get
            {
                // The scanner is created lazily on first access, and its ScanCompleted handler is
                // attached only at that creation. Later reads reuse the same instance.
                if (_scanner == null)
                {
                    _scanner = new Scanner();
                    _scanner.ScanCompleted += new Scanner.ScanCompletedEventHandler(Scan_ScanCompleted);                    
                }
               
                return _scanner;
            }

        }
        //Site
        public GestionSite Site {
            get { return _site; }
            set { _site = value; }
        }
        
        //Exportation
        public GestionExport GestionExportation {
            get { return _export; }
            set { _export = value; }
        }
        
        //Deroulement
        public GestionDeroulement GestionDeroulement {
            get { return _deroulement; }
            set { _deroulement = value; }
        }
        
        //JudoTV
        public GestionJudoTV GestionJudoTV {
            get { return _judoTV; }
            set { _judoTV = value; }
        }

        //ChaineConnexion
        public String ChaineConnexion {
            get { return _chaineConnexion; }
            set { _chaineConnexion = value; }
        }

        /// <summary>
        /// Scan_ScanCompleted, server_OnInscription and server_OnCombatTermine are attached as
        /// event handlers by the Scanner and GestionClients properties. SetPesee runs from the
        /// Pesee setter.
        /// </summary>
        public abstract void Scan_ScanCompleted(object sender, ScanCompletedRoutedEventArgs e);
        public abstract void SetPesee();
        public abstract void server_OnInscription(object sender, Judoka judoka);
        public abstract void Remove_Judoka(ICollection<vue_judoka> judokas, System.Windows.Controls.UserControl c);
        public abstract void Remove_Equipe(ICollection<Equipe> equipes, System.Windows.Controls.UserControl c);
        public abstract void Update_Judoka(ICollection<Judoka> judokas, System.Windows.Controls.UserControl c);
        public abstract void Update_Equipe(ICollection<Equipe> equipes, System.Windows.Controls.UserControl c);
        public abstract void Delete_Epreuve(vue_epreuve epreuve, JudoEntities DC);
        public abstract void Update_EditEpreuve(vue_epreuve epreuve, JudoEntities DC);
        public abstract void Update_Epreuve(vue_epreuve epreuve, Phase phase);
        public abstract void Update_Epreuve(JudoEntities DC);
        public abstract void UpdatePhase(Phase phase1, JudoEntities DC);
        public abstract void UpdateClassement(Phase phase1, JudoEntities DC);
        public abstract void server_OnCombatTermine(Object sender, IList<Combat> combat);
        public abstract void Update_Combat(IList<Combat> combat, JudoEntities DC, Boolean updatePoule);
        public abstract void Update_Deroulement();
        public abstract void Update_Deroulement(Combat combat, JudoEntities DC);
        public abstract void MI_Dert(int index, int maximum, string info1);
        public abstract void MI_In(Boolean isBusy, string info1);
        public DialogControleur()
        {
            FileAndDirectTools.InitDataDirectories();
            LogTools.HeaderType = "PC SERVER ";

            // Current_Exit is subscribed to Application.Exit through the UI dispatcher. This
            // requires Application.Current to exist when the controller is built.
            OutilsTools.ExecOnUiThread(Application.Current, new Action(() => { Application.Current.Exit += new ExitEventHandler(Current_Exit); }), DispatcherPriority.Background);

            // The timer is created but not started. InitTimer sets its interval and handler and
            // starts it, and StopTimer halts it.
            _timer = new Timer();
        }

        void Current_Exit(object sender, ExitEventArgs e)
        {
            // A single try wraps every step, so an exception in one step skips the steps after it,
            // and the exception is discarded.
            try
            {
                if (_pesee != null)
                {

                    _pesee.Close();
                }

                if (_site != null)
                {

                    _site.MiniSite.StopSite();
                }

                if (_scanner != null)
                {

                    _scanner.Stop();
                }

                if (_gestionClients != null && _gestionClients.Server != null)
                {
                    _gestionClients.Server.Stop();
                }
            }
            catch { }
        }

        public System.Globalization.CultureInfo culture = System.Globalization.CultureInfo.InvariantCulture;
        protected MiniSite _siteDistant = new MiniSite();
        protected System.Windows.Forms.Timer _timerRefresh = null;
        protected String _urlFtp = "";
        protected String _logFtp = "";
        protected String _passFtp = "";
        private System.Timers.Timer _timer = null;

        public void uploadFichiers()
        {
            try
            {
                string dirCommon = Tools.Export.ExportTools.getDirectory(true);
                // Removing "/common" gives the site root that holds the per-event folders. For
                // example, "X/common" becomes "X", and the js and style folders are read below as
                // "X/js" and "X/style".
                string dir = dirCommon.Replace("/common", "");

                var _listeFichiers = new List<string>();
                IList<vue_epreuve> epreuves = vepreuves;
                foreach (var uneEpreuve in epreuves)
                {
                    // Each event has a folder named TraiteChaine(id + "_" + nom). For id 3 and nom
                    // "Minimes", that is TraiteChaine("3_Minimes"). Only folders that exist
                    // contribute files.
                    if (System.IO.Directory.Exists(dir + "/" + Tools.Outils.OutilsTools.TraiteChaine(uneEpreuve.id.ToString() + "_" + uneEpreuve.nom)))
                    {
                        var filesEpreuves = System.IO.Directory.EnumerateFiles(dir + "/" + Tools.Outils.OutilsTools.TraiteChaine(uneEpreuve.id.ToString() + "_" + uneEpreuve.nom));
                        foreach (string f in filesEpreuves)
                        {
                            // Backslashes are turned into slashes so that UploadFTPFile2 can map
                            // the local path onto the FTP URL by plain string replacement.
                            _listeFichiers.Add(f.Replace("\\", "/"));
                        }
                    }
                }

                // The common, js and style folders are enumerated without an existence check. If
                // one is missing, the exception is caught below and nothing is uploaded in that
                // pass.
                var files = System.IO.Directory.EnumerateFiles(dirCommon);
                foreach (string f in files)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }
                var files2 = System.IO.Directory.EnumerateFiles(dirCommon.Replace("/common", "/js"));
                foreach (string f in files2)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }
                var files3 = System.IO.Directory.EnumerateFiles(dirCommon.Replace("/common", "/style"));
                foreach (string f in files3)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }


                string urlFtp = "";
                string logFtp = "";
                string passFtp = "";
                if (urlFtp.ToLower().Contains("ejudo"))
                {
                    urlFtp = NetworkTools.FTP_EJUDO_SUIVI_URL;
                    logFtp = NetworkTools.FTP_EJUDO_SUIVI_LOG;
                    passFtp = NetworkTools.FTP_EJUDO_SUIVI_PASS;
                }
                else
                {
                    urlFtp = _urlFtp;
                    logFtp = _logFtp;
                    passFtp = _passFtp;

                }
                foreach (string fullname in _listeFichiers)
                {
                    // Files are sent one after another. Each call catches its own errors, so a
                    // failed file does not stop the rest.
                    UploadFTPFile2(fullname, urlFtp, logFtp, passFtp);
                }
            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        public void UploadFTPFile2(string fullname, string urlFtp, string logFtp, string passFtp)
        {
            // Nothing is uploaded until a competition has set default_competition, which is also
            // the name of the remote folder created below.
            if (String.IsNullOrWhiteSpace(Tools.Export.ExportTools.default_competition))
            {
                return;
            }
            try
            {

                byte[] file = null;
                // A file that cannot be read is skipped. The next pass tries it again.
                file = FTPTools.GetByteFile(fullname);
                if (file == null)
                {
                    return;
                }

                // The local export root prefix is replaced by the FTP URL. For example,
                // "<ExportSite_dir>/comp/common/a.css" becomes "<urlFtp>/comp/common/a.css", which
                // gives filename "a.css" and dir "<urlFtp>/comp/common/".
                string uri = fullname.Replace(ConstantFile.ExportSite_dir, urlFtp).Replace("\\", "/");
                string[] t = uri.Split(new[] { '/' });
                string filename = t.Last();
                string dir = uri.Replace(filename, "");
                // The competition folder is created before the file's own folder. Neither result
                // is checked, so the upload is still attempted when folder creation fails.
                if (!FTPTools.CreateDir((urlFtp + Tools.Export.ExportTools.default_competition + "/"), logFtp, passFtp))
                {
                    // manque de connection internet !
                }
                if (!FTPTools.CreateDir(dir, logFtp, passFtp))
                {
                    // manque de connection internet !
                }

                FTPTools.UploadFile(file, uri, logFtp, passFtp);
            }
            catch (Exception e) { Console.WriteLine(e); }
        }

        public async Task uploadFichiersAsync()
        {
            try
            {
                // Unlike uploadFichiers, this method first sets default_competition from the
                // current competition's remoteId, so the check in UploadSFTPFileAsync passes once
                // a remoteId exists.
                Tools.Export.ExportTools.default_competition = _competition.remoteId;
                string directoryCommon = Tools.Export.ExportTools.getDirectory(true);
                string directory = directoryCommon.Replace("/common", "");

                var _listeFichiers = new List<string>();
                IList<vue_epreuve> epreuves = vepreuves;
                foreach (var uneEpreuve in epreuves)
                {
                    if (System.IO.Directory.Exists(directory + "/" + Tools.Outils.OutilsTools.TraiteChaine(uneEpreuve.id.ToString() + "_" + uneEpreuve.nom)))
                    {
                        var filesEpreuves = System.IO.Directory.EnumerateFiles(directory + "/" + Tools.Outils.OutilsTools.TraiteChaine(uneEpreuve.id.ToString() + "_" + uneEpreuve.nom));
                        foreach (string f in filesEpreuves)
                        {
                            _listeFichiers.Add(f.Replace("\\", "/"));
                        }
                    }
                }

                var filesCommon = System.IO.Directory.EnumerateFiles(directoryCommon);
                foreach (string f in filesCommon)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }
                var filesJs = System.IO.Directory.EnumerateFiles(directoryCommon.Replace("/common", "/js"));
                foreach (string f in filesJs)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }
                var filesStyle = System.IO.Directory.EnumerateFiles(directoryCommon.Replace("/common", "/style"));
                foreach (string f in filesStyle)
                {
                    _listeFichiers.Add(f.Replace("\\", "/"));
                }


                string urlFtp = "";
                string logFtp = "";
                string passFtp = "";
                if (urlFtp.ToLower().Contains("ejudo"))
                {
                    urlFtp = NetworkTools.FTP_EJUDO_SUIVI_URL;
                    logFtp = NetworkTools.FTP_EJUDO_SUIVI_LOG;
                    passFtp = NetworkTools.FTP_EJUDO_SUIVI_PASS;
                }
                else
                {
                    urlFtp = _urlFtp;
                    logFtp = _logFtp;
                    passFtp = _passFtp;

                }
                // One FTPS connection is opened for the whole batch and disposed when the using
                // block ends, including when an upload throws.
                using (FTPSTools fTPSTools = new FTPSTools(_urlFtp, _logFtp, _passFtp))
                {
                    await fTPSTools.ConnectAsync();
                    foreach (string fullname in _listeFichiers)
                    {
                        // Each upload is awaited in turn, so only one transfer uses the shared
                        // connection at a time.
                        await UploadSFTPFileAsync(fullname, _urlFtp, _logFtp, _passFtp, fTPSTools);
                    }
                }
            }
            catch (Exception e) { Console.WriteLine(e); }
        }
        public async Task UploadSFTPFileAsync(string fullname, string urlFtp, string logFtp, string passFtp, FTPSTools fTPSTools)
        {
            if (String.IsNullOrWhiteSpace(Tools.Export.ExportTools.default_competition))
            {
                return;
            }
            try
            {
                string fileNameWithExtension = Path.GetFileName(fullname);
                // A slash is added after the URL when it replaces the export root. The resulting
                // directory is then mapped from the data host to the server root below.
                string uri = fullname.Replace(ConstantFile.ExportSite_dir, urlFtp + "/").Replace("\\", "/");
                string[] t = uri.Split(new[] { '/' });
                string filename = t.Last();
                string dir = uri.Replace(filename, "");

                string source_path = fullname;
                // For dir "<FTPS_REAL_TIME_DATA_HOST>/comp/common/" and file "a.css", the
                // destination is "<FTPS_ROOT_DIR>/comp/common/a.css". The source is the local file
                // path unchanged.
                string dest_path = dir.Replace(NetworkTools.FTPS_REAL_TIME_DATA_HOST, NetworkTools.FTPS_ROOT_DIR) + fileNameWithExtension;
                await fTPSTools.UploadFile(source_path, dest_path);
            }
            catch (Exception e) { Console.WriteLine(e); }
        }


        public void InitTimer(int timerValue, String urlFtp, String logFtp, String passFtp)
        {
            // The interval is floored at 10000 ms. For example, 5000 becomes 10000 and 10000 stays
            // 10000, so uploads run at most every ten seconds.
            if (timerValue <= 10000)
                timerValue = 10000;
            // The credentials are kept in fields because the upload methods read them on every
            // tick, not from parameters.
            _urlFtp = urlFtp;
            _logFtp = logFtp;
            _passFtp = passFtp;
            _timer.Interval = timerValue;
            _timer.Elapsed += new ElapsedEventHandler(timerTick);
            // AutoReset makes the timer fire repeatedly until StopTimer is called.
            _timer.AutoReset = true;
            _timer.Enabled = true;
            _timer.Start();
        }

        public void StopTimer()
        {
            if (_timer != null)
                _timer.Stop();
        }

        async private void timerTick(object source, ElapsedEventArgs e)
        {
            // NetworkTools.FTPS_USED is read on every tick, so changing it switches between the
            // FTPS and FTP paths without restarting the timer.
            if (NetworkTools.FTPS_USED)
            {
                await uploadFichiersAsync();
            }
            else
            {
                uploadFichiers();
            }

        }
        protected String _lastResultScan = null;
        public String LastResultScan {
            get { return _lastResultScan; }
            set { _lastResultScan = value; }
        }

        public object Epreuve_Equipe { get; internal set; }

        public void InitWebCam()
        {
            try
            {
                // The webcam temp folder is deleted and then recreated, so it starts empty. A
                // creation failure is only traced, and a deletion failure is logged.
                FileAndDirectTools.DeleteDirectory(ConstantFile.Webcam_tmp_dir);
                try
                {
                    FileAndDirectTools.CreateDirectorie(ConstantFile.Webcam_tmp_dir);
                }
                catch (Exception e)
                {
                    LogTools.Trace(e);
                }
            }
            catch (Exception e)
            {
                LogTools.Log(e);
            }

        }

        public void InitListeJudoka()
        {
            try
            {
                // ListJudoka is null when the extra judokas file is absent. If Load throws, the
                // field keeps the newly created empty document instead of null.
                if (System.IO.File.Exists(ConstantFile.Extra_JudokasFile))
                {
                    _xmlJudokas = new XmlDocument();
                    _xmlJudokas.Load(ConstantFile.Extra_JudokasFile);
                }
                else
                {
                    _xmlJudokas = null;
                }
            }
            catch (Exception e)
            {
                LogTools.Log(e);
            }
        }

        public void InitParams()
        {
            ParamStruct param = AppGestion.noyau.Tools.OutilsParams.ReadParams();
            // This needs DC with GestionJudoTV and Site already set, because both are dereferenced
            // without a check.
            DC.GestionJudoTV.ExportActif = param.judotv_actif;
            // ConstantFile.ExportJudoTV is replaced only by a non-blank directory that exists.
            // Otherwise it keeps its current value.
            if (!String.IsNullOrWhiteSpace(param.judotv_directory) && Directory.Exists(param.judotv_directory))
            {
                ConstantFile.ExportJudoTV = param.judotv_directory;
            }

            if (param.minisite_actif)
            {
                DC.Site.MiniSite.StartSite();
            }
            else
            {
                DC.Site.MiniSite.StopSite();
            }
        }

        /// <summary>
        /// A blank id takes the first competition, otherwise the one with that remoteId. When none
        /// is found, the current competition is kept.
        /// </summary>
        public void ChargeDonnee(string id)
        {
            using (JudoEntities context = new JudoEntities(DC.ChaineConnexion))
            {
                if (String.IsNullOrWhiteSpace(id))
                {
                    _competition = context.Competition.FirstOrDefault() ?? _competition;
                }
                else
                {
                    _competition = context.Competition.FirstOrDefault(o => o.remoteId == id) ?? _competition;

                }

                // A competition with no remoteId gets a new GUID, saved through this context, so
                // the upload and export code always has a non-blank remoteId to key on.
                if (String.IsNullOrWhiteSpace(_competition.remoteId))
                {
                    _competition.remoteId = Guid.NewGuid().ToString();
                    context.SaveChanges();
                }
                // The export and upload code reads default_competition, so it is set after every
                // load.
                Tools.Export.ExportTools.default_competition = competition.remoteId;
            }
        }

        public void CreerDataContext(string chaineConnexion)
        {
            // Only the connection string is stored. Each database operation in this class opens
            // its own JudoEntities from DC.ChaineConnexion and disposes it afterwards.
            this._chaineConnexion = chaineConnexion;
        }

        public void updateCompetition()
        {
            using (JudoEntities context = new JudoEntities(DC.ChaineConnexion))
            {

                // Unlike ChargeDonnee, this always takes the first competition and keeps no
                // fallback.
                _competition = context.Competition.FirstOrDefault();

                if (String.IsNullOrWhiteSpace(_competition.remoteId))
                {
                    _competition.remoteId = Guid.NewGuid().ToString();
                    context.SaveChanges();
                }
                Tools.Export.ExportTools.default_competition = competition.remoteId;
            }
        }

        public void setCompetition(AppGestion.noyau.model.Competition compet)
        {
            // Replaces the current competition with the given one and generates a remoteId in
            // memory when it is blank. Nothing is written to the database here.
            _competition = compet;
            if (string.IsNullOrWhiteSpace(_competition.remoteId))
            {
                _competition.remoteId = Guid.NewGuid().ToString();
            }
            Tools.Export.ExportTools.default_competition = competition.nom;
        }
    }

}
