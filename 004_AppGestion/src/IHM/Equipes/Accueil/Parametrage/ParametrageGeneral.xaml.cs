/*
 * Loads the competition's general settings from the database into the form, and writes them back
 * when the user validates. The constructor opens a JudoEntities context on
 * DialogControleur.DC.ChaineConnexion, reads the first Competition row and the MetaFormule list,
 * and sets each control from the stored fields. ButValider_Click copies the control values onto
 * the Competition rows, saves, refreshes the shared controller state and returns the home page to
 * the event list. When the mat count or the paid flag changed, it also refreshes the judokas of
 * every event. The click handlers keep each yes/no checkbox pair mutually exclusive.
 */
using AppGestion.noyau.Tools;
using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
  using Tools.Enum;
using AppGestion.Controles;
using System.Windows;
using System.Windows.Controls;
namespace AppGestion.IHM.Equipes.Accueil.Parametrage
{
    /// <summary>
    /// Logique d'interaction pour PArametrageGeneral.xaml
    /// </summary>
    public partial class ParametrageGeneral : UserControl
    {
        public ParametrageGeneral()
        {
            InitializeComponent();

          
            // c is declared outside the using block because the fields read below are used after
            // the context is disposed; only plain properties of c are read there.
            Competition c = null;
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {

               c = entities.Competition.FirstOrDefault();
                
                var listF = entities.MetaFormule.ToList();
                foreach (MetaFormule ef in listF)
                {
                    // One item per formula, with its id in Tag so the save handler can cast it
                    // back to int. An item is selected when its id matches c.formule; when
                    // c.formule equals the PetitTableau value, the item with id 5 is selected as
                    // well.
                    CbxFormule.Items.Add(new ComboBoxItem
                    {
                        Content = ef.libelle,
                        Tag = ef.id,
                        IsSelected = (ef.id == 5 && c.formule == (int)FormuleEnum.PetitTableau) ||
                        ef.id == c.formule
                        
                    });
                }
            }
            TextBoxNom.Text = c.nom;
            TextBoxLieu.Text = c.lieu;
            DatePiker1.SelectedDate = c.date;
            TBTapis.Value = c.nbTapis;
            // The color boxes hold the ConstantCouleur values themselves, so SelectedItem can be
            // set to an enum value and cast back to one on save.
            CbxCouleur1.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));
            CbxCouleur2.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));

            // Each level entry carries an EchelonEnum in Tag, which the save handler casts to int
            // for Competition.niveau. Club is the fallback: it is selected for any stored level
            // other than Comité, Ligue, Secteur or PoulesMorpho.
            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Club",
                Tag = EchelonEnum.Club,
                IsSelected = (c.niveau != (int)EchelonEnum.Comité && c.niveau != (int)EchelonEnum.Ligue && c.niveau != (int)EchelonEnum.PoulesMorpho && c.niveau != (int)EchelonEnum.Secteur)

            }); ;
            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Comité",
                Tag = EchelonEnum.Comité,
                IsSelected = (c.niveau == (int)EchelonEnum.Comité)
            }); ;
            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Secteur",
                Tag = EchelonEnum.Secteur,
                IsSelected = (c.niveau == (int)EchelonEnum.Secteur)
            }); ;
            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Ligue",
                Tag = EchelonEnum.Ligue,
                IsSelected = (c.niveau == (int)EchelonEnum.Ligue)
            }); ;
            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Pays",
                Tag = EchelonEnum.Pays,
                IsSelected = (c.niveau == (int)EchelonEnum.Pays)
            }); ;

            CbxEcart.Items.Add(new ComboBoxItem
            {
                Content = "Poules morphologiques",
                Tag = EchelonEnum.PoulesMorpho,
                IsSelected = (c.niveau == (int)EchelonEnum.PoulesMorpho)
            }); ;
            

            ConstantCouleur _tapisCouleur = ConstantCouleur.Rouge;

            // Colors are stored as enum names, written with ToString on save, so they are parsed
            // back by name here.
            Enum.TryParse(c.couleur1, out _tapisCouleur);

            CbxCouleur1.SelectedItem = _tapisCouleur;
            ConstantCouleur _tapisCouleurblanc = ConstantCouleur.Blanc;
            Enum.TryParse(c.couleur2, out _tapisCouleurblanc);
            CbxCouleur2.SelectedItem = _tapisCouleurblanc;
            CK_NotRandom.IsChecked = !c.isRandomCombat;
            CK_Random.IsChecked = c.isRandomCombat;
            // Only the label changes; any type2 value that is neither Animation nor ProLeague is
            // shown as an official competition.
            switch (c.type2)
            {
                case (int)TypeCompetitionEnum.Animation:
                    Tx_TypeCompet.Text = "Compétition en Animation";
                    break;
                case (int)TypeCompetitionEnum.ProLeague:
                    Tx_TypeCompet.Text = "Compétition Pro League";
                    break;
                default:
                    Tx_TypeCompet.Text = "Compétition Officielle";
                    break;

            }

            // Both boxes are cleared first, so a stored value outside the three cases, such as
            // Aucun, leaves both unchecked. The two boxes encode four states, which the save
            // handler maps back.
            CK_AfficheCSACS.IsChecked = false;
            CK_AfficheCSAMinisite.IsChecked = false;
            switch (c.afficheCSA)
            {
                case (int)TypeAfficheCSAEnum.CS:
                    CK_AfficheCSACS.IsChecked = true;
                    break;
                case (int)TypeAfficheCSAEnum.CSA:
                    CK_AfficheCSAMinisite.IsChecked = true;
                    break;
                case (int)TypeAfficheCSAEnum.CSCSA:
                    CK_AfficheCSACS.IsChecked = true;
                    CK_AfficheCSAMinisite.IsChecked = true;
                    break;
            }


            CK_AfficheAnimationVainqueurOui.IsChecked = c.afficheAnimationVainqueur;
            CK_AfficheAnimationVainqueurNon.IsChecked = !c.afficheAnimationVainqueur;

            // If the stored rule is neither FFJDA nor FIJ, both boxes stay unchecked; saving then
            // records FFJDA, because FIJ is only written when its box is checked.
            ReglementEquipeEnum r = (ReglementEquipeEnum) c.reglementEquipe;

            CK_Reglement_FFJDA.IsChecked = (r == ReglementEquipeEnum.FFJDA);
            CK_Reglement_FIJ.IsChecked = (r == ReglementEquipeEnum.FIJ);

            CK_PayanteOui.IsChecked = c.estPayante;
            CK_PayanteNon.IsChecked = !c.estPayante;


        }

        /// <summary>
        /// Rebuilds the list of numbered mats whenever the spinner changes: a value of 3 yields
        /// items with Name 1, 2 and 3. The cast truncates, so 2.7 gives two items, and zero or less
        /// gives an empty list.
        /// </summary>
        private void TBTapis_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            List<object> consoles = new List<object>();
            for (int i = 0; i < (int)e.NewValue; ++i)
            {
                consoles.Add(new { Name = i + 1 });
            }
            myApplicationsBox.ItemsSource = consoles;

        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            // Set when the mat count or the paid flag differs from the stored one; it decides
            // whether judokas are refreshed after saving.
            bool updatejudoka = false;
            using (JudoEntities entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // The name is written to the first row only, while the settings in the loop are
                // written to every row.
                var comp = entities.Competition.FirstOrDefault();
                comp.nom = TextBoxNom.Text;
                foreach (Competition org in entities.Competition)
                {
                    // Compared before the assignments below overwrite the row. The flag is
                    // recomputed for each row, so the value kept after the loop comes from the
                    // last row visited.
                    updatejudoka = !(org.nbTapis == (int)TBTapis.Value);
                    if (!updatejudoka)
                    {
                        updatejudoka = !(org.estPayante == (bool)CK_PayanteOui.IsChecked);
                    }
                    org.lieu = TextBoxLieu.Text;
                    // With no date picked, the stored date is kept.
                    org.date = DatePiker1.SelectedDate ?? org.date;
                    org.nbTapis = (int)TBTapis.Value;
                    org.niveau = (int)((ComboBoxItem)CbxEcart.SelectedItem).Tag;
                    org.formule = (int)((ComboBoxItem)CbxFormule.SelectedItem).Tag;
                    if (CbxCouleur1.SelectedItem != null)
                    {
                        org.couleur1 = ((ConstantCouleur)CbxCouleur1.SelectedItem).ToString();
                    }
                    if (CbxCouleur2.SelectedItem != null)
                    {
                        org.couleur2 = ((ConstantCouleur)CbxCouleur2.SelectedItem).ToString();
                    }

                    // Both boxes give CSCSA, one box gives CS or CSA, and none gives Aucun; this
                    // reverses the mapping in the constructor.
                    if (CK_AfficheCSACS.IsChecked.Value && CK_AfficheCSAMinisite.IsChecked.Value)
                    {
                        org.afficheCSA = (int)TypeAfficheCSAEnum.CSCSA;
                    }
                    else
                    if (CK_AfficheCSACS.IsChecked.Value)
                    {
                        org.afficheCSA = (int)TypeAfficheCSAEnum.CS;
                    }
                    else
                    if (CK_AfficheCSAMinisite.IsChecked.Value)
                    {
                        org.afficheCSA = (int)TypeAfficheCSAEnum.CSA;
                    }
                    else
                    {
                        org.afficheCSA = (int)TypeAfficheCSAEnum.Aucun;
                    }


                    if (CK_AfficheAnimationVainqueurOui.IsChecked.Value)
                    {
                        org.afficheAnimationVainqueur = true;
                    }
                    else
                    {
                        org.afficheAnimationVainqueur = false;
                    }

                    ReglementEquipeEnum r = ReglementEquipeEnum.FFJDA;
                    if (CK_Reglement_FIJ.IsChecked == true)
                        r = ReglementEquipeEnum.FIJ;

                    org.reglementEquipe = (int)r;

                    org.isRandomCombat = (CK_Random.IsChecked == true);

                    if (CK_PayanteOui.IsChecked.Value)
                    {
                        org.estPayante = true;
                    }
                    else
                    {
                        org.estPayante = false;
                    }


                }

                // The controller refresh, the client organisation update and the parameter log run
                // after SaveChanges, so they follow the values just written.
                entities.SaveChanges();
                DialogControleur.DC.updateCompetition();
                DialogControleur.DC.GestionClients.UpdateOrganisation();
                OutilsParams.LogParams();

            }
            // The home page is reached through the team window's TransitionPanel; its inner panel
            // is reset to the event list and menu entry 0 is selected.
            PageAccueil pagecontent = DialogControleur.windows_equipe.TransitionPanel.Content as PageAccueil;
            pagecontent.TransitionPanel.Content = OutilsNavigation.GetListeEpreuvesByAccueil(DialogControleur.windows_equipe);
            pagecontent.Click_Menu(0);
            if (updatejudoka)
            {
                // The running order is refreshed before the per-event judoka updates below.
                DialogControleur.DC.Update_Deroulement();

                using (var entities = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                {


                    // For each event, the ids of its judokas come from the cached vjudokas view,
                    // then the matching Judoka rows are loaded through a new context and passed to
                    // Update_Judoka.
                    foreach (vue_epreuve vep in DialogControleur.DC.vepreuves)
                    {
                        var lje = DialogControleur.DC.vjudokas.Where(o => o.idepreuve == vep.id).ToList();
                        // Récupération des identifiants des judokas concernés par l'équipe (via vue Vej)
                        HashSet<int> judokaIds = lje.Select(v => v.id).ToHashSet();

                        // Charger les judokas réels depuis la table Judoka
                        List<Judoka> judokas = entities.Judoka.Where(j => judokaIds.Contains(j.id)).ToList();

                        // Events whose ids match no Judoka row are skipped, so Update_Judoka never
                        // receives an empty list.
                        if (judokas.Count > 0)
                        {
                            DialogControleur.DC.Update_Judoka(judokas, null);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each Oui/Non pair acts like a pair of radio buttons: clicking one sets its partner to
        /// the opposite state, so clicking the checked box unchecks it and checks the other.
        /// </summary>
        private void CK_AfficheAnimationVainqueurOui_Click(object sender, RoutedEventArgs e)
        {
            CK_AfficheAnimationVainqueurNon.IsChecked = !CK_AfficheAnimationVainqueurOui.IsChecked;
        }

        private void CK_AfficheAnimationVainqueurNon_Click(object sender, RoutedEventArgs e)
        {
            CK_AfficheAnimationVainqueurOui.IsChecked = !CK_AfficheAnimationVainqueurNon.IsChecked;
        }

        /// <summary>
        /// Same pairing for the FFJDA and FIJ rule boxes; on save only the FIJ box is read.
        /// </summary>
        private void CK_Reglement_FFJDA_Click(object sender, RoutedEventArgs e)
        {
            CK_Reglement_FIJ.IsChecked = !CK_Reglement_FFJDA.IsChecked;
        }

        private void CK_Reglement_FIJ_Click(object sender, RoutedEventArgs e)
        {
            CK_Reglement_FFJDA.IsChecked = !CK_Reglement_FIJ.IsChecked;
        }

        

        private void Grid_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }

        /// <summary>
        /// Same pairing for the paid yes/no boxes; the Oui box also feeds the updatejudoka check on
        /// save.
        /// </summary>
        private void CK_PayanteOui_Click(object sender, RoutedEventArgs e)
        {
            CK_PayanteNon.IsChecked = !CK_PayanteOui.IsChecked;
        }

        private void CK_PayanteNon_Click(object sender, RoutedEventArgs e)
        {
            CK_PayanteOui.IsChecked = !CK_PayanteNon.IsChecked;
        }
    }
}
