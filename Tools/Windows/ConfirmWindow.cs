/*
 * Builds a Telerik RadWindow confirmation dialog in code from DialogParameters. It copies the
 * header and the placement, and stacks the content above a right-aligned row of buttons. Each
 * button sets DialogResult and then closes the window.
 */
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;

namespace Tools.Windows
{
    /// <summary>
    /// Fenêtre de confirmation : en-tête, contenu et boutons des DialogParameters ;
    /// DialogResult vaut true pour le bouton OK, false pour Annuler (le bouton Annuler n'apparaît que s'il a un contenu)
    /// </summary>
    public class ConfirmWindow : RadWindow
    {
        public ConfirmWindow(DialogParameters parametres)
        {
            Header = parametres.Header;
            SizeToContent = true;
            // Manual placement becomes centred on the screen, since no position is set here; every
            // other placement is kept.
            WindowStartupLocation = parametres.DialogStartupLocation == WindowStartupLocation.Manual ? WindowStartupLocation.CenterScreen : parametres.DialogStartupLocation;
            ResizeMode = ResizeMode.NoResize;

            StackPanel boutons = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            // OK is always present, with the text "OK" when none is given.
            boutons.Children.Add(Bouton(parametres.OkButtonContent ?? "OK", true));
            // When CancelButtonContent is null the dialog shows no cancel button.
            if (parametres.CancelButtonContent != null)
            {
                boutons.Children.Add(Bouton(parametres.CancelButtonContent, false));
            }
            StackPanel panneau = new StackPanel { Margin = new Thickness(15) };
            panneau.Children.Add(new ContentControl { Content = parametres.Content, Margin = new Thickness(0, 0, 0, 15) });
            panneau.Children.Add(boutons);
            Content = panneau;
        }

        private Button Bouton(object contenu, bool resultat)
        {
            // IsDefault and IsCancel make Enter trigger the OK button and Escape trigger the
            // cancel button. The left margin spaces the buttons apart.
            Button bouton = new Button { Content = contenu, MinWidth = 80, Margin = new Thickness(5, 0, 0, 0), IsDefault = resultat, IsCancel = !resultat };
            bouton.Click += (s, e) =>
            {
                DialogResult = resultat;
                Close();
            };
            return bouton;
        }
    }
}
