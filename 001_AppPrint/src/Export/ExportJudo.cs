/*
 * Builds XML documents from the competition data (competitor lists, phases, fight sheets, event
 * rankings and the whole competition) and renders them through ExportHTML, returning the output
 * file name. Most methods follow the same path: an ExportXML builder creates the document,
 * AddCeintures and AddClubs enrich it by reference, an XsltArgumentList carries stylesheet
 * parameters, and Export renders body, header and footer into the same target name. Competitor
 * lists come either from DC.Participants.vjudokas, read under a TimedLock on its SyncRoot, or from
 * vjudokas_epreuve indexed by event id. The tableau export also writes a companion XML file next
 * to the target, passes its path to the stylesheet and releases it in a finally block.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Tools;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using System.Xml;
using System.Xml.Xsl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using KernelImpl;

namespace AppPrint.Export
{
    /// <summary>
    /// Holds no state of its own; every method works only from the JudoData and the arguments it is
    /// given.
    /// </summary>
    public static class ExportJudo
    {
        /// <summary>
        /// Renders the main body, then the header, then the footer, all under the same fileSave,
        /// and returns fileSave unchanged. The body call passes false where
        /// ExportTableauCompetition passes its landscape flag.
        /// </summary>
        public static String Export(XmlDocument xml, String fileSave, ExportEnum type, XsltArgumentList argsList)
        {
            ExportHTML.ToHTMLClassique(xml, type, false, fileSave, argsList);

            ExportHTML.ToHTML_Header(xml, type, fileSave);

            ExportHTML.ToHTML_Footer(xml, type, fileSave);

            return fileSave;
        }
        public static String ExportPesee(List<i_vue_epreuve_interface> vue_epreuves, JudoData DC, int type_pesee, bool equipe, ExportEnum type, String filename)
        {
            // The event view reaches the XML builder only when exactly one event is selected; with
            // zero or several events, null is passed.
            i_vue_epreuve_interface epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;

            ICollection<vue_judoka> judokas = null;

            // With no event selected, every competitor is listed, sorted by name and then first
            // name, and copied to a list while the lock is held.
            if (vue_epreuves.Count == 0)
            {
                using (TimedLock lo = TimedLock.Lock((DC.Participants.vjudokas as ICollection).SyncRoot))
                {
                    judokas = DC.Participants.vjudokas.OrderBy(o => o.nom).ThenBy(o => o.prenom).ToList();
                }
            }

            if (vue_epreuves.Count > 0)
            {
                judokas = new List<vue_judoka>();
                foreach (i_vue_epreuve_interface ep in vue_epreuves)
                {
                    // Each event's competitors are sorted within that event and appended in event
                    // order, so the result is not sorted globally: events A then B give A's sorted
                    // block followed by B's sorted block. Concat also keeps any competitor that
                    // appears in two of the events.
                    judokas = judokas.Concat(DC.Participants.vjudokas_epreuve[ep.id].OrderBy(o => o.nom).ThenBy(o => o.prenom)).ToList();
                }
            }

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(epreuve, judokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();
            // The weigh-in kind is passed to the stylesheet as the "type" parameter in the empty
            // namespace.
            argsList.AddParam("type", "", type_pesee);

            var fileSave = Export(xml, filename, type, argsList);

            return fileSave;
        }
        /// <summary>
        /// Same pipeline as ExportPesee, but nothing is sorted by name. Competitors whose name
        /// contains "Judoka" are moved after the others, and each group keeps its source order. The
        /// team filter on equipeLibelle applies only when events are given.
        /// </summary>
        public static String MyExportPesee(List<i_vue_epreuve_interface> vue_epreuves, JudoData DC, int type_pesee, bool equipe, ExportEnum type, String filename, String equipeLibelle)
        {
            i_vue_epreuve_interface epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;

            ICollection<vue_judoka> judokas = null;
            ICollection<vue_judoka> judokas_ = null;

            if (vue_epreuves.Count == 0)
            {
                judokas = new List<vue_judoka>();
                using (TimedLock lo = TimedLock.Lock((DC.Participants.vjudokas as ICollection).SyncRoot))
                {
                    // String.Contains is ordinal and case-sensitive, so a name such as "JUDOKA 3"
                    // stays in the first group.
                    judokas = judokas.Concat(DC.Participants.vjudokas.Where(o => !o.nom.Contains("Judoka"))).ToList();
                    judokas = judokas.Concat(DC.Participants.vjudokas.Where(o => o.nom.Contains("Judoka"))).ToList();
                }
            }

            if (vue_epreuves.Count > 0)
            {
                judokas = new List<vue_judoka>();
                // judokas_ gathers the per-event competitors first, and judokas then receives only
                // the team-filtered subset.
                judokas_ = new List<vue_judoka>();
                foreach (i_vue_epreuve_interface ep in vue_epreuves)
                {
                    judokas_ = judokas_.Concat(DC.Participants.vjudokas_epreuve[ep.id].Where(o => !o.nom.Contains("Judoka"))).ToList();
                    judokas_ = judokas_.Concat(DC.Participants.vjudokas_epreuve[ep.id].Where(o => o.nom.Contains("Judoka"))).ToList();
                }

                // Keeps only competitors whose lib_equipe equals equipeLibelle exactly. A null
                // lib_equipe gives false, but a null equipeLibelle throws, because Equals is
                // called on it.
                judokas = judokas_.Where(o => equipeLibelle.Equals(o.lib_equipe)).ToList();
            }

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(epreuve, judokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();
            argsList.AddParam("type", "", type_pesee);

            var fileSave = Export(xml, filename, type, argsList);

            return fileSave;
        }
        public static String ExportParticipant(List<i_vue_epreuve_interface> vue_epreuves, Phase phase, JudoData DC, int type_pesee, ExportEnum type, String filename)
        {
            i_vue_epreuve_interface epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;

            ICollection<vue_judoka> judokas = null;

            // The list is copied under the lock as a snapshot of every competitor.
            using (TimedLock lo = TimedLock.Lock((DC.Participants.vjudokas as ICollection).SyncRoot))
            {
                // The list is copied under the lock, so the enumeration further down works on
                // a snapshot once the lock has been released.
                judokas = DC.Participants.vjudokas.ToList();
            }

            // When events are given, the snapshot is discarded and replaced by the per-event
            // lists, which are read without the lock.
            if (vue_epreuves.Count > 0)
            {
                judokas = new List<vue_judoka>();
                foreach (i_vue_epreuve_interface ep in vue_epreuves)
                {
                    judokas = judokas.Concat(DC.Participants.vjudokas_epreuve[ep.id]).ToList();
                }
            }

            // Unlike ExportPesee, filtering on PeuxParticiter and sorting happen after the lists
            // are merged, so the final order is global by name and then first name.
            judokas = judokas.Where(o => o.PeuxParticiter()).OrderBy(o => o.nom).ThenBy(o => o.prenom).ToList();

            if (phase != null)
            {
                // A phase restricts the list to competitors registered for it in
                // Deroulement.Participants. ids is a List, so each Contains check is a linear
                // scan.
                ICollection<int> ids = DC.Deroulement.Participants.Where(o => o.phase == phase.id).Select(o => o.judoka).ToList();
                judokas = judokas.Where(j => ids.Contains(j.id)).ToList();
            }

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(epreuve, judokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();
            argsList.AddParam("type", "", type_pesee);

            var fileSave = Export(xml, filename, type, argsList);

            return fileSave;
        }

        /// <summary>
        /// Phase exports add belts and clubs and pass an empty argument list; the stylesheet chosen
        /// for the ExportEnum decides the layout.
        /// </summary>
        public static String ExportPouleRepartition(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        public static String ExportPouleCompetition(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, bool horizontal, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            XsltArgumentList argsList = new XsltArgumentList();


            return Export(xml, filename, type, argsList);
        }

        public static String ExportPouleResultat(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        public static String ExportTableauCompetition(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, ExportEnum type, String filename, bool landscape)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, landscape);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            IList<Combat> combats_tab = DC.Deroulement.Combats.Where(o => o.phase == phase.id).ToList();
            // The depth is the highest niveau among the phase's fights, with 4 as the value when
            // the phase has none. For example, levels 1, 2 and 3 give 3.
            int niveau = combats_tab.Count > 0 ? combats_tab.Max(o => o.niveau) : 4;

            try
            {
                // The companion file is reserved before it is written, and the finally block
                // releases it whether or not rendering succeeds.
                FileAndDirectTools.NeedAccessFile(filename + "_rep.xml");

                XmlDocument xml2 = ExportXML.CreateDocumentPhaseRepechage(vue_epreuve, phase, DC);
                // The repechage document is saved as filename plus "_rep.xml". For example,
                // "out.html" gives "out.html_rep.xml", and that path is handed to the stylesheet
                // as "rep".
                xml2.Save(filename + "_rep.xml");

                XsltArgumentList argsList = new XsltArgumentList();
                argsList.AddParam("rep", "", filename + "_rep.xml");

                
                // Calls ToHTMLTableau directly instead of Export, so it can pass the landscape
                // flag and the computed depth. The header and footer follow in the same order
                // Export uses.
                ExportHTML.ToHTMLTableau(xml, type, landscape, filename, argsList, niveau);
                ExportHTML.ToHTML_Header(xml, type, filename);
                ExportHTML.ToHTML_Footer(xml, type, filename);
            }
            catch (Exception e)
            {
                // Failures are only logged. The method still returns filename, so callers cannot
                // tell from the return value that rendering failed.
                LogTools.Log(e);
            }
            finally
            {
                FileAndDirectTools.ReleaseFile(filename + "_rep.xml");

            }
            return filename;
        }

        public static String ExportTableauResultat(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            int niveau = DC.Deroulement.Combats.Where(o => o.phase == phase.id).Select(o => o.niveau).DefaultIfEmpty(4).Max();
            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        public static String ExportClassementPoule(i_vue_epreuve_interface vue_epreuve, Phase phase, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        /// <summary>
        /// Builds an event-level document with club data but without the belt table.
        /// </summary>
        public static String ExportClassementFinal(i_vue_epreuve_interface vue_epreuve, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = null;


            xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        public static String ExportDiplome(i_vue_epreuve_interface vue_epreuve, String fond, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = null;


            xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();
            argsList.AddParam("fond", "", fond);

            // Only the body is rendered, with no header or footer. The background is passed as the
            // "fond" parameter.
            ExportHTML.ToHTMLClassique(xml, type, false, filename, argsList);

            return filename;
        }

        public static String ExportParticipation(i_vue_epreuve_interface vue_epreuve, String fond, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = null;


            xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();
            argsList.AddParam("fond", "", fond);

            // Same steps as ExportDiplome; only the stylesheet chosen through the ExportEnum
            // differs.
            ExportHTML.ToHTMLClassique(xml, type, false, filename, argsList);

            return filename;
        }

        public static String ExportFeuilleCombat(JudoData DC, i_vue_epreuve_interface vue_epreuve, Phase phase, int? tapis, ExportEnum type, String filename)
        {
            // The mat number may be null, and it is handed to the builder together with the phase.
            XmlDocument xml = ExportXML.CreateDocumentFeuilleCombat(DC, phase, tapis);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }

        public static String ExportDispatch(JudoData DC, int? tapis, ExportEnum type, String filename)
        {
            // Passes a null phase, so the fight sheet is built from the mat argument alone, and
            // adds belts, which ExportFeuilleCombat does not.
            XmlDocument xml = ExportXML.CreateDocumentFeuilleCombat(DC, null, tapis);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }
        public static String ExportRapportSportif(JudoData DC, Competition competition, ExportEnum type, String filename)
        {
            // Builds the whole-competition document. ExportRapportAdministratif has the same body,
            // so the two reports differ only through the ExportEnum the caller passes.
            XmlDocument xml = ExportXML.ExportCompetition(DC, competition);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }
        public static String ExportRapportAdministratif(JudoData DC, Competition competition, ExportEnum type, String filename)
        {
            XmlDocument xml = ExportXML.ExportCompetition(DC, competition);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }
        public static String ExportSelection(i_vue_epreuve_interface ep, JudoData DC, ExportEnum type, String filename)
        {
            // Qualified competitors (qualifie1 above 0) come first, ordered by that rank, and
            // those at 0 follow by name. Negative values are left out. For example, values 2, 0, 1
            // and -1 give the ranks 1 and 2, then the 0 entries, and the -1 entry is dropped.
            ICollection<vue_judoka> judokas = DC.Participants.vjudokas_epreuve[ep.id].Where(o => o.qualifie1 > 0).OrderBy(o => o.qualifie1).ToList();
            judokas = judokas.Concat(DC.Participants.vjudokas_epreuve[ep.id].Where(o => o.qualifie1 == 0).OrderBy(o => o.nom)).ToList();

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(ep, judokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }
        /// <summary>
        /// Takes the concrete vue_epreuve type instead of the interface, and adds belts and clubs
        /// before the standard render.
        /// </summary>
        public static String ExportGradeChamp(vue_epreuve vue_epreuve, JudoData DC, ExportEnum type, String filename)
        {
            XmlDocument xml = null;

            xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            XsltArgumentList argsList = new XsltArgumentList();

            return Export(xml, filename, type, argsList);
        }
    }
}
