/*
 * Builds a strip of icon buttons for a team event, each paired with a panel stored in a dictionary
 * under the same string key that the button carries as its Tag. InitControls rebuilds everything:
 * registration and formula panels first, then a draw panel for each phase of the event (read from
 * the database in order of its precedent field, skipping phases in state None), plus a ranking
 * panel for phases in state Classe. Clicking a button swaps the highlighted icon on every button
 * and shows the matching panel, launching the draw first if it has not been done. SelectSuivant
 * and UpdatePhase look up keys that InitControls must already have registered.
 */
using AppGestion.IHM.Equipes.Epreuves.Classement;
using AppGestion.IHM.Equipes.Epreuves.Formule;
using AppGestion.IHM.Equipes.Epreuves.Inscription;
using AppGestion.IHM.Equipes.Epreuves.Tirage;
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls;
using Telerik.Windows.Controls.GridView;
using Tools.Struct;
using AppGestion.Controles;
using Tools.Enum;
using Tools.Outils;
using System.Net.NetworkInformation;

namespace AppGestion.IHM.Equipes.Epreuves
{
    public partial class EpreuveControl : UserControl
    {
        /// <summary>
        /// Maps a key such as "Inscription", "Formule", "Tirage_12" or "Classement_12" to its
        /// panel; the same key is the Tag of the button, which is how Button_Click finds the panel
        /// to show.
        /// </summary>
        private IDictionary<string, InterfaceUserControl> _controls = new Dictionary<string, InterfaceUserControl>();
        /// <summary>
        /// Buttons in the order they were added to PanelControls; InitControls clears it together
        /// with _controls and the panel's children, so the three stay in step.
        /// </summary>
        public List<Button> _buttons = new List<Button>();
        private vue_epreuve_equipe _epreuve = null;

        public EpreuveControl(vue_epreuve_equipe epreuve, bool selected)
        {
            InitializeComponent();
            _epreuve = epreuve;
            if (_epreuve == null)
            {
                return;
            }
        }

        /// <summary>
        /// Returns null instead of throwing when the key was never registered, e.g. for a phase
        /// whose buttons were skipped.
        /// </summary>
        public InterfaceUserControl GetControl(string id)
        {
            if (_controls.ContainsKey(id))
                    return _controls[id];
            return null;
        }

        /// <summary>
        /// Matches on the Tag key and enables every button carrying it; does nothing if none
        /// matches.
        /// </summary>
        public void EnableButton(string id)
        {
            foreach (Button b in _buttons)
            {
                if ((b.Tag as string) == id)
                    b.IsEnabled = true;
            }
        }

        /// <summary>
        /// Two stacked images: Ep2 shows type+"1.png" and Ep1 shows type+"2.png", and exactly one
        /// is visible. With secondhidden true, Ep2 is collapsed and Ep1 shows, which is the
        /// selected look that Button_Click later sets by name. E.g. "Formule" with secondhidden
        /// true shows Formule2.png.
        /// </summary>
        private ControlTemplate getTemplateButton(string type, bool secondhidden)
        {
            ControlTemplate template1 = new ControlTemplate();
            template1.TargetType = typeof(Button);
            FrameworkElementFactory viewboxfact = new FrameworkElementFactory(typeof(Viewbox));
            viewboxfact.SetValue(Viewbox.MarginProperty, new Thickness(1));
            // The Viewbox scales the 5-unit-high images up to whatever size the button style
            // gives.
            template1.VisualTree = viewboxfact;

            FrameworkElementFactory gridfact = new FrameworkElementFactory(typeof(Grid));
            viewboxfact.AppendChild(gridfact);

            FrameworkElementFactory pokeImage2 = new FrameworkElementFactory(typeof(Image));
            pokeImage2.Name = "Ep2";
            BitmapImage evilImg2 = new BitmapImage();
            evilImg2.BeginInit();
            evilImg2.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "1.png");
            evilImg2.EndInit();
            if(secondhidden)
                pokeImage2.SetValue(Image.VisibilityProperty, Visibility.Collapsed);
            pokeImage2.SetValue(Image.SourceProperty, evilImg2);
            pokeImage2.SetValue(Image.HeightProperty, 5.0);
            gridfact.AppendChild(pokeImage2);

