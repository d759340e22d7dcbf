/*
 * Shows and drives the draw for one phase of an individual event. The constructor resolves the
 * event view from the phase and builds a pool view and a bracket view, and at most one of them
 * sits in row 0, column 1 of grid1 at a time. LanceTirage collects spacing settings, runs the pool
 * or bracket draw and saves the phase, and when the next phase is linked it draws that phase as
 * well. ValideTirage saves the displayed draw and then refreshes clients and exports for the phase
 * and each of its mats. The remaining handlers validate results, cancel the draw, zoom the bracket
 * canvas and, in debug builds, fill in random results.
 */
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Epreuves.Tirage.Poule;
using AppGestion.IHM.Individuel.Epreuves.Tirage.Tableau;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage;

/// <summary>
/// Logique d'interaction pour TirageControl.xaml
/// </summary>
public partial class TirageControl : UserControl, InterfaceUserControl
{
    // Poule
    public TiragePouleControl _poule = null;

    // Tableau
    public TirageTableauControl _tableau = null;

    /// <summary>
    /// Phase shown by this control; its etat and typePhase decide which buttons and which child
    /// view appear.
    /// </summary>
    private Phase _phase = null;
    /// <summary>
    /// Event view matched from the controller's cached list; null if no cached entry has the
    /// phase's epreuve id.
    /// </summary>
    private noyau.model.vue_epreuve _epreuve = null;

    /// <summary>
    /// Both child views are built here whatever the phase type, so _poule and _tableau are non-null
    /// once construction ends.
    /// </summary>
    public TirageControl(Phase phase)
    {
        InitializeComponent();

        vue_epreuve epreuve = DialogControleur.DC.vepreuves.Where(o => o.id == phase.epreuve).FirstOrDefault();
        _phase = phase;
        _epreuve = epreuve;

        // Poule
        _poule = new TiragePouleControl(_phase);
        _tableau = new TirageTableauControl(_phase);
    }

