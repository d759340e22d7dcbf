/*
 * Shiai counterpart of the draw-display contract: every member receives a JudoEntities, and Save
 * reports its outcome as a bool.
 */
using AppGestion.noyau.model;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage
{
    public interface IAffichageTirage
    {
        void Draw(JudoEntities DC);
        bool Save(JudoEntities DC);

        void UpdateAffichageParticipants(JudoEntities DC);
    }
}
