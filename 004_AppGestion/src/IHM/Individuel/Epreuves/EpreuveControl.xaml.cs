/*
 * Builds the page strip for one event: a button for Inscription, one for Formule, one draw page
 * per phase that is not waiting, and one ranking page per finished phase. Each button is paired
 * with a page control stored under the button's Tag string. InitControls rebuilds the buttons and
 * pages from the database and shows the page keyed by its select argument. Button_Click swaps the
 * button icons and shows the matching page, and SelectSuivant rebuilds the strip and jumps to a
 * phase's draw or ranking page. _controls and _buttons share the same Tag keys, so InitControls
 * must run before any method looks a key up.
 */
using AppGestion.Controles;

using AppGestion.IHM.Tools;

using AppGestion.noyau;
using AppGestion.noyau.model;

using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using Telerik.Windows.Controls;

namespace AppGestion.IHM.Individuel.Epreuves
{
    /// <summary>
    /// Logique d'interaction pour EpreuveControl.xaml
    /// </summary>
    public partial class EpreuveControl : UserControl
    {
        /// <summary>
        /// Returns null for an unknown key instead of throwing, unlike the direct indexer lookups
        /// used elsewhere in the class.
        /// </summary>
        public InterfaceUserControl GetControl(string id)
        {
            if (_controls.ContainsKey(id))
            {
                return _controls[id];
            }
            return null;
        }
        /// <summary>
        /// Enables every button whose Tag equals id. With no match it does nothing, and it never
        /// disables a button.
        /// </summary>
        public void EnableButton(string id)
        {
            foreach (Button bt in _buttons)
            {
                if (bt.Tag as string == id)
                {
                    bt.IsEnabled = true;
                }
              
            }
        }
        /// <summary>
        /// Keys are "Inscription", "Formule", "Tirage_&lt;phase id&gt;" and "Classement_&lt;phase
        /// id&gt;", the same strings set as button Tags.
        /// </summary>
        IDictionary<string, InterfaceUserControl> _controls = new Dictionary<string, InterfaceUserControl>();
        /// <summary>
        /// Kept in the same order as PanelControls; Button_Click walks this list to set each
        /// button's icon.
        /// </summary>
        public List<Button> _buttons = new List<Button>();
        vue_epreuve _epreuve = null;
        /// <summary>
        /// Only stores the event; the buttons and pages are built later by InitControls.
        /// </summary>
        public EpreuveControl(vue_epreuve epreuve, bool selected)
            : base()
        {
            this.InitializeComponent();
            _epreuve = epreuve;
        }

        /// <summary>
        /// Builds a Viewbox holding a Grid with two stacked images, "&lt;type&gt;1.png" named Ep2
        /// and "&lt;type&gt;2.png" named Ep1, so that exactly one of them is visible. For example,
        /// type "Formule" with secondhidden true shows Formule2.png, the selected look, and
        /// collapses Formule1.png.
        /// </summary>
        private ControlTemplate getTemplateButton(string type, bool secondhidden)
        {
            ControlTemplate template = new ControlTemplate();
            template.TargetType = typeof(Button);

            FrameworkElementFactory factory = new FrameworkElementFactory(typeof(Viewbox));
            factory.SetValue(Viewbox.MarginProperty, new Thickness(1));
            template.VisualTree = factory;

            FrameworkElementFactory grid = new FrameworkElementFactory(typeof(Grid));
            factory.AppendChild(grid);

            FrameworkElementFactory image1 = new FrameworkElementFactory(typeof(Image));
            image1.Name = "Ep2";

            BitmapImage bi1 = new BitmapImage();
            bi1.BeginInit();
            bi1.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "1.png");
            bi1.EndInit();

            if (secondhidden)
            {
                image1.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);
            }
            image1.SetValue(Image.SourceProperty, bi1);
            // The Viewbox scales the grid to the button, so this fixed height acts only as a base
            // size.
            image1.SetValue(FrameworkElement.HeightProperty, (double)(5));
            grid.AppendChild(image1);


            FrameworkElementFactory image2 = new FrameworkElementFactory(typeof(Image));
            image2.Name = "Ep1";

