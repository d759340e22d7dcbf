using Tools.Enum;

namespace AppGestion.noyau.Tools
{
    /// <summary>
    /// Accès aux phases : type d'une phase (phase.typePhase)
    /// </summary>
    public static class PhaseDataAccessLayer
    {
        public enum Ty_Phase
        {
            POULE = TypePhaseEnum.POULE,
            TABLEAU = TypePhaseEnum.TABLEAU,
        }
    }
}
