/*
 * Regenerates the JudoTV competition XML file, together with the ExportVideo element files,
 * whenever a change is signalled while the export is active. AddWork does not keep a list; it
 * raises a single pending flag and sets the event, so calls made before the worker runs collapse
 * into one export. The worker clears the flag under the mutex and, if the export is still active,
 * calls WaitableIncrement on the BlockingCounter and starts Exporter. Exporter builds the XML from
 * the database, generates the team or individual element files, and writes the XML unless the
 * target file is locked.
 */
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using AppGestion.Server;
using System;
using System.ComponentModel;
using System.Threading;
using System.Xml;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.Controles
{
    public class GestionJudoTV
    {
        /// <summary>
        /// Count given to the BlockingCounter: WaitableIncrement is called before each Exporter
        /// task starts and WaitableDecrement when it ends.
        /// </summary>
        private static int NB_TASK = 1;

        /// <summary>
        /// Export actif
        /// </summary>
        public bool ExportActif
        {
            get { return _actif; }
            set { _actif = value; }
        }

        /// <summary>
        /// Attente d'un export
        /// </summary>
        private static bool ToWork = false;

        /// <summary>
        /// Travail à effectué
        /// </summary>
        private BackgroundWorker _judoTvWorker = new BackgroundWorker();

        /// <summary>
        /// Contrôle du nombre de taches simultanées
        /// </summary>
        readonly BlockingCounter _semaphore = new BlockingCounter(NB_TASK);

        /// <summary>
        /// Verrou
        /// </summary>
        readonly System.Threading.Mutex _lock_list_modif = new System.Threading.Mutex();

        /// <summary>
        /// Attente d'un signal
        /// </summary>
        System.Threading.ManualResetEvent _modif_event = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Actif
        /// </summary>
        private bool _actif = false;


        /// <summary>
        /// Classe de gestion du travail à faire
        /// </summary>
        public GestionJudoTV()
        {
            // Starts inactive, so AddWork ignores requests until ExportActif is set to true.
            ExportActif = false;

            // Envoie des timings
            _judoTvWorker.WorkerReportsProgress = false;
            _judoTvWorker.WorkerSupportsCancellation = true;
            _judoTvWorker.DoWork += new DoWorkEventHandler(Programmation_DoWork);
            _judoTvWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Ajout d'un travail
        /// </summary>
        public void AddWork()
        {
            // Ajout dans la liste
            _lock_list_modif.WaitOne();
            {
                // While inactive, the request is dropped entirely rather than held until
                // activation.
                if (_actif)
                {
                    ToWork = true;
                    _modif_event.Set();
                }
            }
            _lock_list_modif.ReleaseMutex();
        }


        /// <summary>
        /// Travail à effectué
        /// </summary>
        private void Programmation_DoWork(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                // ToWork is static, so all instances share this flag. Clearing it before starting
                // the export means a request arriving during the export sets it again and causes
                // one more run.
                while (ToWork)
                {
                    _lock_list_modif.WaitOne();
                    ToWork = false;
                    _lock_list_modif.ReleaseMutex();

                    // Arrêt de la programmation
                    if (!_actif || worker.CancellationPending)
                        continue;

                    // Nb taches
                    _semaphore.WaitableIncrement(-1);

                    OutilsTools.Factory.StartNew(() => Exporter());
                }

                if (worker.CancellationPending) return;

                _lock_list_modif.WaitOne();
                // The event is reset only when no new request arrived since the flag was cleared;
                // both the test and the reset happen under the mutex that AddWork uses.
                if (!ToWork)
                    _modif_event.Reset();
                _lock_list_modif.ReleaseMutex();
                _modif_event.WaitOne();
                Thread.Sleep(300);
            }
        }

        /// <summary>
        /// Exportation du nouveau classement
        /// </summary>
        private void Exporter()
        {
            try
            {
                // Export Xml JudoTV
                string path = ConstantFile.ExportJudoTV + "competition.xml";
                XmlDocument xtv = null;
                // The context is disposed before the file is written; the XML document is built
                // entirely inside this block.
                using (noyau.model.JudoEntities judo = new noyau.model.JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    xtv = noyau.Export.ExportXML.ExportCompetitionJudoTV(judo);

                    // Génération des élements 3
                    if (DialogControleur.DC.competition.IsEquipe())
                        AppGestion.noyau.Export.ExportVideo.GenereElement3_Equipe(judo);
                    else
                        AppGestion.noyau.Export.ExportVideo.GenereElement3_Individuel(judo);
                }

                // Sauvegarde
                if (!System.IO.File.Exists(path) || !FileAndDirectTools.IsFileLocked(path))
                {
                    FileAndDirectTools.DeleteFile(path);
                    xtv.Save(path);
                }
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed, and the finally block still calls
                // WaitableDecrement, so later requests can start an export again.
                LogTools.Log(e, LogTools.Level.ERROR);
            }
            finally
            {
                // Préviens la fin du thread
                _semaphore.WaitableDecrement(-1);
            }
        }
    }
}
