/*
 * Shows the general settings of the competition and writes them back to the database. The
 * constructor reads the first Competition row and the MetaFormule list, then fills the text boxes,
 * combo boxes and Yes/No checkbox pairs from them. The click handlers keep each Yes/No pair
 * opposite and show or hide the winner animation duration. ButValider_Click copies the form into
 * every Competition row, saves, then refreshes the controller and returns to the event list. If
 * the mat count or the paid flag changed, it also rechecks the judokas of each event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.IHM.Individuel.Accueil;
using AppGestion.noyau.Tools;
using AppGestion.noyau.model;
using Tools;
using Telerik.Windows.Controls;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour ParametrageGeneral.xaml
    /// </summary>
    public partial class ParametrageGeneral : UserControl
    {
        public ParametrageGeneral()  
        {
            InitializeComponent();

            var competition = new Competition();

            using (JudoEntities db = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Every form value below comes from this first row, read while the context is
                // still open.
                competition = db.Competition.FirstOrDefault(); 

                
                List<MetaFormule> metaList = db.MetaFormule.ToList();
                foreach (MetaFormule meta in metaList)
                {
                    // The stored formule picks the matching item, and formule 0 selects the item
                    // whose id is 5. For example, formule 0 selects id 5, and formule 3 selects id
                    // 3.
                    CbxFormule.Items.Add(new ComboBoxItem { Content = meta.libelle, Tag = meta.id, IsSelected = (meta.id == 5 && competition.formule == 0) || (meta.id == competition.formule) });
                
                }
            }
            TextBoxNom.Text = competition.nom;
            TextBoxLieu.Text = competition.lieu;
            DatePiker1.SelectedDate = competition.date;
            TBTapis.Value = competition.nbTapis;


            CbxCouleur1.ItemsSource = System.Enum.GetValues(typeof(global::Tools.Enum.ConstantCouleur)).Cast<global::Tools.Enum.ConstantCouleur>();

            CbxCouleur2.ItemsSource = System.Enum.GetValues(typeof(global::Tools.Enum.ConstantCouleur)).Cast<global::Tools.Enum.ConstantCouleur>();

            // Club is selected for every niveau other than Comite, Ethique, Ligue and Secteur, so
            // any other stored value falls back to it.
            CbxEcart.Items.Add(new ComboBoxItem { Content = "Club", Tag = EchelonEnum.Club, IsSelected = (((competition.niveau != (int)EchelonEnum.Comite) && 
                                                                                                                  (competition.niveau != (int)EchelonEnum.Ethique) &&
                                                                                                                  (competition.niveau != (int)EchelonEnum.Ligue)&&
                                                                                                                  (competition.niveau != (int)EchelonEnum.Secteur) )) });

            CbxEcart.Items.Add(new ComboBoxItem { Content = "Comité", Tag = EchelonEnum.Comite, IsSelected = (competition.niveau == (int)EchelonEnum.Comite ) });
            CbxEcart.Items.Add(new ComboBoxItem { Content = "Secteur", Tag = EchelonEnum.Secteur, IsSelected = (competition.niveau == (int)EchelonEnum.Secteur ) });
            CbxEcart.Items.Add(new ComboBoxItem { Content = "Ligue", Tag = EchelonEnum.Ligue, IsSelected = (competition.niveau == (int)EchelonEnum.Ligue ) });
            CbxEcart.Items.Add(new ComboBoxItem { Content = "Pays", Tag = EchelonEnum.Pays, IsSelected = (competition.niveau == (int)EchelonEnum.Pays ) });
            CbxEcart.Items.Add(new ComboBoxItem { Content = "Poules morphologiques", Tag = EchelonEnum.Ethique, IsSelected = (competition.niveau == (int)EchelonEnum.Ethique ) });
            
            global::Tools.Enum.ConstantCouleur CouleurBleu = global::Tools.Enum.ConstantCouleur.Bleu;

            // ButValider_Click stores colours as enum names, and this parses the name back into a
            // ConstantCouleur so it matches an item in ItemsSource.
            System.Enum.TryParse(competition.couleur1, out CouleurBleu);
            CbxCouleur1.SelectedItem = CouleurBleu; ;

            global::Tools.Enum.ConstantCouleur CouleurBlanc = global::Tools.Enum.ConstantCouleur.Blanc;
           
            System.Enum.TryParse(competition.couleur2, out CouleurBlanc);
            CbxCouleur2.SelectedItem = CouleurBlanc;

      


            // type2 1 is shown as Animation, 3 as Pro League, and every other value as Officielle.
            switch (competition.type2)
            {
                case 1:
                    Tx_TypeCompet.Text = "Compétition en Animation";
                    break;
                case 3:
                    Tx_TypeCompet.Text = "Compétition Pro League";
                    break;
                default: 
                    Tx_TypeCompet.Text = "Compétition Officielle";
                    break;
            }

            
            // Both boxes are cleared first so that Aucun or an unknown afficheCSA value leaves
            // them unchecked; the switch then sets the ones the value stands for.
            CK_AfficheCSACS.IsChecked = false;
            CK_AfficheCSAMinisite.IsChecked = false;
            
            switch (competition.afficheCSA)
            {
                case (int)EnumAfficheKinza.CS_ACS:
                    CK_AfficheCSACS.IsChecked = true;
                    break;
                case (int)EnumAfficheKinza.Minisite:
                    CK_AfficheCSAMinisite.IsChecked = true;
                    break;
                case (int)EnumAfficheKinza.Les_deux:
                    CK_AfficheCSACS.IsChecked = true;
                    CK_AfficheCSAMinisite.IsChecked = true;
                    break;
                default:
                    break;
            }

            // The Oui and Non boxes are always set as opposites, and the duration controls are
            // visible only when the animation is shown.
            CK_AfficheAnimationVainqueurOui.IsChecked = competition.afficheAnimationVainqueur ? true : false;
            CK_AfficheAnimationVainqueurNon.IsChecked = competition.afficheAnimationVainqueur ? false : true;
            DureeAnimationVainqueur_Label.Visibility = Visibility.Collapsed;
            panelDureeAnimationVainqueur.Visibility = Visibility.Collapsed;
            if (competition.afficheAnimationVainqueur)
            {
                DureeAnimationVainqueur_Label.Visibility = Visibility.Visible;
                panelDureeAnimationVainqueur.Visibility = Visibility.Visible;
            }
            // The duration is loaded even when its panel is hidden, so toggling Oui later shows
            // the stored value.
            DureeAnimationVainqueur.Value = competition.dureeAnimationVainqueur;

            CK_PayanteOui.IsChecked = competition.estPayante ? true : false;
            CK_PayanteNon.IsChecked = competition.estPayante ? false : true;
        }

        /// <summary>
        /// Builds one anonymous item per mat, numbered from 1, for the mats list. A NewValue of 3.7
        /// is truncated to 3, which gives Numero 1, 2 and 3.
        /// </summary>
        private void TBTapis_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            List<object> monApp = new List<object>();
            for (int i = 0; i < (int)e.NewValue; i++)
            {
                monApp.Add(new { Numero = i + 1 });
            }
            myApplicationsBox.ItemsSource = monApp;
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {

            // Set when a saved change means the judokas must be rechecked after the page switch.
            Boolean MajJudo = false;
                    
            using (JudoEntities db = new JudoEntities(DialogControleur.DC.ChaineConnexion))                                                                                                                                   
            {

                Competition competition = db.Competition.FirstOrDefault();

          

                // Only the first row gets the new name; the loop below updates the other fields on
                // every row.
                competition.nom = TextBoxNom.Text;
                // Si modif nb Tapis faire perspective inscriction

                foreach (Competition c in db.Competition.ToList())
                {
                    // The old values must be compared before they are overwritten below. MajJudo
                    // is reassigned on each pass, so after the loop it holds the result for the
                    // last row.
                    MajJudo = c.nbTapis != (int)TBTapis.Value;
                    if (!MajJudo) {
                        MajJudo = c.estPayante != (bool)CK_PayanteOui.IsChecked.Value;
                    }
                    c.lieu = TextBoxLieu.Text;
                    // An empty date picker keeps the stored date.
                    c.date = DatePiker1.SelectedDate ?? c.date;
                    c.nbTapis = (int)TBTapis.Value;
                    // The niveau Tag holds an EchelonEnum and the formule Tag holds the
                    // MetaFormule id, and both are stored as int.
                    c.niveau = (int)(CbxEcart.SelectedItem as ComboBoxItem).Tag;
                    c.formule = (int)(CbxFormule.SelectedItem as ComboBoxItem).Tag;

                    // A null selection leaves the stored colour name as it is.
                    if (CbxCouleur1.SelectedItem != null)
                    {
                        c.couleur1 = ((global::Tools.Enum.ConstantCouleur)CbxCouleur1.SelectedItem).ToString();
                    }

                    if (CbxCouleur2.SelectedItem != null)
                    {
                        c.couleur2 = ((global::Tools.Enum.ConstantCouleur)CbxCouleur2.SelectedItem).ToString();
                    }



                    // This reverses the mapping in the constructor: both boxes give Les_deux, one
                    // box gives its own value, and none gives Aucun.
                    if ((Boolean)CK_AfficheCSACS.IsChecked && (Boolean)CK_AfficheCSAMinisite.IsChecked)
                    {
                        c.afficheCSA = (int)EnumAfficheKinza.Les_deux;
                    }
                    else if ((Boolean)CK_AfficheCSACS.IsChecked)
                    {
                        c.afficheCSA = (int)EnumAfficheKinza.CS_ACS;
                    }
                    else if ((Boolean)CK_AfficheCSAMinisite.IsChecked)
                    {
                        c.afficheCSA = (int)EnumAfficheKinza.Minisite;
                    }
                    else
                    {
                        c.afficheCSA = (int)EnumAfficheKinza.Aucun;
                    }
                    if ((Boolean)CK_AfficheAnimationVainqueurOui.IsChecked)
                    {
                        c.afficheAnimationVainqueur = true;
                    }
                    else
                    {
                        c.afficheAnimationVainqueur = false;
                    }
                    // The duration is saved even when the animation is turned off.
                    c.dureeAnimationVainqueur = (int)DureeAnimationVainqueur.Value;

                    if ((Boolean)CK_PayanteOui.IsChecked)
                    {
                        c.estPayante = true;
                    }
                    else
                    {
                        c.estPayante = false;
                    }
                }
                          
                // Changes are saved before the controller refresh and the settings log run.
                db.SaveChanges();

                
                DialogControleur.DC.updateCompetition();

                DialogControleur.DC.GestionClients.UpdateOrganisation();

                OutilsParams.LogParams();

            }

            
            
            // Returns the individual window's home page to the event list and selects its first
            // menu entry.
            PageAccueil uc = DialogControleur.windows_individuel.TransitionPanel.Content as PageAccueil;

            uc.TransitionPanel.Content = OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_individuel);

            uc.Click_Menu(0);

            // Runs only after navigation, and only when the mat count or the paid flag differed.
            if (MajJudo)
            {
                DialogControleur.DC.Update_Deroulement();
                using (var context = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {

                    foreach (var vep in DialogControleur.DC.vepreuves)
                    {
                        // Collects the ids of the event's judokas from the controller's cached
                        // view, then loads the matching Judoka entities in one query through the
                        // HashSet.
                        List<vue_judoka> ids = DialogControleur.DC.vjudokas.Where(o => o.idepreuve == vep.id).ToList();
                        HashSet<int> judokaIds = ids.Select(v => v.id).ToHashSet();

                        List<Judoka> JToCheck = context.Judoka.Where(j => judokaIds.Contains(j.id)).ToList();
                        // Events without judokas are skipped, so Update_Judoka is never called
                        // with an empty list.
                        if( JToCheck.Count > 0)
                        {
                            DialogControleur.DC.Update_Judoka(JToCheck, this);
                        }
                    }
                }
            }
        }

        private void CK_AfficheKinzasOui_Click(object sender, RoutedEventArgs e)
        {
          }

        private void CK_AfficheKinzasNon_Click(object sender, RoutedEventArgs e)
        {
         }

        private void CK_AfficheAnimationVainqueurOui_Click(object sender, RoutedEventArgs e)
        {
            // Keeps Non the opposite of Oui and shows the duration controls only when Oui is
            // checked.
            CK_AfficheAnimationVainqueurNon.IsChecked = CK_AfficheAnimationVainqueurOui.IsChecked.Value ? false : true;
            DureeAnimationVainqueur_Label.Visibility = (bool)CK_AfficheAnimationVainqueurOui.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            panelDureeAnimationVainqueur.Visibility = (bool)CK_AfficheAnimationVainqueurOui.IsChecked ? Visibility.Visible : Visibility.Collapsed;

            
        }

        private void CK_AfficheAnimationVainqueurNon_Click(object sender, RoutedEventArgs e)
        {
            // Sets Oui to the opposite of Non first, so the visibility lines below can read Oui as
            // in the Oui handler.
            CK_AfficheAnimationVainqueurOui.IsChecked = CK_AfficheAnimationVainqueurNon.IsChecked.Value ? false : true;
            DureeAnimationVainqueur_Label.Visibility = (bool)CK_AfficheAnimationVainqueurOui.IsChecked ? Visibility.Visible : Visibility.Collapsed;
            panelDureeAnimationVainqueur.Visibility = (bool)CK_AfficheAnimationVainqueurOui.IsChecked ? Visibility.Visible : Visibility.Collapsed;

        
        }

        private void CK_PayanteOui_Click(object sender, RoutedEventArgs e)
        {
            // The paid Oui and Non boxes mirror each other, and ButValider_Click reads only Oui.
            CK_PayanteNon.IsChecked = CK_PayanteOui.IsChecked.Value ? false : true;
            
        }

        private void CK_PayanteNon_Click(object sender, RoutedEventArgs e)
        {
            CK_PayanteOui.IsChecked = CK_PayanteNon.IsChecked.Value ? false : true;

           
        }
    }

}