    private void InitControl()
    {
        // The random-results button is shown only in debug builds.
        ButResultAleatoire.Visibility = OutilsTools.IsDebug ? Visibility.Visible : Visibility.Collapsed;

        // ButValider appears only when etat is exactly TIRAGE_EFFECTUE, so a draw that has not
        // been validated can be validated by hand.
        ButValider.Visibility = _phase.etat == (int)EpreuveEtatEnum.TIRAGE_EFFECTUE ? Visibility.Visible : Visibility.Collapsed;
        ButValiderResult.Visibility = Visibility.Visible;

        // Before DEBUT_REALISE there are no results to validate, and the early return skips the
        // next-phase query.
        if (_phase.etat < (int)EpreuveEtatEnum.DEBUT_REALISE)
        {
            ButValiderResult.Visibility = Visibility.Collapsed;
            return;
        }

        // A suivant of 0 means there is no next phase. A linked next phase (linkTab) also hides
        // ButValiderResult.
        if (_phase.suivant != 0)
        {
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                Phase phase_suiv = DC.Phase.Where(o => o.id == _phase.suivant).FirstOrDefault();
                if (phase_suiv != null && phase_suiv.linkTab == true)
                {
                    ButValiderResult.Visibility = Visibility.Collapsed;
                }
            }
        }
    }

    /// <summary>
    /// Shows the draw only when the phase is at least TIRAGE_EFFECTUE. Otherwise grid cell (0,1)
    /// and the zoom buttons are left as they were.
    /// </summary>
    public void InitialisationControl()
    {
        vue_epreuve epreuve = _epreuve;

        InitControl();

        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            if (_phase != null && _phase.typePhase == (int)PhaseEnum.POULE && _phase.etat >= (int)EpreuveEtatEnum.TIRAGE_EFFECTUE)
            {
                afficheTiragePoules(DC, epreuve, _phase);

                // The zoom handlers act only on the bracket canvases of _tableau, so they are
                // hidden for pools.
                ButZoomIn.Visibility = Visibility.Collapsed;
                ButZoomOut.Visibility = Visibility.Collapsed;
                return;
            }

            if (_phase != null && _phase.typePhase == (int)PhaseEnum.TABLEAU && _phase.etat >= (int)EpreuveEtatEnum.TIRAGE_EFFECTUE)
            {
                afficheTirageTableau(DC, epreuve, _phase);

                ButZoomIn.Visibility = Visibility.Visible;
                ButZoomOut.Visibility = Visibility.Visible;
            }
        }
    }

    /// <summary>
    /// Demande au controle du Tirage
    /// </summary>
    /// <returns>True si le tirage est effectué</returns>
    public bool TirageEffectue()
    {
        // Phase states are compared as ordered integers, so every state after TIRAGE_EFFECTUE also
        // counts as drawn.
        return (_phase.etat >= (int)EpreuveEtatEnum.TIRAGE_EFFECTUE);
    }

    /// <summary>
    /// Lance le tirageSerie de la phase
    /// </summary>
    public void LanceTirage()
    {
        vue_epreuve epreuve = _epreuve;
        // Lance l'écran de paramétrage

        EchelonEnum ecartement = EchelonEnum.A;
        // -1 values stay when no settings window is shown. Animation only runs when the value is
        // above 0.
        int Animation = -1;
        int nbInPoule = -1;
        int Ecart = -1;
        // Only a first phase (precedent 0) asks the user for settings, and cancelling the window
        // returns before any draw.
        if (_phase.precedent == 0)
        {
            ControlSeriesWindow win = new ControlSeriesWindow(_epreuve, _phase);
            // The main window is hidden while the modal window is open and shown again after it
            // closes.
            DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
            win.ShowDialog();
            DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
            if (win.DialogResult == true)
            {
                ecartement = win.Ecartement;
                Animation = win.DureeAnimation;
                nbInPoule = win.NbInPoule;
                Ecart = win.Ecart;
            }
            else
            {
                return;
            }
        }
        else
        {
            using (JudoEntities DC1 = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The phase's own spacing wins only when it is above 1. A value of 0 or 1 falls
                // back to the previous phase's spacing, and the default A is kept if that phase is
                // not found.
                if (_phase.ecartement > 1)
                {
                    ecartement = (EchelonEnum)_phase.ecartement;
                }
                else
                {
                    Phase phase_precedent = DC1.Phase.Where(o => o.id == _phase.precedent).FirstOrDefault();
                    if (phase_precedent != null)
                    {
                        ecartement = (EchelonEnum)phase_precedent.ecartement;
                    }
                }
            }
        }

        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            // Spacing H selects the morphological pool draw, which uses the pool size and gap from
            // the settings window. Any other spacing uses the standard pool draw.
            if (_phase.typePhase == (int)PhaseEnum.POULE && ecartement == EchelonEnum.H)
            {
                OutilsTirage.LanceTiragePouleMorphologique(DC, _phase, nbInPoule, Ecart);
            }
            else if (_phase.typePhase == (int)PhaseEnum.POULE)
            {
                OutilsTirage.LanceTiragePoule(DC, _phase, ecartement);
            }
            else if (_phase.typePhase == (int)PhaseEnum.TABLEAU)
            {
                OutilsTirage.LanceTirageTableau(DC, _phase, ecartement);
            }

            // The phase is saved before animation, validation and display, so the following steps
            // see the drawn state.
            DialogControleur.DC.UpdatePhase(_phase, DC);

            if (Animation > 0)
            {
                LanceAnimationTirage(Animation);
            }

            // Official and pro league competitions validate the draw at once instead of waiting
            // for ButValider.
            if (DialogControleur.DC.competition.IsOfficielle() || DialogControleur.DC.competition.IsProLeague())
            {
                ValideTirage(DC);
            }
            if (_phase.typePhase == (int)PhaseEnum.POULE)
            {
                afficheTiragePoules(DC, epreuve, _phase);
            }
            else if (_phase.typePhase == (int)PhaseEnum.TABLEAU)
            {
                afficheTirageTableau(DC, epreuve, _phase);
            }

            // Lance la phase suivante
            Phase phase_suiv = DC.Phase.Where(o => o.id == _phase.suivant).FirstOrDefault();
            // A linked next phase is drawn through its own control, validated with this context
            // and has its buttons refreshed. Because LanceTirage calls itself there, a chain of
            // linked phases is drawn in one go.
            if (phase_suiv != null && phase_suiv.linkTab == true)
            {
                vue_epreuve _epreuve_suiv = DialogControleur.DC.vepreuves.Where(o => o.id == phase_suiv.epreuve).FirstOrDefault();
                TirageControl epreuve_tirage_suiv = OutilsNavigation.GetEpreuveTirage(DialogControleur.windows_individuel, _epreuve_suiv, phase_suiv);
                epreuve_tirage_suiv.LanceTirage();
                epreuve_tirage_suiv.ValideTirage(DC);
                epreuve_tirage_suiv.InitControl();
            }
        }

        // Buttons are refreshed after the draw so ButValider matches the new state, and then the
        // info box is closed.
        InitControl();
        DialogControleur.DC.MI_In(false, "Chargement ...");
    }

    /// <summary>
    /// Effectue la validation du tirage
    /// </summary>
    public void ValideTirage(JudoEntities DC)
    {
        // For each phase type the child view saves first, and then OutilsTirage updates the stored
        // draw from it.
        if (_phase.typePhase == (int)PhaseEnum.POULE)
        {
            bool ok = _poule.Save(DC);
            OutilsTirage.UpdateTiragePoule(DC, _phase);
        }

        if (_phase.typePhase == (int)PhaseEnum.TABLEAU)
        {
            bool ok = _tableau.Save(DC);
            OutilsTirage.UpdateTirageTableau(DC, _phase);
        }

        // The child view is redrawn from the saved data so the screen shows what was stored.
        if (_phase.typePhase == (int)PhaseEnum.POULE)
        {
            afficheTiragePoules(DC, _epreuve, _phase);
        }
        else if (_phase.typePhase == (int)PhaseEnum.TABLEAU)
        {
            afficheTirageTableau(DC, _epreuve, _phase);
        }

        DialogControleur.DC.Update_Deroulement();
        DialogControleur.DC.UpdatePhase(_phase, DC);

        // Mats are read once and entries without an id are skipped.
        List<int?> listetapis = DC.ListeTapisPhase(_phase.id).ToList();
        foreach (int id_tapis in listetapis.Where(o => o.HasValue))
        {
            // Each mat is updated for clients and exported before the phase-level refresh.
            DialogControleur.DC.GestionClients.UpdateTapis(id_tapis);
            DialogControleur.DC.GestionExportation.GenereTapis(id_tapis);
        }

        DialogControleur.DC.GestionClients.UpdatePhases();
        DialogControleur.DC.GestionClients.UpdateTapis(null);
        DialogControleur.DC.GestionExportation.GenerePhase(_epreuve, _phase);
        // Mat exports run again after GenerePhase, so each mat's last export comes after the phase
        // export.
        foreach (int id_tapis in listetapis.Where(o => o.HasValue))
        {
            DialogControleur.DC.GestionExportation.GenereTapis(id_tapis);
        }
        return;
    }

    public void UpdateAffichageTirage(JudoEntities DC)
    {
        // Finds whatever child view occupies row 0, column 1. If the cell is empty, nothing is
        // refreshed.
        UIElement element = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
        IAffichageTirage tirage = (IAffichageTirage)element;
        if (tirage != null)
        {
            tirage.UpdateAffichageParticipants(DC);
        }
    }

    private void ButValider_Click(object sender, RoutedEventArgs e)
    {
        // The context is disposed before InitControl, which opens its own context when it needs to
        // query.
        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            ValideTirage(DC);
        }

        InitControl();
    }

    #region affiche tableau des poules

    private void afficheTiragePoules(JudoEntities DC, vue_epreuve epreuve, Phase phase)
    {
        // The previous occupant of cell (0,1) is removed first, so the pool view never stacks on
        // top of the bracket view.
        UIElement element = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
        if (element != null)
        {
            grid1.Children.Remove(element);
        }

        _poule.Draw(DC);
        Grid.SetRow(_poule, 0);
        Grid.SetColumn(_poule, 1);
        grid1.Children.Add(_poule);
    }

    private void afficheTirageTableau(JudoEntities DC, vue_epreuve epreuve, Phase phase)
    {
        UIElement element = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
        if (element != null)
        {
            grid1.Children.Remove(element);
        }

        // The bracket's phase is reassigned before Draw so it draws the phase it is given.
        _tableau.Phase = phase;
        _tableau.Draw(DC);
        Grid.SetRow(_tableau, 0);
        Grid.SetColumn(_tableau, 1);
        grid1.Children.Add(_tableau);
    }

    #endregion affiche tableau des poules

    private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
    {
        double parentHeight = this.grid1.Parent.ParentOfType<TirageControl>().ActualHeight;

        // Height left for the drawing: parent height minus the menu panel and a fixed 30-unit
        // margin.
        double margeControle = parentHeight - (MenuPanel.ActualHeight + 30 + 0);
    }


    private void ButValiderResult_Click(object sender, RoutedEventArgs e)
    {
        bool ok = false;

        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            // Builds the ranking for the phase type. Any other type leaves ok false.
            switch (_phase.typePhase)
            {
                case (int)PhaseEnum.POULE:
                    ok = _phase.EtablirClassementPoules(DC, false, new OutilsTools.MontreInformation2(DialogControleur.DC.MI_In));
                    break;

                case (int)PhaseEnum.TABLEAU:
                    ok = _phase.EtablirClassementTableau(DC, new OutilsTools.MontreInformation2(DialogControleur.DC.MI_In));
                    break;
            }
            // If the ranking fails, no phase, ranking or client update happens and nothing moves
            // on.
            if (!ok)
            {
                return;
            }

            DialogControleur.DC.UpdatePhase(_phase, DC);
            DialogControleur.DC.UpdateClassement(_phase, DC);

            //Maj Epreuves
            vue_epreuve epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == _epreuve.id);
            if (epreuve != null)
            {
                DialogControleur.DC.GestionExportation.GenerePhase(epreuve, _phase);
                DialogControleur.DC.GestionClients.UpdatePhases();
                DialogControleur.DC.GestionClients.UpdateJudokas();
            }

            // Both validation buttons are disabled before the event control selects the phase
            // after this one.
            ButValider.IsEnabled = false;
            ButValiderResult.IsEnabled = false;
            EpreuveControl epreuveC = OutilsNavigation.GetEpreuve(DialogControleur.windows_individuel, _epreuve);
            epreuveC.SelectSuivant(_phase, true, DC);
        }

        //Fermeture de la boite d'info
        DialogControleur.DC.MI_In(false, "Chargement ...");

        return;
    }

    private void Export_Click(object sender, RoutedEventArgs e)
    {
        // Opens the export window for this event and phase with no mat. Print is false, so it
        // exports rather than prints.
        ExportControl excontrol = new ExportControl((int)ThemeEnum.INDIVIDUEL)
        {
            Epreuve = _epreuve,
            Phase = _phase,
            Tapis = null,
            Print = false
        };
        DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
        excontrol.ShowDialog();
        DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
    }

    private void PrintButton_Click(object sender, RoutedEventArgs e)
    {
        // Same window as Export_Click, but with Print set to true.
        ExportControl excontrol = new ExportControl((int)ThemeEnum.INDIVIDUEL)
        {
            Epreuve = _epreuve,
            Phase = _phase,
            Tapis = null,
            Print = true
        };

        DialogControleur.windows_individuel.AnimateWindow("StoryboardCache");
        excontrol.ShowDialog();
        DialogControleur.windows_individuel.AnimateWindow("StoryboardMontre");
    }

    private void ButZoomIn_Click_1(object sender, RoutedEventArgs e)
    {
        System.Windows.Controls.Canvas cv = null;
        // Picks the canvas that matches the bracket height selected in the bracket view.
        if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_PETIT)
        {
            cv = _tableau.Canvas1;
        }
        else if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_MOYEN)
        {
            cv = _tableau.Canvas2;
        }
        else if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_GRAND)
        {
            cv = _tableau.Canvas3;
        }

        // ScaleX is the current factor, and both axes move together by 0.1.
        var scale = (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
        (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX = scale + 0.1;
        (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY = scale + 0.1;
        // Size is divided by the old factor and multiplied by the new one. For example, height
        // 1000 at scale 1.0 becomes 1000 / 1.0 * 1.1 = 1100.
        cv.Height = (cv.Height / scale) * (scale + 0.1);
        cv.Width = (cv.Width / scale) * (scale + 0.1);
        cv.UpdateLayout();

        // Zoom in is disabled past scale 5.0, and zoom out once its next step would fall below 0.001.
        if (scale + 0.1 > 5.0)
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
        System.Windows.Controls.Canvas cv = null;
        // Canvas choice works the same way as in zoom in.
        if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_PETIT)
        {
            cv = _tableau.Canvas1;
        }
        else if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_MOYEN)
        {
            cv = _tableau.Canvas2;
        }
        else if (_tableau.ButtonSelect == HauteurTableauEnum.TABLEAU_GRAND)
        {
            cv = _tableau.Canvas3;
        }

        var scale = (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX;
        (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleX = scale - 0.1;
        (cv.RenderTransform as System.Windows.Media.ScaleTransform).ScaleY = scale - 0.1;
        // For example, width 800 at scale 1.0 becomes 800 / 1.0 * 0.9 = 720.
        cv.Height = (cv.Height / scale) * (scale - 0.1);
        cv.Width = (cv.Width / scale) * (scale - 0.1);
        cv.UpdateLayout();

        if (scale - 0.1 > 5.0)
        {
            ButZoomIn.IsEnabled = false;
        }
        else
        {
            ButZoomIn.IsEnabled = true;
        }
        // Tests the step after the one just applied. Starting at 0.2, the new scale is 0.1 and 0.2
        // - 0.2 = 0 is below 0.001, so a further step to 0 is blocked.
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
    /// LanceTirage passes the duration chosen in the settings window, while the manual button
    /// passes the default -1.
    /// </summary>
    private void LanceAnimationTirage(int duree = -1)
    {
        DialogControleur.windows_individuel.AnimationWin.ChangeToTirage(_phase, duree);
    }

    private void ButAnimeTirage_Click_1(object sender, RoutedEventArgs e)
    {
        LanceAnimationTirage();
    }

    private void ButCancelTirage_Click(object sender, RoutedEventArgs e)
    {
        // Without a phase there is nothing to cancel and no dialog is shown.
        if (_phase == null)
        {
            return;
        }

        DialogParameters dialogParameters = new DialogParameters();
        dialogParameters.OkButtonContent = "Oui";
        dialogParameters.CancelButtonContent = "Non";
        dialogParameters.Content = "Etes-vous sûr de vouloir supprimer le tirage ?";
        dialogParameters.Header = "Tirage";

        ConfirmWindow confirmeDialog = new ConfirmWindow(dialogParameters);
        confirmeDialog.ShowDialog(); //Display the RadWindow as specified window modal dialog window
                                     // the result is available in the DialogResult property
        if (confirmeDialog.DialogResult != true)
        {
            return;
        }

        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            // Mats are read before DeletePhase runs, so the refresh loop uses the mats as they
            // were before deletion.
            List<int?> listetapis = DC.ListeTapisPhase(_phase.id).ToList();
            // DeletePhase takes the event id, not the phase id.
            OutilsFormule.DeletePhase(DC, _epreuve.id);

            DialogControleur.DC.Update_Epreuve(_epreuve, null);
            DialogControleur.DC.Update_Deroulement();
            DialogControleur.DC.GestionExportation.GenereResultat(_epreuve, _phase);

            DialogControleur.DC.GestionClients.UpdatePhases();
            DialogControleur.DC.GestionClients.UpdateTapis(null);
            // Each mat is exported and then updated for clients.
            foreach (int id_tapis in listetapis.Where(o => o.HasValue))
            {
                DialogControleur.DC.GestionExportation.GenereTapis(id_tapis);
                DialogControleur.DC.GestionClients.UpdateTapis(id_tapis);
            }
        }
    }

    private void ButResultAleatoire_Click_1(object sender, RoutedEventArgs e)
    {
        using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
        {
            // Only combats of this phase that still have no winner are processed.
            IList<Combat> listAtraiter = DC.Combat.Where(o => o.phase == _phase.id && o.vainqueur == null).ToList();
            int cpt = 1;
            // The progress total is fixed at the first count, while cpt keeps rising on each pass.
            int nbCpt = listAtraiter.Count;
            while (listAtraiter.Count > 0)
            {
                DialogControleur.DC.MI_Dert(cpt++, nbCpt, "Résultats Aléatoires");
                Combat combat = listAtraiter.ElementAt(0);
                listAtraiter.RemoveAt(0);

                // Combats with a participant that is 0 or null are dropped from the current list
                // without a result.
                if (combat.participant1 == 0 || combat.participant1 == null || combat.participant2 == 0 || combat.participant2 == null)
                {
                    continue;
                }

                int tirage1 = OutilsTirageCalcul.GetRandom(2, 1);
                int tirage2 = OutilsTirageCalcul.GetRandom(2, 0);
                int tirage3 = OutilsTirageCalcul.GetRandom(3, 0);
                // When the second draw is 1 and the third is 2, the third is lowered to 1.
                if (tirage2 == 1 && tirage3 == 2)
                {
                    tirage3--;
                }

                int tirage4 = OutilsTirageCalcul.GetRandom(5, 0);

                int score1 = 0;
                int score2 = 0;
                int sanction1 = 0;
                int sanction2 = 0;

                int vainqueur = 0;
                if (tirage1 == 1)
                {
                    vainqueur = combat.participant1.Value;
                    // The score is the three draws joined as digits. For example, 1, 0 and 3 give
                    // "103", which parses to 103. The loser's score stays 0.
                    score1 = int.Parse("" + tirage2 + tirage3 + tirage4);
                }
                else
                {
                    vainqueur = combat.participant2.Value;
                    score2 = int.Parse("" + tirage2 + tirage3 + tirage4);
                }

                // The combat is reloaded by id from this context before saving.
                combat = DC.Combat.FirstOrDefault(o => o.id == combat.id);
                combat.debut = DateTime.Now;
                combat.fin = DateTime.Now;
                combat.Save(vainqueur, score1, score2, 0, 0, sanction1, sanction2, 0, 0, 
                    EtatCombattantEnum.Blesse, EtatCombattantEnum.Blesse, DC, true);

                // Maj valeur
                combat = DC.Combat.FirstOrDefault(o => o.id == combat.id);
                // listAtraiter briefly holds every combat of the phase. combat.Update receives it
                // by ref and may add dependent combats to listeAtraiter.
                listAtraiter = DC.Combat.Where(c => c.phase == combat.phase).ToList();
                IList < Feuille > listefeuille = DC.Feuille.Where(c => c.phase == combat.phase).ToList();
                IList<Combat> listeAtraiter = new List<Combat>();
                combat.Update(DC, listefeuille, ref listAtraiter, ref listeAtraiter);
                // The saved combat is added to the updated combats, so the combat update and the
                // per-combat schedule refresh include it.
                listeAtraiter.Add(combat);

                //Sauvegarde
                DialogControleur.DC.Update_Combat(listeAtraiter, DC, true);
                DialogControleur.DC.UpdatePhase(_phase, DC);
                foreach (Combat com in listeAtraiter)
                {
                    DialogControleur.DC.Update_Deroulement(com, DC);
                }

                // The list is fetched again because saving can fill in later combats. The loop
                // runs until no combat of the phase lacks a winner.
                listAtraiter = DC.Combat.Where(o => o.phase == _phase.id && o.vainqueur == null).ToList();
            }
            // Final 1 of 1 progress call after the loop.
            DialogControleur.DC.MI_Dert(1, 1, "Résultats Aléatoires");
        }
    }
}
