using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using KernelImpl.Noyau.Deroulement;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Phases, participants, découpages, poules, groupes (message get_phases) et combats,
    /// rencontres et feuilles (message get_combats)
    /// </summary>
    public class DonneesDeroulement
    {
        public Liste<Phase> Phases { get; } = new Liste<Phase>();
        public Liste<Participant> Participants { get; } = new Liste<Participant>();
        public Liste<Combat> Combats { get; } = new Liste<Combat>();
        public Liste<Rencontre> Rencontres { get; } = new Liste<Rencontre>();
        public Liste<Feuille> Feuilles { get; } = new Liste<Feuille>();
        /// <summary>
        /// Découpages, poules et groupes de combats tels que le serveur les envoie
        /// </summary>
        public Liste<XElement> Decoupages { get; } = new Liste<XElement>();
        public Liste<XElement> Poules { get; } = new Liste<XElement>();
        public Liste<XElement> Groupes { get; } = new Liste<XElement>();

        /// <summary>
        /// Combat gardé par le dernier clear_combats (le combat en cours à la table)
        /// </summary>
        private Combat _combatGarde = null;

        /// <summary>
        /// Vide les données des phases avant une nouvelle lecture
        /// </summary>
        public void clear_deroulement()
        {
            foreach (IList liste in new IList[] { Phases, Participants, Decoupages, Poules, Groupes })
            {
                using (TimedLock.Lock(liste.SyncRoot))
                {
                    liste.Clear();
                }
            }
        }

        /// <summary>
        /// Vide les combats, leurs rencontres et les feuilles, sauf le combat en cours et ses
        /// rencontres, que la lecture suivante ne remplace pas
        /// </summary>
        public void clear_combats(Combat combat)
        {
            _combatGarde = combat;
            using (TimedLock.Lock(Combats.SyncRoot))
            {
                Combats.RemoveAll(o => o != combat);
            }
            using (TimedLock.Lock(Rencontres.SyncRoot))
            {
                Rencontres.RemoveAll(o => combat == null || o.combat != combat.id);
            }
            using (TimedLock.Lock(Feuilles.SyncRoot))
            {
                Feuilles.Clear();
            }
        }

        public void lecture_phases(XElement element)
        {
            LectureXml.Fusionne(Phases, element, "phase", o => o.id);
        }

        public void lecture_participants(XElement element)
        {
            LectureXml.Fusionne(Participants, element, "participant", o => o.id);
        }

        public void lecture_decoupages(XElement element)
        {
            Garde(Decoupages, element, "phasedecoupage");
        }

        public void lecture_poules(XElement element)
        {
            Garde(Poules, element, "poule");
        }

        public void lecture_groupes(XElement element, JudoData DC)
        {
            Garde(Groupes, element, "groupe");
        }

        public void lecture_rencontres(XElement element)
        {
            LectureXml.Fusionne(Rencontres, element, "rencontre", o => o.id, o => _combatGarde != null && o.combat == _combatGarde.id);
        }

        public void lecture_feuilles(XElement element)
        {
            LectureXml.Fusionne(Feuilles, element, "feuille", o => o.id);
        }

        /// <summary>
        /// Le combat prend l'épreuve de sa phase quand celle-ci est connue
        /// </summary>
        public void lecture_combats(XElement element, JudoData DC)
        {
            LectureXml.Fusionne(Combats, element, "combat", o => o.id, o => o == _combatGarde);
            foreach (Combat combat in Combats)
            {
                combat.epreuve = DC.Deroulement.Phases.FirstOrDefault(o => o.id == combat.phase)?.epreuve ?? combat.epreuve;
            }
        }

        public IList<Combat> LectureCombats(XElement element)
        {
            return LectureXml.Lire<Combat>(element, "combat", null);
        }

        public IList<Rencontre> LectureRencontres(XElement element)
        {
            return LectureXml.Lire<Rencontre>(element, "rencontre", null);
        }

        public IList<Feuille> LectureFeuilles(XElement element)
        {
            return LectureXml.Lire<Feuille>(element, "feuille", null);
        }

        private static void Garde(Liste<XElement> liste, XElement element, string nom)
        {
            using (TimedLock.Lock(liste.SyncRoot))
            {
                liste.Clear();
                liste.AddRange(element.Descendants(nom));
            }
        }
    }
}