            FrameworkElementFactory pokeImage = new FrameworkElementFactory(typeof(Image));
            pokeImage.Name = "Ep1";
            BitmapImage evilImg = new BitmapImage();
            evilImg.BeginInit();
            evilImg.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "2.png");
            evilImg.EndInit();
            if (!secondhidden)
                pokeImage.SetValue(Image.VisibilityProperty, Visibility.Collapsed);
            pokeImage.SetValue(Image.SourceProperty, evilImg);
            pokeImage.SetValue(Image.HeightProperty, 5.0);
            gridfact.AppendChild(pokeImage);

            return template1;
        }

        /// <summary>
        /// Reinitialises the phase's draw panel, then, unless the phase state is 5, removes its
        /// ranking button from both the list and the strip; the ranking panel itself stays in
        /// _controls. The first lookup throws KeyNotFoundException if no draw panel was registered
        /// for this phase.
        /// </summary>
        public void UpdatePhase(noyau.model.Phase phase)
        {
            TirageControl tc = _controls["Tirage_" + phase.id.ToString()] as TirageControl;
            tc.InitialisationControl();
            if (phase.etat != 5)
            {
                Button but = _buttons.FirstOrDefault(o => o.Tag.ToString() == ("Classement_" + phase.id.ToString()));
                if (but != null)
                {
                    _buttons.Remove(but);
                    PanelControls.Children.Remove(but);
                }
            }
            return;
        }

        /// <summary>
        /// Clearing first means each call rebuilds from scratch. select must be a key built here,
        /// such as "Tirage_" plus a phase id, or the final lookup throws.
        /// </summary>
        public void InitControls(vue_epreuve_equipe epreuve, string select)
        {
            PanelControls.Children.Clear();
            _controls.Clear();
            _buttons.Clear();
            Button but = new Button();
            // Only the button whose key equals select gets the selected icon.
            but.Template = getTemplateButton("Inscription", select == "Inscription");
            but.Tag = "Inscription";
            but.Style = Resources["ButtonStyle1"] as Style;
            ScaleTransform trans = new ScaleTransform();
            but.RenderTransform = trans;
            but.Click += Button_Click;
            PanelControls.Children.Add(but);
            // The registration panel is handed this control as well as the event.
            InscriptionControl uc = new InscriptionControl(this, epreuve);
            uc.Margin = new Thickness(5, 0, 5, 0);
            uc.InitialisationControl();
            _controls.Add((but.Tag as string), uc);
            _buttons.Add(but);

            Button but1 = new Button();
            but1.Tag = "Formule";
            but1.Style = Resources["ButtonStyle1"] as Style;
            but1.Template = getTemplateButton("Formule", select == "Formule");
            ScaleTransform trans1 = new ScaleTransform();
            but1.RenderTransform = trans1;
            but1.Click += Button_Click;
            but1.IsEnabled = true;
            PanelControls.Children.Add(but1);
            ChoixFormuleControl uc1 = new ChoixFormuleControl(epreuve);
            uc1.Margin = new Thickness(5, 0, 5, 0);
            uc1.InitialisationControl();
            _controls.Add((but1.Tag as string), uc1);
            _buttons.Add(but1);

            IList<Phase> phases = new List<Phase>();
            // Context is opened on the application's connection string and disposed as soon as the
            // phases are copied into a list.
            using (var dbContext = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Sorting by precedent fixes the left-to-right order of the phase buttons.
                phases = dbContext.Phase.Where(o => o.epreuve == epreuve.id).OrderBy(o => o.precedent).ToList();
            }
            if (phases.Count != 0)
            {
                foreach (Phase p in phases)
                {
                    // A phase in state None gets neither a draw nor a ranking button.
                    if (p.etat == (int)TypeStateEnum.None)
                        continue;

                    Button bu = new Button();
                    bu.Tag = "Tirage_" + p.id.ToString();
                    bu.Style = Resources["ButtonStyle1"] as Style;
                    // Pool phases get the "Tirage-poule" icon; every other phase type gets
                    // "Tirage-tableau".
                    bu.Template = getTemplateButton(p.typePhase == (int)TypePhaseEnum.Poule ? "Tirage-poule" : "Tirage-tableau", select == "Tirage_" + p.id.ToString());
                    ScaleTransform trans2 = new ScaleTransform();
                    bu.RenderTransform = trans2;
                    bu.Click += Button_Click;
                    PanelControls.Children.Add(bu);
                    TirageControl uc2 = new TirageControl(p);
                    uc2.Margin = new Thickness(5, 0, 5, 0);
                    // Replaces an existing entry instead of letting Add throw on a repeated key.
                    if (!_controls.ContainsKey(bu.Tag as string))
                    {
                        _controls.Add((bu.Tag as string), uc2);
                    }
                    else
                    {
                        _controls[bu.Tag as string] = uc2;
                    }
                    uc2.InitialisationControl();
                    _buttons.Add(bu);
                    // Only phases in state Classe get a ranking button and panel, placed right
                    // after their draw button.
                    if (p.etat != (int)TypeStateEnum.Classe)
                        continue;
                    Button but2 = new Button();
                    but2.Tag = "Classement_" + p.id.ToString();
                    but2.Style = Resources["ButtonStyle1"] as Style;
                    but2.Template = getTemplateButton(p.typePhase == (int)TypePhaseEnum.Poule ? "Classement-poule" : "Classement-tableau", select == "Classement_" + p.id.ToString());
                    ScaleTransform trans3 = new ScaleTransform();
                    but2.RenderTransform = trans3;
                    but2.Click += Button_Click;
                    PanelControls.Children.Add(but2);
                    ClassementControl uc4 = new ClassementControl(p);
                    uc4.Margin = new Thickness(5, 0, 5, 0);
                    uc4.InitialisationControl();
                    if (!_controls.ContainsKey(but2.Tag as string))
                    {
                        _controls.Add((but2.Tag as string), uc4);
                    }
                    else
                    {
                        _controls[but2.Tag as string] = uc4;
                    }
                    _buttons.Add(but2);
                }
            }
            // Shows the selected panel; throws KeyNotFoundException if select was not built above.
            TransitionPanel.Content = (_controls[select]);
        }

        /// <summary>
        /// Rebuilds the strip for the phase's event with either the draw or the ranking panel of
        /// that phase selected. The event is found in DialogControleur.DC by phase.epreuve; a null
        /// phase or an unknown event returns silently.
        /// </summary>
        public void SelectSuivant(Phase phase, bool select_classement, JudoEntities DC)
        {
            if (phase == null)
            {
                return;
            }

            vue_epreuve_equipe epreuve = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == phase.epreuve);
            if (epreuve == null)
            {
                return;
            }

            if (!select_classement)
            {
                InitControls(epreuve, "Tirage_" + phase.id.ToString());
                TirageControl tc = _controls["Tirage_" + phase.id.ToString()] as TirageControl;
                // The draw runs only if it has not been done, and the panel is reinitialised
                // afterwards so it reflects the draw.
                if (tc.TirageEffectue() == false)
                {
                    tc.LanceTirage();
                }
                _controls["Tirage_" + phase.id.ToString()].InitialisationControl();
            }
            else
            {
                InitControls(epreuve, "Classement_" + phase.id.ToString());
                _controls["Classement_" + phase.id.ToString()].InitialisationControl();
            }
        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// On the clicked button Ep1 becomes visible and Ep2 collapsed, and the reverse on all
        /// others, reproducing getTemplateButton's selected look.
        /// </summary>
        void Button_Click(object sender, EventArgs e)
        {
            foreach (Button b in _buttons)
            {
                Image i = (b.Template.FindName("Ep1", b) as Image);
                i.Visibility = (b.Tag as string) == ((sender as Button).Tag as string) ? Visibility.Visible : Visibility.Collapsed;
                Image i1 = (b.Template.FindName("Ep2", b) as Image);
                i1.Visibility = (b.Tag as string) == ((sender as Button).Tag as string) ? Visibility.Collapsed : Visibility.Visible;
            }

            // Opening a draw panel triggers its draw when none has been done yet.
            if (_controls[(sender as Button).Tag as string] is TirageControl)
            {
                TirageControl tc = _controls[(sender as Button).Tag as string] as TirageControl;
                if (tc.TirageEffectue() == false)
                {
                    tc.LanceTirage();
                }
            }
            TransitionPanel.Content = (_controls[(sender as Button).Tag as string]);
        }
    }
}
