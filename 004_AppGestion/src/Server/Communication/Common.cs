/*
 * Builds the XML envelope that every server frame uses and assembles full data exports.
 * CreateDocument makes a serverjudo root stamped with the machine and user names, a command
 * element and an empty valeur element for callers to fill. ExportPesee and ExportCS both use the
 * FileData command and append lists from the Structure, Categories, Organisation, Participants and
 * Deroulement builders. ExportCS also adds logos and the phase, decoupage, group, poule and combat
 * lists.
 */
namespace AppGestion.Server.Communication
{
    using Tools.Enum;

    using System;
    using System.Xml.Linq;
    using System.Security.Cryptography;
    using noyau.model;
    using Controles;

    public static class Common
    {
        /// <summary>
        /// Callers find the payload through Element("serverjudo").Element("valeur"), so those names
        /// must not change. A command whose enum value is 3 is written as
        /// &lt;command&gt;3&lt;/command&gt;.
        /// </summary>
        public static XDocument CreateDocument(ServerCommandEnum command)
        {
            XDocument XDoc = new XDocument();
            XElement serverjudo = new XElement("serverjudo");
            serverjudo.Add(new XAttribute("machine", Environment.MachineName));
            serverjudo.Add(new XAttribute("username", Environment.UserName));
            XDoc.Add(serverjudo);

            // <command></command>
            XElement elementCommand = new XElement("command", (int)command);
            serverjudo.Add(elementCommand);

            // Valeurs utiles
            XElement valeur = new XElement("valeur");
            serverjudo.Add(valeur);
            return XDoc;
        }

        /// <summary>
        /// Lists are appended in a fixed order: the structure hierarchy from pays to clubs, then
        /// categories, competitions and participant data.
        /// </summary>
        public static XDocument ExportPesee(JudoEntities DC)
        {
            XDocument XDoc = CreateDocument(ServerCommandEnum.FileData);
            XElement valeur = XDoc.Element("serverjudo").Element("valeur");

            valeur.Add(Structure.CreateListePays(DC));
            valeur.Add(Structure.CreateListeLigues(DC));
            valeur.Add(Structure.CreateListeSecteurs(DC));
            valeur.Add(Structure.CreateListeComites(DC));
            valeur.Add(Structure.CreateListeClubs(DC));
            valeur.Add(Categories.CreateListeCateAges(DC));
            valeur.Add(Categories.CreateListeCatePoids(DC));
            valeur.Add(Categories.CreateListeGrades(DC));
            valeur.Add(Organisation.CreateListeCompetitions(DC));
            // The team test reads DialogControleur.DC, not the DC parameter, so it depends on that
            // state being set before the call. Team lists sit between competitions and epreuves.
            if (DialogControleur.DC.competition.IsEquipe())
            {
                valeur.Add(Organisation.CreateListeEpreuveEquipes(DC));
                valeur.Add(Participants.CreateListeEquipes(DC));
            }
            valeur.Add(Organisation.CreateListeEpreuves(DC));
            valeur.Add(Participants.CreateListeJudokas(DC));
            valeur.Add(Participants.CreateListeEJS(DC));
            valeur.Add(Deroulement.CreateListeParticipants(DC));

            return XDoc;
        }

        public static XDocument ExportCS(JudoEntities DC)
        {
            XDocument XDoc = CreateDocument(ServerCommandEnum.FileData);
            XElement valeur = XDoc.Element("serverjudo").Element("valeur");

            valeur.Add(Structure.CreateListePays(DC));
            valeur.Add(Structure.CreateListeLigues(DC));
            valeur.Add(Structure.CreateListeSecteurs(DC));
            valeur.Add(Structure.CreateListeComites(DC));
            valeur.Add(Structure.CreateListeClubs(DC));
            valeur.Add(Categories.CreateListeCateAges(DC));
            valeur.Add(Categories.CreateListeCatePoids(DC));
            valeur.Add(Categories.CreateListeGrades(DC));
            // Logos are built without the database context.
            valeur.Add(Logos.CreateListeLogos());
            valeur.Add(Organisation.CreateListeCompetitions(DC));
            if (DialogControleur.DC.competition.IsEquipe())
            {
                valeur.Add(Organisation.CreateListeEpreuveEquipes(DC));
                valeur.Add(Participants.CreateListeEquipes(DC));
            }
            valeur.Add(Organisation.CreateListeEpreuves(DC));
            valeur.Add(Participants.CreateListeJudokas(DC));
            valeur.Add(Participants.CreateListeEJS(DC));
            valeur.Add(Deroulement.CreateListeParticipants(DC));
            valeur.Add(Deroulement.CreateListePhases(DC));
            valeur.Add(Deroulement.CreateListeDecoupage(DC));
            valeur.Add(Deroulement.CreateListeGroupes(DC));
            valeur.Add(Deroulement.CreateListePoules(DC));
            // Combats are requested with null for the first two arguments and only the context
            // supplied.
            valeur.Add(Deroulement.CreateListeCombats(null, null, DC));

            return XDoc;
        }
    }
}
