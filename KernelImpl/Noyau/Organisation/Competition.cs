/*
 * Maps one competition sent by the server onto plain properties. LoadXml is the only method that
 * fills them, reading attributes of the element plus two child elements. The Is methods then
 * classify the competition from the numeric type and type2 codes set there. Nothing is written
 * back to XML, so the class only ever reads its element.
 */
using System;
using System.Xml.Linq;
using Tools.Outils;

namespace KernelImpl.Noyau.Organisation
{
    /// <summary>
    /// Compétition : élément "competition" écrit par le serveur (ToXmlInformations).
    /// type : 1 équipes, 2 individuelle, 3 shiai ; type2 : 2 officielle, 3 pro league.
    /// </summary>
    public class Competition : IElementXml
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string lieu { get; set; }
        public DateTime date { get; set; }
        public string remoteId { get; set; }
        public int type { get; set; }
        public int type2 { get; set; }
        public string discipline { get; set; }
        public int nbTapis { get; set; }
        public string couleur1 { get; set; }
        public string couleur2 { get; set; }
        public int afficheCSA { get; set; }
        public bool afficheKinzas { get; set; }
        public bool afficheAnimationVainqueur { get; set; }
        public int dureeAnimationVainqueur { get; set; }
        public bool isRandomCombat { get; set; }
        public int reglementEquipe { get; set; }
        public bool estPayante { get; set; }

        public bool IsEquipe()
        {
            return type == 1;
        }

        public bool IsShiai()
        {
            return type == 3;
        }

        /// <summary>
        /// Pro league is read from type2, not type, so a competition can be both a team event
        /// (IsEquipe) and pro league at once.
        /// </summary>
        public bool IsProLeague()
        {
            return type2 == 3;
        }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("ID"), 0);
            remoteId = XMLTools.LectureString(x.Attribute("RemoteID"));
            // The date is parsed with the compact ddMMyyyy pattern, with today's date passed as
            // the fallback.
            date = XMLTools.LectureDate(x.Attribute("date"), "ddMMyyyy", DateTime.Today);
            type = XMLTools.LectureInt(x.Attribute("type"), 0);
            type2 = XMLTools.LectureInt(x.Attribute("type2"), 0);
            discipline = XMLTools.LectureString(x.Attribute("discipline"));
            nbTapis = XMLTools.LectureInt(x.Attribute("tapis"), 0);
            couleur1 = XMLTools.LectureString(x.Attribute("couleur1"));
            couleur2 = XMLTools.LectureString(x.Attribute("couleur2"));
            afficheCSA = XMLTools.LectureInt(x.Attribute("afficheCSA"), 0);
            // Les choix Oui/Non sont écrits en texte par le serveur
            afficheKinzas = XMLTools.LectureString(x.Attribute("kinzas")) == "Oui";
            // Only the exact text "Oui" gives true; "oui", "true" or a missing attribute all give
            // false.
            afficheAnimationVainqueur = XMLTools.LectureString(x.Attribute("animationVainqueur")) == "Oui";
            // Unlike the other numbers, the winner animation duration is given 8 as its fallback
            // rather than 0.
            dureeAnimationVainqueur = XMLTools.LectureInt(x.Attribute("dureeAnimationVainqueur"), 8);
            isRandomCombat = XMLTools.LectureString(x.Attribute("randomCombat")) == "Oui";
            reglementEquipe = XMLTools.LectureInt(x.Attribute("reglementEquipe"), 0);
            // estPayante is the one yes/no flag read with LectureBool rather than compared with
            // "Oui".
            estPayante = XMLTools.LectureBool(x.Attribute("estPayante"));
            // Title and place are child elements, not attributes, so they are read through
            // x.Element.
            nom = XMLTools.LectureString(x.Element("titre"));
            lieu = XMLTools.LectureString(x.Element("lieu"));
        }

        public override string ToString()
        {
            // The title is the display text of the competition.
            return nom;
        }
    }
}
