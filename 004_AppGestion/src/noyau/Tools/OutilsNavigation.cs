/*
 * Extension methods give the individual, shiai and team windows shortcuts to their child controls.
 * The home-page getters read properties of main.Acceuil, and the other window-level getters read
 * Deroulement and ListeEpreuves directly. Event-level getters first find the event's
 * EpreuveControl through the window's ListeEpreuves by event id. They then ask it for a child by a
 * string key and cast the result with as, so a child of another type comes back as null.
 * Phase-specific views use keys "Tirage_" or "Classement_" plus the phase id, except in shiai,
 * which uses a fixed key.
 */
using AppGestion.IHM.Equipes;
using AppGestion.IHM.Equipes.Accueil;
using AppGestion.IHM.Equipes.Accueil.Epreuves;
using AppGestion.IHM.Equipes.Accueil.Judokas;
using AppGestion.IHM.Equipes.Accueil.Parametrage;
using AppGestion.IHM.Equipes.Deroulement;
using AppGestion.IHM.Equipes.Epreuves;
using AppGestion.IHM.Equipes.Epreuves.Classement;
using AppGestion.IHM.Equipes.Epreuves.Formule;
using AppGestion.IHM.Equipes.Epreuves.Inscription;
using AppGestion.IHM.Equipes.Epreuves.Tirage;
using AppGestion.IHM.Individuel;
using AppGestion.IHM.Individuel.Accueil;
using AppGestion.IHM.Individuel.Accueil.Epreuves;
using AppGestion.IHM.Individuel.Accueil.Judokas;
using AppGestion.IHM.Individuel.Accueil.Parametrage;
using AppGestion.IHM.Individuel.Deroulement;
using AppGestion.IHM.Individuel.Epreuves;
using AppGestion.IHM.Individuel.Epreuves.Classement;
using AppGestion.IHM.Individuel.Epreuves.Inscription;
using AppGestion.IHM.Individuel.Epreuves.Tirage;
using AppGestion.IHM.Shiai;
using AppGestion.IHM.Shiai.Accueil;
using AppGestion.IHM.Shiai.Accueil.Epreuves;
using AppGestion.IHM.Shiai.Accueil.Judokas;
using AppGestion.IHM.Shiai.Accueil.Parametrage;
using AppGestion.IHM.Shiai.Deroulement;
using AppGestion.IHM.Shiai.Epreuves;
using AppGestion.IHM.Shiai.Epreuves.Tirage;
using AppGestion.noyau.model;

namespace AppGestion.noyau.Tools
{
    /// <summary>
    /// Every method here has the same name in each window family, and C# picks the overload from
    /// the static type of the window passed as this.
    /// </summary>
    public static class OutilsNavigation
    {


