/*
 * Holds team data and a judoka's registration to an event, both loaded from and written to XML
 * with matching attribute names. Equipe can also create a placeholder judoka for one of its slots
 * in an event. To do so it reads the current judokas from the JudoData held by KernelManager to
 * pick an unused negative id, and fills the judoka from the team and the event. The new judoka is
 * returned without being added anywhere.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Organisation;
using Tools.Outils;

namespace KernelImpl.Noyau.Participants
{
    /// <summary>
    /// Equipe : élément "equipe" (nom, id, club, comite, ligue, pays, remoteIds)
    /// </summary>
    public class Equipe : IElementXml
    {
        public int id { get; set; }
        public string libelle { get; set; }
        public string club { get; set; }
        public string comite { get; set; }
        public string ligue { get; set; }
        public int pays { get; set; }
        public string remoteId { get; set; }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            libelle = XMLTools.LectureString(x.Attribute("nom"));
            club = XMLTools.LectureString(x.Attribute("club"));
            comite = XMLTools.LectureString(x.Attribute("comite"));
            ligue = XMLTools.LectureString(x.Attribute("ligue"));
            pays = XMLTools.LectureInt(x.Attribute("pays"), 0);
            // The remote identifier is read from and written to the plural attribute "remoteIds".
            remoteId = XMLTools.LectureString(x.Attribute("remoteIds"));
        }

        public XElement ToXml()
        {
            XElement x = new XElement("equipe");
            x.SetAttributeValue("nom", libelle);
            x.SetAttributeValue("id", id);
            x.SetAttributeValue("club", club);
            x.SetAttributeValue("comite", comite);
            x.SetAttributeValue("ligue", ligue);
            x.SetAttributeValue("pays", pays);
            x.SetAttributeValue("remoteIds", remoteId);
            return x;
        }

        /// <summary>
        /// Judoka de remplacement numéro "numero" de l'équipe pour l'épreuve, avec un id négatif
        /// libre dans les judokas du client ; l'appelant l'ajoute et l'inscrit.
        /// </summary>
        public Judoka CreateJudoka(Epreuve epreuve, int numero)
        {
            // The judokas used to pick the id come from the global data held by KernelManager, not
            // from a parameter.
            JudoData DC = KernelManager.Manager.manager.m_JudoData;
            Judoka judo = new Judoka();
            // The new id is one below the smallest id in use, after first capping that smallest id
            // at 0. Ids {5, 12} give Min(0, 5) - 1 = -1, ids {-3, 7} give -3 - 1 = -4, and an
            // empty list gives -1. Since the judoka is not added here, two calls made before the
            // caller adds the first one return the same id.
            judo.id = Math.Min(0, DC.Participants.Judokas.Select(o => o.id).DefaultIfEmpty(0).Min()) - 1;
            judo.club = club;
            judo.nom = "Judoka " + numero;
            judo.prenom = "(" + epreuve.nom + ")";
            // Event sexe 1 maps to true, which the Judoka class reads as female.
            judo.sexe = epreuve.sexe == 1;
            judo.equipe = id;
            // The birth date is 1 January of the event's earliest year; anneeMin must lie between
            // 1 and 9999 or the DateTime constructor throws.
            judo.naissance = new DateTime(epreuve.anneeMin, 1, 1);
            judo.pays = pays;
            judo.remoteID = "";
            judo.licence = "";
            judo.ajoute = true;
            judo.modePesee = 1;
            judo.datePesee = DateTime.Now;
            judo.categorie = epreuve.categorieAge;
            // The judoka gets the lowest belt the event accepts and its age category, so both
            // match the event's lower bounds.
            judo.ceinture = epreuve.ceintureMin;
            judo.etat = 1;
            return judo;
        }

        public override string ToString()
        {
            return libelle;
        }
    }

    /// <summary>
    /// Inscription d'un judoka à une épreuve : élément "epreuvejudoka"
    /// </summary>
    public class EpreuveJudoka : IElementXml
    {
        public int id { get; set; }
        public int judoka { get; set; }
        public int epreuve { get; set; }
        public int etat { get; set; }
        public int classement { get; set; }
        public int serie { get; set; }
        public int serie2 { get; set; }
        public int observation { get; set; }
        public int points { get; set; }

        public void LoadXml(XElement x)
        {
            id = XMLTools.LectureInt(x.Attribute("id"), 0);
            judoka = XMLTools.LectureInt(x.Attribute("judoka"), 0);
            epreuve = XMLTools.LectureInt(x.Attribute("epreuve"), 0);
            etat = XMLTools.LectureInt(x.Attribute("etat"), 0);
            classement = XMLTools.LectureInt(x.Attribute("classement"), 0);
            serie = XMLTools.LectureInt(x.Attribute("serie"), 0);
            serie2 = XMLTools.LectureInt(x.Attribute("serie2"), 0);
            observation = XMLTools.LectureInt(x.Attribute("observation"), 0);
            points = XMLTools.LectureInt(x.Attribute("points"), 0);
        }

        /// <summary>
        /// Writes the same nine attributes LoadXml reads, in a different order, so a round trip
        /// keeps every value.
        /// </summary>
        public XElement ToXml()
        {
            XElement x = new XElement("epreuvejudoka");
            x.SetAttributeValue("id", id);
            x.SetAttributeValue("judoka", judoka);
            x.SetAttributeValue("classement", classement);
            x.SetAttributeValue("serie", serie);
            x.SetAttributeValue("serie2", serie2);
            x.SetAttributeValue("etat", etat);
            x.SetAttributeValue("epreuve", epreuve);
            x.SetAttributeValue("observation", observation);
            x.SetAttributeValue("points", points);
            return x;
        }
    }
}
