/*
 * Links a participant to a phase. Because it is a class, copies of a reference share one instance.
 */
namespace AppGestion.noyau.Struct
{
    using AppGestion.noyau.model;
    using System.Windows;
    using AppGestion.Controles;

    public class ParticipantPouleStruct
    {
        public Participant participant { get; set; }
        public Phase phase { get; set; }
    }
}
