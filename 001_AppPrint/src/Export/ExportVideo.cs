/*
 * Exports the running competition to a folder read by a video display. A background worker takes
 * refresh requests from a shared queue. For each request it writes one fixed-width text file per
 * mat listing the fights that have no winner yet, then saves the competition as XML. GenereAll is
 * the entry point: it starts the worker if needed, queues a request and wakes the worker. The
 * worker reads the shared JudoDC and ExportActif fields, so these must be set before a request is
 * handled, or the request is dropped. Competitions of type 1 are written with team names; every
 * other type uses individual judokas.
 */
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.XPath;
using Telerik.Windows.Controls;
using Tools;
using Tools.Enum;
using Tools.Outils;

namespace AppPrint.Export
{
    public static class ExportVideo
    {
        /// <summary>
        /// Negative widths give left-aligned padding in composite format, so every column has a
        /// fixed width; for example "{0,-5}" turns "3" into "3" followed by four spaces. A value
        /// longer than its width is not cut, and that shifts the columns after it.
        /// </summary>
        private const int _longueurCompet = -100;
        private const int _longueurDate = -20;
        private const int _longueurJudoka = -50;
        private const int _longueurClub = -50;
        private const int _longueurLigue = -4;
        private const int _longueurLicence = -16;
        private const int _longueurEpreuve = -10;
        private const int _longueurScore = -5;
        private const int _longueurCombat = -3;

        /// <summary>
        /// Holds "competition.xml" and one "tapis NN" text file per mat.
        /// </summary>
        public static string ExportDirectory = ConstantFile.DirectorySave + "site/JudoTV/";

        public static bool ExportActif = false;
        public static JudoData JudoDC = null;

        /// <summary>
        /// The worker blocks on this event when the queue is empty; GenereAll sets it after each
        /// enqueue to wake the worker.
        /// </summary>
        public static System.Threading.ManualResetEvent _busy = new System.Threading.ManualResetEvent(false);
        public static System.ComponentModel.BackgroundWorker JudoTvWorker = new System.ComponentModel.BackgroundWorker();
        /// <summary>
        /// FIFO queue of refresh requests, read and written under its SyncRoot lock; only a true
        /// entry leads to an export.
        /// </summary>
        public static List<bool> ListToWork = new List<bool>();

        public static void JudoTv_RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
        {
            // Evènements de fin du worker
            if (args.Cancelled)
            {
                // si Annulé
            }
        }

