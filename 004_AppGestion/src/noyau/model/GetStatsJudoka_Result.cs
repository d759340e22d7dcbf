/*
 * Holds two counts for a judoka: bouts fought and points scored.
 */
namespace AppGestion.noyau.model
{
    public class GetStatsJudoka_Result
    {
        public int NbCombats { get; set; }
        public int NbPoints { get; set; }

    }
}
