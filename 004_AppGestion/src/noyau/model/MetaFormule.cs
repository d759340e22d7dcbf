/*
 * Holds a formula's id, label, minimum and maximum judoka counts, and ordering rank.
 */
namespace AppGestion.noyau.model
{
    public class MetaFormule
    {
        public int id { set; get; }
        public string libelle { set; get; }
        public int minJudoka { set; get; }
        public int maxJudoka { set; get; }
        public int ordre { set; get; }
    }
}
