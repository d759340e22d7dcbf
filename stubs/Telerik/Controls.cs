// Stand-in for Telerik UI for WPF (not served by any registry): buttons, lists, boxes, tabs, menus, busy indicator, transitions, themes
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Telerik.Windows.Controls.Animation;
using Telerik.Windows.DragDrop;
using Telerik.Windows.DragDrop.Behaviors;

namespace Telerik.Windows
{
    public class RadRoutedEventArgs : RoutedEventArgs
    {
        public RadRoutedEventArgs(RoutedEvent routedEvent, object source) : base(routedEvent, source)
        {
        }
    }
}

namespace Telerik.Windows.Controls
{
    public class RadButton : Button
    {
    }

    public class Label : System.Windows.Controls.Label
    {
    }

    /// <summary>Liste déroulante qui affiche EmptyText en gris tant que rien n'est choisi.</summary>
    public class RadComboBox : ComboBox
    {
        public static readonly DependencyProperty EmptyTextProperty = DependencyProperty.Register("EmptyText", typeof(string), typeof(RadComboBox),
            new PropertyMetadata(null, (d, e) => ((RadComboBox)d)._texteVide?.InvalidateVisual()));

        private TexteVide _texteVide;

        public RadComboBox()
        {
            Loaded += (s, e) =>
            {
                AdornerLayer couche = AdornerLayer.GetAdornerLayer(this);
                if (couche != null && (_texteVide == null || VisualTreeHelper.GetParent(_texteVide) == null))
                {
                    couche.Add(_texteVide = new TexteVide(this));
                }
            };
        }

        public string EmptyText
        {
            get { return (string)GetValue(EmptyTextProperty); }
            set { SetValue(EmptyTextProperty, value); }
        }

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            _texteVide?.InvalidateVisual();
        }

        private class TexteVide : Adorner
        {
            public TexteVide(RadComboBox boite) : base(boite)
            {
                IsHitTestVisible = false;
            }

