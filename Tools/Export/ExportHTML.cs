/*
 * Turns an XML document into HTML files by running an XSLT sheet embedded in the library.
 * FeuilleStyle picks the sheet for an export type, and the ToHTML methods choose the output name
 * and the parameters. Transforme then loads the sheet, applies it and writes the file. Body pages
 * use the caller's argument list, while header, footer and category pages each build a fresh list
 * with the type name and a level.
 */
using System.IO;
using System.Reflection;
using System.Xml;
using System.Xml.Xsl;
using Tools.Enum;

namespace Tools.Export
{
    /// <summary>
    /// Documents XML en pages HTML : une feuille de style XSLT par type de document
    /// (ressources data/xslt/*.xslt de la bibliothèque), plus l'en-tête et le pied de page
    /// </summary>
    public static class ExportHTML
    {
        /// <summary>
        /// Feuille de style d'un type d'export (nom de la ressource sans extension)
        /// </summary>
        public static string FeuilleStyle(ExportEnum type)
        {
            switch (type)
            {
                case ExportEnum.ParticipantGroupes:
                case ExportEnum.ParticipantEpreuve:
                case ExportEnum.PeseeClub:
                case ExportEnum.PeseeEpreuve:
                case ExportEnum.RapportSelection:
                    return "participants";
                case ExportEnum.RepartitionPouleEpreuve:
                case ExportEnum.RepartitionPouleCompetition:
                case ExportEnum.RepartitionRepartition:
                    return "poules";
                case ExportEnum.FeuilleCombat:
                case ExportEnum.FeuilleCombatPoule:
                case ExportEnum.FeuilleCombatTableau:
                case ExportEnum.Dispatch:
                    return "combats";
                case ExportEnum.ResultatPouleEpreuve:
                case ExportEnum.ResultatPouleShiaijoEpreuve:
                case ExportEnum.ResultatTableauEpreuve:
                    return "resultats";
                case ExportEnum.ClassementFinalEpreuve:
                case ExportEnum.ClassementPouleEpreuve:
                case ExportEnum.GradeChampion:
                    return "classement";
                case ExportEnum.DiplomeEpreuve:
                case ExportEnum.ParticipationEpreuve:
                    return "diplome";
                // Any export type not listed here falls back to the "rapport" sheet.
                default:
                    return "rapport";
            }
        }

        public static void ToHTMLClassique(XmlDocument xml, ExportEnum type, bool landscape, string fileSave, XsltArgumentList argsList)
        {
            // The parameter is added to the caller's list, so passing a list that already holds
            // "landscape" makes AddParam throw.
            argsList.AddParam("landscape", "", landscape);
            Transforme(xml, FeuilleStyle(type), fileSave + ".html", argsList);
        }

        /// <summary>
        /// Tableau : le niveau (nombre de tours) va à la feuille de style
        /// </summary>
        public static void ToHTMLTableau(XmlDocument xml, ExportEnum type, bool landscape, string fileSave, XsltArgumentList argsList, int niveau)
        {
            // niveau is added before the body call, so the list passed in must contain neither
            // niveau nor landscape.
            argsList.AddParam("niveau", "", niveau);
            ToHTMLClassique(xml, type, landscape, fileSave, argsList);
        }

        public static void ToHTML_Header(XmlDocument xml, ExportEnum type, string fileSave)
        {
            // Header and footer get level 0; fileSave "poules" gives "poules_header.html" and
            // "poules_footer.html".
            Transforme(xml, "header", fileSave + "_header.html", Arguments(type, 0));
        }

        public static void ToHTML_Footer(XmlDocument xml, ExportEnum type, string fileSave)
        {
            Transforme(xml, "footer", fileSave + "_footer.html", Arguments(type, 0));
        }

        /// <summary>
        /// Titre de la catégorie d'un tableau (en-tête avec le niveau)
        /// </summary>
        public static void ToHTML_Category(XmlDocument xml, ExportEnum type, string fileSave, int niveau)
        {
            // Uses the header sheet with the real level, written to a separate "_category" file.
            Transforme(xml, "header", fileSave + "_category.html", Arguments(type, niveau));
        }

        private static XsltArgumentList Arguments(ExportEnum type, int niveau)
        {
            XsltArgumentList args = new XsltArgumentList();
            args.AddParam("type", "", type.ToString());
            args.AddParam("niveau", "", niveau);
            return args;
        }

        private static void Transforme(XmlDocument xml, string feuille, string fichier, XsltArgumentList argsList)
        {
            XslCompiledTransform xslt = new XslCompiledTransform();
            // Sheet "poules" is read from the resource Tools.data.xslt.poules.xslt; the settings
            // below leave scripts in the sheet disabled.
            using (Stream s = Assembly.GetExecutingAssembly().GetManifestResourceStream("Tools.data.xslt." + feuille + ".xslt"))
            using (XmlReader r = XmlReader.Create(s))
            {
                // document() lit le fichier des repêchages passé en paramètre "rep"
                xslt.Load(r, new XsltSettings(true, false), new XmlUrlResolver());
            }
            // The file is overwritten rather than appended to, and written as UTF-8 without a byte
            // order mark.
            using (StreamWriter w = new StreamWriter(fichier, false, new System.Text.UTF8Encoding(false)))
            {
                xslt.Transform(xml, argsList, w);
            }
        }
    }
}
