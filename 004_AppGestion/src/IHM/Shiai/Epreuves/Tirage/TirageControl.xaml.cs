/*
 * Hosts the pool draw screen for one event: it loads the event's Phase, shows it through a
 * TiragePouleControl placed in row 0, column 1 of grid1, and lets the user run, validate, rank,
 * export, print or cancel the draw. The Phase's etat decides which validation button shows.
 * LanceTirage replaces every phase of the event with a new pool phase, draws it and reloads the
 * view. ValideTirage saves the pools and pushes the result to fights, mats, connected clients and
 * generated documents. Each handler opens its own JudoEntities context from the shared connection
 * string and disposes it before returning.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Timers;
using System.Windows.Threading;

using AppGestion.noyau.model;
using AppGestion.noyau.Tools;
using AppGestion.IHM.Shiai.Epreuves.Tirage.Poule;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Shiai.Epreuves.Tirage
{
    /// <summary>
    /// Logique d'interaction pour TirageControl.xaml
    /// </summary>
    public partial class TirageControl : UserControl, Tools.InterfaceUserControl
    {
        /// <summary>
        /// Pool view currently shown in grid1; null before a phase is loaded and again after the
        /// draw is cancelled.
        /// </summary>
        public TiragePouleControl _poule = null;
        /// <summary>
        /// Phase last loaded or created for the event; most handlers dereference it, so they need
        /// InitialisationControl or LanceTirage to have set it first.
        /// </summary>
        private Phase _phase = null;
        private vue_epreuve _epreuve = null;
    
        public TirageControl(vue_epreuve epreuve)
        {
            InitializeComponent();

            _epreuve = epreuve;
        }

        /// <summary>
        /// Needs _phase set. etat 2 shows ButValider, etat 3 shows ButValiderResult, and any other
        /// value hides both.
        /// </summary>
        private void InitControl()
        {
             ButValider.Visibility = (_phase.etat == 2) ? Visibility.Visible : Visibility.Collapsed;
             ButValiderResult.Visibility = (_phase.etat == 3) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Reads the first Phase of the event in a short-lived context; if none exists, fields and
        /// display stay as they were. Otherwise a fresh TiragePouleControl replaces _poule, so the
        /// following draw uses the newly loaded phase.
        /// </summary>
        public void InitialisationControl()
        {
            Phase phase = null;

            vue_epreuve epreuve;

            using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
            {
                phase = dc.Phase.Where(o => o.epreuve == _epreuve.id ).FirstOrDefault();
            }

            if (phase == null)
            {
                return;
            }

            _phase = phase;
            _poule = new TiragePouleControl(_phase);

            epreuve = _epreuve;

            InitControl();

            if (_phase != null)
            {
                // A second context is opened because the one used for the lookup is already
                // disposed.
                using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
                {
                    afficheTiragePoules(dc, epreuve, _phase);
                }
            }
        }

       

        public void UpdateAffichageTirage(JudoEntities DC)
        {
            // Finds the pool view by its grid cell rather than through _poule; the explicit cast
            // requires whatever sits in that cell to implement IAffichageTirage.
            IAffichageTirage ctrl = (IAffichageTirage)grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
            
            if (ctrl != null)
                ctrl.UpdateAffichageParticipants(DC);
        }

        public bool TirageEffectue()
        {
            // The draw counts as done from etat 2 upward; with no phase loaded the answer is
            // false.
            return _phase != null && _phase.etat >= 2;
        }

        /// <summary>
        /// Asks for the draw settings in a modal dialog while the main window is hidden by its
        /// storyboard; if the dialog does not return true, nothing is changed.
        /// </summary>
        public void LanceTirage()
        {

         
            ControlSeriesWindow dlgInfo = new ControlSeriesWindow(_epreuve);
            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            dlgInfo.ShowDialog();
            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");

            int duree = -1;
            int niveau = -1;
            int etape = -1;

            if (dlgInfo.DialogResult == true)
            {
                duree = (dlgInfo.DureeAnimation);
                niveau = dlgInfo.NbInPoule;
                etape = dlgInfo.Ecart;
            }
            else
            {
                return;
            }
            


            using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
            {


                        
                        // Appel du tirage
                        

                        IList<Phase> phases = dc.Phase.Where(o =>( o.epreuve == _epreuve.id)).ToList();

                        // Every existing phase of the event is removed before a new one is
                        // created, so a redraw replaces any previous draw.
                        foreach (Phase phase in phases)
                        {
                            phase.Remove(dc); 
                        }

                        // On refuse les hors comptes                       
                        int nbp = (from o in Controles.DialogControleur.DC.vjudokas_epreuve[_epreuve.id] where o.PeuxParticiter() select o).Count();

                        // nbp counts only the event's judokas for which PeuxParticiter returns
                        // true, and that count sizes the pool phase created here.
                        Phase ph = noyau.Tools.OutilsFormule.CreatePhasePoule(dc, _epreuve.id, nbp , 1, 0, 0);
                        _phase = ph;

                        noyau.Tools.OutilsNavigation.GetListeEpreuvesByAccueil(Controles.DialogControleur.windows_shiai).UpdateControls(dc);

                        //Lancement du tirage des poules
                        
                        noyau.Tools.OutilsTirage.LanceTiragePouleMorphologique(dc, _phase, niveau, etape);

                        // The draw above used the dialog's NbInPoule as niveau and Ecart as etape;
                        // the drawn phase is then pushed to the shared controller.
                        Controles.DialogControleur.DC.UpdatePhase(_phase , dc);

                        // Lancer l'animation

                        if (duree >0)
                        {
                            // The animation runs only for a positive duration; the default of -1
                            // or a zero value skips it.
                            LanceAnimationTirage(duree);
                        }

                        // Because older phases were removed, the first phase this reload finds is
                        // the one just created, and _poule and the buttons are rebuilt from it.
                        this.InitialisationControl();
                          
                }            
                    
                // Mise à jour de l'information

                Controles.DialogControleur.DC.MI_In(false , "Chargement ...");
            
        }



        
        /// <summary>
        /// Expects _poule and _phase to be set, as after a draw. Saves the pools through DC,
        /// recalculates the draw, reloads all fights of the phase and updates them, then refreshes
        /// the schedule and the phase in the shared controller.
        /// </summary>
        public void ValideTirage(JudoEntities DC)
        {
            bool sauv = _poule.Save(DC);

            OutilsTirage.UpdateTiragePoule(DC, _phase);

          // Recuperartion des combats du tapis
            List<Combat> combats = DC.Combat.Where(o => o.phase == _phase.id).ToList();             
            
            // mise à jour des combats
             Controles.DialogControleur.DC.Update_Combat( combats , DC , true);

              // mise à jour de la liste déroulante
            Controles.DialogControleur.DC.Update_Deroulement( );

            Controles.DialogControleur.DC.UpdatePhase(_phase, DC);


            // Mettre à jour les tapis
            List<int?> tapis = DC.ListeTapisPhase(_phase.id).ToList() ;
            // Each mat with a number is refreshed one by one; UpdateTapis is called once more with
            // null after the phases update.
            foreach (int? i in tapis.Where(o => o.HasValue ))
            {
                Controles.DialogControleur.DC.GestionClients.UpdateTapis(i);
            }

            // Mise à jour des phases
            Controles.DialogControleur.DC.GestionClients.UpdatePhases();
            Controles.DialogControleur.DC.GestionClients.UpdateTapis(null);

            // Générer les documents
            Controles.DialogControleur.DC.GestionExportation.GenerePhase(_epreuve, _phase);
            

        }

        /// <summary>
        /// Validation and redrawing share one context; InitControl then resets button visibility
        /// from the phase's current etat.
        /// </summary>
        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
            {

                ValideTirage(dc);
                afficheTiragePoules(dc, _epreuve, _phase);
            }
            InitControl();
        }

        

        /// <summary>
        /// The default of -1 is passed through unchanged; the only call here passes a positive
        /// duration.
        /// </summary>
        private void LanceAnimationTirage(int duree = -1)
        {
            Controles.DialogControleur.windows_shiai.AnimationWin.ChangeToTirage(_phase, duree );
            
        }

        /// <summary>
        /// Removes whatever sits in row 0, column 1 before adding _poule there, so the cell holds
        /// one control, which UpdateAffichageTirage and ButCancelTirage_Click locate by position. A
        /// missing _poule is built from _phase, not from the phase argument.
        /// </summary>
        private void afficheTiragePoules(JudoEntities DC ,vue_epreuve epreuve, Phase phase)
        {
            


            UIElement ctrl_del = grid1.Children.Cast<UIElement>().FirstOrDefault(e => Grid.GetRow(e) == 0 && Grid.GetColumn(e) == 1);
            if (ctrl_del != null)
                grid1.Children.Remove(ctrl_del);

            if (_poule == null && phase != null)
            {
                
                _poule = new TiragePouleControl(_phase);

                
            }

            _poule.Draw(DC );
            
            Grid.SetRow(_poule, 0);
            Grid.SetColumn(_poule, 1);

            grid1.Children.Add(_poule  );
        
           
            
        }

        private void Page_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double height = grid1.Parent.ParentOfType<TirageControl>().ActualHeight;
            double height2 = height - (MenuPanel.ActualHeight     // Menu          
            + (30)         // Titre
            + 0
            );
        }

        /// <summary>
        /// Ranks the pools with MI_In passed as a callback; a false result returns at once,
        /// skipping the export, client updates, button disabling and the final MI_In call.
        /// </summary>
        private void ButValiderResult_Click(object sender, RoutedEventArgs e)
        {
            using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
            {
                bool res = false;

                res = _phase.EtablirClassementPoules(dc, false, Controles.DialogControleur.DC.MI_In);
                if (!res)
                { return; }
               
                Controles.DialogControleur.DC.UpdateClassement(_phase, dc);



                
            }
            Controles.DialogControleur.DC.GestionExportation.GenerePhase(_epreuve, _phase);
            Controles.DialogControleur.DC.GestionClients.UpdatePhases();
            Controles.DialogControleur.DC.GestionClients.UpdateJudokas();

            // Désactiver les boutons

            ButValider.IsEnabled = false;
            // The buttons stay disabled even when InitControl runs again, because it only sets
            // Visibility.
            ButValiderResult.IsEnabled = false;

            Controles.DialogControleur.DC.MI_In(false,"Chargement ...");
         }

        private void Export_Click(object sender, RoutedEventArgs e)
        {

            // Opened with argument 2, no mat and Print false; PrintButton_Click builds the same
            // dialog with Print true.
            ExportControl ecw = new ExportControl(2);
            ecw.Epreuve = _epreuve;
            ecw.Phase = _phase;
            ecw.Tapis = null;
            ecw.Print = false;
            
            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            ecw.ShowDialog();
            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
        }

        private void PrintButton_Click(object sender, RoutedEventArgs e)
        {
            ExportControl ecw = new ExportControl(2);
            ecw.Epreuve = _epreuve;
            ecw.Phase =_phase;
           
            ecw.Tapis = null;
            ecw.Print = true;

            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardCache");
            ecw.ShowDialog();
            Controles.DialogControleur.windows_shiai.AnimateWindow("StoryboardMontre");
        }

        
        /// <summary>
        /// Does nothing without a loaded phase or unless the user confirms the deletion.
        /// </summary>
        private void ButCancelTirage_Click(object sender, RoutedEventArgs e)
        {
            if (_phase == null)
            {
                return;
            }

            // Suppression du tirage 
            DialogParameters P = new DialogParameters() { OkButtonContent = "Oui", CancelButtonContent = "Non", Content = "Etes-vous sûr de vouloir supprimer le tirage ?", Header = "Tirage" };
            global::Tools.Windows.ConfirmWindow wc = new global::Tools.Windows.ConfirmWindow(P);
            wc.ShowDialog();
            if (wc.DialogResult != true)
            {
                return;
            }


            using (JudoEntities dc = new JudoEntities(Controles.DialogControleur.DC.ChaineConnexion ))
            {
                // Mat numbers are read before the deletion so their clients and documents can
                // still be refreshed once the phase is gone.
                List<int?> tapis = dc.ListeTapisPhase(_phase.id).ToList();


                // DeletePhase is given the event id, not the phase id.
                noyau.Tools.OutilsFormule.DeletePhase(dc , _epreuve.id );

              

                // The filter keeps only mats with a value, so converting each one to int in the
                // foreach always succeeds.
                foreach (int i in tapis.Where(o => o.HasValue ))
                {
                    Controles.DialogControleur.DC.GestionClients.UpdateTapis(i);
                }

                Controles.DialogControleur.DC.Update_Epreuve(_epreuve, null);



                Controles.DialogControleur.DC.Update_Deroulement();
                // _phase is still set here, so GenereResultat receives the deleted phase; it is
                // cleared only at the end.
                Controles.DialogControleur.DC.GestionExportation.GenereResultat(_epreuve, _phase);
                Controles.DialogControleur.DC.GestionClients.UpdatePhases();
                 Controles.DialogControleur.DC.GestionClients.UpdateTapis(null);

                 foreach (int i in tapis .Where(o => o.HasValue ))
                 {
                      Controles.DialogControleur.DC.GestionExportation.GenereTapis(i);
                      Controles.DialogControleur.DC.GestionClients.UpdateTapis(i);     
                 }

                 // Clearing the fields and the grid cell returns the screen to its no-draw state
                 // with both validation buttons hidden.
                 _phase = null;
                 _poule = null;
                 UIElement ctrl_del = grid1.Children.Cast<UIElement>().FirstOrDefault(o => Grid.GetRow(o) == 0 && Grid.GetColumn(o) == 1);
                 if (ctrl_del != null)
                     grid1.Children.Remove(ctrl_del);
                 ButValider.Visibility = Visibility.Collapsed;
                 ButValiderResult.Visibility = Visibility.Collapsed;
                
              
            }
        }

       
    }
}
