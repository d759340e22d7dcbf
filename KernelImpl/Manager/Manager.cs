/*
 * Provides a single shared Manager, created once when the type is first used, which holds the
 * client data and three factories for participants, fight progress and structures. The factories
 * return new entities built with their default constructors, and TypeCompetition lists the numeric
 * competition types.
 */
using System.Linq;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;

namespace KernelManager
{
    /// <summary>
    /// Point d'entrée unique du modèle client : les données reçues du serveur et la création des
    /// entités
    /// </summary>
    public class Manager
    {
        /// <summary>
        /// This is a static read-only property with an initialiser, so every caller gets the same
        /// instance and the same JudoData.
        /// </summary>
        public static Manager manager { get; } = new Manager();

        public JudoData m_JudoData { get; } = new JudoData();
        public GestionParticipants ManagerParticipants { get; } = new GestionParticipants();
        public GestionDeroulement ManagerDeroulement { get; } = new GestionDeroulement();
        public GestionStructures ManagerStructures { get; } = new GestionStructures();
    }

    public class GestionParticipants
    {
        public Judoka CreateJudoka()
        {
            return new Judoka();
        }

        public Equipe CreateEquipe()
        {
            return new Equipe();
        }

        public EpreuveJudoka CreateEpreuveJudoka()
        {
            return new EpreuveJudoka();
        }

        /// <summary>
        /// Vue du judoka dans sa première épreuve d'inscription de DC
        /// </summary>
        public vue_judoka CreateVueJudoka(Judoka judoka, JudoData DC)
        {
            // Uses the first entry in DC.Participants.EJS whose judoka equals judoka.id. A judoka
            // with no such entry passes null to vue_judoka.
            return new vue_judoka(judoka, DC.Participants.EJS.FirstOrDefault(o => o.judoka == judoka.id), DC);
        }
    }

    public class GestionDeroulement
    {
        public Combat CreateCombat()
        {
            return new Combat();
        }

        public Rencontre CreateRencontre()
        {
            return new Rencontre();
        }

        public Participant CreateParticipant()
        {
            return new Participant();
        }
    }

    public class GestionStructures
    {
        public Club CreateClub()
        {
            return new Club();
        }

        public Ligue CreateLigue()
        {
            return new Ligue();
        }

        public Comite CreateComite()
        {
            return new Comite();
        }
    }
}

namespace KernelManager.Enum
{
    /// <summary>
    /// Valeurs de Competition.type
    /// </summary>
    public enum TypeCompetition
    {
        /// <summary>
        /// These numbers must match the values held in Competition.type, so renumbering them breaks
        /// the mapping for data already received.
        /// </summary>
        EQUIPE = 1,
        INDIVIDUEL = 2,
        SHIAI = 3
    }
}
