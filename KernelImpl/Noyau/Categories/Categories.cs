/*
 * Defines three category types that fill themselves from the server's XML through
 * IElementXml.LoadXml. Each takes its id from LectureXml.Id, converted by LectureXml.Entier, and
 * its other fields from named texts. Each is shown as text by its nom.
 */
using System.Xml.Linq;

namespace KernelImpl.Noyau.Categories
{
    /// <summary>
    /// Catégorie d'âge : élément "categorieAge" (id, nom, remoteId, anneeMin, anneeMax)
    /// </summary>
    public class CategorieAge : IElementXml
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string remoteId { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Entier(LectureXml.Id(x));
            nom = LectureXml.Texte(x, "nom");
            remoteId = LectureXml.Texte(x, "remoteId");
            // The year bounds go through the same text-to-integer conversion as the id, so they
            // are stored as ints even though they arrive as text.
            anneeMin = LectureXml.Entier(LectureXml.Texte(x, "anneeMin"));
            anneeMax = LectureXml.Entier(LectureXml.Texte(x, "anneeMax"));
        }

        public override string ToString()
        {
            return nom;
        }
    }

    /// <summary>
    /// Catégorie de poids : élément "categoriePoids" (id, nom)
    /// </summary>
    public class CategoriePoids : IElementXml
    {
        public int id { get; set; }
        public string nom { get; set; }

        public void LoadXml(XElement x)
        {
            // Only id and nom are read; any other content of the categoriePoids element is
            // ignored.
            id = LectureXml.Entier(LectureXml.Id(x));
            nom = LectureXml.Texte(x, "nom");
        }

        public override string ToString()
        {
            return nom;
        }
    }

    /// <summary>
    /// Grade : élément "ceinture" (id, nom, ordre, remoteId)
    /// </summary>
    public class Ceintures : IElementXml
    {
        public int id { get; set; }
        public string nom { get; set; }
        public int ordre { get; set; }
        public string remoteId { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Entier(LectureXml.Id(x));
            nom = LectureXml.Texte(x, "nom");
            // ordre is converted to an integer, while remoteId stays as text because
            // DonneesCategories matches it against "1D", "7D" and "NO".
            ordre = LectureXml.Entier(LectureXml.Texte(x, "ordre"));
            remoteId = LectureXml.Texte(x, "remoteId");
        }

        public override string ToString()
        {
            return nom;
        }
    }
}
