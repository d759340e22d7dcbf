/*
 * Weight category of one age category and one sex, with bounds in grams. ListeCate queries the
 * database for the categories that match a sex, an age category, team and shiai flags, a para flag
 * and a discipline, sorted by their ordre. LoadXml and ToXml read and write a categoriePoids
 * element, using the property names as attribute names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Catégorie de poids (poids en grammes) d'une catégorie d'âge et d'un sexe (0 masculin, 1
    /// féminin). Elément "categoriePoids"
    /// </summary>
    public partial class CategoriePoids
    {
        public int id { get; set; }
        /// <summary>
        /// Compared with catAge in ListeCate.
        /// </summary>
        public int categorieAge { get; set; }
        public int sexe { get; set; }
        public int poidsMin { get; set; }
        public int poidsMax { get; set; }
        /// <summary>
        /// Kept as text here, unlike CategorieAge.ordre. ListeCate parses it as an integer to sort.
        /// </summary>
        public string ordre { get; set; }
        public string nom { get; set; }
        public string remoteId { get; set; }
        public string discipline { get; set; }
        public bool equipe { get; set; }
        public bool shiai { get; set; }
        public bool EstPara { get; set; }
        public bool EstUtilise { get; set; }

        /// <summary>
        /// Catégories de poids d'un sexe et d'une catégorie d'âge, pour le type de compétition
        /// donné, dans leur ordre
        /// </summary>
        public static List<CategoriePoids> ListeCate(int sexe, int catAge, bool equipe, bool shiai, bool para, string discipline, JudoEntities DC)
        {
            // The filter runs in the database. The first ToList brings the matches into memory so
            // that ordre can be parsed with Int32.Parse for a numeric sort, where "10" comes after
            // "9" instead of before it as in a text sort. An ordre that is not a whole number
            // makes Int32.Parse throw FormatException, and a null ordre throws
            // ArgumentNullException.
            return DC.CategoriePoids.Where(o => o.sexe == sexe && o.categorieAge == catAge && o.equipe == equipe && o.shiai == shiai && o.EstPara == para && o.discipline == discipline)
                .ToList().OrderBy(o => Int32.Parse(o.ordre)).ToList();
        }

        public void LoadXml(XElement xcate)
        {
            id = XMLTools.LectureInt(xcate.Attribute("id"));
            nom = XMLTools.LectureString(xcate.Attribute("nom"));
            remoteId = XMLTools.LectureString(xcate.Attribute("remoteId"));
            categorieAge = XMLTools.LectureInt(xcate.Attribute("categorieAge"));
            sexe = XMLTools.LectureInt(xcate.Attribute("sexe"));
            poidsMin = XMLTools.LectureInt(xcate.Attribute("poidsMin"));
            poidsMax = XMLTools.LectureInt(xcate.Attribute("poidsMax"));
            ordre = XMLTools.LectureString(xcate.Attribute("ordre"));
            discipline = XMLTools.LectureString(xcate.Attribute("discipline"));
            // The four flags are read with LectureBool. ToXml writes them back as "true" or
            // "false".
            equipe = XMLTools.LectureBool(xcate.Attribute("equipe"));
            shiai = XMLTools.LectureBool(xcate.Attribute("shiai"));
            EstPara = XMLTools.LectureBool(xcate.Attribute("EstPara"));
            EstUtilise = XMLTools.LectureBool(xcate.Attribute("EstUtilise"));
        }

        /// <summary>
        /// Writes the same thirteen attribute names that LoadXml reads. Null string properties such
        /// as nom, ordre or discipline are left out of the element.
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("categoriePoids");
            xe.SetAttributeValue("id", id);
            xe.SetAttributeValue("nom", nom);
            xe.SetAttributeValue("remoteId", remoteId);
            xe.SetAttributeValue("categorieAge", categorieAge);
            xe.SetAttributeValue("sexe", sexe);
            xe.SetAttributeValue("poidsMin", poidsMin);
            xe.SetAttributeValue("poidsMax", poidsMax);
            xe.SetAttributeValue("ordre", ordre);
            xe.SetAttributeValue("discipline", discipline);
            xe.SetAttributeValue("equipe", equipe);
            xe.SetAttributeValue("shiai", shiai);
            xe.SetAttributeValue("EstPara", EstPara);
            xe.SetAttributeValue("EstUtilise", EstUtilise);
            return xe;
        }

        /// <summary>
        /// Lists and combo boxes that show the object directly display its name.
        /// </summary>
        public override string ToString()
        {
            return nom;
        }
    }
}
