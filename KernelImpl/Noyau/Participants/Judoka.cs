/*
 * Holds one judoka as exchanged with the server. LoadXml reads the "judoka" element, derives
 * poidsKg from the measured weight and turns the qualification name back into a number. ToXml
 * writes the same shape, then adds the judoka's first registration found in the given JudoData.
 * Weights travel in grams and only poidsKg is in kilograms; that kilogram value is never written,
 * since LoadXml recomputes it.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace KernelImpl.Noyau.Participants
{
    /// <summary>
    /// Judoka : élément "judoka" du serveur. Les poids sont en grammes, poidsKg en kg.
    /// sexe : vrai pour féminin.
    /// </summary>
    public class Judoka : IElementXml
    {
        public int id { get; set; }
        public string remoteID { get; set; }
        public string licence { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public bool sexe { get; set; }
        public DateTime naissance { get; set; }
        public int pays { get; set; }
        public string club { get; set; }
        public int ceinture { get; set; }
        public int categorie { get; set; }
        public bool present { get; set; }
        public int etat { get; set; }
        public DateTime datePesee { get; set; }
        public int poids { get; set; }
        public int poidsMesure { get; set; }
        public float poidsKg { get; set; }
        public bool modification { get; set; }
        public bool passeport { get; set; }
        public bool ajoute { get; set; }
        public int qualifieE1 { get; set; }
        public int modePesee { get; set; }
        public int modeControle { get; set; }
        public int equipe { get; set; }
        public string statutPaiement { get; set; }
        public bool autoriseCombattre { get; set; }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("ID"), 0);
            remoteID = XMLTools.LectureString(x.Attribute("remoteID"));
            licence = XMLTools.LectureString(x.Attribute("licence"));
            nom = XMLTools.LectureString(x.Attribute("nom"));
            prenom = XMLTools.LectureString(x.Attribute("prenom"));
            sexe = XMLTools.LectureString(x.Attribute("sexe")) == "F";
            // A missing birth date becomes DateTime.MinValue rather than today, unlike
            // Competition.date.
            naissance = XMLTools.LectureDate(x.Attribute("naissance"), "ddMMyyyy", DateTime.MinValue);
            pays = XMLTools.LectureInt(x.Attribute("pays"), 0);
            club = XMLTools.LectureString(x.Attribute("club"));
            ceinture = XMLTools.LectureInt(x.Attribute("grade"), 0);
            categorie = XMLTools.LectureInt(x.Attribute("categorie"), 0);
            present = XMLTools.LectureBool(x.Attribute("present"));
            etat = XMLTools.LectureInt(x.Attribute("etat"), 0);
            // The weigh-in date and time go through LectureXml with the current time as fallback,
            // and ToXml writes them back through LectureXml.EcritDateHeure.
            datePesee = LectureXml.DateHeure(x, "datePesee", DateTime.Now);
            poids = XMLTools.LectureInt(x.Attribute("poids"), 0);
            poidsMesure = XMLTools.LectureInt(x.Attribute("poidsM"), 0);
            // Kilograms come from the measured weight, not the declared one: poidsM 72500 gives
            // 72.5.
            poidsKg = poidsMesure / 1000f;
            modification = XMLTools.LectureBool(x.Attribute("modification"));
            passeport = XMLTools.LectureBool(x.Attribute("passeport"));
            ajoute = XMLTools.LectureBool(x.Attribute("ajoute"));
            // qualifieE1 est écrit par le serveur sous le nom du membre de QualifieEnum
            Tools.Enum.QualifieEnum qualifie;
            // Enum.TryParse also accepts a numeric string, so both "2" and a member name work;
            // matching is case-sensitive, and an unknown or missing value gives 0.
            qualifieE1 = Enum.TryParse(XMLTools.LectureString(x.Attribute("qualifieE1")), out qualifie) ? (int)qualifie : 0;
            modePesee = XMLTools.LectureInt(x.Attribute("modePesee"), 0);
            modeControle = XMLTools.LectureInt(x.Attribute("modeControle"), 0);
            equipe = XMLTools.LectureInt(x.Attribute("idEquipe"), 0);
            statutPaiement = XMLTools.LectureString(x.Attribute("statutPaiement"));
            autoriseCombattre = XMLTools.LectureBool(x.Attribute("autoriseCombattre"));
        }

        /// <summary>
        /// Même forme que le judoka du serveur, que TraitementPesee relit ; l'inscription du judoka
        /// dans DC (série, observation, points) suit sur l'élément.
        /// </summary>
        public XElement ToXml(JudoData DC)
        {
            XElement x = new XElement("judoka");
            // SetAttributeValue with null removes the attribute, so a null remote id is replaced
            // by an empty string to keep the attribute present. Other null strings, such as
            // licence or club, are simply left out.
            x.SetAttributeValue("remoteID", remoteID ?? "");
            x.SetAttributeValue("ID", id);
            x.SetAttributeValue("licence", licence);
            // The name is upper-cased and the first name formatted on output, so the written names
            // may differ from the stored ones.
            x.SetAttributeValue("nom", nom?.ToUpper());
            x.SetAttributeValue("prenom", OutilsTools.FormatPrenom(prenom));
            x.SetAttributeValue("sexe", sexe ? "F" : "M");
            x.SetAttributeValue("naissance", naissance.ToString("ddMMyyyy"));
            x.SetAttributeValue("pays", pays);
            x.SetAttributeValue("club", club);
            x.SetAttributeValue("grade", ceinture);
            x.SetAttributeValue("categorie", categorie);
            x.SetAttributeValue("present", present);
            x.SetAttributeValue("etat", etat);
            x.SetAttributeValue("poidsM", poidsMesure);
            x.SetAttributeValue("poids", poids);
            x.SetAttributeValue("modification", modification);
            LectureXml.EcritDateHeure(x, "datePesee", datePesee);
            x.SetAttributeValue("passeport", passeport);
            x.SetAttributeValue("ajoute", ajoute);
            // The cast makes the attribute hold the QualifieEnum member name, which is the form
            // LoadXml parses back.
            x.SetAttributeValue("qualifieE1", (Tools.Enum.QualifieEnum)qualifieE1);
            x.SetAttributeValue("modePesee", modePesee);
            x.SetAttributeValue("modeControle", modeControle);
            x.SetAttributeValue("idEquipe", equipe);
            x.SetAttributeValue("statutPaiement", statutPaiement);
            x.SetAttributeValue("autoriseCombattre", autoriseCombattre);

            // Only the first registration found for this judoka is attached, so a judoka entered
            // in several events carries the series and points of that one alone. Without any
            // registration, the four attributes are omitted.
            EpreuveJudoka ej = DC.Participants.EJS.FirstOrDefault(o => o.judoka == id);
            if (ej != null)
            {
                // Registration points are written under the attribute name "corg".
                x.SetAttributeValue("corg", ej.points);
                x.SetAttributeValue("serie", ej.serie);
                x.SetAttributeValue("serie2", ej.serie2);
                x.SetAttributeValue("observation", ej.observation);
            }
            return x;
        }

        public override string ToString()
        {
            return nom + " " + prenom;
        }
    }
}
