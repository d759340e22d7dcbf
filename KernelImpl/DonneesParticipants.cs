using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Participants;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Judokas, équipes et inscriptions aux épreuves (messages JUDOKA et EQUIPE), avec leurs vues
    /// </summary>
    public class DonneesParticipants
    {
        public Liste<Judoka> Judokas { get; } = new Liste<Judoka>();
        public Liste<Equipe> Equipes { get; } = new Liste<Equipe>();
        public Liste<EpreuveJudoka> EJS { get; } = new Liste<EpreuveJudoka>();
        public Liste<vue_judoka> vjudokas { get; } = new Liste<vue_judoka>();

        /// <summary>
        /// Vues des judokas par épreuve (par épreuve par équipes en compétition par équipes) ; chaque
        /// épreuve connue a son entrée, même vide
        /// </summary>
        public Dictionary<int, List<vue_judoka>> vjudokas_epreuve { get; private set; } = new Dictionary<int, List<vue_judoka>>();

        public void lecture_judokas(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(Judokas, element, "judoka", o => o.id);
            ReconstruitVues(DC);
        }

        public void lecture_epreuves_judokas(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(EJS, element, "epreuvejudoka", o => o.id);
            ReconstruitVues(DC);
        }

        public void lecture_equipes(XElement element)
        {
            LectureXml.Fusionne(Equipes, element, "equipe", o => o.id);
        }

        public IList<Judoka> LectureJudoka(XElement element, OutilsTools.MontreInformation1 MI)
        {
            return LectureXml.Lire<Judoka>(element, "judoka", MI);
        }

        public IList<EpreuveJudoka> LectureEpreuveJudokas(XElement element, OutilsTools.MontreInformation1 MI)
        {
            return LectureXml.Lire<EpreuveJudoka>(element, "epreuvejudoka", MI);
        }

        public IList<Equipe> LectureEquipes(XElement element, OutilsTools.MontreInformation1 MI)
        {
            return LectureXml.Lire<Equipe>(element, "equipe", MI);
        }

        /// <summary>
        /// Une vue par inscription du judoka, ou une seule (épreuve 0) s'il n'est inscrit nulle part
        /// </summary>
        private void ReconstruitVues(JudoData DC)
        {
            using (TimedLock.Lock(vjudokas.SyncRoot))
            {
                vjudokas.Clear();
                foreach (Judoka j in Judokas)
                {
                    List<EpreuveJudoka> ejs = EJS.Where(o => o.judoka == j.id).ToList();
                    if (ejs.Count == 0)
                    {
                        vjudokas.Add(new vue_judoka(j, null, DC));
                    }
                    vjudokas.AddRange(ejs.Select(ej => new vue_judoka(j, ej, DC)));
                }
                // En compétition par équipes, comme au serveur, l'entrée est l'épreuve par équipes, avec les
                // inscrits de ses épreuves de poids
                bool equipe = DC.competition.IsEquipe();
                Dictionary<int, List<vue_judoka>> parEpreuve = (equipe ? DC.Organisation.EpreuveEquipes.Select(o => o.id) : DC.Organisation.Epreuves.Select(o => o.id)).ToDictionary(o => o, o => new List<vue_judoka>());
                foreach (vue_judoka v in vjudokas)
                {
                    int cle = equipe ? DC.Organisation.Epreuves.FirstOrDefault(o => o.id == v.idepreuve)?.epreuve_equipe ?? 0 : v.idepreuve;
                    if (parEpreuve.ContainsKey(cle))
                    {
                        parEpreuve[cle].Add(v);
                    }
                }
                vjudokas_epreuve = parEpreuve;
            }
        }
    }
}
