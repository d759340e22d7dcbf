/*
 * Plain data record of integer properties (id, count, two positions, order, level, competition
 * type) with no behaviour.
 */
namespace AppGestion.noyau.model
{
    public class CombatOrdre
    {
        public int id { get; set; }
        public int nbjudoka { get; set; }
        public int positionJ1 { get; set; }
        public int positionJ2 { get; set; }
        public int ordre { get; set; }
        public int niveau { get; set; }
        public int typeCompetition { get; set; }
    }
}
