/*
 * Plain settings record for one phase: integer formula and type keys, order, pool size, qualifier
 * count and several level and flag values.
 */
namespace AppGestion.noyau.model
{
    public class MetaPhase
    {
        public int id { set; get; }
        public int metaFormule { set; get; }
        public int typePhase { set; get; }
        public int ordre { set; get; }
        public int nbJudokaParPoule { set; get; }
        public int nbQualifies { set; get; }
        public int niveauRechage { set; get; }
        public int bresilien { set; get; }
        public int niveauRepeches { set; get; }
        public bool pouleClassement { set; get; }
    }
}
