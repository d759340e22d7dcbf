/*
 * Declares one parameterless participant-display refresh contract for the individual draw screens.
 */
using AppGestion.noyau.model;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage
{
    interface IAffichageCombatControl
    {
        void UpdateAffichageParticipants();
    }
}
