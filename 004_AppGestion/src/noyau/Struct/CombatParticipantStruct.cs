/*
 * Value type grouping a participant, a combat, a nullable judoka id, a position and a phase.
 */
namespace AppGestion.noyau.Struct
{
    using AppGestion.noyau.model;
    using System.Windows;
    using AppGestion.Controles;

    public struct CombatParticipantStruct
    {
        public Participant participant { get; set; }
        public Combat combat { get; set; }
        public int? judoka { get; set; }
        public int position { get; set; }
        public Phase phase { get; set; }
    }
}
