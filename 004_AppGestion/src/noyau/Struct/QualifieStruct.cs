/*
 * Value type pairing a participant with a selectable flag and the integer counters bonusIppon,
 * penalites and score.
 */
namespace AppGestion.noyau.Struct
{
    using AppGestion.noyau.model;
    using System.Windows;
    using AppGestion.Controles;

    public struct QualifieStruct
    {
        public Participant participant { get; set; }
        public bool selectable { get; set; }
        public int bonusIppon { get; set; }
        public int penalites { get; set; }
        public int score { get; set; }
    }
}
