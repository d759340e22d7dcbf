/*
 * Checks round trips of model objects through XML. A Competition is read from a document and its
 * information element is exported again. A Judoka's qualification is written and read back. A
 * Delegue with no comment is exported. The Judoka test sets the static DialogControleur.DC to a
 * ControleurIndividuel built without a constructor and resets it to null afterward.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Xunit;

namespace Tests.AppGestion
{
    [Collection("DialogControleur")]
    public class ModelXmlTests
    {
        [Fact]
        public void Competition_LectureDuFichierPuisInformations()
        {
            // The date uses day/month/year with a time, and the title and place are padded with
            // spaces that the reader must trim.
            XDocument doc = XDocument.Parse("<competition type=\"S\" type2=\"3\" EstPara=\"true\"><information date=\"15/03/2025 00:00:00\" ID=\"R42\" discipline=\"JUJITSU\" type2=\"1\" kinzas=\"Oui\" randomCombat=\"Non\">"
                + "<titre> Open de Paris </titre><lieu> Paris </lieu></information></competition>");
            Competition c = new Competition();
            c.Init();
            c.LoadXml(doc);
            // type and type2 are both expected to be 3, even though the information element
            // carries type2="1".
            Assert.Equal((3, 3, "Open de Paris", "Paris", "R42", "JUJITSU"), (c.type, c.type2, c.nom, c.lieu, c.remoteId, c.discipline));
            Assert.Equal(new DateTime(2025, 3, 15), c.date);
            Assert.True(c.afficheKinzas && c.EstPara && c.IsShiai() && c.IsProLeague());
            Assert.False(c.isRandomCombat);

            XElement x = c.ToXmlInformations();
            // The export writes the date as ddMMyyyy with no separators, and the title comes back
            // trimmed.
            Assert.Equal(("15032025", "Oui", "Non", "Open de Paris"), ((string)x.Attribute("date"), (string)x.Attribute("kinzas"), (string)x.Attribute("randomCombat"), (string)x.Element("titre")));
        }

        /// <summary>
        /// La qualification écrite sous le nom de son QualifieEnum se relit
        /// </summary>
        [Fact]
        public void Judoka_QualificationRelue()
        {
            // vjudokas is set to an empty list because it is the only controller field given a
            // value here.
            DialogControleur.DC = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(ControleurIndividuel));
            DialogControleur.DC.vjudokas = new List<vue_judoka>();
            try
            {
                XElement x = new Judoka { id = 5, remoteID = "", licence = "M010190MARTI01", nom = "Martin", prenom = "paul", qualifieE1 = 1 }.ToXml();
                Judoka relu = new Judoka();
                relu.LoadXml(x);
                // qualifieE1 = 1 is written as the enum name "Qualifie" and read back as 1.
                Assert.Equal(("Qualifie", 1), ((string)x.Attribute("qualifieE1"), relu.qualifieE1));
            }
            finally
            {
                DialogControleur.DC = null;
            }
        }

        [Fact]
        public void Delegue_SansCommentaire_SExporte()
        {
            XElement x = new Delegue { id = 3, nom = "Durand", prenom = "Marie" }.ToXml();
            // The last name is exported in upper case; a missing element would cast to null, so ""
            // shows that the commentaire element is still written.
            Assert.Equal(("DURAND", ""), ((string)x.Element("nom"), (string)x.Element("commentaire")));
        }
    }
}
