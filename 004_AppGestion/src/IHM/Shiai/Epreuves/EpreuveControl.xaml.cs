/*
 * Hosts the tool buttons for one event, with a button for registration and one for the draw, and
 * shows the control linked to the clicked button in TransitionPanel. InitControls rebuilds the
 * panel, the button list and the control dictionary together, keyed by each button's Tag string,
 * so GetControl, EnableButton, UpdatePhase and Button_Click all look things up by those same tags.
 * Each button's template holds two stacked images, and only one is visible at a time to mark the
 * selected button. Clicking the draw button runs a draw first if none has been done yet.
 */
using AppGestion.IHM.Tools;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace AppGestion.IHM.Shiai.Epreuves {
    /// <summary>
    /// Logique d'interaction pour EpreuveControl.xaml
    /// </summary>
    public partial class EpreuveControl : UserControl {
        /// <summary>
        /// Retourne le controle associé au bouton avec son id
        /// </summary>
        /// <param name="id"></param>
        /// <returns></returns>
        public InterfaceUserControl GetControl(string id) {
            // Returns null for an unknown tag, and for every tag when the constructor got a null
            // event, because InitControls never ran.
            if (this._controls.ContainsKey(id)) {
                return this._controls[id];
            }
            return null;
        }

        /// <summary>
        /// Affecte l'attribut enable à true pour le bouton correspondant au controle choisi
        /// </summary>
        /// <param name="id"></param>
        public void EnableButton(string id) {
            // Enables every button whose Tag equals the id, so buttons sharing a tag are all
            // enabled.
            foreach (Button button in _buttons) {
                if ((button.Tag as string) == id) {
                    button.IsEnabled = true;
                }
            }
        }

        /// <summary>
        /// Dictionnaire relatif aux différents controles
        /// </summary>
        private IDictionary<string, InterfaceUserControl> _controls = new Dictionary<string, InterfaceUserControl>();

        /// <summary>
        /// Liste des boutons des controles
        /// </summary>
        public List<Button> _buttons = new List<Button>();

        /// <summary>
        /// Epreuve associés au controle
        /// </summary>
        private vue_epreuve _epreuve = null;

        public EpreuveControl(vue_epreuve epreuve, bool selected) {

            InitializeComponent();
            _epreuve = epreuve;
            // With a null event the panel stays empty and no control is registered, so later
            // lookups by tag find nothing.
            if (_epreuve == null) return;

            // The registration view is shown first, and its button is drawn in the selected state.
            InitControls(epreuve, "Inscription");
        }

        /// <summary>
        /// Retourne le templat du bouton en fonction du paramètre type (Inscription ou Tirage-poule)
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        private ControlTemplate getTemplateButton(string type, bool secondhidden) {
            // Builds the template in code, as a Viewbox holding a Grid with two images, so
            // Button_Click can later find the images by name inside each button's applied
            // template.
            ControlTemplate control = new ControlTemplate();
            control.TargetType = typeof(Button);
            FrameworkElementFactory factoryViewBox = new FrameworkElementFactory(typeof(Viewbox));
            factoryViewBox.SetValue(FrameworkElement.MarginProperty, new Thickness(1));
            control.VisualTree = factoryViewBox;
            FrameworkElementFactory factoryGrid = new FrameworkElementFactory(typeof(Grid));
            factoryViewBox.AppendChild(factoryGrid);

            FrameworkElementFactory factoryImgEp1 = new FrameworkElementFactory(typeof(Image));
            // The image named "Ep2" shows the "1.png" icon and "Ep1" shows the "2.png" icon. A
            // selected button shows Ep1 and hides Ep2, both here and in Button_Click.
            factoryImgEp1.Name = "Ep2";
            System.Windows.Media.Imaging.BitmapImage srcImg = new System.Windows.Media.Imaging.BitmapImage();
            srcImg.BeginInit();
            srcImg.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "1.png");
            srcImg.EndInit();
            // When secondhidden is true (the button is the selected one), this image is collapsed
            // and Ep1 stays visible. Otherwise the reverse applies.
            if (secondhidden) {
                factoryImgEp1.SetValue(Image.VisibilityProperty, Visibility.Collapsed);
            }
            factoryImgEp1.SetValue(Image.SourceProperty, srcImg);
            factoryImgEp1.SetValue(Image.HeightProperty, 5.0d);
            factoryGrid.AppendChild(factoryImgEp1);

            FrameworkElementFactory factoryImgEp2 = new FrameworkElementFactory(typeof(Image));
            factoryImgEp2.Name = "Ep1";
            System.Windows.Media.Imaging.BitmapImage srcImg2 = new System.Windows.Media.Imaging.BitmapImage();
            srcImg2.BeginInit();
            srcImg2.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/accueil/" + type + "2.png");
            srcImg2.EndInit();
            if (!secondhidden) {
                factoryImgEp2.SetValue(Image.VisibilityProperty, Visibility.Collapsed);
            }
            factoryImgEp2.SetValue(Image.SourceProperty, srcImg2);
            factoryImgEp2.SetValue(Image.HeightProperty, 5.0d);
            factoryGrid.AppendChild(factoryImgEp2);

            return control;
        }
        /// <summary>
        /// Met à jour le controle correspondant à la Phase
        /// </summary>
        /// <param name="phase"></param>
        public void UpdatePhase(Phase phase) {
            // Needs the "Tirage_Shiai" entry that InitControls adds. If it is missing, the indexer
            // throws KeyNotFoundException.
            Tirage.TirageControl tirage = this._controls["Tirage_Shiai"] as Tirage.TirageControl;
            tirage.InitialisationControl();
            // Unless the phase state is 5, any button tagged "Classement_" plus the phase id (for
            // example "Classement_3" for phase 3) is removed from both the list and the panel,
            // keeping the two in step.
            if (phase.etat != 5) {
                Button exist = this._buttons.FirstOrDefault(o => o.Tag.ToString() == "Classement_" + phase.id.ToString());
                if (exist != null) {
                    this._buttons.Remove(exist);
                    this.PanelControls.Children.Remove(exist);
                }
            }
        }

        /// <summary>
        /// Initialise les controles
        /// </summary>
        /// <param name="epreuve"></param>
        /// <param name="select"></param>
        public void InitControls(vue_epreuve epreuve, string select) {
            // All three collections are cleared together so that the panel, _buttons and _controls
            // keep matching entries.
            PanelControls.Children.Clear();
            _controls.Clear();
            _buttons.Clear();

            //inscription
            Button button = new Button();
            // The registration button is drawn as selected only when select is "Inscription".
            button.Template = getTemplateButton("Inscription", (select == "Inscription"));
            button.Tag = "Inscription";
            button.Style = this.Resources["ButtonStyle1"] as Style;
            button.RenderTransform = new ScaleTransform(1, 1);
            button.Click += Button_Click;
            this.PanelControls.Children.Add(button);
            // The registration control receives this control as a parent, which lets it call back,
            // for example into EnableButton.
            Inscription.InscriptionControl inscriptionControl = new Inscription.InscriptionControl(this, epreuve) { Margin = new Thickness(5, 0, 5, 0) };
            inscriptionControl.InitialisationControl();
            _controls.Add(button.Tag as string, inscriptionControl);
            _buttons.Add(button);

            //tirage
            Button button_tir = new Button();
            button_tir.Tag = "Tirage_Shiai";
            button_tir.Style = this.Resources["ButtonStyle1"] as Style;
            button_tir.Template = getTemplateButton("Tirage-poule", (select == "Tirage_Shiai"));
            button_tir.RenderTransform = new ScaleTransform(1, 1);
            button_tir.Click += Button_Click;
            this.PanelControls.Children.Add(button_tir);
            Tirage.TirageControl tirageControl = new Tirage.TirageControl(epreuve) { Margin = new Thickness(5, 0, 5, 0) };
            tirageControl.InitialisationControl();
            // Keys must be unique in the dictionary, so the draw control is added when absent and
            // replaces the entry otherwise.
            if (!_controls.ContainsKey(button_tir.Tag as string)) {
                _controls.Add(button_tir.Tag as string, tirageControl);
            }
            else {
                _controls[button_tir.Tag as string] = tirageControl;
            }
            _buttons.Add(button_tir);

            // select must be one of the two tags just registered. Any other value makes the
            // indexer throw.
            TransitionPanel.Content = _controls[select];
        }

        protected override void OnInitialized(EventArgs e) {
            base.OnInitialized(e);
        }

        /// <summary>
        /// Marks the clicked button as selected (Ep1 visible, Ep2 collapsed) and every other button
        /// as not selected. It then shows the matching control.
        /// </summary>
        private void Button_Click(object sender, EventArgs e) {
            foreach (Button button in _buttons) {
                (button.Template.FindName("Ep1", button) as Image).Visibility = (button.Tag as string) == ((sender as Button).Tag as string) ? Visibility.Visible : Visibility.Collapsed;

                (button.Template.FindName("Ep2", button) as Image).Visibility = (button.Tag as string) == ((sender as Button).Tag as string) ? Visibility.Collapsed : Visibility.Visible;
            }
            if (_controls[(sender as Button).Tag as string] is Tirage.TirageControl) {
                Tirage.TirageControl tir = _controls[(sender as Button).Tag as string] as Tirage.TirageControl;
                // The first time the draw tab is opened without a draw, the draw is launched and
                // the control is reinitialised so that the displayed content reflects the new
                // draw.
                if (!tir.TirageEffectue()) {
                    tir.LanceTirage();
                    _controls[(sender as Button).Tag as string].InitialisationControl();
                }
            }
            TransitionPanel.Content = _controls[(sender as Button).Tag as string];
        }
    }
}
