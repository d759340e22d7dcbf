using System.Xml.Linq;
using KernelImpl.Noyau.Categories;

namespace KernelImpl
{
    /// <summary>
    /// Catégories d'âge, de poids et grades (message Categories)
    /// </summary>
    public class DonneesCategories
    {
        public Liste<CategorieAge> CAges { get; } = new Liste<CategorieAge>();
        public Liste<CategoriePoids> CPoids { get; } = new Liste<CategoriePoids>();
        public Liste<Ceintures> Grades { get; } = new Liste<Ceintures>();

        public void lecture_cateages(XElement element)
        {
            LectureXml.Fusionne(CAges, element, "categorieAge", o => o.id);
        }

        public void lecture_catepoids(XElement element)
        {
            LectureXml.Fusionne(CPoids, element, "categoriePoids", o => o.id);
        }

        public void lecture_ceintures(XElement element)
        {
            LectureXml.Fusionne(Grades, element, "ceinture", o => o.id);
        }
    }
}
