/*
 * Backs the export pages' background workers. ExportWork passes an ExportStruct to Exporter and
 * stores the produced path in ResultPDF, and ExportCompleted then prints or opens that file.
 * Exporter maps the requested type onto a document type with TypeExportation. Spreadsheets are
 * written straight from the database by ExportXLS. Every other type rebuilds the whole competition
 * as JudoData from Common.ExportCS, copies the page options onto an Exportation and lets it write
 * the file. Events and phases chosen on the page are matched to their JudoData counterparts by id.
 */
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using AppGestion.Controles;
using AppGestion.noyau.model;
using AppGestion.noyau.Struct;
using AppGestion.Server.Communication;
using AppPrint.Export;
using KernelImpl;
using Tools.Enum;
using Tools.Export;
using Tools.Outils;
using KOrganisation = KernelImpl.Noyau.Organisation;

namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Exports des pages Export : les documents sont ceux de AppPrint (Exportation), faits sur la
    /// compétition lue comme la lisent les clients ; les tableurs sont ceux de ExportXLS, sur la base
    /// </summary>
    public static class ExportWorker
    {
        /// <summary>
        /// Documents qui se font sans épreuve (toute la compétition, ou par tapis)
        /// </summary>
        private static readonly ExportEnum[] SansEpreuve = { ExportEnum.ParticipantEpreuve, ExportEnum.PeseeEpreuve, ExportEnum.PeseeClub, ExportEnum.FeuilleCombat,
            ExportEnum.Dispatch, ExportEnum.RapportAdmin, ExportEnum.RapportSportif, ExportEnum.ToExtranet, ExportEnum.COMPETITION_XML };

        /// <summary>
        /// DoWork : e.Argument est l'ExportStruct, rendu en e.Result avec le fichier produit
        /// </summary>
        public static void ExportWork(object sender, DoWorkEventArgs e)
        {
            // Any exception here or in Exporter, including a failed cast, ends DoWork and reaches
            // ExportCompleted as e.Error.
            ExportStruct s = (ExportStruct)e.Argument;
            // Exporter runs on the worker thread. ResultPDF holds whatever path it returns,
            // including spreadsheet and XML paths.
            s.ResultPDF = Exporter(s);
            e.Result = s;
        }

        /// <summary>
        /// Le fichier produit est imprimé ou ouvert ; rien sans fichier (envoi à l'extranet)
        /// </summary>
        public static void ExportCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // When DoWork has thrown, reading e.Result would rethrow the error, so the handler
            // logs it and returns before touching Result.
            if (e.Error != null)
            {
                LogTools.Log(e.Error);
                return;
            }
            ExportStruct s = (ExportStruct)e.Result;
            // A null or blank path ends the handler without printing or opening anything.
            if (string.IsNullOrWhiteSpace(s.ResultPDF)) return;
            if (s.Print)
            {
                OutilsTools.PrintPDF(s.ResultPDF);
            }
            else
            {
                OutilsTools.OpenPDF(s.ResultPDF);
            }
        }

        /// <summary>
        /// Produit le fichier demandé et rend son chemin
        /// </summary>
        public static string Exporter(ExportStruct s)
        {
            // For example, FeuilleCombatPoule becomes FeuilleCombat. A type that is not mapped
            // comes back unchanged.
            ExportEnum type = TypeExportation(s.Selected, s.Diplomepart);
            // An extranet request becomes the competition XML file when the page asked for that
            // file.
            if (type == ExportEnum.ToExtranet && s.CompetitionXML)
            {
                type = ExportEnum.COMPETITION_XML;
            }
            // This base path is used only by the spreadsheet and XML branches, which add their
            // extension. Other documents get their path from export.Exporter.
            string fichier = ExportTools.getDirectory() + "/" + ExportTools.getFileName(type);

            // Tableurs
            if (type == ExportEnum.Excel || type == ExportEnum.ExportErreurFile)
            {
                fichier += ".xlsx";
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    // The Excel export uses the page's competition, or the current one when none
                    // was given.
                    if (type == ExportEnum.Excel)
                        ExportXLS.exportation(s.Competition ?? DialogControleur.DC.competition, DC, fichier);
                    else
                        ExportXLS.exportationErreurs(fichier);
                }
                // Spreadsheets return here, before the full JudoData read below.
                return fichier;
            }

            // Every non-spreadsheet type reads the whole competition, even when only one event is
            // printed.
            JudoData data = LectureJudoData();
            Exportation export = new Exportation();
            export.Type = type;
            export.WithLogo = s.WithLogo;
            export.Landscape = s.Landscape;
            // The competition is looked up by id in JudoData. It stays null when no competition
            // was given, or when no competition there has that id.
            export.Competition = s.Competition == null ? null : data.Organisation.Competitions.FirstOrDefault(o => o.id == s.Competition.id);
            // Les épreuves sont classées par sexe
            export.Epreuves = s.Epreuves.Where(o => o != null).OrderBy(o => (o as vue_epreuve)?.lib_sexe).Select(o => Epreuve(data, o)).Where(o => o != null).ToList();
            // Sans épreuve choisie, les documents faits par épreuve portent sur toutes celles de la compétition
            if (export.Epreuves.Count == 0 && !SansEpreuve.Contains(type))
            {
                // Team competitions, judged from the current competition, take every team event.
                // Otherwise an individual event is kept when no competition was given, or when an
                // Epreuve with the same id belongs to it. For example, with s.Competition id 2, an
                // event whose Epreuve lies in competition 3 is left out.
                export.Epreuves = DialogControleur.DC.competition.IsEquipe()
                    ? data.Organisation.vepreuves_equipe.Cast<KOrganisation.i_vue_epreuve_interface>().ToList()
                    : data.Organisation.vepreuves.Where(o => s.Competition == null || data.Organisation.Epreuves.Any(e => e.id == o.id && e.competition == s.Competition.id)).Cast<KOrganisation.i_vue_epreuve_interface>().ToList();
            }
            // Phases with no JudoData counterpart of the same id are dropped silently.
            export.Phases = s.Phases.Where(o => o != null).Select(p => data.Deroulement.Phases.FirstOrDefault(o => o.id == p.id)).Where(o => o != null).ToList();
            export.Tapis = s.Tapis;
            export.ListTapis = s.ListTapis;
            export.TypePesee = s.Type_pesee;
            export.ExportPeseeClub = s.ExportPeseeClub;
            export.Login = s.Login;
            export.Mdp = s.Mdp;
            export.Structure = s.Structure;
            // Fond is overwritten only when the page supplies one.
            if (s.Fond != null) export.Fond = s.Fond;
            // Progress messages from the export are only traced at INFORM level. The busy flag is
            // ignored.
            export.MI2 = (busy, info) => LogTools.Trace(info, LogTools.Level.INFORM);

            // Fichier XML de la compétition
            if (type == ExportEnum.COMPETITION_XML)
            {
                fichier += ".xml";
                // The file is written for the chosen competition, or for data.competition when
                // none was chosen.
                AppPrint.Export.ExportXML.ExportCompetition(data, export.Competition ?? data.competition).Save(fichier);
                return fichier;
            }
            // All remaining document types are produced by Exportation, which returns the path.
            return export.Exporter(data);
        }

        /// <summary>
        /// Type de document de Exportation qui répond au type demandé par une page ou un contrôleur
        /// </summary>
        public static ExportEnum TypeExportation(ExportEnum type, bool diplomepart)
        {
            // Collapses the many types requested by pages and controllers onto the document types
            // that Exportation and Exporter handle. A type not listed is returned as it is. The
            // result decides the branch in Exporter: Excel and ExportErreurFile go to the
            // spreadsheet branch, COMPETITION_XML to the XML branch, and everything else to
            // Exportation.
            switch (type)
            {
                case ExportEnum.STARTSHEET_COMPETITION:
                case ExportEnum.STARTSHEET_EPREUVE:
                case ExportEnum.ListeEpreuveEquipe:
                case ExportEnum.ListeEquipeEpreuve:
                case ExportEnum.ListeInscriptionShiai:
                case ExportEnum.ListeInscriptionKata:
                case ExportEnum.InscriptionShiai:
                case ExportEnum.InscriptionKata:
                    return ExportEnum.ParticipantEpreuve;
                case ExportEnum.POINTSHEET_COMPETITION:
                case ExportEnum.POINTSHEET_EPREUVE:
                case ExportEnum.FeuilleMargeEquipe:
                case ExportEnum.PeseeProvisoire:
                    return ExportEnum.PeseeEpreuve;
                case ExportEnum.PeseeEquipe:
                case ExportEnum.InscriptionEquipe:
                    return ExportEnum.PeseeClub;
                case ExportEnum.PLANWORKSHEET_COMPETITION:
                case ExportEnum.PLANWORKSHEET_EPREUVE:
                    return ExportEnum.RepartitionPouleCompetition;
                case ExportEnum.FeuilleCombatPoule:
                case ExportEnum.FeuilleCombatTableau:
                case ExportEnum.FEUILLE_MATCHS_BRACKET:
                case ExportEnum.MatchB:
                case ExportEnum.MatchR:
                case ExportEnum.PLANNING_TAPIS:
                case ExportEnum.TAPIS_HTML:
                    return ExportEnum.FeuilleCombat;
                case ExportEnum.TABLEAU_HTML:
                case ExportEnum.TABLEAU_HTML_LANDSCAPE:
                case ExportEnum.TABLEAU_PDF:
                    return ExportEnum.ResultatTableauEpreuve;
                case ExportEnum.COMBAT_IMG:
                case ExportEnum.ARBITRAGE_IMG:
                case ExportEnum.Resultat:
                case ExportEnum.ScoreProvisoire:
                case ExportEnum.ResultatShiai:
                case ExportEnum.ResultatKata:
                case ExportEnum.ResultatCategorie:
                    return ExportEnum.ResultatAll;
                case ExportEnum.CLASSEMENT_HTML:
                case ExportEnum.CLASSEMENT_PDF:
                case ExportEnum.CLASSEMENT_FINAL_HTML:
                case ExportEnum.CLASSEMENT_FINAL_PDF:
                case ExportEnum.RESULT_EPREUVE:
                    return ExportEnum.ClassementFinalEpreuve;
                case ExportEnum.RESULT_COMPETITION:
                case ExportEnum.CompetitionIndividuelleAvecFlag:
                case ExportEnum.GestionResultat:
                case ExportEnum.Palmares:
                    return ExportEnum.ClassementFinalCompetition;
                case ExportEnum.STATS_EPREUVE:
                    return ExportEnum.RapportSportif;
                case ExportEnum.IndiceTapisEquipePDF:
                case ExportEnum.ConvocationTapis:
                case ExportEnum.ConvocationTapisByCat:
                case ExportEnum.OrdrePassage:
                    return ExportEnum.Dispatch;
                case ExportEnum.DIPLOME_EPREUVE:
                case ExportEnum.DIPLOME_PARTICIPATION:
                case ExportEnum.DiplomeEquipe:
                case ExportEnum.DiplomeIndividuelEquipe:
                case ExportEnum.ListeDiplome:
                case ExportEnum.TousDiplome:
                    // The same diploma requests give participation diplomas when diplomepart is
                    // true, otherwise event diplomas. DIPLOME_PARTICIPATION1 below gives
                    // participation diplomas whatever the flag says.
                    return diplomepart ? ExportEnum.ParticipationEpreuve : ExportEnum.DiplomeEpreuve;
                case ExportEnum.DIPLOME_PARTICIPATION1:
                    return ExportEnum.ParticipationEpreuve;
                case ExportEnum.EXPFFJDA_COMPETITION:
                case ExportEnum.EXPFFJDA_EPREUVE:
                case ExportEnum.ExcelEquipiers:
                case ExportEnum.ExcelMedaille:
                case ExportEnum.ExcelListeParticipantCompetitionEquipe:
                case ExportEnum.ExcelListeEquipeCompetitionEquipe:
                case ExportEnum.ListeExcelCompetitionIndividuelleEquipe:
                    // These all take the spreadsheet branch of Exporter and the competition-wide
                    // ExportXLS.exportation.
                    return ExportEnum.Excel;
                case ExportEnum.EXPADE_COMPETITION:
                case ExportEnum.EXPADE_EPREUVE:
                case ExportEnum.ExtranetUtilisation:
                    // Exporter then turns ToExtranet into COMPETITION_XML when CompetitionXML is
                    // set.
                    return ExportEnum.ToExtranet;
                case ExportEnum.COMPETITION_XML1:
                case ExportEnum.COMPETITION_XML2:
                case ExportEnum.ExportXMLDialogOrganisateurEquipe:
                    return ExportEnum.COMPETITION_XML;
                default:
                    return type;
            }
        }

        /// <summary>
        /// L'épreuve de 001 qui porte l'id d'une épreuve de la base (individuelle ou par équipes)
        /// </summary>
        public static KOrganisation.i_vue_epreuve_interface Epreuve(JudoData data, vue_epreuve_interface epreuve)
        {
            // The runtime type chooses the list: a vue_epreuve_equipe is searched among the team
            // events, anything else among the individual ones. The result is null when no id
            // matches, and Exporter drops those nulls.
            if (epreuve is vue_epreuve_equipe)
                return data.Organisation.vepreuves_equipe.FirstOrDefault(o => o.id == epreuve.id);
            return data.Organisation.vepreuves.FirstOrDefault(o => o.id == epreuve.id);
        }

        /// <summary>
        /// Toute la compétition de la base, dans le document que le serveur envoie aux tables (Common.ExportCS)
        /// </summary>
        public static JudoData LectureJudoData()
        {
            // The context is needed only while Common.ExportCS builds the XML document. JudoData
            // is then read from that document.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                return LectureJudoData(DC);
            }
        }

        public static JudoData LectureJudoData(JudoEntities DC)
        {
            // The data sits under serverjudo/valeur. If serverjudo is missing, the second Element
            // call runs on null and throws NullReferenceException.
            return LectureJudoData(Common.ExportCS(DC).Element("serverjudo").Element("valeur"));
        }

        /// <summary>
        /// Lecture d'un élément valeur dans l'ordre des clients : structures, catégories, logos,
        /// organisation, participants, déroulement
        /// </summary>
        public static JudoData LectureJudoData(XElement element)
        {
            // The readers that receive data get the partly filled object, so each one sees only
            // what the readers before it have loaded. The sequence runs structures, categories,
            // logos, competitions and events, participants, then phases through fights.
            JudoData data = new JudoData();
            data.Structures.lecture_clubs(element);
            data.Structures.lecture_comites(element);
            data.Structures.lecture_secteurs(element);
            data.Structures.lecture_ligues(element);
            data.Structures.lecture_pays(element);
            data.Categories.lecture_cateages(element);
            data.Categories.lecture_catepoids(element);
            data.Categories.lecture_ceintures(element);
            data.Logos.lecture_logos(element);
            data.Organisation.lecture_competitions(element, data);
            data.Organisation.lecture_epreuves_equipe(element, data);
            data.Organisation.lecture_epreuves(element, data);
            data.Participants.lecture_epreuves_judokas(element, data);
            data.Participants.lecture_equipes(element);
            data.Participants.lecture_judokas(element, data);
            data.Deroulement.lecture_phases(element);
            data.Deroulement.lecture_participants(element);
            data.Deroulement.lecture_decoupages(element);
            data.Deroulement.lecture_poules(element);
            data.Deroulement.lecture_groupes(element, data);
            data.Deroulement.lecture_rencontres(element);
            data.Deroulement.lecture_feuilles(element);
            data.Deroulement.lecture_combats(element, data);
            return data;
        }
    }
}
