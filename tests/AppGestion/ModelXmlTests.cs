using System;
using System.Xml.Linq;
using AppGestion.noyau.model;
using Xunit;

namespace Tests.AppGestion
{
    public class ModelXmlTests
    {
        [Fact]
        public void CeinturesEtGestionTemps_AllerRetourXml()
        {
            Ceintures c = new Ceintures { id = 4, nom = "Verte", ordre = "5", remoteId = "VE", couleur1 = "GREEN", couleur2 = "WHITE" };
            Ceintures c2 = new Ceintures();
            c2.LoadXml(c.ToXml());
            Assert.Equal((4, "Verte", "5", "VE", "GREEN", "WHITE"), (c2.id, c2.nom, c2.ordre, c2.remoteId, c2.couleur1, c2.couleur2));

            GestionTemps t = new GestionTemps { CateAge = 3, sexe = true, tempsCombat = 240, tempsRecuperation = 480, tempsHippon = 20, tempsWazaAri = 10, tempsYuko = 5, goldenScore = 60 };
            XElement x = t.ToXml();
            Assert.Equal("1", (string)x.Attribute("sexe"));
            GestionTemps t2 = new GestionTemps();
            t2.LoadXml(x);
            Assert.Equal((3, true, 240, 480, 20, 10, 5, 60), (t2.CateAge, t2.sexe, t2.tempsCombat, t2.tempsRecuperation, t2.tempsHippon, t2.tempsWazaAri, t2.tempsYuko, t2.goldenScore));
        }

        [Fact]
        public void Competition_LectureDuFichierPuisInformations()
        {
            XDocument doc = XDocument.Parse("<competition type=\"S\" type2=\"3\" EstPara=\"true\"><information date=\"15/03/2025 00:00:00\" ID=\"R42\" discipline=\"JUJITSU\" type2=\"1\" kinzas=\"Oui\" randomCombat=\"Non\">"
                + "<titre> Open de Paris </titre><lieu> Paris </lieu></information></competition>");
            Competition c = new Competition();
            c.Init();
            c.LoadXml(doc);
            Assert.Equal((3, 3, "Open de Paris", "Paris", "R42", "JUJITSU"), (c.type, c.type2, c.nom, c.lieu, c.remoteId, c.discipline));
            Assert.Equal(new DateTime(2025, 3, 15), c.date);
            Assert.True(c.afficheKinzas && c.EstPara && c.IsShiai() && c.IsProLeague());
            Assert.False(c.isRandomCombat);

            XElement x = c.ToXmlInformations();
            Assert.Equal(("15032025", "Oui", "Non", "Open de Paris"), ((string)x.Attribute("date"), (string)x.Attribute("kinzas"), (string)x.Attribute("randomCombat"), (string)x.Element("titre")));
        }

        [Fact]
        public void PhaseEtFeuille_ToXml()
        {
            XElement p = new PhaseIndividuelle { id = 7, typePhase = 1, nbQualifieMax = 2, nbQualifieMin = 1 }.ToXml();
            Assert.Equal(("2", "1", "false", ""), ((string)p.Attribute("nbQualifiesComplet"), (string)p.Attribute("nbQualifiesIncomplet"), (string)p.Attribute("isequipe"), (string)p.Attribute("date_tirage")));
            XElement d = new PhaseEquipe { date = new DateTime(2025, 3, 15, 14, 30, 5) }.ToXml();
            Assert.Equal(("true", "15032025", "143005"), ((string)d.Attribute("isequipe"), (string)d.Attribute("date_tirage"), (string)d.Attribute("time_tirage")));

            XElement f = new Feuille { id = 3, reference = "1.2", repechage = true, combat = null }.ToXml();
            Assert.Equal(("1.2", "true"), ((string)f.Attribute("reference"), (string)f.Attribute("repechage")));
            Assert.Null(f.Attribute("combat"));
            Assert.Equal("12", (string)new Feuille { combat = 12 }.ToXml().Attribute("combat"));
        }
    }
}
