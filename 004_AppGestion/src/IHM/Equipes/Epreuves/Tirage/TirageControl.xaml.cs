/*
 * Shows, runs and validates the draw of one phase of a team event, as pools or as an elimination
 * bracket. The constructor looks up the event view and builds one pool view and one bracket view
 * for the phase. InitialisationControl places the view that matches the phase type in row 0,
 * column 1 of grid1. LanceTirage draws with a spacing mode, validates at once in official
 * competitions and then draws a following phase flagged linkTab. ValideTirage saves the shown draw
 * and refreshes clients and exports, and ButValiderResult_Click ranks the phase and moves to the
 * next one. Each action opens its own JudoEntities context from the shared connection string and
 * disposes it when done.
 */
using AppGestion.Controles;
using AppGestion.IHM.Equipes.Epreuves.Tirage.Poule;
using AppGestion.IHM.Equipes.Epreuves.Tirage.Tableau;
using AppGestion.IHM.Tools;
using AppGestion.noyau;
using AppGestion.noyau.Export;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;
using static Tools.Outils.OutilsTools;
using static AppGestion.noyau.Tools.OutilsTirageCalcul;
using Path = System.IO.Path;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage
{
    /// <summary>
    /// Logique d'interaction pour TirageControl.xaml
    /// </summary>
    public partial class TirageControl : UserControl, InterfaceUserControl
    {
        /// <summary>
        /// Both views are built once, in the constructor, for the same phase. The display methods
        /// move them in and out of the grid rather than building new ones.
        /// </summary>
        public TiragePouleControl _poule = null;

        public TirageTableauControl _tableau = null;

        /// <summary>
        /// The phase's etat drives which buttons show, and its typePhase chooses between the pool
        /// path and the bracket path in every method.
        /// </summary>
        private Phase _phase = null;
        private vue_epreuve_equipe _epreuve = null;

        public TirageControl(Phase phase)
        {
            InitializeComponent();


            // FirstOrDefault gives null when no loaded event view has the phase's event id, and
            // _epreuve then stays null.
            vue_epreuve_equipe epreuve = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
            _phase = phase;
            _epreuve = epreuve;
            _poule = new TiragePouleControl(_phase);
            _tableau = new TirageTableauControl(_phase);
        }

        /// <summary>
        /// Met à jour l'affichage du controle
        /// </summary>
        private void InitControl()
        {
            // The random-results button is shown only in debug builds.
            ButResultAleatoire.Visibility = OutilsTools.IsDebug ? Visibility.Visible : Visibility.Collapsed;

            // Draw validation is offered only while the state equals CREE exactly; any later state
            // hides it.
            ButValider.Visibility = _phase.etat == (int)EtatPhaseEnum.CREE ? Visibility.Visible : Visibility.Collapsed;
            ButValiderResult.Visibility = Visibility.Visible;
            // Result validation stays hidden before DEROULEMENT. From that state on, it is also
            // hidden when the next phase has linkTab set. A suivant of 0 skips that database
            // check.
            if (_phase.etat < (int)EtatPhaseEnum.DEROULEMENT)
            {
                ButValiderResult.Visibility = Visibility.Collapsed;
            }
            else if (_phase.suivant != 0)
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    Phase phase_suiv = DC.Phase.FirstOrDefault(o => o.id == _phase.suivant);
                    if (phase_suiv != null && phase_suiv.linkTab == true)
                    {
                        ButValiderResult.Visibility = Visibility.Collapsed;
                    }
                }
            }
        }

        public void InitialisationControl()
        {
            // Buttons are refreshed first. A phase of any other type gets no view placed and keeps
            // the zoom buttons as they were.
            InitControl();

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_phase != null && _phase.typePhase == (int)TypeTableauEnum.POULE)
                {
                    afficheTiragePoules(DC, _phase);

                    // Zoom acts on the bracket canvases, so it is hidden for pools.
                    ButZoomIn.Visibility = Visibility.Collapsed;
                    ButZoomOut.Visibility = Visibility.Collapsed;
                }
                else if (_phase != null && _phase.typePhase == (int)TypeTableauEnum.ELIMINATOIRE)
                {
                    afficheTirageTableau(DC, _phase);
                    ButZoomIn.Visibility = Visibility.Visible;
                    ButZoomOut.Visibility = Visibility.Visible;
                }
            }
        }

        public bool TirageEffectue()
        {
            // Any state at or above CREE counts as drawn, which relies on the numeric order of the
            // enum values.
            return _phase.etat >= (int)EtatPhaseEnum.CREE;
        }

        /// <summary>
        ///  Lance le tirage au sort des epreuves avec une interface d'attende modale ( cible )
        /// </summary>
        public void LanceTirage()
        {
            // Defaults are LISTE spacing and a duration of -1. Animation only runs when the
            // duration is above 0.
            EchelonEnum ecartement = EchelonEnum.LISTE;
            int duree = -1;

            // Only a phase with no previous phase asks the user for spacing and duration.
            // Cancelling that dialog returns before anything is drawn or saved.
            if (_phase.precedent == 0)
            {
                ControlSeriesWindow csw = new ControlSeriesWindow(_epreuve);
                // The main window plays its hide storyboard while the modal dialog is open, and
                // its show storyboard once it closes.
                DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
                csw.ShowDialog();
                DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
                if (csw.DialogResult.GetValueOrDefault())
                {
                    ecartement = csw.Ecartement;
                    duree = csw.DureeAnimation;
                }
                else
                {
                    return;
                }
            }
            else
            {
                using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {
                    //Etablit l'écartement à appliquer
                    if (_phase.ecartement > 1)
                    {
                        // The phase's own spacing is used only when it is above 1. Otherwise the
                        // previous phase's spacing is taken, and LISTE stays if that phase is not
                        // found. Later phases never set a duration, so they get no animation.
                        ecartement = (EchelonEnum)_phase.ecartement;
                    }
                    else
                    {
                        Phase ph_precedent = DC.Phase.FirstOrDefault(o => o.id == _phase.precedent);
                        if (ph_precedent != null)
                        {
                            ecartement = (EchelonEnum)ph_precedent.ecartement;
                        }
                    }
                }
            }

            // One context serves the draw, the phase update, the optional validation, the display
            // and the linked-phase chain.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (_phase.typePhase == (int)TypeTableauEnum.POULE)
                {
                    OutilsTirage.LanceTiragePoule(DC, _phase, ecartement);
                }
                else if (_phase.typePhase == (int)TypeTableauEnum.ELIMINATOIRE)
                {
                    OutilsTirage.LanceTirageTableau(DC, _phase, ecartement);
                }
                // The shared state is updated with the drawn phase before the animation and the
                // validation use it.
                DialogControleur.DC.UpdatePhase(_phase, DC);

                if (duree > 0)
                {
                    LanceAnimationTirage(duree);
                }

                // In an official competition the draw is validated right away, without the user
                // pressing ButValider.
                if (DialogControleur.DC.competition.IsOfficielle())
                {
                    ValideTirage(DC);
                }

                // The view is redrawn from the same context so that it shows the new draw.
                if (_phase.typePhase == (int)TypeTableauEnum.POULE)
                {
                    afficheTiragePoules(DC, _phase);
                }
                else if (_phase.typePhase == (int)TypeTableauEnum.ELIMINATOIRE)
                {
                    afficheTirageTableau(DC, _phase);
                }
                // When the next phase is linked, its TirageControl is fetched and drawn with this
                // same method. Its precedent is not 0, so no dialog opens, and it is then
                // validated and refreshed. A chain of linked phases is drawn one after another
                // through these nested calls.
                Phase phase_suiv = DC.Phase.FirstOrDefault(o => o.id == _phase.suivant);
                if (phase_suiv != null && phase_suiv.linkTab == true)
                {
                    vue_epreuve_equipe epreuve = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase_suiv.epreuve);
                    TirageControl tc = OutilsNavigation.GetEpreuveTirage(DialogControleur.windows_equipe, epreuve, phase_suiv);
                    tc.LanceTirage();
                    tc.ValideTirage(DC);
                    tc.InitControl();
                }
            }
            // Buttons are refreshed last, once the phase state has changed.
            InitControl();
            DialogControleur.DC.MI_In(false, "Chargement ...");
        }

        /// <summary>
        /// Valide le tirage et enregistre en base
        /// </summary>
        public void ValideTirage(JudoEntities DC)
        {
            // The view's current content is saved before OutilsTirage updates the draw in the
            // database. The view is then redrawn from the stored data.
            if (_phase.typePhase == (int)TypeTableauEnum.POULE)
            {
                _poule.Save(DC);
                OutilsTirage.UpdateTiragePoule(DC, _phase);
            }
            else if (_phase.typePhase == (int)TypeTableauEnum.ELIMINATOIRE)
            {
                _tableau.Save(DC);
                OutilsTirage.UpdateTirageTableau(DC, _phase);
            }
            if (_phase.typePhase == (int)TypeTableauEnum.POULE)
            {
                afficheTiragePoules(DC, _phase);
            }
            else if (_phase.typePhase == (int)TypeTableauEnum.ELIMINATOIRE)
            {
                afficheTirageTableau(DC, _phase);
            }
            // Progress, the phase in shared state and the phase export are refreshed in turn after
            // the save.
            DialogControleur.DC.Update_Deroulement();
            DialogControleur.DC.UpdatePhase(_phase, DC);
            DialogControleur.DC.GestionExportation.GenerePhase(_epreuve, _phase);

            // Null mat numbers are skipped. Each mat used by the phase gets a client update and a
            // regenerated export before the global phase and mat refresh.
            List<int?> tapis = DC.ListeTapisPhase(_phase.id).ToList();
            foreach ( int lnum in tapis.Where(o => o != null))
            {
                DialogControleur.DC.GestionClients.UpdateTapis(lnum);
                DialogControleur.DC.GestionExportation.GenereTapis(lnum);
            }

            DialogControleur.DC.GestionClients.UpdatePhases();
            DialogControleur.DC.GestionClients.UpdateTapis(null);
            DialogControleur.DC.GestionExportation.GenerePhase(_epreuve, _phase);
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The context is disposed before InitControl runs, and InitControl opens its own
                // context when it needs one.
                ValideTirage(DC);
            }
            InitControl();
        }

        /// <summary>
        /// Affiche le tirage des poules
        /// </summary>
        private void afficheTiragePoules(JudoEntities DC, Phase phase)
        {
            // Whatever sits in row 0, column 1 (the pool view or the bracket view) is removed
            // first. A WPF element can have only one logical parent, so re-adding _poule while it
            // is still a child would fail.
            var child = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
            if (child != null)
            {
                grid1.Children.Remove(child);
            }
            // The view is drawn before it is placed in the grid.
            _poule.Draw(DC);
            Grid.SetRow(_poule, 0);
            Grid.SetColumn(_poule, 1);
            grid1.Children.Add(_poule);
        }

        /// <summary>
        /// Met à jour l'affichage du tirage
        /// </summary>
        public void UpdateAffichageTirage(JudoEntities DC)
        {
            // Only the participants are refreshed, through IAffichageTirage. An empty cell or a
            // view without that interface is left as it is.
            var child = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
            IAffichageTirage ai = child as IAffichageTirage;
            if (ai != null)
            {
                ai.UpdateAffichageParticipants(DC);
            }
        }

        /// <summary>
        /// Affiche le tirage du tableau
        /// </summary>
        private void afficheTirageTableau(JudoEntities DC, Phase phase)
        {
            var child = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
            if (child != null)
            {
                grid1.Children.Remove(child);
            }
            // The bracket view gets the phase argument on every display, while the pool view keeps
            // the phase given to its constructor.
            _tableau.Phase = phase;
            _tableau.Draw(DC);
            Grid.SetRow(_tableau, 0);
            Grid.SetColumn(_tableau, 1);
            grid1.Children.Add(_tableau);
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            TirageControl MainInterface = this.grid1.Parent.ParentOfType<TirageControl>();
            double height = MainInterface.ActualHeight;
            double min = height - (MenuPanel.ActualHeight + 30 + 0);
        }

        private void ButValiderResult_Click(object sender, RoutedEventArgs e)
        {
            // Ranking decides everything that follows. A false result returns before any update
            // and also skips the final MI_In call.
            bool validation = false;
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                switch (_phase.typePhase)
                {
                    case (int)TypeTableauEnum.POULE:
                        // MI_In is passed to the ranking methods as a callback. Any other phase
                        // type leaves validation false and so stops here.
                        validation = _phase.EtablirClassementPoules(DC, false, DialogControleur.DC.MI_In);
                        break;
                    case (int)TypeTableauEnum.ELIMINATOIRE:
                        validation = _phase.EtablirClassementTableau(DC, DialogControleur.DC.MI_In);
                        break;
                    default:
                        break;
                }

                if (validation == false)
                {
                    return;
                }

                // The phase and its ranking are pushed to the shared state before the buttons are
                // locked and the export runs.
                DialogControleur.DC.UpdatePhase(_phase, DC);
                DialogControleur.DC.UpdateClassement(_phase, DC);

                // InitControl changes only Visibility, so these buttons stay disabled until
                // something else enables them again.
                ButValider.IsEnabled = false;
                ButValiderResult.IsEnabled = false;

                // The event view is looked up again by the phase's event id here rather than taken
                // from _epreuve.
                vue_epreuve_equipe epreuve = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == _phase.epreuve);

                DialogControleur.DC.GestionExportation.GenerePhase(epreuve, _phase);

                DialogControleur.DC.GestionClients.UpdatePhases();
                DialogControleur.DC.GestionClients.UpdateJudokas();

                // The event's own control is asked to select the phase after this one, with the
                // same context.
                EpreuveControl ep = OutilsNavigation.GetEpreuve(DialogControleur.windows_equipe, epreuve);
                ep.SelectSuivant(_phase, true, DC);
            }

            DialogControleur.DC.MI_In(false, "Chargement ...");
        }

        private void Export_Click(object sender, RoutedEventArgs e)
        {
            // Export and print open the same dialog with the TABLEAU display mode, whatever the
            // phase type. The two differ only in the Print flag.
            ExportControl display = new ExportControl(EnumAffichageTirage.TABLEAU);
            display.Epreuve = _epreuve;
            display.Phase = _phase;
            display.Tapis = null;
            display.Print = false;
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            display.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            // Same setup as Export_Click, with Print set to true.
            ExportControl display = new ExportControl(EnumAffichageTirage.TABLEAU);
            display.Epreuve = _epreuve;
            display.Phase = _phase;
            display.Tapis = null;
            display.Print = true;
            DialogControleur.windows_equipe.AnimateWindow("StoryboardCache");
            display.ShowDialog();
            DialogControleur.windows_equipe.AnimateWindow("StoryboardMontre");
        }

        private void ButZoomIn_Click_1(object sender, RoutedEventArgs e)
        {
            Canvas can = null;
            // ButtonSelect chooses one of three bracket canvases, numbered 0 to 2.
            if (_tableau.ButtonSelect == 0)
            {
                can = _tableau.Canvas1;
            }
            else if (_tableau.ButtonSelect == 1)
            {
                can = _tableau.Canvas2;
            }
            else if (_tableau.ButtonSelect == 2)
            {
                can = _tableau.Canvas3;
            }
            // The scale is read from a ScaleTransform in RenderTransform, and both axes get the
            // same new value. Size is divided by the old scale to get back the unscaled size, then
            // multiplied by the new one. For example, at scale 1.0 a height of 800 becomes 880,
            // then 880 / 1.1 × 1.2 = 960 on the next click.
            double scale = (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
            (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX = scale + 0.1;
            (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY = scale + 0.1;
            can.Height = ((can.Height / scale) * (scale + 0.1));
            can.Width = ((can.Width / scale) * (scale + 0.1));
            can.UpdateLayout();

            // Zooming in is disabled above a scale of 5. Zooming out is disabled once its next step
            // would fall below 0.001.
            if (scale + 0.1 > 5)
            {
                ButZoomIn.IsEnabled = false;
            }
            else
            {
                ButZoomIn.IsEnabled = true;
            }

            if (scale + 0.1 < 0.001)
            {
                ButZoomOut.IsEnabled = false;
            }
            else
            {
                ButZoomOut.IsEnabled = true;
            }
        }

        private void ButZoomOut_Click_1(object sender, RoutedEventArgs e)
        {
            Canvas can = null;
            if (_tableau.ButtonSelect == 0)
            {
                can = _tableau.Canvas1;
            }
            else if (_tableau.ButtonSelect == 1)
            {
                can = _tableau.Canvas2;
            }
            else if (_tableau.ButtonSelect == 2)
            {
                can = _tableau.Canvas3;
            }
            // Mirrors zoom in with a 0.1 step down. For example, at scale 1.0 a height of 800
            // becomes 720, then 720 / 0.9 × 0.8 = 640.
            double scale = (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
            (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX = scale - 0.1;
            (can.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY = scale - 0.1;
            can.Height = ((can.Height / scale) * (scale - 0.1));
            can.Width = ((can.Width / scale) * (scale - 0.1));
            can.UpdateLayout();

            // After zooming out, zoom in is enabled again whenever the new scale is at most 5.
            if (scale - 0.1 > 5)
            {
                ButZoomIn.IsEnabled = false;
            }
            else
            {
                ButZoomIn.IsEnabled = true;
            }

            if (scale - 0.2 < 0.001)
            {
                ButZoomOut.IsEnabled = false;
            }
            else
            {
                ButZoomOut.IsEnabled = true;
            }
        }

        /// <summary>
        /// Lance l'animation du tirage au sort
        /// </summary>
        private void LanceAnimationTirage(int duree = -1)
        {
            // The button passes the default -1, while LanceTirage passes the duration chosen in
            // the series dialog.
            DialogControleur.windows_equipe.AnimationWin.ChangeToTirage(_phase, duree);
        }

        private void ButAnimeTirage_Click_1(object sender, RoutedEventArgs e)
        {
            LanceAnimationTirage();
        }

        private void ButCancelTirage_Click(object sender, RoutedEventArgs e)
        {
            // Without a phase there is nothing to delete.
            if (_phase == null)
            {
                return;
            }

            // A Yes/No confirmation comes before the delete.
            DialogParameters dp = new DialogParameters();
            dp.OkButtonContent = "Oui";
            dp.CancelButtonContent = "Non";
            dp.Content = "Etes-vous sûr de vouloir supprimer le tirage ?";
            dp.Header = "Tirage";

            ConfirmWindow win = new ConfirmWindow(dp);
            win.ShowDialog();

            // Only an explicit Yes goes on; a window closed without any result stops here too.
            if (win.DialogResult != true)
            {
                return;
            }

            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {

                // The phase's mats are listed before OutilsFormule.DeletePhase runs with the event
                // id, so the list is taken while the phase still exists.
                List<int?> tapis = DC.ListeTapisPhase(_phase.id).ToList();
                OutilsFormule.DeletePhase(DC, _epreuve.id);
                foreach ( int lnum in tapis.Where(o => o != null))
                {
                    DialogControleur.DC.GestionClients.UpdateTapis(lnum);
                }
                // The general event view is found through its link to this team event and
                // refreshed with a null second argument.
                vue_epreuve ep = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id_epreuve_equipe == this._epreuve.id);
                DialogControleur.DC.Update_Epreuve(ep, null);
                DialogControleur.DC.Update_Deroulement();
                DialogControleur.DC.GestionExportation.GenereResultat(_epreuve, _phase);

                DialogControleur.DC.GestionClients.UpdatePhases();
                DialogControleur.DC.GestionClients.UpdateTapis(null);

                // Each mat gets its export regenerated and is notified again after the global
                // refresh.
                foreach ( int lnum in tapis.Where(o => o != null))
                {
                    DialogControleur.DC.GestionExportation.GenereTapis(lnum);
                    DialogControleur.DC.GestionClients.UpdateTapis(lnum);
                }

                // The team event row gets epreuveRef set to -1, saved through the same context.
                Epreuve_Equipe epreuve = DC.Epreuve_Equipe.FirstOrDefault(o => o.id == ep.id_epreuve_equipe);
                if(epreuve != null)
                {
                    epreuve.epreuveRef = -1;
                    DC.SaveChanges();
                }
            }
        }

        private void ButResultAleatoire_Click_1(object sender, RoutedEventArgs e)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Only fights of this phase with no winner yet are taken.
                IList<Combat> combats = DC.Combat.Where(o => o.phase == _phase.id && o.vainqueur == null).ToList();

                while (combats.Count > 0)
                {
                    var combat = combats.ElementAt(0);
                    combats.RemoveAt(0);

                    // A fight with a participant missing (null or 0) is skipped.
                    if (combat.participant1 == null || combat.participant1 == 0 || combat.participant2 == null || combat.participant2 == 0)
                    {
                        continue;
                    }

                    int vainqueur = GetRandom(2, 1);

                    // The five shido are split between the two sides. Five is odd, so the two
                    // counts can never be equal, and the side with more shido always replaces the
                    // random winner. For example, shido_blanc 3 and shido_bleu 2 make participant1
                    // the winner.
                    int shido_blanc = GetRandom(5, 0);
                    int shido_bleu = 5 - shido_blanc;

                    if (shido_blanc > shido_bleu)
                    {
                        vainqueur = (int)combat.participant1;
                    }
                    else if (shido_bleu > shido_blanc)
                    {
                        vainqueur = (int)combat.participant2;
                    }

                    // The fight is reloaded from this context before it is saved with the result.
                    combat = DC.Combat.FirstOrDefault(o => o.id == combat.id);
                    combat.debut = DateTime.Now; ;
                    combat.fin = DateTime.Now; ;

                    combat.Save(vainqueur, 0, 0, 0, 0, 0, 0, shido_blanc, shido_bleu, EtatCombattantEnum.SHIDO, EtatCombattantEnum.SHIDO, DC, true);
                    combat = DC.Combat.FirstOrDefault(o => o.id == combat.id);

                    // All fights and sheets of the phase are loaded, so that Update can fill
                    // combatModifies with the fights changed by this result. The saved fight is
                    // then added to that list.
                    combats = DC.Combat.Where(c => c.phase == combat.phase).ToList();
                    var feuilles = DC.Feuille.Where(c => c.phase == combat.phase).ToList();


                    IList<Combat> combatModifies = new List<Combat>();
                    combat.Update(DC, feuilles, ref combats, ref combatModifies);
                    combatModifies.Add(combat);

                    //Met maintenant à jour la base de données
                    DialogControleur.DC.Update_Combat(combatModifies, DC, true);
                    // Each changed fight is pushed to the shared state and to progress, together
                    // with the phase.
                    DialogControleur.DC.UpdatePhase(_phase, DC);

                    foreach (Combat c in combatModifies)
                    {
                        DialogControleur.DC.Update_Deroulement(c, DC);
                    }

                    // The list is rebuilt with the fights still undecided, so fights that this
                    // result has filled in are handled in later passes. App.DoEvents is called
                    // once for each fight.
                    combats = DC.Combat.Where(o => o.phase == _phase.id && o.vainqueur == null).ToList();
                    App.DoEvents();
                }
            }
        }
    }
}
