/*
 * Models how an event unfolds: phases made of pools or of a bracket, the participants placed in
 * them, and the bracket cells that link fights together. Each type fills itself from the
 * attributes of its XML element, and a missing integer attribute gives 0. Feuille can also write
 * itself back using the same attribute layout. Participant.Judoka1 resolves a participant to a
 * judoka through DC, whether the participant stands for a judoka or for a team.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Participants;
using Tools.Outils;

namespace KernelImpl.Noyau.Deroulement
{
    /// <summary>
    /// Valeurs de Phase.typePhase
    /// </summary>
    public static class TypePhase
    {
        /// <summary>
        /// These values are compared against Phase.typePhase. A phase read without a typePhase
        /// attribute gets 0 and matches neither.
        /// </summary>
        public const int POULE = 1;
        public const int ELIMINATOIRE = 2;
    }

    /// <summary>
    /// Phase d'une épreuve (poules ou tableau) : élément "phase"
    /// </summary>
    public class Phase : IElementXml
    {
        public int id { get; set; }
        public int epreuve { get; set; }
        public string libelle { get; set; }
        public int etat { get; set; }
        public int typePhase { get; set; }
        public int precedent { get; set; }
        public int suivant { get; set; }
        public int ecartement { get; set; }

        public void LoadXml(XElement x)
        {
            // Every integer falls back to 0 when its attribute is missing, so a 0 in precedent or
            // suivant cannot be told apart from an absent value.
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            epreuve = XMLTools.LectureInt(x.Attribute("epreuve"), 0);
            libelle = XMLTools.LectureString(x.Attribute("libelle"));
            etat = XMLTools.LectureInt(x.Attribute("etat"), 0);
            typePhase = XMLTools.LectureInt(x.Attribute("typePhase"), 0);
            precedent = XMLTools.LectureInt(x.Attribute("precedent"), 0);
            suivant = XMLTools.LectureInt(x.Attribute("suivant"), 0);
            ecartement = XMLTools.LectureInt(x.Attribute("ecartement"), 0);
        }
    }

    /// <summary>
    /// Participant d'une phase : élément "participant". judoka porte l'id d'un judoka, ou d'une
    /// équipe dans une compétition par équipes.
    /// </summary>
    public class Participant : IElementXml
    {
        public int id { get; set; }
        public int judoka { get; set; }
        public int phase { get; set; }
        public int ranking { get; set; }
        public int classementAvant { get; set; }
        public int classementFinal { get; set; }
        public bool qualifie { get; set; }
        public int position { get; set; }
        public int ordreTirage { get; set; }
        public int poule { get; set; }
        public int positionOriginal { get; set; }
        public int nbVictoires { get; set; }
        public int cumulPoints { get; set; }
        public DateTime dernierCombat { get; set; }

        public void LoadXml(XElement x)
        {
            // The key is read here from ID in uppercase, while Phase and Feuille read id in
            // lowercase.
            id = XMLTools.LectureInt(x.Attribute("ID"), 0);
            judoka = XMLTools.LectureInt(x.Attribute("judoka"), 0);
            phase = XMLTools.LectureInt(x.Attribute("phase"), 0);
            ranking = XMLTools.LectureInt(x.Attribute("ranking"), 0);
            classementAvant = XMLTools.LectureInt(x.Attribute("classementAvant"), 0);
            classementFinal = XMLTools.LectureInt(x.Attribute("classementFinal"), 0);
            // qualifie comes from LectureBool with no default given, unlike the integers, which
            // pass 0.
            qualifie = XMLTools.LectureBool(x.Attribute("qualifie"));
            position = XMLTools.LectureInt(x.Attribute("position"), 0);
            ordreTirage = XMLTools.LectureInt(x.Attribute("ordreTirage"), 0);
            poule = XMLTools.LectureInt(x.Attribute("poule"), 0);
            positionOriginal = XMLTools.LectureInt(x.Attribute("positionOriginal"), 0);
            nbVictoires = XMLTools.LectureInt(x.Attribute("nbVictoires"), 0);
            cumulPoints = XMLTools.LectureInt(x.Attribute("cumulPoints"), 0);
            // dernierCombat is parsed with the dd/MM/yyyy HH:mm pattern, which has minutes but no
            // seconds, and DateTime.MinValue is passed to LectureDate as the fallback.
            dernierCombat = XMLTools.LectureDate(x.Attribute("dernierCombat"), "dd/MM/yyyy HH:mm", DateTime.MinValue);
        }

        /// <summary>
        /// Le judoka du participant ; pour une équipe, le premier judoka de l'équipe
        /// </summary>
        public Judoka Judoka1(JudoData DC)
        {
            // The team test comes first: if a team has this id, the first judoka of that team is
            // returned, even when a judoka also has the same id. Otherwise the judoka with this id
            // is returned, or null when neither list holds it.
            if (DC.Participants.Equipes.Any(o => o.id == judoka))
            {
                // This takes the first judoka in the list order of DC.Participants.Judokas, so
                // which team member comes back depends on that order. A team with no judoka gives
                // null.
                return DC.Participants.Judokas.FirstOrDefault(o => o.equipe == judoka);
            }
            return DC.Participants.Judokas.FirstOrDefault(o => o.id == judoka);
        }
    }

    /// <summary>
    /// Case d'un tableau : élément "feuille". ref1 et ref2 désignent les cases d'où viennent les
    /// deux combattants : "référence" pour le vainqueur, "perdant.référence.niveau" pour le perdant.
    /// </summary>
    public class Feuille : IElementXml
    {
        public int id { get; set; }
        public bool repechage { get; set; }
        public string reference { get; set; }
        public string ref1 { get; set; }
        public string ref2 { get; set; }
        public int niveau { get; set; }
        public int? combat { get; set; }
        public int phase { get; set; }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            repechage = XMLTools.LectureBool(x.Attribute("repechage"));
            reference = XMLTools.LectureString(x.Attribute("reference"));
            ref1 = XMLTools.LectureString(x.Attribute("ref1"));
            ref2 = XMLTools.LectureString(x.Attribute("ref2"));
            niveau = XMLTools.LectureInt(x.Attribute("niveau"), 0);
            // combat alone is read with LectureNullableInt into an int?, so it can hold null where
            // the other integers hold 0.
            combat = XMLTools.LectureNullableInt(x.Attribute("combat"));
            phase = XMLTools.LectureInt(x.Attribute("phase"), 0);
        }

        public XElement ToXml()
        {
            XElement x = new XElement("feuille");
            x.SetAttributeValue("id", id);
            // repechage is written through XAttribute's bool conversion, which gives true or
            // false.
            x.SetAttributeValue("repechage", repechage);
            x.SetAttributeValue("reference", reference);
            x.SetAttributeValue("ref1", ref1);
            x.SetAttributeValue("ref2", ref2);
            x.SetAttributeValue("niveau", niveau);
            // A null combat removes the attribute, because SetAttributeValue drops null values, so
            // the element carries combat only once a fight is set.
            x.SetAttributeValue("combat", combat);
            x.SetAttributeValue("phase", phase);
            return x;
        }
    }
}
