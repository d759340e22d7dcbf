/*
 * Declares the team-draw display contracts: draw, save and refresh participants against a
 * JudoEntities context, plus a parameterless participant refresh.
 */
using AppGestion.noyau.model;
using System;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage
{
    public interface IAffichageTirage
    {
        void Draw(JudoEntities DC);
        Boolean Save(JudoEntities DC);
        void UpdateAffichageParticipants(JudoEntities DC);
    }

    interface IAffichageCombatControl
    {
        void UpdateAffichageParticipants();
    }
}
