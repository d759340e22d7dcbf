/*
 * Queues export jobs and runs them in the background, pairing each job with calls on a
 * BlockingCounter created with NB_TASK. AddWork appends a job to a shared list under a mutex,
 * unless an equal job is already waiting, and sets a manual-reset event. The worker loop started
 * by the constructor drains the list oldest first and starts Exporter for each job on a task.
 * Exporter makes the matching counter call when the job ends, even if the job fails. GenerePhase,
 * GenereResultat and GenereTapis choose which export types to queue.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using Tools.Enum;
using Tools.Outils;

namespace AppPrint.Controles
{
    public class GestionExport
    {
        private static int NB_TASK = 4;

        /// <summary>
        /// When this is false, AddWork returns at once, so nothing new is queued, but jobs already
        /// in the list still run.
        /// </summary>
        public bool IsAutoGeneration
        {
            get { return _isAuto; }
            set { _isAuto = value; }
        }

        private BackgroundWorker _exportationWorker = new BackgroundWorker();

        private readonly Mutex _lock_list_modif = new Mutex();

        private readonly BlockingCounter _semaphore = new BlockingCounter(NB_TASK);

        /// <summary>
        /// AddWork sets this when it adds an item, and the worker blocks on it once the list is
        /// empty.
        /// </summary>
        public ManualResetEvent _modif_event = new ManualResetEvent(false);

        /// <summary>
        /// Pending jobs in arrival order, read and changed only under _lock_list_modif except for
        /// the worker's count check.
        /// </summary>
        private List<GenereExportStruct> _list_modif = new List<GenereExportStruct>();

        private Boolean _isAuto = true;

        public class GenereExportStruct
        {
            public ExportEnum type { get; set; }

            public i_vue_epreuve_interface epreuve { get; set; }

            public Phase phase { get; set; }

            public int? tapis { get; set; }
        }

        public GestionExport()
        {
            _exportationWorker.WorkerReportsProgress = false;
            _exportationWorker.WorkerSupportsCancellation = true;
            _exportationWorker.DoWork += ExportationWork;
            // The loop starts as soon as an instance is built, so it is already waiting before the
            // first AddWork.
            _exportationWorker.RunWorkerAsync();
        }

        public void AddWork(ExportEnum type, i_vue_epreuve_interface epreuve, Phase phase, int? tapis)
        {
            if (!this._isAuto)
            {
                return;
            }

            _lock_list_modif.WaitOne();
            GenereExportStruct g = null;
            // Two requests are equal when type and tapis match, epreuve ids match or both epreuves
            // are null, and phase ids and etat match or both phases are null. For example,
            // Resultat for phase 7 at etat 3 asked twice gives one job, but at etat 3 then at etat
            // 5 it gives two. Only jobs still waiting count, so a request made after its twin was
            // taken is queued again.
            g = _list_modif.FirstOrDefault(o => o.type == type && ((o.epreuve == null && epreuve == null) || (o.epreuve != null && epreuve != null && o.epreuve.id == epreuve.id)) && ((o.phase == null && phase == null) || (o.phase != null && phase != null && o.phase.id == phase.id && o.phase.etat == phase.etat)) && o.tapis == tapis);
            if (g == null)
            {
                GenereExportStruct gw = new GenereExportStruct();
                gw.type = type;
                gw.epreuve = epreuve;
                gw.phase = phase;
                gw.tapis = tapis;
                _list_modif.Add(gw);
                _modif_event.Set();
            }

            _lock_list_modif.ReleaseMutex();
        }

        private void ExportationWork(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = (BackgroundWorker)sender;
            while (!worker.CancellationPending)
            {
                // The count is read without the lock, but only this loop removes items, so element
                // 0 still exists when it is taken.
                while (_list_modif.Count > 0)
                {                    
                    // This call is made before taking the lock, so AddWork is never held up while
                    // the loop waits here.
                    _semaphore.WaitableIncrement(-1);
                    _lock_list_modif.WaitOne();
                    GenereExportStruct genere = _list_modif.ElementAt(0);
                    _list_modif.RemoveAt(0);
                    _lock_list_modif.ReleaseMutex();

                    // genere is declared inside the loop, so each task captures its own job.
                    OutilsTools.Factory.StartNew(() => Exporter(genere));
                }
                if (!worker.CancellationPending)
                {
                    // Reset comes after the list has been drained. It is done under the lock and
                    // only when the list is still empty, so an item added meanwhile keeps the event set.
                    _lock_list_modif.WaitOne();
                    if (_list_modif.Count == 0)
                    {
                        _modif_event.Reset();
                    }
                    _lock_list_modif.ReleaseMutex();
                    _modif_event.WaitOne();
                    // After a wake-up the loop waits 300 ms, so requests that arrive close
                    // together are drained in one pass.
                    Thread.Sleep(300);
                }
            }
        }

        private void Exporter(GenereExportStruct genere)
        {
            AppPrint.Export.Exportation exportation = new AppPrint.Export.Exportation();
            exportation.Competition = null;
            if (genere.epreuve != null)
            {
                exportation.Epreuves.Add(genere.epreuve);
            }

            if (genere.phase != null)
            {
                exportation.Phases.Add(genere.phase);
            }

            exportation.Landscape = false;
            exportation.WithLogo = false;
            exportation.Tapis = genere.tapis;
            // MatchB requests are exported with type MatchR.
            exportation.Type = (genere.type == ExportEnum.MatchB) ? ExportEnum.MatchR : genere.type;
            exportation.ForceRegeneration = true;
            exportation.Background = true;
            try
            {
                exportation.Exporter(DialogControleur.DC.ServerData);
            }
            catch (Exception ex)
            {
                global::Tools.Outils.LogTools.Trace(ex);
            }
            finally
            {
                // Running this in finally keeps the counter paired with the call made before the
                // task was started, even when the export throws.
                _semaphore.WaitableDecrement(-1);
            }
        }

        /// <summary>
        /// Génère les Résultat, Fiches et le palmarès 
        /// </summary>
        /// <param name="epreuve"></param>
        /// <param name="phase"></param>
        public void GenerePhase(i_vue_epreuve_interface epreuve, Phase phase)
        {
            GenereResultat(epreuve, phase);
            // A phase with etat 3 and typePhase 1 also queues Equipage, OrdrePassage and Accueil.
            // These calls go through DialogControleur.DC.GestionExportation, not this instance.
            if (phase.etat == 3 && phase.typePhase == 1)
            {
                DialogControleur.DC.GestionExportation.AddWork(ExportEnum.Equipage, epreuve, phase, null);
                DialogControleur.DC.GestionExportation.AddWork(ExportEnum.OrdrePassage, epreuve, phase, null);
                DialogControleur.DC.GestionExportation.AddWork(ExportEnum.Accueil, epreuve, phase, null);

            }

            // A phase with etat 5, typePhase 1 and suivant 0 queues Resultat, Lot, Palmares and
            // Pdf1.
            if (phase.etat == 5)
            {
                if (phase.suivant == 0)
                {
                    DialogControleur.DC.GestionExportation.AddWork(ExportEnum.Palmares, epreuve, phase, null);
                }
                if (phase.typePhase == 1)
                {
                    DialogControleur.DC.GestionExportation.AddWork(ExportEnum.Pdf1, epreuve, phase, null);
                }
            }
        }

        public void GenereResultat(i_vue_epreuve_interface epreuve, Phase phase)
        {
            AddWork(ExportEnum.Resultat, epreuve, phase, null);
            AddWork(ExportEnum.Lot, epreuve, phase, null);
        }

        public void GenereTapis(int tapis)
        {
            // The Lot job has no epreuve or phase. The SynonetiquePAA job has no arguments, so it
            // merges with any such job still waiting.
            AddWork(ExportEnum.Lot, null, null, tapis);
            AddWork(ExportEnum.SynonetiquePAA, null, null, null);
        }
    }
}
