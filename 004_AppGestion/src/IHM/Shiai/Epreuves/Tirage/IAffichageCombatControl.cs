/*
 * Contract for a combat control that refreshes its participant display without arguments.
 */
namespace AppGestion.IHM.Shiai.Epreuves.Tirage
{
    interface IAffichageCombatControl
    {
        void UpdateAffichageParticipants();
    }
}
