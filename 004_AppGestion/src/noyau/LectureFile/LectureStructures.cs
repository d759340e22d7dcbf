using AppGestion.noyau.model;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.LectureFile
{
    /// <summary>
    /// Structure (fédération, ligue ou comité) proposée pour les échanges avec l'extranet
    /// </summary>
    public class Structure
    {
        public string id { get; set; }
        public string nom { get; set; }
        public int ordre { get; set; }
        public TypeStructureEnum type { get; set; }
    }

    public static class LectureStructures
    {
        /// <summary>
        /// Structures lues dans les ressources des ligues et des comités (sans base ouverte). La ligue "FFJ" est la
        /// fédération ; l'identifiant d'un comité est précédé de celui de sa ligue complété de tirets à quatre caractères :
        /// ces quatre caractères retirés (NewCompetition), l'extranet reçoit l'identifiant du comité.
        /// </summary>
        public static IList<Structure> GetStructures()
        {
            IList<Structure> structures = new List<Structure>();
            using (XmlReader reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.Ligues)))
            {
                foreach (XElement item in XDocument.Load(reader).Descendants("ligue"))
                {
                    Ligue ligue = new Ligue();
                    ligue.LoadXml(item);
                    TypeStructureEnum type = ligue.id == "FFJ" ? TypeStructureEnum.National : TypeStructureEnum.Ligue;
                    structures.Add(new Structure { id = ligue.id, nom = ligue.nom, type = type, ordre = (int)type });
                }
            }
            using (XmlReader reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.Comites)))
            {
                foreach (XElement item in XDocument.Load(reader).Descendants("comite"))
                {
                    Comite comite = new Comite();
                    comite.LoadXml(item);
                    structures.Add(new Structure { id = comite.ligue.PadRight(4, '-') + comite.id, nom = comite.nom, type = TypeStructureEnum.Comite, ordre = (int)TypeStructureEnum.Comite });
                }
            }
            return structures;
        }
    }
}
