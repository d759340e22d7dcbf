/*
 * Contract for individual draw displays: draw, save with a success flag, and refresh participants,
 * each from a passed JudoEntities.
 */
using AppGestion.noyau.model;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage
{
    public interface IAffichageTirage
    {
        void Draw(JudoEntities DC);
        bool Save(JudoEntities DC);

        void UpdateAffichageParticipants(JudoEntities DC);
    }
}