        /// <summary>
        /// Loops until cancellation is requested. Each dequeued request is dropped when the export
        /// is off, the entry is false, cancellation is pending or no data is set. Mat files and XML
        /// share one try, so an exception while writing a mat file also skips the XML save for that
        /// request; the error is logged and the next request is handled.
        /// </summary>
        public static void JudoTv_DoWork(object sender, System.ComponentModel.DoWorkEventArgs args)
        {
            System.ComponentModel.BackgroundWorker worker = (System.ComponentModel.BackgroundWorker)sender;
            while (!worker.CancellationPending)
            {
                while (ListToWork.Count > 0)
                {
                    bool refresh = false;
                    using (global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)ListToWork).SyncRoot))
                    {
                        // Takes the oldest request and removes it in the same locked step, so a
                        // request added concurrently is not lost.
                        refresh = ListToWork.ElementAt(0);
                        ListToWork.RemoveAt(0);
                    }
                    if (!ExportActif || refresh == false || worker.CancellationPending || JudoDC == null)
                    {
                        continue;
                    }
                    // The XML is built before any file is written and is saved only after every
                    // mat file has been written.
                    System.Xml.XmlDocument Doc = ExportXML.ExportCompetitionJudoTV(JudoDC);
                    string filename = ExportDirectory + "competition.xml";
                    try
                    {
                        if (JudoDC.competition.type == 1)
                        {
                            GenereElement3_Equipe(JudoDC);
                        }
                        else
                        {
                            GenereElement3_Individuel(JudoDC);
                        }

                        // Saves when the file is absent or not locked; an existing file is deleted
                        // first. A locked file is left as it is and this XML is dropped.
                        if (!File.Exists(filename) || !global::Tools.Outils.FileAndDirectTools.IsFileLocked(filename))
                        {
                            global::Tools.Outils.FileAndDirectTools.DeleteFile(filename);
                            Doc.Save(filename);
                        }
                    }
                    catch (Exception e)
                    {
                        LogTools.Log(e, LogTools.Level.ERROR);
                    }
                }
                if (!worker.CancellationPending)
                {
                    // Reset comes before the count check. If GenereAll enqueued before the Reset,
                    // the count is above zero and the worker does not wait. If it enqueued after
                    // the Reset, its Set releases the WaitOne, so a request is not left waiting.
                    _busy.Reset();
                    if (ListToWork.Count == 0)
                    {
                        _busy.WaitOne();
                    }
                }
            }
        }

        /// <summary>
        /// Configures and starts the worker only when it isn't already running. It then queues a
        /// request under the lock and sets _busy so a worker blocked in WaitOne resumes.
        /// </summary>
        public static void GenereAll(JudoData DC)
        {
            if (!JudoTvWorker.IsBusy)
            {
                JudoTvWorker.WorkerReportsProgress = false;
                JudoTvWorker.WorkerSupportsCancellation = true;
                JudoTvWorker.DoWork += JudoTv_DoWork;
                JudoTvWorker.RunWorkerCompleted += JudoTv_RunWorkerCompleted;
                JudoTvWorker.RunWorkerAsync();
            }
            using (global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)ListToWork).SyncRoot))
            {
                ListToWork.Add(true);
            }
            _busy.Set();
        }

        /// <summary>
        /// Returns five comma-terminated padded columns: name, first name, club, league short name
        /// and score. A null id is looked up as 0. When no judoka matches, blanks of the same
        /// widths keep the columns aligned. The score column holds score plus penalty: the winner's
        /// values if id is the winner, the loser's values otherwise. It is blank when withScore is
        /// false or there is no winner, and both callers in this class pass false.
        /// </summary>
        private static string GenereJudoka(JudoData DC, Nullable<int> id, Combat combat, bool withScore)
        {
            string res = "";
            vue_judoka judoka = null;
            using (global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)DC.Participants.vjudokas).SyncRoot))
            {
                judoka = DC.Participants.vjudokas.FirstOrDefault(o => o.id == (id ?? 0));
            }
            if (judoka == null)
            {
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurLigue.ToString() + "}", "") + ",";
            }
            else
            {
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.nom) + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.prenom) + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.club) + ",";
                res += string.Format("{0," + _longueurLigue.ToString() + "}", judoka.ligueNomCourt) + ",";
            }
            if (withScore && combat.vainqueur != null)
            {
                if (combat.vainqueur == id)
                {
                    res += string.Format("{0," + _longueurScore.ToString() + "}", combat.GetScoreVainqueur(DC) + combat.GetPenaliteVainqueur()) + ",";
                }
                else
                {
                    res += string.Format("{0," + _longueurScore.ToString() + "}", combat.GetScorePerdant(DC) + combat.GetPenalitePerdant()) + ",";
                }
            }
            else
            {
                res += string.Format("{0," + _longueurScore.ToString() + "}", "") + ",";
            }
            return res;
        }


        private static string GenereEquipe(JudoData DC, Nullable<int> id, Combat combat, bool withScore)
        {
            string res = "";
            vue_judoka judoka = null;
            using (global::Tools.Outils.TimedLock.Lock(((System.Collections.ICollection)DC.Participants.vjudokas).SyncRoot))
            {
                // Matches the first judoka whose equipe equals id, so any member of a team
                // supplies the club and league columns.
                judoka = DC.Participants.vjudokas.FirstOrDefault(o => o.equipe == (id ?? 0));
            }
            if (judoka == null)
            {
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", "") + ",";
                res += string.Format("{0," + _longueurLigue.ToString() + "}", "") + ",";
            }
            else
            {
                // The team label fills both name columns, so this row has the same layout as an
                // individual row.
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.lib_equipe) + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.lib_equipe) + ",";
                res += string.Format("{0," + _longueurJudoka.ToString() + "}", judoka.club) + ",";
                res += string.Format("{0," + _longueurLigue.ToString() + "}", judoka.ligueNomCourt) + ",";
            }
            if (withScore && combat.vainqueur != null)
            {
                if (combat.vainqueur == id)
                {
                    res += string.Format("{0," + _longueurScore.ToString() + "}", combat.GetScoreVainqueur(DC) + combat.GetPenaliteVainqueur()) + ",";
                }
                else
                {
                    res += string.Format("{0," + _longueurScore.ToString() + "}", combat.GetScorePerdant(DC) + combat.GetPenalitePerdant()) + ",";
                }
            }
            else
            {
                res += string.Format("{0," + _longueurScore.ToString() + "}", "") + ",";
            }
            return res;
        }

        /// <summary>
        /// Keeps only fights without a winner, ordered by programmation. For each mat from 1 to
        /// nbTapis it builds a header line (name, date in the universal sortable pattern yyyy-MM-dd
        /// HH:mm:ssZ, place, two-digit mat number) and then one line per fight. A mat with no
        /// pending fights still gets a file holding only the header.
        /// </summary>
        public static void GenereElement3_Individuel(JudoData DC)
        {
            var cp = DC.competition;
            var combats = DC.Deroulement.Combats.Where(o => !o.vainqueur.HasValue).OrderBy(o => o.programmation).ToList();
            // Finds a sign (+, - or the literal | inside the class) followed by digits; for an
            // event named "Seniors -73" the value is "-73", written as "-73kg".
            string pattern = @"([\+|\-]{1}[0-9]+)";
            System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(pattern);
            for (int tapis = 1; tapis <= cp.nbTapis; tapis++)
            {
                string res = "";
                res += string.Format("{0," + _longueurCompet.ToString() + "}", DC.competition.nom) + ",";
                res += string.Format("{0," + _longueurDate.ToString() + "}", DC.competition.date.ToString("u")) + ",";
                res += string.Format("{0," + _longueurCompet.ToString() + "}", DC.competition.lieu) + ",";
                res += tapis.ToString("00") + ",";
                res += System.Environment.NewLine;
                // Filters the pending fights to this mat; the list was already sorted, and this
                // sorts it again by programmation.
                var tapis_combats = combats.Where(o => o.tapis == tapis).OrderBy(o => o.programmation).ToList();
                foreach (Combat combat in tapis_combats)
                {
                    // Round column: a niveau n of zero or more gives 2^(n-1) truncated to int, so
                    // niveau 3 gives 4 and niveau 1 gives 1. Niveau 0 gives 0.5, which becomes 0.
                    // A negative niveau gives -1.
                    res += string.Format("{0," + _longueurCombat.ToString() + "}", (combat.niveau >= 0 ? (int)Math.Pow(2, combat.niveau - 1) : -1)) + ",";
                    res += string.Format("{0," + _longueurCombat.ToString() + "}", combat.id) + ",";
                    res += GenereJudoka(DC, combat.participant1, combat, false);
                    res += GenereJudoka(DC, combat.participant2, combat, false);
                    // The event name comes from the individual events matched on combat.epreuve.
                    // With no regex match, the full name is padded instead.
                    string epreuveName = DC.Organisation.Epreuves.FirstOrDefault(o => o.id == combat.epreuve).nom;
                    if (rg.IsMatch(epreuveName))
                    {
                        var match = rg.Match(epreuveName);
                        res += string.Format("{0," + _longueurEpreuve.ToString() + "}", match.Value + "kg");
                    }
                    else
                    {
                        res += string.Format("{0," + _longueurEpreuve.ToString() + "}", epreuveName);
                    }

                    res += System.Environment.NewLine;
                }
                string name = ExportDirectory + "tapis " + tapis.ToString("00") + ConstantFile.ExtensionTXT;
                WriteFile(name, res);
            }
        }

        /// <summary>
        /// Same layout as GenereElement3_Individuel, but it uses team rows and takes the event
        /// label from the team events; the regex is rebuilt for each mat.
        /// </summary>
        public static void GenereElement3_Equipe(JudoData DC)
        {
            var cp = DC.competition;
            var combats = DC.Deroulement.Combats.Where(o => !o.vainqueur.HasValue).OrderBy(o => o.programmation).ToList();
            for (int tapis = 1; tapis <= cp.nbTapis; tapis++)
            {
                string res = "";
                res += string.Format("{0," + _longueurCompet.ToString() + "}", DC.competition.nom) + ",";
                res += string.Format("{0," + _longueurDate.ToString() + "}", DC.competition.date.ToString("u")) + ",";
                res += string.Format("{0," + _longueurCompet.ToString() + "}", DC.competition.lieu) + ",";
                res += tapis.ToString("00") + ",";
                res += System.Environment.NewLine;
                string pattern = @"([\+|\-]{1}[0-9]+)";
                System.Text.RegularExpressions.Regex rg = new System.Text.RegularExpressions.Regex(pattern);

                var tapis_combats = combats.Where(o => o.tapis == tapis).OrderBy(o => o.programmation).ToList();
                foreach (Combat combat in tapis_combats)
                {
                    res += string.Format("{0," + _longueurCombat.ToString() + "}", (combat.niveau >= 0 ? (int)Math.Pow(2, combat.niveau - 1) : -1)) + ",";
                    res += string.Format("{0," + _longueurCombat.ToString() + "}", combat.id) + ",";
                    res += GenereEquipe(DC, combat.participant1, combat, false);
                    res += GenereEquipe(DC, combat.participant2, combat, false);
                    string epreuveName = DC.Organisation.EpreuveEquipes.FirstOrDefault(o => o.id == combat.epreuve).libelle;
                    if (rg.IsMatch(epreuveName))
                    {
                        var match = rg.Match(epreuveName);
                        res += string.Format("{0," + _longueurEpreuve.ToString() + "}", match.Value + "kg");
                    }
                    else
                    {
                        res += string.Format("{0," + _longueurEpreuve.ToString() + "}", epreuveName);
                    }

                    res += System.Environment.NewLine;
                }
                string name = ExportDirectory + "tapis " + tapis.ToString("00") + ConstantFile.ExtensionTXT;
                WriteFile(name, res);
            }
        }

        /// <summary>
        /// Skips the write when the file exists and is locked, so an export in progress does not
        /// fail on a file held open by another reader. Otherwise it deletes and recreates the file.
        /// Splitting on NewLine with RemoveEmptyEntries drops the empty piece after the final
        /// newline, and WriteLine ends every kept line, including the last, with a newline. Errors
        /// are traced and not rethrown.
        /// </summary>
        private static void WriteFile(string filename, string chaine)
        {
            try
            {
                if (File.Exists(filename) && global::Tools.Outils.FileAndDirectTools.IsFileLocked(filename))
                {
                    return;
                }
                global::Tools.Outils.FileAndDirectTools.DeleteFile(filename);
                using (FileStream fs = new FileStream(filename, FileMode.Create))
                {
                    using (StreamWriter writer = new StreamWriter(fs))
                    {
                        foreach (var line in chaine.Split(new[] { System.Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            writer.WriteLine(line);
                        }
                    }

                }
            }
            catch (Exception e)
            {
                LogTools.Trace(e, LogTools.Level.ERROR);
            }
        }
    }
}
