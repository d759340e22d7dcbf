using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AppGestion.noyau.model;
using AppGestion.Server.Communication;
using Xunit;

namespace Tests.AppGestion
{
    public class TraitementCSTests
    {
        /// <summary>
        /// Résultat d'une demi-finale venu d'une table de marque : le combat saisi, puis la finale où
        /// passe son vainqueur, partent vers les clients, le planning et les exports
        /// </summary>
        [Fact]
        public void SaveResultatCombats_RendLeCombatSaisiEtLaSuite()
        {
            var DC = new SansBase();
            DC.Combat = new Table<Combat>(new Combat { id = 1, phase = 20, tapis = 2, participant1 = 11, participant2 = 12 }, new Combat { id = 3, phase = 20, tapis = 2 });
            DC.Feuille = new Table<Feuille>(new Feuille { id = 1, combat = 1, phase = 20, reference = "1.1.1", ref1 = "0", ref2 = "0" },
                new Feuille { id = 3, combat = 3, phase = 20, reference = "1.1", ref1 = "1.1.1", ref2 = "1.1.2" });
            DC.Participant = new Table<Participant>();
            var resultat = XElement.Parse("<serverjudo><valeur><combat id='1' vainqueur='11' phase='20' reference='1.1.1'>" +
                "<score judoka='11' score='100' penalite='0' etat='0' nbvictoire='0' kinza='0'/><score judoka='12' score='0' penalite='0' etat='0' nbvictoire='0' kinza='0'/></combat></valeur></serverjudo>");
            IList<Combat> combats = new List<Combat>();
            IList<int> tapis = new List<int>();

            new TraitementCS(null).SaveResultatCombats(resultat, DC, ref combats, ref tapis);

            Assert.Equal(new[] { 1, 3 }, combats.Select(o => o.id));
        }

        /// <summary>
        /// Rencontre reçue sans attribut details (ToXml l'omet quand details est null)
        /// </summary>
        [Fact]
        public void Rencontre_SansDetails_SeLit()
        {
            Rencontre r = new Rencontre();
            r.LoadXml(XElement.Parse("<rencontre id='4' judoka1='11' judoka2='12' score1='100' vainqueur='11'/>"));
            Assert.Equal((4, 100, (int?)11, (string)null), (r.id, r.score1, r.vainqueur, r.details));
        }
    }
}