        /// <summary>
        /// The judoka list, event list and parametrage getters below read from the same home page
        /// object this one returns.
        /// </summary>
        public static AppGestion.IHM.Individuel.Accueil.PageAccueil GetAcceuil(this IndividuelWindow main)
        {
            return main.Acceuil;
        }
        public static AppGestion.IHM.Individuel.Accueil.Judokas.ListeJudoka GetListeJudoka(this IndividuelWindow main)
        {
            return main.Acceuil.ListeJudokas;
        }
        /// <summary>
        /// The ByAccueil getter returns the event list shown on the home page. GetListeEpreuves
        /// returns the window's own ListeEpreuvesControl, a different type, which is the one used
        /// for per-event lookups.
        /// </summary>
        public static AppGestion.IHM.Individuel.Accueil.Epreuves.ListeEpreuves GetListeEpreuvesByAccueil(this IndividuelWindow main)
        {
            return main.Acceuil.ListeEpreuves;
        }
        public static AppGestion.IHM.Individuel.Accueil.Parametrage.ParametrageControl GetParametrage(this IndividuelWindow main)
        {
            return main.Acceuil.Parametrage;
        }
        public static AppGestion.IHM.Individuel.Deroulement.DeroulementControl GetDeroulement(this IndividuelWindow main)
        {
            return main.Deroulement;
        }
        public static AppGestion.IHM.Individuel.Epreuves.ListeEpreuvesControl GetListeEpreuves(this IndividuelWindow main)
        {
            return main.ListeEpreuves;
        }
        /// <summary>
        /// Only epreuve.id is read; the event control is found by that id in the window's
        /// ListeEpreuvesControl.
        /// </summary>
        public static AppGestion.IHM.Individuel.Epreuves.EpreuveControl GetEpreuve(this IndividuelWindow main,vue_epreuve epreuve )
        {
            var listeEpreuves = main.GetListeEpreuves();
            return listeEpreuves.GetEpreuve(epreuve.id);
        }
        /// <summary>
        /// "Inscription" must match the key under which the event control registered its
        /// registration view.
        /// </summary>
        public static AppGestion.IHM.Individuel.Epreuves.Inscription.InscriptionControl GetEpreuveInscription(this IndividuelWindow main, vue_epreuve epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Inscription") as AppGestion.IHM.Individuel.Epreuves.Inscription.InscriptionControl;
        }
        public static AppGestion.IHM.Individuel.Epreuves.Formule.ChoixFormuleControl GetEpreuveFormule(this IndividuelWindow main, vue_epreuve epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Formule") as AppGestion.IHM.Individuel.Epreuves.Formule.ChoixFormuleControl;
        }
        /// <summary>
        /// The key includes phase.id, so each phase has its own draw control and the passed phase
        /// picks which one is returned.
        /// </summary>
        public static AppGestion.IHM.Individuel.Epreuves.Tirage.TirageControl GetEpreuveTirage(this IndividuelWindow main, vue_epreuve epreuve,Phase phase)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Tirage_" + phase.id.ToString()) as AppGestion.IHM.Individuel.Epreuves.Tirage.TirageControl;
        }
        /// <summary>
        /// Built the same way as the draw key, with prefix "Classement_" and the phase id.
        /// </summary>
        public static AppGestion.IHM.Individuel.Epreuves.Classement.ClassementControl GetEpreuveClassement(this IndividuelWindow main, vue_epreuve epreuve, Phase phase)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Classement_" + phase.id.ToString()) as AppGestion.IHM.Individuel.Epreuves.Classement.ClassementControl;
        }

        /// <summary>
        /// Enables the button registered as "Formule" on the event control; nothing is returned.
        /// </summary>
        public static void EnableFormule(this IndividuelWindow main, vue_epreuve epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            controlEpreuves.EnableButton("Formule");
        }

        /// <summary>
        /// Shiai overloads mirror the individual ones and also take vue_epreuve, but there are no
        /// Formule, Classement or EnableFormule methods for this window.
        /// </summary>
        public static AppGestion.IHM.Shiai.Accueil.PageAccueil GetAcceuil(this ShiaiWindow main)
        {
            return main.Acceuil;
        }
        public static AppGestion.IHM.Shiai.Accueil.Judokas.ListeJudoka GetListeJudoka(this ShiaiWindow main)
        {
            return main.Acceuil.ListeJudokas;
        }
        public static AppGestion.IHM.Shiai.Accueil.Epreuves.ListeEpreuves GetListeEpreuvesByAccueil(this ShiaiWindow main)
        {
            return main.Acceuil.ListeEpreuves;
        }
        public static AppGestion.IHM.Shiai.Accueil.Parametrage.ParametrageControl GetParametrage(this ShiaiWindow main)
        {
            return main.Acceuil.Parametrage;
        }
        public static AppGestion.IHM.Shiai.Deroulement.DeroulementControl GetDeroulement(this ShiaiWindow main)
        {
            return main.Deroulement;
        }
        public static IHM.Shiai.Epreuves.ListeEpreuvesControl GetListeEpreuves(this ShiaiWindow main)
        {
            return main.ListeEpreuves;
        }
        public static IHM.Shiai.Epreuves.EpreuveControl GetEpreuve(this ShiaiWindow main, vue_epreuve epreuve)
        {
            var listeEpreuves = main.GetListeEpreuves();
            return listeEpreuves.GetEpreuve(epreuve.id);
        }
        public static IHM.Shiai.Epreuves.Inscription.InscriptionControl GetEpreuveInscription(this ShiaiWindow main, vue_epreuve epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Inscription") as IHM.Shiai.Epreuves.Inscription.InscriptionControl;
        }
        /// <summary>
        /// The key is always "Tirage_Shiai", so the returned control does not depend on the phase
        /// argument.
        /// </summary>
        public static AppGestion.IHM.Shiai.Epreuves.Tirage.TirageControl GetEpreuveTirage(this ShiaiWindow main, vue_epreuve epreuve, Phase phase)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Tirage_Shiai") as AppGestion.IHM.Shiai.Epreuves.Tirage.TirageControl;
        }
        /// <summary>
        /// Team overloads match the individual ones but take vue_epreuve_equipe, whose id is used
        /// for the event lookup.
        /// </summary>
        public static AppGestion.IHM.Equipes.Accueil.PageAccueil GetAcceuil(this EquipeWindow main)
        {
            return main.Acceuil;
        }
        public static AppGestion.IHM.Equipes.Accueil.Judokas.ListeJudoka GetListeJudoka(this EquipeWindow main)
        {
            return main.Acceuil.ListeJudokas;
        }
        public static AppGestion.IHM.Equipes.Accueil.Epreuves.ListeEpreuves GetListeEpreuvesByAccueil(this EquipeWindow main)
        {
            return main.Acceuil.ListeEpreuves;
        }
        public static AppGestion.IHM.Equipes.Accueil.Parametrage.ParametrageControl GetParametrage(this EquipeWindow main)
        {
            return main.Acceuil.Parametrage;
        }
        public static AppGestion.IHM.Equipes.Deroulement.DeroulementControl GetDeroulement(this EquipeWindow main)
        {
            return main.Deroulement;
        }
        public static IHM.Equipes.Epreuves.ListeEpreuvesControl GetListeEpreuves(this EquipeWindow main)
        {
            return main.ListeEpreuves;
        }
        /// <summary>
        /// Looks up the team event control by id in the team window's own ListeEpreuvesControl.
        /// </summary>
        public static AppGestion.IHM.Equipes.Epreuves.EpreuveControl GetEpreuve(this EquipeWindow main, vue_epreuve_equipe epreuve)
        {
            var listeEpreuves = main.GetListeEpreuves();
            return listeEpreuves.GetEpreuve(epreuve.id);
        }
        public static AppGestion.IHM.Equipes.Epreuves.Inscription.InscriptionControl GetEpreuveInscription(this EquipeWindow main, vue_epreuve_equipe epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Inscription") as AppGestion.IHM.Equipes.Epreuves.Inscription.InscriptionControl;
        }
        public static AppGestion.IHM.Equipes.Epreuves.Formule.ChoixFormuleControl GetEpreuveFormule(this EquipeWindow main, vue_epreuve_equipe epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Formule") as AppGestion.IHM.Equipes.Epreuves.Formule.ChoixFormuleControl;
        }
        /// <summary>
        /// As in the individual window, each phase id selects its own draw control.
        /// </summary>
        public static AppGestion.IHM.Equipes.Epreuves.Tirage.TirageControl GetEpreuveTirage(this EquipeWindow main, vue_epreuve_equipe epreuve, Phase phase)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Tirage_" + phase.id.ToString()) as AppGestion.IHM.Equipes.Epreuves.Tirage.TirageControl;
        }
        /// <summary>
        /// A classement control looked up for a phase id that has none comes back as null.
        /// </summary>
        public static AppGestion.IHM.Equipes.Epreuves.Classement.ClassementControl GetEpreuveClassement(this EquipeWindow main, vue_epreuve_equipe epreuve, Phase phase)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            return controlEpreuves.GetControl("Classement_" + phase.id.ToString()) as AppGestion.IHM.Equipes.Epreuves.Classement.ClassementControl;
        }
        /// <summary>
        /// Enables the team event's "Formule" button through the same event-control lookup as the
        /// getters above.
        /// </summary>
        public static void EnableFormule(this EquipeWindow main, vue_epreuve_equipe epreuve)
        {
            var controlEpreuves = main.GetEpreuve(epreuve);
            controlEpreuves.EnableButton("Formule");
        }
    }
}
