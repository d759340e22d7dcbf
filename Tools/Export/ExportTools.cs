/*
 * Gathers what the export features need: the folder each export is written to, the file-name
 * prefix of each export kind, the list of export choices for a screen, the local and remote
 * addresses of a competition's site, and a QR code as a PDF. getDirectory builds
 * ConstantFile.ExportSite_dir/competition with an optional common or event sub-folder, running
 * each name through OutilsTools.TraiteChaine, and creates the folder on disk. When no competition
 * is passed it falls back to default_competition, so that property must be set first.
 * GetExportItem picks ExportEnum values by competition type and window number, then wraps each one
 * in an ExportItemStruct. The URL builders and ExportQrCode share no state with the rest.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using QRCoder;
using Tools.Enum;
using Tools.Outils;
using Tools.Struct;

namespace Tools.Export
{
    /// <summary>
    /// Dossiers, noms et listes des exports
    /// </summary>
    public static class ExportTools
    {
        /// <summary>
        /// Dossier de la compétition en cours dans le site exporté
        /// </summary>
        public static string default_competition { get; set; }

        /// <summary>
        /// Dossier d'export (créé s'il manque, sans séparateur final) : ExportSite_dir/compétition, puis /common ou /épreuve.
        /// Sans compétition, celle de default_competition.
        /// </summary>
        public static string getDirectory(bool common = false, string epreuve = null, string competition = null)
        {
            // An explicit competition always wins over default_competition; the name goes through
            // TraiteChaine before it becomes a folder name.
            string dossier = ConstantFile.ExportSite_dir + "/" + OutilsTools.TraiteChaine(competition ?? default_competition);
            // common is tested first, so getDirectory(true, "X") gives
            // ExportSite_dir/competition/common and the epreuve argument is ignored.
            if (common)
            {
                dossier += "/common";
            }
            else if (epreuve != null)
            {
                dossier += "/" + OutilsTools.TraiteChaine(epreuve);
            }
            // CreateDirectory creates every missing level and does nothing when the folder already
            // exists, so the path returned is always an existing folder.
            Directory.CreateDirectory(dossier);
            return dossier;
        }

        /// <summary>
        /// Préfixe des fichiers d'un type d'export
        /// </summary>
        public static string getFileName(ExportEnum type)
        {
            // Example: ExportEnum.PeseeEpreuve gives "peseeepreuve_", the lower-case enum name
            // with a trailing underscore.
            return type.ToString().ToLower() + "_";
        }

        /// <summary>
        /// Exports proposés : sans fenêtre, ceux de la page Export de l'accueil selon le type de compétition ;
        /// sinon ceux d'une épreuve (fenêtre 1 : inscription, 4 : tapis, autre : phase selon son type)
        /// </summary>
        public static IList<ExportItemStruct> GetExportItem(CompetitionTypeEnum type, int? fenetre = null, TypePhaseEnum phase = TypePhaseEnum.Undefined)
        {
            // Equipe and CompetitionIpponShobu share the team lists, and ShiaiJudo and SHIAI share
            // the shiai lists. Any other type falls to the general branch.
            bool equipe = type == CompetitionTypeEnum.Equipe || type == CompetitionTypeEnum.CompetitionIpponShobu;
            bool shiai = type == CompetitionTypeEnum.ShiaiJudo || type == CompetitionTypeEnum.SHIAI;
            List<ExportEnum> liste = new List<ExportEnum>();
            // Branch order matters here. With no window, the competition type alone chooses the
            // list. Windows 1 and 4 have fixed lists. Any other window number, including 0,
            // reaches the phase branch.
            if (fenetre == null && equipe)
            {
                liste.AddRange(new[] { ExportEnum.ListeEpreuveEquipe, ExportEnum.ListeEquipeEpreuve, ExportEnum.ExcelEquipiers, ExportEnum.FeuilleMargeEquipe,
                    ExportEnum.PeseeEquipe, ExportEnum.DiplomeEquipe, ExportEnum.DiplomeIndividuelEquipe, ExportEnum.ExcelMedaille,
                    ExportEnum.ExcelListeParticipantCompetitionEquipe, ExportEnum.ExcelListeEquipeCompetitionEquipe, ExportEnum.ListeExcelCompetitionIndividuelleEquipe,
                    ExportEnum.CompetitionIndividuelleAvecFlag, ExportEnum.ExportXMLDialogOrganisateurEquipe, ExportEnum.IndiceTapisEquipePDF });
            }
            else if (fenetre == null && shiai)
            {
                liste.AddRange(new[] { ExportEnum.ListeInscriptionShiai, ExportEnum.ListeInscriptionKata, ExportEnum.InscriptionShiai, ExportEnum.InscriptionKata,
                    ExportEnum.PeseeProvisoire, ExportEnum.ConvocationTapis, ExportEnum.ConvocationTapisByCat, ExportEnum.ScoreProvisoire, ExportEnum.ResultatShiai,
                    ExportEnum.ResultatKata, ExportEnum.ResultatCategorie, ExportEnum.GestionResultat, ExportEnum.ListeDiplome, ExportEnum.TousDiplome,
                    ExportEnum.ExtranetUtilisation });
            }
            else if (fenetre == null)
            {
                liste.AddRange(new[] { ExportEnum.STARTSHEET_COMPETITION, ExportEnum.STARTSHEET_EPREUVE, ExportEnum.POINTSHEET_COMPETITION, ExportEnum.POINTSHEET_EPREUVE,
                    ExportEnum.PLANWORKSHEET_COMPETITION, ExportEnum.PLANWORKSHEET_EPREUVE, ExportEnum.RESULT_COMPETITION, ExportEnum.RESULT_EPREUVE,
                    ExportEnum.STATS_EPREUVE, ExportEnum.EXPFFJDA_COMPETITION, ExportEnum.EXPFFJDA_EPREUVE, ExportEnum.EXPADE_COMPETITION,
                    ExportEnum.EXPADE_EPREUVE, ExportEnum.DIPLOME_EPREUVE, ExportEnum.PLANNING_TAPIS });
            }
            else if (fenetre == 1)
            {
                liste.AddRange(new[] { ExportEnum.ParticipantEpreuve, ExportEnum.PeseeEpreuve });
            }
            else if (fenetre == 4)
            {
                liste.AddRange(new[] { ExportEnum.PLANNING_TAPIS, ExportEnum.FeuilleCombat, ExportEnum.MatchR });
            }
            else
            {
                // Three spellings of the pool phase are accepted. Undefined and every other phase
                // value give the bracket exports instead.
                bool poule = phase == TypePhaseEnum.Poule || phase == TypePhaseEnum.POULE || phase == TypePhaseEnum.Poules;
                liste.AddRange(poule
                    ? new[] { ExportEnum.RepartitionPouleEpreuve, ExportEnum.FeuilleCombatPoule, ExportEnum.ResultatPouleEpreuve, ExportEnum.ClassementPouleEpreuve }
                    : new[] { ExportEnum.FeuilleCombatTableau, ExportEnum.ResultatTableauEpreuve });
                // These three follow the phase-specific items for every phase window, whatever the
                // competition type.
                liste.AddRange(new[] { ExportEnum.ClassementFinalEpreuve, ExportEnum.DiplomeEpreuve, ExportEnum.ParticipationEpreuve });
                // Shiai gets only the bracket match sheet. Team competitions get nothing more.
                // Every other type gets the XML and participation-diploma items.
                if (shiai)
                {
                    liste.Add(ExportEnum.FEUILLE_MATCHS_BRACKET);
                }
                else if (!equipe)
                {
                    liste.AddRange(new[] { ExportEnum.COMPETITION_XML, ExportEnum.COMPETITION_XML1, ExportEnum.COMPETITION_XML2,
                        ExportEnum.DIPLOME_PARTICIPATION, ExportEnum.DIPLOME_PARTICIPATION1 });
                }
            }
            // Value holds the enum's integer value. In Nom, underscores become spaces, so
            // STARTSHEET_COMPETITION becomes "STARTSHEET COMPETITION", while camel-case names such
            // as PeseeEpreuve are kept as they are.
            return liste.Select(e => new ExportItemStruct { Value = (int)e, Nom = e.ToString().Replace('_', ' ') }).ToList();
        }

        /// <summary>
        /// Adresse du site de la compétition sur le mini-site local
        /// </summary>
        public static string GetURLSiteLocal(string ip, int port, string competition)
        {
            return "http://" + ip + ":" + port + "/" + competition + "/";
        }

        /// <summary>
        /// Adresse du site de la compétition sur le site distant (NetworkTools.HTTP_SUIVI_URL)
        /// </summary>
        public static string GetURLSiteFTP(string competition)
        {
            // No separator is added, so HTTP_SUIVI_URL is joined directly to the competition name,
            // and the result ends with a slash.
            return NetworkTools.HTTP_SUIVI_URL + competition + "/";
        }

        /// <summary>
        /// PDF d'une page portant le QR code du texte (null sans texte)
        /// </summary>
        public static byte[] ExportQrCode(string texte)
        {
            // Null and empty text both return null instead of a PDF, so callers must test the
            // result.
            if (string.IsNullOrEmpty(texte))
            {
                return null;
            }
            // Error-correction level Q lets a reader recover the code with roughly a quarter of it
            // damaged.
            QRCodeData donnees = new QRCodeGenerator().CreateQrCode(texte, QRCodeGenerator.ECCLevel.Q);
            // The 20 passed to GetGraphic is the size in pixels of each QR module; the bytes
            // returned are a whole PDF document.
            return new PdfByteQRCode(donnees).GetGraphic(20);
        }
    }
}
