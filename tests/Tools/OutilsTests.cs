/*
 * Exercises the helpers in Tools.Outils: XML attribute readers with their fallback values, licence
 * extraction, first-name formatting, and a word-by-word XPath search over a judoka list. It also
 * tests two thread primitives, a bounded counter whose waits time out and a lock that throws on
 * timeout. The concurrency tests synchronise a background task with the test thread, so blocking
 * is observed in a fixed order rather than by luck of timing.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Tools.Outils;
using Xunit;

namespace Tests.Tools
{
    public class OutilsTests
    {
        [Theory]
        [InlineData("<j n=\"4x\"/>", -1)]
        public void LectureInt_DonneLaValeurOuLeDefaut(string xml, int attendu)
        {
            // "4x" does not parse as an integer, so the supplied default of -1 comes back.
            Assert.Equal(attendu, XMLTools.LectureInt(XElement.Parse(xml).Attribute("n"), -1));
        }

        [Theory]
        [InlineData("<j d=\"1990-12-25\" h=\"14h30\"/>", "2000-01-01", 0)]
        public void LectureDateEtTime_DonnentLaValeurOuLeDefaut(string xml, string date, int secondes)
        {
            XElement e = XElement.Parse(xml);
            // "1990-12-25" does not match ddMMyyyy, so the default date is returned. "14h30" does
            // not match HHmmss, so the time is zero.
            Assert.Equal(DateTime.Parse(date), XMLTools.LectureDate(e.Attribute("d"), "ddMMyyyy", new DateTime(2000, 1, 1)));
            Assert.Equal(TimeSpan.FromSeconds(secondes), XMLTools.LectureTime(e.Attribute("h"), "HHmmss"));
        }

        [Fact]
        public void LectureNullableIntEtBool_VideDonneNullEtUnDonneVrai()
        {
            XElement e = XElement.Parse("<r judoka2=\"\" estDecisif=\"1\"/>");
            // An empty attribute reads as null rather than 0, and "1" reads as true.
            Assert.Null(XMLTools.LectureNullableInt(e.Attribute("judoka2")));
            Assert.True(XMLTools.LectureBool(e.Attribute("estDecisif")));
        }

        [Theory]
        [InlineData("M010190DUPON01;M;DUPONT;Jean;01/01/1990;Club", "M010190DUPON01")]
        public void ScanneTraiteLicence_TrouveLaLicenceDansLeTexte(string texte, string attendu)
        {
            // The licence is picked out of a semicolon-separated line, here its first field.
            Assert.Equal(attendu, OutilsTools.ScanneTraiteLicence(texte));
        }

        [Theory]
        [InlineData("jean-PIERRE", "Jean-Pierre")]
        [InlineData("  marie claire ", "Marie Claire")]
        [InlineData("", "")]
        public void FormatPrenom_MajusculeAChaquePartie(string prenom, string attendu)
        {
            // Each part split on a hyphen or a space gets a capital first letter and lower-case
            // rest. Outer spaces are trimmed, and an empty name stays empty.
            Assert.Equal(attendu, prenom.FormatPrenom());
        }

        [Fact]
        public void RechercheXml_ChaqueMotDansNomPrenomOuLicence()
        {
            XmlDocument liste = new XmlDocument();
            liste.LoadXml("<liste><judokas><judoka licence=\"M010190DUPON01\" nom=\"DUPONT\" prenom=\"Jean\"/>"
                + "<judoka licence=\"F020291DUPON01\" nom=\"DUPONT\" prenom=\"Élodie\"/><judoka licence=\"M030392MARTI01\" nom=\"MARTIN\" prenom=\"Jean\"/></judokas></liste>");
            Assert.Equal(3, RechercheXmlTools.CountJudokaXml(liste));
            // The query is split into words, ignoring extra spaces and case. Every word must match
            // a name, first name or licence, so only Jean DUPONT matches both "dupont" and "jean".
            XmlNodeList resultat = RechercheXmlTools.RechercheXml(liste, RechercheXmlTools.getRequeteXpath("  dupont   JEAN "));
            Assert.Equal("M010190DUPON01", Assert.Single(resultat.Cast<XmlNode>()).Attributes["licence"].Value);
            // The lower-case "élo" still finds Élodie, so matching also folds the case of accented
            // letters.
            Assert.Single(RechercheXmlTools.RechercheXml(liste, RechercheXmlTools.getRequeteXpath("élo")).Cast<XmlNode>());
        }

        [Fact]
        public async Task BlockingCounter_BorneEntre0EtLeMaximum()
        {
            BlockingCounter compteur = new BlockingCounter(2);
            // With a maximum of 2 the counter starts at 0. A decrement at zero fails after 10 ms,
            // two increments succeed, and a third fails at the maximum.
            Assert.False(compteur.WaitableDecrement(10));
            Assert.True(compteur.WaitableIncrement(10));
            Assert.True(compteur.WaitableIncrement(10));
            Assert.False(compteur.WaitableIncrement(10));
            // This increment blocks for up to 5 s. The decrement 50 ms later frees a slot, so the
            // waiting call returns true.
            Task<bool> attente = Task.Run(() => compteur.WaitableIncrement(5000));
            Thread.Sleep(50);
            Assert.True(compteur.WaitableDecrement(10));
            Assert.True(await attente);
        }

        [Fact]
        public async Task TimedLock_ExpireSiUnAutreThreadGardeLeVerrou()
        {
            object cible = new object();
            // pris signals that the other task holds the lock, and fin keeps it held until the
            // timeout has been checked.
            using (ManualResetEventSlim pris = new ManualResetEventSlim(), fin = new ManualResetEventSlim())
            {
                Task autre = Task.Run(() =>
                {
                    using (TimedLock.Lock(cible))
                    {
                        pris.Set();
                        fin.Wait();
                    }
                });
                pris.Wait();
                // While another thread holds the lock, a 100 ms attempt throws TimeoutException
                // instead of blocking.
                Assert.Throws<TimeoutException>(() => TimedLock.Lock(cible, TimeSpan.FromMilliseconds(100)));
                fin.Set();
                await autre;
            }
            // Once the other task has released it, the lock is taken at once, and disposing it
            // exits the monitor, as the final assertion shows.
            using (TimedLock.Lock(cible, TimeSpan.FromMilliseconds(100)))
            {
                Assert.True(Monitor.IsEntered(cible));
            }
            Assert.False(Monitor.IsEntered(cible));
        }
    }
}
