// Stand-in for Telerik UI for WPF (not served by any registry): RadWindow on Window, its commands, events and DialogParameters
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Telerik.Windows.Controls
{
    /// <summary>
    /// Fenêtre : Header fait office de titre, SizeToContent est un booléen, PreviewClosed précède
    /// la fermeture et Closed la suit.
    /// </summary>
    public class RadWindow : Window
    {
        public static readonly DependencyProperty HeaderProperty = DependencyProperty.Register("Header", typeof(object), typeof(RadWindow),
            new PropertyMetadata(null, (d, e) => ((Window)d).Title = e.NewValue?.ToString()));

        /// <summary>Bouton qui répond pour la fenêtre : Accept à Entrée, Cancel à Échap.</summary>
        public static readonly DependencyProperty ResponseButtonProperty = DependencyProperty.RegisterAttached("ResponseButton", typeof(ResponseButton), typeof(RadWindow),
            new PropertyMetadata(ResponseButton.Accept, (d, e) =>
            {
                ((Button)d).IsDefault = (ResponseButton)e.NewValue == ResponseButton.Accept;
                ((Button)d).IsCancel = (ResponseButton)e.NewValue == ResponseButton.Cancel;
            }));

        /// <summary>Propre à RadWindow pour que le XAML la trouve avant celle, d'un autre type, de Window.</summary>
        public static readonly new DependencyProperty SizeToContentProperty = DependencyProperty.Register("SizeToContent", typeof(bool), typeof(RadWindow),
            new PropertyMetadata(false, (d, e) => ((Window)d).SizeToContent = (bool)e.NewValue ? System.Windows.SizeToContent.WidthAndHeight : System.Windows.SizeToContent.Manual));

        public RadWindow()
        {
            // Une fenêtre modale fermée sans DialogResult rend false : Cancel ferme comme Close.
            CommandBindings.Add(new CommandBinding(WindowCommands.Close, (s, e) => Close()));
            CommandBindings.Add(new CommandBinding(WindowCommands.Cancel, (s, e) => Close()));
        }

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        /// <summary>Vrai : la fenêtre prend la taille de son contenu.</summary>
        public new bool SizeToContent
        {
            get { return (bool)GetValue(SizeToContentProperty); }
            set { SetValue(SizeToContentProperty, value); }
        }

        public static ResponseButton GetResponseButton(DependencyObject element)
        {
            return (ResponseButton)element.GetValue(ResponseButtonProperty);
        }

        public static void SetResponseButton(DependencyObject element, ResponseButton value)
        {
            element.SetValue(ResponseButtonProperty, value);
        }

        public event EventHandler<WindowPreviewClosedEventArgs> PreviewClosed;

        public new event EventHandler<WindowClosedEventArgs> Closed;

        protected override void OnClosing(CancelEventArgs e)
        {
            base.OnClosing(e);
            if (!e.Cancel)
            {
                PreviewClosed?.Invoke(this, new WindowPreviewClosedEventArgs());
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            Closed?.Invoke(this, new WindowClosedEventArgs());
        }
    }

    public enum ResponseButton
    {
        Accept,
        Cancel
    }

    /// <summary>Commandes que les boutons d'une RadWindow envoient à leur fenêtre.</summary>
    public static class WindowCommands
    {
        public static RoutedUICommand Close { get; } = new RoutedUICommand("Fermer", "Close", typeof(WindowCommands));

        public static RoutedUICommand Cancel { get; } = new RoutedUICommand("Annuler", "Cancel", typeof(WindowCommands));
    }

    public class WindowPreviewClosedEventArgs : EventArgs
    {
    }

    public class WindowClosedEventArgs : EventArgs
    {
    }

    /// <summary>Textes et placement d'une boîte de dialogue.</summary>
    public class DialogParameters
    {
        public object Header { get; set; }

        public object Content { get; set; }

        public object OkButtonContent { get; set; }

        public object CancelButtonContent { get; set; }

        public WindowStartupLocation DialogStartupLocation { get; set; }
    }
}
