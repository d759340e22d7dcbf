/*
 * Round-trips model objects through XML. Competition.LoadXml reads the root attributes and the
 * information element. ToXmlInformations and Delegue.ToXml write them back in the export format.
 */
using System;
using System.Xml.Linq;
using AppGestion.noyau.model;
using Xunit;

namespace Tests.AppGestion
{
    public class ModelXmlTests
    {
        [Fact]
        public void Competition_LectureDuFichierPuisInformations()
        {
            XDocument doc = XDocument.Parse("<competition type=\"S\" type2=\"3\" EstPara=\"true\"><information date=\"15/03/2025 00:00:00\" ID=\"R42\" discipline=\"JUJITSU\" type2=\"1\" kinzas=\"Oui\" randomCombat=\"Non\">"
                + "<titre> Open de Paris </titre><lieu> Paris </lieu></information></competition>");
            Competition c = new Competition();
            c.Init();
            c.LoadXml(doc);
            // Title and place come back trimmed. Root type "S" gives 3. type2 is 3 from the root,
            // not 1 from the information element.
            Assert.Equal((3, 3, "Open de Paris", "Paris", "R42", "JUJITSU"), (c.type, c.type2, c.nom, c.lieu, c.remoteId, c.discipline));
            // The date string "15/03/2025 00:00:00" is read as midnight on that day.
            Assert.Equal(new DateTime(2025, 3, 15), c.date);
            Assert.True(c.afficheKinzas && c.EstPara && c.IsShiai() && c.IsProLeague());
            Assert.False(c.isRandomCombat);

            XElement x = c.ToXmlInformations();
            // The date is written as ddMMyyyy without a time, and the kinzas and randomCombat
            // flags go back out as Oui and Non.
            Assert.Equal(("15032025", "Oui", "Non", "Open de Paris"), ((string)x.Attribute("date"), (string)x.Attribute("kinzas"), (string)x.Attribute("randomCombat"), (string)x.Element("titre")));
        }

        [Fact]
        public void Delegue_SansCommentaire_SExporte()
        {
            XElement x = new Delegue { id = 3, nom = "Durand", prenom = "Marie" }.ToXml();
            // The name is exported in upper case, and a missing comment still produces an empty
            // commentaire element.
            Assert.Equal(("DURAND", ""), ((string)x.Element("nom"), (string)x.Element("commentaire")));
        }
    }
}