            protected override void OnRender(DrawingContext dc)
            {
                RadComboBox boite = (RadComboBox)AdornedElement;
                if (boite.SelectedItem == null && string.IsNullOrEmpty(boite.Text) && !string.IsNullOrEmpty(boite.EmptyText))
                {
                    FormattedText texte = new FormattedText(boite.EmptyText, CultureInfo.CurrentCulture, FlowDirection.LeftToRight,
                        new Typeface(boite.FontFamily, FontStyles.Italic, boite.FontWeight, boite.FontStretch), boite.FontSize, Brushes.Gray,
                        VisualTreeHelper.GetDpi(this).PixelsPerDip);
                    dc.DrawText(texte, new Point(boite.Padding.Left + 2, (boite.ActualHeight - texte.Height) / 2));
                }
            }
        }
    }

    public class RadComboBoxItem : ComboBoxItem
    {
    }

    /// <summary>
    /// Saisie avec complétion sur les éléments : SearchText est le texte tapé, TextSearchPath la
    /// propriété comparée.
    /// </summary>
    public class RadAutoCompleteBox : ComboBox
    {
        /// <summary>
        /// In this stub the SelectionMode property is stored but never read, so the box always
        /// holds a single selection. Telerik's RadAutoCompleteBox can also select several items.
        /// </summary>
        public RadAutoCompleteBox()
        {
            IsEditable = true;
            IsTextSearchEnabled = true;
        }

        /// <summary>Une seule sélection à la fois, comme la liste déroulante qui fait le travail.</summary>
        public SelectionMode SelectionMode { get; set; }

        public string TextSearchPath
        {
            get { return TextSearch.GetTextPath(this); }
            set { TextSearch.SetTextPath(this, value); }
        }

        public string SearchText
        {
            get { return Text; }
            set { Text = value; }
        }
    }

    /// <summary>Liste ; DragDropBehavior la rend source et cible de glisser-déposer.</summary>
    public class RadListBox : ListBox
    {
        /// <summary>
        /// In this stub DragVisualProvider is only stored and never used while dragging. Telerik
        /// draws a screenshot of the dragged item with it.
        /// </summary>
        public ScreenshotDragVisualProvider DragVisualProvider { get; set; }

        public ListBoxDragDropBehavior DragDropBehavior
        {
            get { return DragDropManager.GetBehavior(this); }
            set { DragDropManager.SetBehavior(this, value); }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadListBoxItem();
        }
    }

    public class RadListBoxItem : ListBoxItem
    {
    }

    /// <summary>
    /// Zone de saisie numérique : flèches haut/bas et molette changent Value d'une unité ; la
    /// valeur reste entre Minimum et Maximum et s'affiche avec NumberDecimalDigits décimales (0 si
    /// IsInteger).
    /// </summary>
    public class RadNumericUpDown : TextBox
    {
        /// <summary>
        /// In this stub the control is a bare TextBox with no spin buttons; only the arrow keys and
        /// the wheel change the value. Telerik's RadNumericUpDown shows up and down buttons.
        /// </summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register("Value", typeof(double?), typeof(RadNumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, (d, e) => ((RadNumericUpDown)d).ValeurChangee(e), Borner));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register("Minimum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(double.MinValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register("Maximum", typeof(double), typeof(RadNumericUpDown),
            new PropertyMetadata(double.MaxValue, (d, e) => d.CoerceValue(ValueProperty)));

        public static readonly DependencyProperty IsIntegerProperty = DependencyProperty.Register("IsInteger", typeof(bool), typeof(RadNumericUpDown),
            new PropertyMetadata(false, (d, e) => ((RadNumericUpDown)d).Afficher()));

        public static readonly DependencyProperty NumberDecimalDigitsProperty = DependencyProperty.Register("NumberDecimalDigits", typeof(int), typeof(RadNumericUpDown),
            new PropertyMetadata(2, (d, e) => ((RadNumericUpDown)d).Afficher()));

        public double? Value
        {
            get { return (double?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public double Minimum
        {
            get { return (double)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public double Maximum
        {
            get { return (double)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public bool IsInteger
        {
            get { return (bool)GetValue(IsIntegerProperty); }
            set { SetValue(IsIntegerProperty, value); }
        }

        public int NumberDecimalDigits
        {
            get { return (int)GetValue(NumberDecimalDigitsProperty); }
            set { SetValue(NumberDecimalDigitsProperty, value); }
        }

        public event EventHandler<RadRangeBaseValueChangedEventArgs> ValueChanged;

        private int Decimales => IsInteger ? 0 : NumberDecimalDigits;

        private static object Borner(DependencyObject d, object valeur)
        {
            RadNumericUpDown boite = (RadNumericUpDown)d;
            if (valeur == null)
            {
                return null;
            }
            double v = Math.Round((double)valeur, boite.Decimales);
            return Math.Min(boite.Maximum, Math.Max(boite.Minimum, v));
        }

        private void ValeurChangee(DependencyPropertyChangedEventArgs e)
        {
            Afficher();
            ValueChanged?.Invoke(this, new RadRangeBaseValueChangedEventArgs((double?)e.NewValue));
        }

        private void Afficher()
        {
            Text = Value?.ToString("F" + Decimales, CultureInfo.CurrentCulture) ?? "";
        }

        /// <summary>Le texte tapé devient la valeur ; un texte illisible est remplacé par la valeur.</summary>
        private void Lire()
        {
            if (string.IsNullOrWhiteSpace(Text))
            {
                Value = null;
            }
            else if (double.TryParse(Text, NumberStyles.Number, CultureInfo.CurrentCulture, out double v))
            {
                Value = v;
            }
            Afficher();
        }

        private void Ajouter(double pas)
        {
            Lire();
            Value = (Value ?? Math.Max(0, Minimum)) + pas;
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Lire();
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Ajouter(e.Key == Key.Up ? 1 : -1);
                e.Handled = true;
            }
            else if (e.Key == Key.Enter)
            {
                Lire();
            }
        }

        protected override void OnMouseWheel(MouseWheelEventArgs e)
        {
            base.OnMouseWheel(e);
            if (IsKeyboardFocusWithin)
            {
                Ajouter(Math.Sign(e.Delta));
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// In this stub these arguments carry only NewValue. Telerik's
    /// RadRangeBaseValueChangedEventArgs also gives OldValue.
    /// </summary>
    public class RadRangeBaseValueChangedEventArgs : EventArgs
    {
        public RadRangeBaseValueChangedEventArgs(double? newValue)
        {
            NewValue = newValue;
        }

        public double? NewValue { get; }
    }

    public class RadSlider : Slider
    {
    }

    /// <summary>Heure tapée sous la forme hh:mm.</summary>
    public class RadTimePicker : TextBox
    {
        /// <summary>
        /// In this stub the picker is a plain TextBox with no clock drop-down, unlike Telerik's.
        /// Text that TimeSpan cannot parse gives null.
        /// </summary>
        public TimeSpan? SelectedTime
        {
            get { return TimeSpan.TryParse(Text, CultureInfo.CurrentCulture, out TimeSpan heure) ? heure : null; }
            set { Text = value?.ToString(@"hh\:mm") ?? ""; }
        }
    }

    public delegate void RadSelectionChangedEventHandler(object sender, RadSelectionChangedEventArgs e);

    public class RadSelectionChangedEventArgs : SelectionChangedEventArgs
    {
        public RadSelectionChangedEventArgs(RoutedEvent id, System.Collections.IList removedItems, System.Collections.IList addedItems) : base(id, removedItems, addedItems)
        {
        }
    }

    /// <summary>Onglets ; SelectionChanged ne signale que le changement d'onglet.</summary>
    public class RadTabControl : TabControl
    {
        public new event RadSelectionChangedEventHandler SelectionChanged;

        protected override void OnSelectionChanged(SelectionChangedEventArgs e)
        {
            base.OnSelectionChanged(e);
            SelectionChanged?.Invoke(this, new RadSelectionChangedEventArgs(e.RoutedEvent, e.RemovedItems, e.AddedItems));
        }
    }

    public class RadTabItem : TabItem
    {
    }

    public class RadPanelBar : TreeView
    {
    }

    public class RadPanelBarItem : TreeViewItem
    {
        /// <summary>Déplie l'élément et tous ses sous-éléments.</summary>
        public void ExpandAll()
        {
            IsExpanded = true;
            foreach (object element in Items)
            {
                (element as RadPanelBarItem)?.ExpandAll();
            }
        }
    }

    /// <summary>
    /// Menu contextuel posé par la propriété attachée ContextMenu ; ItemClick signale le clic d'un
    /// de ses éléments et GetClickedElement rend l'élément (ou son parent du type voulu) sous le
    /// clic droit qui l'a ouvert.
    /// </summary>
    public class RadContextMenu : ContextMenu
    {
        public static readonly DependencyProperty ContextMenuProperty = DependencyProperty.RegisterAttached("ContextMenu", typeof(RadContextMenu), typeof(RadContextMenu),
            new PropertyMetadata(null, (d, e) =>
            {
                FrameworkElement element = (FrameworkElement)d;
                element.ContextMenu = (RadContextMenu)e.NewValue;
                element.ContextMenuOpening -= Ouverture;
                element.ContextMenuOpening += Ouverture;
            }));

        public static readonly RoutedEvent ItemClickEvent = EventManager.RegisterRoutedEvent("ItemClick", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadContextMenu));

        private DependencyObject _clique;

        public static RadContextMenu GetContextMenu(DependencyObject element)
        {
            return (RadContextMenu)element.GetValue(ContextMenuProperty);
        }

        public static void SetContextMenu(DependencyObject element, RadContextMenu value)
        {
            element.SetValue(ContextMenuProperty, value);
        }

        public event EventHandler<RadRoutedEventArgs> ItemClick
        {
            add { AddHandler(ItemClickEvent, value); }
            remove { RemoveHandler(ItemClickEvent, value); }
        }

        public T GetClickedElement<T>() where T : DependencyObject
        {
            return _clique as T ?? _clique?.ParentOfType<T>();
        }

        private static void Ouverture(object sender, ContextMenuEventArgs e)
        {
            if (GetContextMenu((DependencyObject)sender) is RadContextMenu menu)
            {
                menu._clique = e.OriginalSource as DependencyObject;
            }
        }

        protected override DependencyObject GetContainerForItemOverride()
        {
            return new RadMenuItem();
        }

        protected override void OnOpened(RoutedEventArgs e)
        {
            base.OnOpened(e);
            (AnimationManager.GetAnimationSelector(this))?.Begin(this);
        }
    }

    /// <summary>Élément de menu dont Click porte un RadRoutedEventArgs ; il signale aussi ItemClick à son menu.</summary>
    public class RadMenuItem : MenuItem
    {
        public static readonly new RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent("Click", RoutingStrategy.Bubble, typeof(EventHandler<RadRoutedEventArgs>), typeof(RadMenuItem));

        public new event EventHandler<RadRoutedEventArgs> Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            RaiseEvent(new RadRoutedEventArgs(ClickEvent, this));
            RaiseEvent(new RadRoutedEventArgs(RadContextMenu.ItemClickEvent, this));
        }
    }

    /// <summary>Contenu recouvert, tant que IsBusy, d'un voile qui montre BusyContent et l'avancement.</summary>
    public class RadBusyIndicator : ContentControl
    {
        public static readonly DependencyProperty IsBusyProperty = DependencyProperty.Register("IsBusy", typeof(bool), typeof(RadBusyIndicator));

        public static readonly DependencyProperty BusyContentProperty = DependencyProperty.Register("BusyContent", typeof(object), typeof(RadBusyIndicator));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.Register("IsIndeterminate", typeof(bool), typeof(RadBusyIndicator), new PropertyMetadata(true));

        public static readonly DependencyProperty ProgressValueProperty = DependencyProperty.Register("ProgressValue", typeof(double), typeof(RadBusyIndicator));

        private static readonly ControlTemplate Modele = CreerModele();

        public RadBusyIndicator()
        {
            Template = Modele;
        }

        public bool IsBusy
        {
            get { return (bool)GetValue(IsBusyProperty); }
            set { SetValue(IsBusyProperty, value); }
        }

        public object BusyContent
        {
            get { return GetValue(BusyContentProperty); }
            set { SetValue(BusyContentProperty, value); }
        }

        public bool IsIndeterminate
        {
            get { return (bool)GetValue(IsIndeterminateProperty); }
            set { SetValue(IsIndeterminateProperty, value); }
        }

        /// <summary>Avancement de 0 à 100 quand IsIndeterminate est faux.</summary>
        public double ProgressValue
        {
            get { return (double)GetValue(ProgressValueProperty); }
            set { SetValue(ProgressValueProperty, value); }
        }

        private static ControlTemplate CreerModele()
        {
            FrameworkElementFactory texte = new FrameworkElementFactory(typeof(ContentPresenter));
            texte.SetValue(ContentPresenter.ContentProperty, new TemplateBindingExtension(BusyContentProperty));
            texte.SetValue(MarginProperty, new Thickness(4));
            FrameworkElementFactory barre = new FrameworkElementFactory(typeof(ProgressBar));
            barre.SetValue(WidthProperty, 180.0);
            barre.SetValue(HeightProperty, 14.0);
            barre.SetValue(ProgressBar.IsIndeterminateProperty, new TemplateBindingExtension(IsIndeterminateProperty));
            barre.SetValue(RangeBase.ValueProperty, new TemplateBindingExtension(ProgressValueProperty));
            FrameworkElementFactory pile = new FrameworkElementFactory(typeof(StackPanel));
            pile.SetValue(HorizontalAlignmentProperty, HorizontalAlignment.Center);
            pile.SetValue(VerticalAlignmentProperty, VerticalAlignment.Center);
            pile.AppendChild(texte);
            pile.AppendChild(barre);
            FrameworkElementFactory voile = new FrameworkElementFactory(typeof(Border));
            voile.SetValue(Border.BackgroundProperty, new SolidColorBrush(Color.FromArgb(0xA0, 0xFF, 0xFF, 0xFF)));
            voile.SetValue(VisibilityProperty, new TemplateBindingExtension(IsBusyProperty) { Converter = new BooleanToVisibilityConverter() });
            voile.AppendChild(pile);
            FrameworkElementFactory grille = new FrameworkElementFactory(typeof(Grid));
            grille.AppendChild(new FrameworkElementFactory(typeof(ContentPresenter)));
            grille.AppendChild(voile);
            return new ControlTemplate(typeof(RadBusyIndicator)) { VisualTree = grille };
        }
    }

    /// <summary>Contenu qui joue Transition à chaque changement de contenu.</summary>
    public class RadTransitionControl : ContentControl
    {
        public RadSlideClipTransition Transition { get; set; }

        protected override void OnContentChanged(object oldContent, object newContent)
        {
            base.OnContentChanged(oldContent, newContent);
            if (Transition != null && IsLoaded)
            {
                Transition.Jouer(this);
            }
        }
    }

    /// <summary>Le nouveau contenu glisse depuis la droite, coupé aux bords du contrôle.</summary>
    public class RadSlideClipTransition : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return this;
        }

        internal void Jouer(FrameworkElement element)
        {
            TranslateTransform deplacement = new TranslateTransform();
            element.ClipToBounds = true;
            element.RenderTransform = deplacement;
            deplacement.BeginAnimation(TranslateTransform.XProperty, new DoubleAnimation(element.ActualWidth, 0, TimeSpan.FromMilliseconds(300)));
        }
    }

    public static class ParentOfTypeExtensions
    {
        /// <summary>Premier parent (arbre visuel, sinon logique) du type T, l'élément lui-même exclu.</summary>
        public static T ParentOfType<T>(this DependencyObject element) where T : DependencyObject
        {
            DependencyObject parent = element;
            do
            {
                parent = (parent is Visual ? VisualTreeHelper.GetParent(parent) : null) ?? LogicalTreeHelper.GetParent(parent);
            }
            while (parent != null && !(parent is T));
            return (T)parent;
        }
    }

    /// <summary>Thème d'une fenêtre ou d'un contrôle ; ces thèmes n'ont pas d'apparence propre.</summary>
    public abstract class Theme
    {
    }

    public class Windows8Theme : Theme
    {
    }

    public class Expression_DarkTheme : Theme
    {
    }

    /// <summary>Garde le thème de l'application et celui posé sur chaque élément.</summary>
    public static class StyleManager
    {
        public static readonly DependencyProperty ThemeProperty = DependencyProperty.RegisterAttached("Theme", typeof(Theme), typeof(StyleManager));

        /// <summary>
        /// In this stub ApplicationTheme is only stored and does not restyle any control. In
        /// Telerik, setting it applies the theme to the controls.
        /// </summary>
        public static Theme ApplicationTheme { get; set; }

        /// <summary>
        /// In this stub a theme set on an element is only stored in ThemeProperty and changes
        /// nothing on screen, unlike Telerik, where it restyles that element.
        /// </summary>
        public static void SetTheme(DependencyObject element, Theme value)
        {
            element.SetValue(ThemeProperty, value);
        }
    }
}

namespace Telerik.Windows.Controls.Animation
{
    /// <summary>Animation jouée à l'ouverture d'un élément (null : aucune).</summary>
    public static class AnimationManager
    {
        public static readonly DependencyProperty AnimationSelectorProperty = DependencyProperty.RegisterAttached("AnimationSelector", typeof(Storyboard), typeof(AnimationManager));

        public static Storyboard GetAnimationSelector(DependencyObject element)
        {
            return (Storyboard)element.GetValue(AnimationSelectorProperty);
        }

        public static void SetAnimationSelector(DependencyObject element, Storyboard value)
        {
            element.SetValue(AnimationSelectorProperty, value);
        }
    }
}