            BitmapImage bi2 = new BitmapImage();
            bi2.BeginInit();
            bi2.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "2.png");
            bi2.EndInit();
            if (!secondhidden)
            {
                image2.SetValue(UIElement.VisibilityProperty, Visibility.Collapsed);

            }
            image2.SetValue(Image.SourceProperty, bi2);
            image2.SetValue(FrameworkElement.HeightProperty, (double)(5));
            grid.AppendChild(image2);

            return template;
        }
        public void UpdatePhase(Phase phase)
        {
            // The indexer throws if InitControls created no draw page for this phase, for example
            // a waiting phase. The cast gives null for a non-draw page.
            Tirage.TirageControl control = _controls["Tirage_" + phase.id.ToString()] as Tirage.TirageControl;
            control.InitialisationControl();
            // A phase that is no longer finished loses its ranking button from the list and the
            // panel; its entry in _controls is left in place.
            if (phase.etat != (int)eEtat.Termine)
            {
                Button exist = _buttons.FirstOrDefault(o => o.Tag.ToString() == "Classement_" + phase.id.ToString());
                if (exist != null)
                {
                    _buttons.Remove(exist);
                    PanelControls.Children.Remove(exist);
                }
            }
        }

        public void InitControls(vue_epreuve epreuve, string select)
        {
            // Clearing the panel, dictionary and list lets repeated calls start from an empty
            // strip, so Add below does not throw on keys from an earlier call.
            PanelControls.Children.Clear();
            _controls.Clear();
            _buttons.Clear();
            Button bt = new Button();
            // A button is drawn selected only when select equals its Tag.
            bt.Template = getTemplateButton("Inscription", select == "Inscription");
            bt.Tag = "Inscription";
            bt.Style = (Style)Resources["ButtonStyle1"];
            bt.RenderTransform = new ScaleTransform(1, 1);
            bt.Click += new RoutedEventHandler(Button_Click);
            PanelControls.Children.Add(bt);
            // Unlike the other pages, the Inscription page receives this container as well as the
            // event.
            Epreuves.Inscription.InscriptionControl control = new Epreuves.Inscription.InscriptionControl(this, epreuve);
            control.Margin = new Thickness(5, 0, 5, 0);
            control.InitialisationControl();
            _controls.Add(bt.Tag as string, control);
            _buttons.Add(bt);

            Button bt1 = new Button();
            bt1.Tag = "Formule";
            bt1.Style = (Style)Resources["ButtonStyle1"];
            bt1.Template = getTemplateButton("Formule", select == "Formule");
            bt1.RenderTransform = new ScaleTransform(1, 1);
            bt1.Click += new RoutedEventHandler(Button_Click);
            bt1.IsEnabled = true;
            PanelControls.Children.Add(bt1);
            Formule.ChoixFormuleControl control1 = new Formule.ChoixFormuleControl(epreuve);
            control1.Margin = new Thickness(5, 0, 5, 0);
            control1.InitialisationControl();
            _controls.Add(bt1.Tag as string, control1);
            _buttons.Add(bt1);

            IList<Phase> phases = new List<Phase>();
            // Short-lived context on the shared connection string. Phases are read in order of
            // their precedent column, which sets the button order.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                phases = DC.Phase.Where(o => o.epreuve == epreuve.id).OrderBy(o => o.precedent).ToList();
            }

            foreach (var ph in phases)
            {
                // Waiting phases get neither a button nor a page, so their keys never exist.
                if (ph.etat == (int)eEtat.Attente)
                {
                    continue;
                }
                Button bt2 = new Button();
                bt2.Tag = "Tirage_" + ph.id.ToString();
                bt2.Style = (Style)Resources["ButtonStyle1"];
                // typePhase 1 picks the pool icons and any other value picks the table icons.
                // Phase id 12 gives the tag and key "Tirage_12".
                bt2.Template = getTemplateButton(ph.typePhase == 1 ? "Tirage-poule" : "Tirage-tableau", select == "Tirage_" + ph.id.ToString());
                bt2.RenderTransform = new ScaleTransform(1, 1);
                bt2.Click += new RoutedEventHandler(Button_Click);
                PanelControls.Children.Add(bt2);
                Tirage.TirageControl control2 = new Tirage.TirageControl(ph);
                control2.Margin = new Thickness(5, 0, 5, 0);
                // Overwrites an existing key instead of letting Dictionary.Add throw on a
                // duplicate.
                if (!_controls.ContainsKey(bt2.Tag as string))
                {
                    _controls.Add(bt2.Tag as string, control2);
                }
                else
                {
                    _controls[bt2.Tag as string] = control2;
                }
                control2.InitialisationControl();
                _buttons.Add(bt2);

                // Only finished phases go on to get a ranking button and page.
                if (ph.etat != (int)eEtat.Termine)
                {
                    continue;
                }

                Button bt3 = new Button();
                bt3.Tag = "Classement_" + ph.id.ToString();
                bt3.Style = (Style)Resources["ButtonStyle1"];
                bt3.Template = getTemplateButton(ph.typePhase == 1 ? "Classement-poule" : "Classement-tableau", select == "Classement_" + ph.id.ToString());
                bt3.RenderTransform = new ScaleTransform(1, 1);
                bt3.Click += new RoutedEventHandler(Button_Click);
                PanelControls.Children.Add(bt3);
                Classement.ClassementControl control3 = new Classement.ClassementControl(ph);
                control3.Margin = new Thickness(5, 0, 5, 0);
                control3.InitialisationControl();

                if (!_controls.ContainsKey(bt3.Tag as string))
                {
                    _controls.Add(bt3.Tag as string, control3);
                }
                else
                {
                    _controls[bt3.Tag as string] = control3;
                }
                _buttons.Add(bt3);

            }

            // Throws KeyNotFoundException if select names no built page, such as the draw of a
            // waiting phase.
            TransitionPanel.Content = _controls[select];

        }
        /// <summary>
        /// Rebuilds the strip for the phase's event and selects its draw page, or its ranking page
        /// when select_classement is true. It returns quietly when the phase is null or its event
        /// is not in DialogControleur.DC.vepreuves.
        /// </summary>
        public void SelectSuivant(Phase phase, bool select_classement, JudoEntities DC)
        {
            if (phase == null)
            {
                return;
            }
            var epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == phase.epreuve);
            if (epreuve == null) {
                return; 
            }
            if (select_classement == false)
            {
                InitControls(epreuve, "Tirage_" + phase.id.ToString());
                Tirage.TirageControl control1 = _controls["Tirage_" + phase.id.ToString()] as Tirage.TirageControl;
                // Runs the draw only if it has not been done, then reinitialises the page so it
                // shows the result.
                if (!control1.TirageEffectue())
                {
                    control1.LanceTirage();
                }
                _controls["Tirage_" + phase.id.ToString()].InitialisationControl();

            }
            else
            {
                InitControls(epreuve, "Classement_" + phase.id.ToString());
                // Throws if the phase is not finished, because InitControls then builds no ranking
                // page for it.
                _controls["Classement_" + phase.id.ToString()].InitialisationControl();
            }


        }

        protected override void OnInitialized(EventArgs e)
        {
            base.OnInitialized(e);
        }

        /// <summary>
        /// The clicked button's Tag is used both to pick which buttons look selected and to find
        /// the page to show.
        /// </summary>
        private void Button_Click(object sender, EventArgs e)
        {
            foreach (Button b in _buttons)
            {
                // FindName needs the template already applied to b; otherwise the lookup gives
                // null and setting Visibility throws.
                Image image1 = (b.Template.FindName("Ep1", b)) as Image;
                // Ep1 is shown only on the clicked button and Ep2 on every other button, the
                // reverse of the unselected look built by getTemplateButton.
                image1.Visibility = b.Tag as string == (sender as Button).Tag as string ? Visibility.Visible : Visibility.Collapsed;
                Image image2 = (b.Template.FindName("Ep2", b)) as Image;
                image2.Visibility = b.Tag as string == (sender as Button).Tag as string ? Visibility.Collapsed : Visibility.Visible;

            }

            // Draws are launched lazily, the first time their page is opened with no draw done
            // yet.
            if (_controls[(sender as Button).Tag as string] is Tirage.TirageControl)
            {
                Tirage.TirageControl control1 = _controls[(sender as Button).Tag as string] as Tirage.TirageControl;
                if (!control1.TirageEffectue())
                {
                    control1.LanceTirage();
                }            
            }
            InterfaceUserControl page = _controls[(sender as Button).Tag as string];

            TransitionPanel.Content = page;


        }


    }
}
