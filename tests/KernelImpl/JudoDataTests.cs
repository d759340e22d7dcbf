/*
 * Feeds a server message in valeur format to the JudoData readers and checks the objects and views
 * they build. Lit calls the readers in a fixed order: structures, categories, organisation,
 * entries and judokas, then phases, sheets and fights. Other tests check that a second read
 * updates objects in place while leaving the kept fight untouched, and that a Rencontre written by
 * the client model is read back by the server's model.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using Tools.Outils;
using Xunit;

namespace Tests.KernelImpl
{
    public class JudoDataTests
    {
        /// <summary>
        /// Un message du serveur, sous la forme qu'écrivent les ToXml de 004
        /// </summary>
        private static XElement Valeur()
        {
            return XElement.Parse(@"<valeur>
  <pays1><pays code='250' abr2='FR' abr3='FRA' nom='France'/></pays1>
  <ligues><ligue ID='IDF'><nom>Ile-de-France</nom><nomCourt>IDF</nomCourt></ligue></ligues>
  <comites><comite ID='75' ligue='IDF'><nom>Paris</nom></comite></comites>
  <clubs><club ID='C1' comite='75' ligue='IDF'><nomCourt>JCP</nomCourt><nom>Judo Club Paris</nom></club></clubs>
  <ceintures><ceinture id='1' remoteId='NO'/><ceinture id='8' remoteId='1D'/><ceinture id='14' remoteId='7D'/></ceintures>
  <categorieAges><categorieAge id='3' nom='Seniors' anneeMin='1980' anneeMax='2005'/></categorieAges>
  <competitions><competition ID='1' RemoteID='R1' type='2' type2='2' tapis='4' couleur1='BLANC' couleur2='BLEU' kinzas='Oui' estPayante='true'>
    <titre>Open</titre><lieu>Paris</lieu></competition></competitions>
  <epreuves><epreuve ID='10' nom='Seniors -73' sexe='M' competition='1' categorieAge='3' poidsMin='66' poidsMax='73' equipeEP='0'/></epreuves>
  <judokas><judoka ID='5' remoteID='' licence='L5' nom='MARTIN' prenom='Paul' sexe='M' naissance='01021990' pays='250' club='C1'
    grade='2' present='true' etat='4' poidsM='72500' date_datePesee='01032024' time_datePesee='093000' statutPaiement='ATTENTE' autoriseCombattre='false'/></judokas>
  <epreuvejudokas><epreuvejudoka id='7' judoka='5' epreuve='10' etat='4' serie='1' observation='0' points='3'/></epreuvejudokas>
  <phases><phase id='20' epreuve='10' typePhase='2' etat='2'/></phases>
  <combats>
    <combat id='30' reference='1.1' niveau='2' phase='20' tapis='1' date_debut='01032024' time_debut='100000'>
      <score judoka='5' score='0' penalite='0' kinza='0' etat='1' nbvictoire='0'/><score judoka='6' score='0' penalite='0' kinza='0' etat='1' nbvictoire='0'/>
      <feuille id='40' reference='1.1' niveau='2' combat='30' phase='20' repechage='false' ref1='0' ref2='0'/>
    </combat>
  </combats>
</valeur>");
        }

        private static JudoData Lit(XElement valeur)
        {
            JudoData DC = new JudoData();
            // Places and categories are read before the competition, entries and fights that refer
            // to them.
            DC.Structures.lecture_pays(valeur);
            DC.Structures.lecture_ligues(valeur);
            DC.Structures.lecture_comites(valeur);
            DC.Structures.lecture_clubs(valeur);
            DC.Categories.lecture_cateages(valeur);
            DC.Categories.lecture_ceintures(valeur);
            DC.Organisation.lecture_competitions(valeur, DC);
            DC.Organisation.lecture_epreuves(valeur, DC);
            DC.Participants.lecture_epreuves_judokas(valeur, DC);
            DC.Participants.lecture_judokas(valeur, DC);
            DC.Deroulement.lecture_phases(valeur);
            DC.Deroulement.lecture_feuilles(valeur);
            DC.Deroulement.lecture_combats(valeur, DC);
            return DC;
        }

        [Fact]
        public void Lecture_DuMessageServeur()
        {
            JudoData DC = Lit(Valeur());

            Assert.True(DC.competition.estPayante && DC.competition.afficheKinzas && DC.competition.type == 2);
            Assert.Equal("Open", DC.competition.nom);
            Assert.Equal("IDF", DC.Structures.Comites.Single().ligue);
            // Birth year 1990 falls within the range 1980 to 2005 of category 3.
            Assert.Equal(3, DC.GetCategorie(1990));
            Judoka j = DC.Participants.Judokas.Single();
            // poidsM is in grams: 72500 gives 72.5 kg.
            Assert.Equal(72.5f, j.poidsKg);
            // The date ddMMyyyy and the time HHmmss of the weigh-in combine into 9:30 on 1 March
            // 2024.
            Assert.Equal(new DateTime(2024, 3, 1, 9, 30, 0), j.datePesee);
            Combat c = DC.Deroulement.Combats.Single();
            // The two score elements give participant1 5 and participant2 6, even though judoka 6
            // is not in judokas. The epreuve, 10, comes from phase 20, and the missing vainqueur
            // reads as null.
            Assert.Equal((5, 6, 10, (int?)null), (c.participant1, c.participant2, c.epreuve, c.vainqueur));
            // The feuille nested in the combat is read into Feuilles and keeps its combat id.
            Assert.Equal(30, DC.Deroulement.Feuilles.Single().combat);
        }

        /// <summary>
        /// Les grades lus sont repérés comme 004 les repère (002 refuse les changements de grade dan)
        /// </summary>
        [Fact]
        public void Lecture_GradesReperes()
        {
            Lit(Valeur());
            // Reading ceintures sets static ids by remoteId: 1D gives 8, 7D gives 14, NO gives 1.
            // These statics are shared by every test that reads grades.
            Assert.Equal((8, 14, 1), (OutilsTools.Grade1D_ID, OutilsTools.Grade7D_ID, OutilsTools.GradeNO_ID));
        }

        /// <summary>
        /// La vue d'un inscrit porte son club, son comité, sa ligue, ses points et le poids de son épreuve
        /// </summary>
        [Fact]
        public void VueJudoka_StructuresEtEpreuve()
        {
            vue_judoka v = Lit(Valeur()).Participants.vjudokas_epreuve[10].Single();
            // The view joins the club's short name, the comité and ligue ids, the entry's points
            // and the event's poidsMin.
            Assert.Equal(("JCP", "75", "IDF", 3, 66), (v.clubNomCourt, v.comiteNomCourt, v.ligueNomCourt, v.points, v.poidsMin));
        }

        /// <summary>
        /// Epreuve payante, paiement en attente, combat non autorisé : l'inscrit ne peut pas combattre
        /// </summary>
        [Fact]
        public void VueJudoka_PaiementEnAttente_NePeutPasCombattre()
        {
            // The competition is estPayante, statutPaiement is ATTENTE and autoriseCombattre is
            // false, so PeuxParticiter returns false.
            Assert.False(Lit(Valeur()).Participants.vjudokas_epreuve[10].Single().PeuxParticiter());
        }

        [Fact]
        public void Relecture_MetAJourSurPlace_SaufLeCombatGarde()
        {
            XElement valeur = Valeur();
            JudoData DC = Lit(valeur);
            Judoka j = DC.Participants.Judokas.Single();
            Combat enCours = DC.Deroulement.Combats.Single();
            // The weight changes to 74000, and the first score now names judoka 8.
            valeur.Descendants("judoka").Single().SetAttributeValue("poidsM", "74000");
            valeur.Descendants("score").First().SetAttributeValue("judoka", "8");

            DC.Participants.lecture_judokas(valeur, DC);
            // clear_combats is given the fight to keep before the fights are read again.
            DC.Deroulement.clear_combats(enCours);
            DC.Deroulement.lecture_combats(valeur, DC);

            // The same Judoka object is kept, and its weight is updated in place.
            Assert.Same(j, DC.Participants.Judokas.Single());
            Assert.Equal(74000, j.poidsMesure);
            // The kept fight is neither replaced nor overwritten: participant1 stays 5 despite the
            // changed score.
            Assert.Same(enCours, DC.Deroulement.Combats.Single());
            Assert.Equal(5, enCours.participant1);
        }

        /// <summary>
        /// La rencontre que la table écrit (ToXml) est relue par la Rencontre de 004, comme TraitementCS la
        /// relit ; le temps part en secondes entières, que le serveur lit comme un entier
        /// </summary>
        [Fact]
        public void Ecriture_RelueCommeLeServeur()
        {
            Rencontre r = new Rencontre { id = 8, judoka1 = 5, judoka2 = 6, vainqueur = 5, score1 = 100, penalite2 = 1, temps = 83.6,
                debut = new DateTime(2024, 3, 1, 10, 0, 0) };
            global::AppGestion.noyau.model.Rencontre relue = new global::AppGestion.noyau.model.Rencontre();
            // The server-side Rencontre reads what the client-side one wrote.
            relue.LoadXml(r.ToXml());
            // temps 83.6 comes back as 83.0, since only whole seconds are written; ids, scores,
            // penalty and start time come back unchanged.
            Assert.Equal((8, 5, 5, 100, 1, 83.0, r.debut), (relue.id, relue.judoka1, relue.vainqueur, relue.score1, relue.penalite2, relue.temps, relue.debut));
        }
    }
}
