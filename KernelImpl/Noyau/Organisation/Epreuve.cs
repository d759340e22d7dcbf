/*
 * Read models for the events of a competition. Epreuve is an individual weight category loaded
 * from the server's "epreuve" element, and Epreuve_Equipe is a team event that is read and written
 * with the same attributes. The two vue classes wrap each kind behind i_vue_epreuve_interface, so
 * exports can handle both through id and nom alone. An individual event points to its team event
 * through epreuve_equipe, which vue_epreuve keeps as id_epreuve_equipe.
 */
using System.Xml.Linq;
using Tools.Outils;

namespace KernelImpl.Noyau.Organisation
{
    /// <summary>
    /// Epreuve (catégorie de poids d'une compétition) : élément "epreuve" du serveur.
    /// sexe : 0 masculin, 1 féminin ; poids en kg.
    /// </summary>
    public class Epreuve : IElementXml
    {
        public int id { get; set; }
        public string nom { get; set; }
        public int competition { get; set; }
        public int categorieAge { get; set; }
        public int categoriePoids { get; set; }
        public int poidsMin { get; set; }
        public int poidsMax { get; set; }
        public int ceintureMin { get; set; }
        public int ceintureMax { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        public int sexe { get; set; }
        public int epreuve_equipe { get; set; }

        public void LoadXml(XElement x)
        {
            // The individual event reads its key from "ID" in upper case, whereas Epreuve_Equipe
            // reads "id".
            id = XMLTools.LectureInt(x.Attribute("ID"), 0);
            nom = XMLTools.LectureString(x.Attribute("nom"));
            competition = XMLTools.LectureInt(x.Attribute("competition"), 0);
            categorieAge = XMLTools.LectureInt(x.Attribute("categorieAge"), 0);
            categoriePoids = XMLTools.LectureInt(x.Attribute("categoriePoids"), 0);
            poidsMin = XMLTools.LectureInt(x.Attribute("poidsMin"), 0);
            poidsMax = XMLTools.LectureInt(x.Attribute("poidsMax"), 0);
            // Belt limits are stored under the server's gradeMin and gradeMax attribute names.
            ceintureMin = XMLTools.LectureInt(x.Attribute("gradeMin"), 0);
            ceintureMax = XMLTools.LectureInt(x.Attribute("gradeMax"), 0);
            anneeMin = XMLTools.LectureInt(x.Attribute("anneeMin"), 0);
            anneeMax = XMLTools.LectureInt(x.Attribute("anneeMax"), 0);
            // Any value other than exactly "F", including a missing attribute, counts as male (0).
            sexe = XMLTools.LectureString(x.Attribute("sexe")) == "F" ? 1 : 0;
            // 0 means the event is not attached to any team event.
            epreuve_equipe = XMLTools.LectureInt(x.Attribute("equipeEP"), 0);
        }

        public override string ToString()
        {
            return nom;
        }
    }

    /// <summary>
    /// Epreuve par équipes : élément "epreuve_equipe", mêmes attributs en lecture et en écriture
    /// </summary>
    public class Epreuve_Equipe : IElementXml
    {
        public int id { get; set; }
        public string libelle { get; set; }
        public int competition { get; set; }
        public int categorieAge { get; set; }
        public int epreuveRef { get; set; }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            libelle = XMLTools.LectureString(x.Attribute("libelle"));
            competition = XMLTools.LectureInt(x.Attribute("competition"), 0);
            categorieAge = XMLTools.LectureInt(x.Attribute("categorieAge"), 0);
            epreuveRef = XMLTools.LectureInt(x.Attribute("epreuveRef"), 0);
        }

        /// <summary>
        /// Writes exactly the attributes LoadXml reads, under the same names, so LoadXml(ToXml())
        /// restores every property.
        /// </summary>
        public XElement ToXml()
        {
            XElement equipe = new XElement("epreuve_equipe");
            equipe.SetAttributeValue("id", id);
            equipe.SetAttributeValue("libelle", libelle);
            equipe.SetAttributeValue("competition", competition);
            equipe.SetAttributeValue("categorieAge", categorieAge);
            equipe.SetAttributeValue("epreuveRef", epreuveRef);
            return equipe;
        }

        public override string ToString()
        {
            return libelle;
        }
    }

    /// <summary>
    /// Ce que les exports demandent à une épreuve, individuelle ou par équipes
    /// </summary>
    public interface i_vue_epreuve_interface
    {
        int id { get; }
        string nom { get; }
    }

    /// <summary>
    /// Vue d'une épreuve individuelle, rattachée à son épreuve par équipes
    /// </summary>
    public class vue_epreuve : i_vue_epreuve_interface
    {
        /// <summary>
        /// Values are copied at construction, so later changes to the Epreuve do not show in the
        /// view.
        /// </summary>
        public vue_epreuve(Epreuve e)
        {
            id = e.id;
            nom = e.nom;
            id_epreuve_equipe = e.epreuve_equipe;
        }

        public int id { get; }
        public string nom { get; }
        public int id_epreuve_equipe { get; }
    }

    /// <summary>
    /// Vue d'une épreuve par équipes
    /// </summary>
    public class vue_epreuve_equipe : i_vue_epreuve_interface
    {
        public vue_epreuve_equipe(Epreuve_Equipe e)
        {
            id = e.id;
            // The team event's libelle becomes nom, so both views expose their label under the
            // same name.
            nom = e.libelle;
        }

        public int id { get; }
        public string nom { get; }
    }
}
