/*
 * Builds export documents (HTML, PDF and image pages) for events, phases and mats in the
 * background. AddWork queues a request unless an equal one is already waiting and sets the event.
 * The worker removes requests in order, calls WaitableIncrement on the BlockingCounter, and starts
 * Exporter as a long-running task. Exporter reads the competition data from the database and runs
 * an Exportation for the selected event, phase or mat. GenerePhase, GenereResultat and GenereTapis
 * decide which export types a phase or mat change queues, and also ask DialogControleur.DC.Site to
 * regenerate its pages.
 */
using AppGestion.noyau.Export;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.Controles
{
    public class GestionExport
    {
        #region Life and death

        /// <summary>
        /// Count given to the BlockingCounter: WaitableIncrement is called before each Exporter
        /// task starts and WaitableDecrement when it ends.
        /// </summary>
        private static int NB_TASK = 4;
        #endregion

        /// <summary>
        /// Travail à effectué
        /// </summary>
        private BackgroundWorker _exportationWorker = new BackgroundWorker();

        /// <summary>
        /// Verrou
        /// </summary>
        readonly System.Threading.Mutex _lock_list_modif = new System.Threading.Mutex();

        /// <summary>
        /// Contrôle du nombre de taches simultanées
        /// </summary>
        readonly BlockingCounter _semaphore = new BlockingCounter(NB_TASK);

        public System.Threading.ManualResetEvent _modif_event = new System.Threading.ManualResetEvent(false);

        /// <summary>
        /// Static switch checked by the three Genere methods. While it is false they neither queue
        /// exports nor call the Site generators.
        /// </summary>
        private static bool generationAuto = true;

        /// <summary>
        /// Export request. epreuve, phase and tapis are optional, and null takes part in the
        /// duplicate comparison in AddWork.
        /// </summary>
        public class GenereExportStruct
        {
            public ExportEnum type { get; set; }
            public vue_epreuve_interface epreuve { get; set; } = null;
            public Phase phase { get; set; } = null;
            public int? tapis { get; set; } = null;
        }

        /// <summary>
        /// Modifications à faire
        /// </summary>
        private List<GenereExportStruct> _list_modif = new List<GenereExportStruct>();


        /// <summary>
        /// Classe de gestion du travail à faire
        /// </summary>
        public GestionExport()
        {
            _exportationWorker.WorkerReportsProgress = false;
            _exportationWorker.WorkerSupportsCancellation = true;
            _exportationWorker.DoWork += new DoWorkEventHandler(ExportationWork);
            _exportationWorker.RunWorkerAsync();
        }

        /// <summary>
        /// Ajout d'un travail
        /// </summary>
        public void AddWork(ExportEnum type, vue_epreuve_interface epreuve, Phase phase, int? tapis)
        {
            // Ajout dans la liste
            _lock_list_modif.WaitOne();
            {
                GenereExportStruct sauveg = null;
                // Two requests are equal when the type and tapis match, both events are null or
                // share an id, and both phases are null or share both id and etat. Two COMBAT_IMG
                // calls for phase 7 with etat 3 collapse into one, but a call made after etat
                // changes to 5 is queued separately.
                sauveg = _list_modif.FirstOrDefault(o => o.type == type
                    && (
                        (o.epreuve == null && epreuve == null)
                        || (o.epreuve != null && epreuve != null && o.epreuve.id == epreuve.id)
                        )
                    && (
                        (o.phase == null && phase == null)
                        || (o.phase != null && phase != null && o.phase.id == phase.id && o.phase.etat == phase.etat)
                        )
                    && o.tapis == tapis
                    );
                if (sauveg == null)
                {
                    // Ajout dans la liste
                    GenereExportStruct genereExport = new GenereExportStruct()
                    {
                        type = type,
                        epreuve = epreuve,
                        phase = phase,
                        tapis = tapis,
                    };
                    _list_modif.Add(genereExport);

                    // The event is only set for a new entry, under the same mutex the worker uses
                    // for its reset.
                    _modif_event.Set();
                }
            }
            _lock_list_modif.ReleaseMutex();
        }


        /// <summary>
        /// Travail à effectué
        /// </summary>
        private void ExportationWork(object sender, DoWorkEventArgs args)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            while (!worker.CancellationPending)
            {
                while (_list_modif.Count > 0)
                {
                    // Nb taches
                    _semaphore.WaitableIncrement(-1);

                    // Modification du _liste_message
                    _lock_list_modif.WaitOne();
                    GenereExportStruct genere = _list_modif.ElementAt(0);
                    _list_modif.RemoveAt(0);
                    _lock_list_modif.ReleaseMutex();

                    // LongRunning asks the factory for a dedicated thread, which suits a task that
                    // may hold a slot for a whole document generation.
                    OutilsTools.Factory.StartNew(() => Exporter(genere), TaskCreationOptions.LongRunning);
                }

                if (worker.CancellationPending) return;

                _lock_list_modif.WaitOne();
                if (_list_modif.Count == 0)
                    _modif_event.Reset();
                _lock_list_modif.ReleaseMutex();
                _modif_event.WaitOne();
                Thread.Sleep(300);
            }
        }


        /// <summary>
        /// Exportation du nouveau classement
        /// </summary>
        private void Exporter(GenereExportStruct genere)
        {
            AppPrint.Export.Exportation export = new AppPrint.Export.Exportation();
            // Competition stays null, and Landscape and WithLogo are false, whatever the request;
            // only the mat and the type come from it.
            export.Competition = null;

            // Caractéristiques de l'export
            export.Landscape = false;
            export.WithLogo = false;
            export.Tapis = genere.tapis;
            // CLASSEMENT_FINAL_HTML is run as CLASSEMENT_FINAL_PDF, then every type as the document of
            // Exportation that answers it.
            export.Type = ExportWorker.TypeExportation(genere.type == ExportEnum.CLASSEMENT_FINAL_HTML ? ExportEnum.CLASSEMENT_FINAL_PDF : genere.type, false);
            // Regeneration is forced, so an existing output for the same request is rebuilt.
            export.ForceRegeneration = true;
            export.Background = true;

            try
            {
                // Epreuve et phase sélectionnées, prises dans la compétition lue dans la base
                KernelImpl.JudoData data = ExportWorker.LectureJudoData();
                if (genere.epreuve != null)
                {
                    export.Epreuves.Add(ExportWorker.Epreuve(data, genere.epreuve));
                }
                if (genere.phase != null)
                {
                    // The phase is looked up by id only, so the etat used for deduplication in
                    // AddWork has no effect on what is exported.
                    export.Phases.Add(data.Deroulement.Phases.FirstOrDefault(o => o.id == genere.phase.id));
                }

                // Export
                export.Exporter(data);
            }
            catch (Exception e)
            {
                LogTools.Trace(e, LogTools.Level.ERROR);
            }
            finally
            {
                // Préviens la fin du thread
                _semaphore.WaitableDecrement(-1);
            }
        }

        /// <summary>
        /// Always queues the result images through GenereResultat first. With etat 3 and typePhase
        /// 1 it adds the portrait HTML, landscape HTML and PDF table exports. With etat 5 it adds
        /// CLASSEMENT_HTML when suivant is 0 and CLASSEMENT_PDF when typePhase is 1; a phase with
        /// etat 5, suivant 0 and typePhase 1 gets both.
        /// </summary>
        public void GenerePhase(vue_epreuve_interface epreuve, Phase phase)
        {
            if (generationAuto == false) return;

            GenereResultat(epreuve, phase);

            // Export Sources (whole phase)
            if (phase.etat == 3 && phase.typePhase == 1)
            {
                // Génération des pages HTML orientation Portrait
                AddWork(ExportEnum.TABLEAU_HTML, epreuve, phase, null);

                // Génération des pages HTML orientation Paysage
                AddWork(ExportEnum.TABLEAU_HTML_LANDSCAPE, epreuve, phase, null);

                // Génération des pages PDF
                AddWork(ExportEnum.TABLEAU_PDF, epreuve, phase, null);
            }

            // Classement (only if whole pool)
            if (phase.etat == 5)
            {
                // Final phase
                if (phase.suivant == 0)
                {
                    // Génération des pages HTML
                    AddWork(ExportEnum.CLASSEMENT_HTML, epreuve, phase, null);
                }

                // Checked independently of the suivant test above, so either classement export may
                // be queued without the other.
                if (phase.typePhase == 1)
                {
                    // Génération des pages PDF
                    AddWork(ExportEnum.CLASSEMENT_PDF, epreuve, phase, null);
                }
            }

            // Génération des pages HTML
            DialogControleur.DC.Site.GenereAll();
        }

        /// <summary>
        /// Queues the ARBITRAGE_IMG and COMBAT_IMG exports for the phase, then regenerates the
        /// site's result pages for that phase.
        /// </summary>
        public void GenereResultat(vue_epreuve_interface epreuve, Phase phase)
        {
            if (generationAuto == false) return;

            AddWork(ExportEnum.ARBITRAGE_IMG, epreuve, phase, null);

            // Génération des images pour les combats terminés
            AddWork(ExportEnum.COMBAT_IMG, epreuve, phase, null);
            DialogControleur.DC.Site.GenereResultat(phase);
        }


        public void GenereTapis(int tapis)
        {
            if (generationAuto == false) return;

            // The combat images are tied to this mat, while TAPIS_HTML is queued with no mat.
            // Calls for mats 1, 2 and 3 made before the worker drains the queue therefore give
            // three COMBAT_IMG entries but one TAPIS_HTML entry.
            AddWork(ExportEnum.COMBAT_IMG, null, null, tapis);
            AddWork(ExportEnum.TAPIS_HTML, null, null, null);

            // Génération des pages HTML
            DialogControleur.DC.Site.GenereTapis(tapis);
        }
    }
}
