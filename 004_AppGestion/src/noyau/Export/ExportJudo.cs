/*
 * Builds XML documents from the judo competition data and renders them through ExportHTML to the
 * destination path the caller gives. Most public methods pick a set of judokas, a phase or a
 * competition, create the XML with an ExportXML factory, and usually append club data with
 * AddClubs and, in most of them, AddCeintures. They then pass the document and an XsltArgumentList
 * to Export, which renders the main body, the header and the footer into the same path. Judoka
 * lists come from the shared DialogControleur.DC: either its vjudokas collection, read under a
 * TimedLock on its SyncRoot, or vjudokas_epreuve, indexed by event id. Every method returns the
 * filename it was given.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;

namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Stateless static helpers: each call builds its own XML document and argument list, so calls
    /// do not depend on one another's order.
    /// </summary>
    public static class ExportJudo
    {
        /// <summary>
        /// Exportation du XML au format demandé
        /// </summary>
        /// <param name="xml">Document XML en input</param>
        /// <param name="fileSave">Fichier de destination</param>
        /// <param name="type">Format de document</param>
        /// <param name="argsList">Paramètres de la transformation</param>
        /// <returns>Le chemin du fichier exporté</returns>
        public static string Export(XmlDocument xml, string fileSave, ExportEnum type, System.Xml.Xsl.XsltArgumentList argsList)
        {
            // The main body is the only transform that receives argsList; the header and footer
            // are rendered from the same XML into the same fileSave without parameters.
            ExportHTML.ToHTMLClassique(xml, type, false, fileSave, argsList);
            ExportHTML.ToHTML_Header(xml, type, fileSave);
            ExportHTML.ToHTML_Footer(xml, type, fileSave);
            return fileSave;
        }

        public static string ExportPesee(List<vue_epreuve_interface> vue_epreuves, JudoEntities DC, int type_pesee, bool equipe, ExportEnum type, string filename)
        {
            // An event object is passed to the XML builder only when exactly one event is
            // selected; with zero or several events it gets null.
            vue_epreuve_interface vue_epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;
            ICollection<vue_judoka> vjudokas = null;

            // With no event selected, the whole shared judoka list is exported.
            if (vue_epreuves.Count == 0)
            {
                vjudokas = new List<vue_judoka>();
                // The lock is held only while the shared collection is enumerated; ToList builds a
                // new list inside it, so the later sorting and XML steps work on that list.
                using (TimedLock tdl = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    // Two passes put names without "Judoka" before names containing it, e.g.
                    // [Martin, Judoka 3, Durand] becomes [Martin, Durand, Judoka 3] before
                    // customSort runs.
                    vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas.Where(o => !o.nom.Contains("Judoka"))).ToList();
                    vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas.Where(o => o.nom.Contains("Judoka"))).ToList();
                }
            }

            if (vue_epreuves.Count > 0)
            {
                vjudokas = new List<vue_judoka>();
                foreach (vue_epreuve_interface epreuve in vue_epreuves)
                {
                    {
                        // Lists of several events are concatenated without removing duplicates, so
                        // a judoka entered in two selected events appears twice.
                        vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas_epreuve[epreuve.id].Where(o => !o.nom.Contains("Judoka"))).ToList();
                        vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas_epreuve[epreuve.id].Where(o => o.nom.Contains("Judoka"))).ToList();
                    }
                }
            }

            // customSort receives a materialised list and its result replaces vjudokas, so any
            // order it imposes overrides the "Judoka" grouping above.
            vjudokas = OutilsInscription.customSort(vjudokas.ToList());

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(vue_epreuve, vjudokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            // type_pesee reaches the stylesheet as parameter "type" in the empty namespace.
            listParams.AddParam("type", "", type_pesee);
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        /// <summary>
        /// Starts from the shared list, replaces it with the selected events' lists when any are
        /// given, then keeps only judokas passing PeuxParticiter and optionally only those in the
        /// given phase.
        /// </summary>
        public static string ExportParticipant(List<vue_epreuve_interface> vue_epreuves, Phase phase, JudoEntities DC, int type_pesee, ExportEnum type, string filename)
        {
            vue_epreuve_interface vue_epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;
            ICollection<vue_judoka> vjudokas = null;
            using (TimedLock tdl = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
            {
                // Only the reference to the shared collection is taken under the lock; the
                // filtering below enumerates it after the lock is released.
                vjudokas = DialogControleur.DC.vjudokas;
            }
            if (vue_epreuves.Count > 0)
            {
                vjudokas = new List<vue_judoka>();
                foreach (vue_epreuve_interface epreuve in vue_epreuves)
                {
                    {
                        vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas_epreuve[epreuve.id]).ToList();
                    }
                }
            }
            // Sorting is by nom then prenom, so two judokas with the same nom are ordered by
            // prenom.
            vjudokas = vjudokas.Where(o => o.PeuxParticiter()).OrderBy(o => o.nom).ThenBy(o => o.prenom).ToList();
            if (phase != null)
            {
                // The judoka ids of the phase's Participant rows are loaded once into a list, then
                // matched in memory against each judoka's id.
                var ids = DC.Participant.Where(o => o.phase == phase.id).Select(o => o.judoka).ToList();
                vjudokas = vjudokas.Where(j => ids.Contains(j.id)).ToList();
            }

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(vue_epreuve, vjudokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            listParams.AddParam("type", "", type_pesee);
            string res = Export(xml, filename, type, listParams);

            return res;

        }

        /// <summary>
        /// Same flow as ExportPesee, except that when events are selected only judokas whose
        /// lib_equipe equals equipeLibelle are kept.
        /// </summary>
        public static string MyExportPesee(List<vue_epreuve_interface> vue_epreuves, JudoEntities DC, int type_pesee, bool equipe, ExportEnum type, string filename,string equipeLibelle)
        {
            vue_epreuve_interface vue_epreuve = vue_epreuves.Count == 1 ? vue_epreuves.FirstOrDefault() : null;
            ICollection<vue_judoka> vjudokas = null;
            // vjudokasTemp collects every judoka of the selected events before the team filter
            // narrows it into vjudokas.
            ICollection<vue_judoka> vjudokasTemp = null;

            if (vue_epreuves.Count == 0)
            {
                vjudokas = new List<vue_judoka>();
                using (TimedLock tdl = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas.Where(o => !o.nom.Contains("Judoka"))).ToList();
                    vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas.Where(o => o.nom.Contains("Judoka"))).ToList();
                }
            }

            if (vue_epreuves.Count > 0)
            {
                vjudokas = new List<vue_judoka>();
                vjudokasTemp = new List<vue_judoka>();
                foreach (vue_epreuve_interface epreuve in vue_epreuves)
                {
                    {
                        vjudokasTemp = vjudokasTemp.Concat(DialogControleur.DC.vjudokas_epreuve[epreuve.id].Where(o => !o.nom.Contains("Judoka"))).ToList();
                        vjudokasTemp = vjudokasTemp.Concat(DialogControleur.DC.vjudokas_epreuve[epreuve.id].Where(o => o.nom.Contains("Judoka"))).ToList();
                    }
                }

                // Equals is called on equipeLibelle, so a judoka with a null lib_equipe simply
                // does not match, but a null equipeLibelle throws here whenever events are
                // selected.
                vjudokas = vjudokasTemp.Where(o => equipeLibelle.Equals(o.lib_equipe)).ToList();
            }

            // With no event selected the team filter above is skipped and the whole shared list is
            // sorted and exported.
            vjudokas = OutilsInscription.customSort(vjudokas.ToList());

            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(vue_epreuve, vjudokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            listParams.AddParam("type", "", type_pesee);
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportPouleRepartition(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, ExportEnum type, string filename)
        {
            // The pool exports all build the phase document with landscape set to false and pass
            // an empty argument list to Export.
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, false);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportPouleCompetition(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, bool horizontal, ExportEnum type, string filename)
        {
            // horizontal is not forwarded here; the document and the empty argument list are the
            // same as for the other pool exports.
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, false);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportPouleResultat(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, ExportEnum type, string filename)
        {
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, false);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportTableauCompetition(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, ExportEnum type, string filename, bool landscape)
        {
            // Unlike the other phase exports, landscape is forwarded both to the phase document
            // and to the bracket transform.
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, landscape);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            IList<Combat> combats = DC.Combat.Where(o => o.phase == phase.id).ToList();
            // niveau is the highest combat level in the phase, e.g. fights at levels 2, 3 and 5
            // give 5; a phase without fights falls back to 4.
            int niveau = combats.Count > 0 ? combats.Max(o => o.niveau) : 4;

            try
            {
                // The side file filename + "_rep.xml" is claimed before it is written and released
                // in the finally block, even when rendering fails.
                FileAndDirectTools.NeedAccessFile(filename + "_rep.xml");
                // The repechage data is saved as a separate XML file, and the stylesheet receives
                // that file's path as parameter "rep".
                XmlDocument xmlRep = ExportXML.CreateDocumentPhaseRepechage(vue_epreuve, phase, DC);
                xmlRep.Save(filename + "_rep.xml");

                System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
                listParams.AddParam("rep", "", filename + "_rep.xml");
                // The bracket body is rendered by ToHTMLTableau with niveau instead of through
                // Export; the header and footer follow, and ToHTML_Category also receives niveau.
                ExportHTML.ToHTMLTableau(xml, type, landscape, filename, listParams, niveau);
                ExportHTML.ToHTML_Header(xml, type, filename);
                ExportHTML.ToHTML_Footer(xml, type, filename);
                ExportHTML.ToHTML_Category(xml, type, filename,niveau);
            }
            catch (System.Exception ex) { LogTools.Log(ex); }
            finally 
            { 
                FileAndDirectTools.ReleaseFile(filename + "_rep.xml");
            }
            return filename;
        }

        public static string ExportTableauResultat(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, ExportEnum type, string filename)
        {
            // The phase document is built with landscape false and rendered through Export with an
            // empty argument list.
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, false);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            // As in the bracket export above, a phase with no fights is treated as level 4.
            int niveau = DC.Combat.Where(o => o.phase == phase.id).Select(o => o.niveau).ToList().DefaultIfEmpty(4).Max();

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportClassementPoule(vue_epreuve_interface vue_epreuve, Phase phase, JudoEntities DC, ExportEnum type, string filename)
        {
            // Same document and rendering as the pool exports, with no stylesheet parameters.
            XmlDocument xml = ExportXML.CreateDocumentPhase(vue_epreuve, phase, DC, false);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        /* Classement final */

        public static string ExportClassementFinal(vue_epreuve_interface vue_epreuve, JudoEntities DC, ExportEnum type, string filename)
        {
            XmlDocument xml = null;

            {
                // The ranking document is built from the event alone and gets only club data;
                // AddCeintures is not applied.
                xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
                ExportXML.AddClubs(ref xml, DC);
            }

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        /* Diplomes */

        public static string ExportDiplome(vue_epreuve_interface vue_epreuve, string fond, JudoEntities DC, ExportEnum type, string filename)
        {
            XmlDocument xml = null;
            {
                // Same event document as the final ranking, but only the main body transform runs,
                // with no header or footer.
                xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
                ExportXML.AddClubs(ref xml, DC);
            }

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            // fond reaches the stylesheet as parameter "fond" in the empty namespace.
            listParams.AddParam("fond", "", fond);

            ExportHTML.ToHTMLClassique(xml, type, false, filename, listParams);
            return filename;
        }

        /* Participation */

        public static string ExportParticipation(vue_epreuve_interface vue_epreuve, string fond, JudoEntities DC, ExportEnum type, string filename)
        {
            XmlDocument xml = null;
            {
                // Identical to ExportDiplome in data and parameters; the output differs only
                // through the given type and filename.
                xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
                ExportXML.AddClubs(ref xml, DC);
            }

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            listParams.AddParam("fond", "", fond);

            ExportHTML.ToHTMLClassique(xml, type, false, filename, listParams);
            return filename;
        }

        /* Feuille de combat */

        public static string ExportFeuilleCombat(JudoEntities DC, vue_epreuve_interface vue_epreuve, Phase phase, int? tapis, ExportEnum type, string filename)
        {
            // tapis is nullable and is forwarded unchanged to the fight sheet builder together
            // with the phase.
            XmlDocument xml = ExportXML.CreateDocumentFeuilleCombat(DC, phase, tapis);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        /* Dispatch final */

        public static string ExportDispatch(JudoEntities DC, int? tapis, ExportEnum type, string filename)
        {
            // Differs from ExportFeuilleCombat only by passing null as the phase; the selection is
            // then left to CreateDocumentFeuilleCombat with tapis.
            XmlDocument xml = ExportXML.CreateDocumentFeuilleCombat(DC, null, tapis);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportRapportSportif(JudoEntities DC, Competition competition, ExportEnum type, string filename)
        {
            // Both reports build the same competition document with AddCeintures and AddClubs;
            // they differ only by the type and filename the caller gives.
            XmlDocument xml = ExportXML.ExportCompetition(DC, competition);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportRapportAdministratif(JudoEntities DC, Competition competition, ExportEnum type, string filename)
        {
            // Same steps as ExportRapportSportif, so any change to the report data must be applied
            // to both methods.
            XmlDocument xml = ExportXML.ExportCompetition(DC, competition);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);

            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportSelection(vue_epreuve_interface vue_epreuve, JudoEntities DC, ExportEnum type, string filename)
        {
            ICollection<vue_judoka> vjudokas = null;
            {
                // Qualified judokas come first, ascending by qualifie1, then unqualified ones by
                // nom; e.g. values 2, 0, 1, -1 give 1, 2, then the zeros, and -1 is left out
                // because it is neither positive nor zero.
                vjudokas = DialogControleur.DC.vjudokas_epreuve[vue_epreuve.id].Where(o => o.qualifie1 > 0).OrderBy(o => o.qualifie1).ToList();
                vjudokas = vjudokas.Concat(DialogControleur.DC.vjudokas_epreuve[vue_epreuve.id].Where(o => o.qualifie1 == 0).OrderBy(o => o.nom)).ToList();
            }
            // customSort is not applied here, so the qualification order built above is the order
            // given to the XML.
            XmlDocument xml = ExportXML.CreateDocumentJudokasEpreuve(vue_epreuve, vjudokas, DC);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }

        public static string ExportGradeChamp(vue_epreuve vue_epreuve, JudoEntities DC, ExportEnum type, string filename)
        {
            // Takes the concrete vue_epreuve rather than the interface and builds the event
            // document with AddCeintures and AddClubs.
            XmlDocument xml = ExportXML.CreateDocumentEpreuve(DC, vue_epreuve);
            ExportXML.AddCeintures(ref xml, DC);
            ExportXML.AddClubs(ref xml, DC);
            System.Xml.Xsl.XsltArgumentList listParams = new System.Xml.Xsl.XsltArgumentList();
            string res = Export(xml, filename, type, listParams);

            return res;
        }
    }
}
