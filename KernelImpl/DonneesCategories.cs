/*
 * Keeps the age categories, weight categories and grades received from the server, merging each
 * incoming element into the matching list by id through LectureXml.Fusionne. Reading the grades
 * also copies the ids of three known grades into static fields of OutilsTools.
 */
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Categories;
using Tools.Outils;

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
            // The merge runs first, so the remoteId lookups below see the grades just received as
            // well as those already held.
            LectureXml.Fusionne(Grades, element, "ceinture", o => o.id);

            // Comme 004 : un grade absent laisse l'identifiant d'OutilsTools à sa valeur
            Ceintures grade = Grades.FirstOrDefault(o => o.remoteId == "1D");
            // FirstOrDefault takes the first grade whose remoteId matches exactly, with case
            // counted, so a later grade with the same remoteId is ignored.
            if (grade != null)
            {
                OutilsTools.Grade1D_ID = grade.id;
            }
            grade = Grades.FirstOrDefault(o => o.remoteId == "7D");
            if (grade != null)
            {
                OutilsTools.Grade7D_ID = grade.id;
            }
            grade = Grades.FirstOrDefault(o => o.remoteId == "NO");
            if (grade != null)
            {
                OutilsTools.GradeNO_ID = grade.id;
            }
        }
    }
}
