/*
 * Static helpers for the team window that turn match data into short display text and score cells.
 * The category name is found in two steps through the shared server data held by
 * DialogControleur.DC, so that data must be loaded before these are called. First names are cut to
 * an initial, a match state code becomes one letter or the penalty count, and score TextBlocks can
 * be made clickable while carrying their match.
 */
using AppCommissaire.Controles;
using JudoClient;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace AppCommissaire.IHM.Commissaire {
    /// <summary>
    /// Interaction logic for EquipeWindow.xaml
    /// </summary>
    public partial class EquipeWindow : Window, AppCommissaire.Controles.ICommissaireWindow {
        #region Nested Classes / Interfaces

        #endregion Nested Classes / Interfaces

        #region Constants

        #endregion Constants

        #region Delegates

        #endregion Delegates

        #region Events

        #endregion Events

        #region Enums

        #endregion Enums

        #region Statics and Consts

        #endregion Statics and Consts

        #region Fields (instance)
        #endregion Fields (instance)

        #region Constructors / Destructor
        #endregion Constructors / Destructor

        #region Properties (instance public)
        #endregion Properties (instance public)

        #region Properties (instance protected)

        #endregion Properties (instance protected)

        #region Properties (instance private)
        #endregion Properties (instance private)

        #region Methods (static public)
        #endregion Methods (static public)

        #region Methods (static protected)

        #endregion Methods (static protected)

        #region Methods (static private)
        #endregion Methods (static private)

        #region Methods (instance public)
        #endregion Methods (instance public)

        #region Methods (instance protected)

        #endregion Methods (instance protected)

        #region Methods (instance private)
        #endregion Methods (instance private)

        #region Methods (instance internal)
        /// <summary>
        /// Returns the weight category name for a match, falls back to the event name, and returns
        /// an empty string when the match is null or no event matches.
        /// </summary>
        internal static string getNomCategorie(Rencontre renc) {
            if (renc == null)
                return string.Empty;

            // The match's CatePoids is compared with event ids, not with category ids; the event
            // then links to the category.
            Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == renc.CatePoids);
            if (epreuve == null)
                return string.Empty;

            // Second lookup: the event's categoriePoids is matched against the category ids in the
            // server data.
            CategoriePoids categoriePoids = DialogControleur.DC.ServerData.Categories.CPoids.FirstOrDefault(o => o.id == epreuve.categoriePoids);
            if (categoriePoids != null)
                return categoriePoids.nom;
            // An event with no matching weight category still gives a label, its own name.
            return epreuve.nom;
        }

        /// <summary>
        /// Shortens a first name to a dot and its first character; null or empty gives an empty
        /// string.
        /// </summary>
        internal static string FormatPrenom(string p) {
            if (p == null)
                return string.Empty;
            if (p.Length == 0)
                return string.Empty;
            // Text holding both an opening and a closing parenthesis is returned whole, not
            // shortened.
            if (p.Contains("(") && p.Contains(")")) return p;
            // Example: "Abc" gives ".A".
            return $".{p.Substring(0, 1)}";
        }

        /// <summary>
        /// Maps a match state code to the single-letter text shown in a score cell, or to the
        /// penalty count for any other state.
        /// </summary>
        internal static string GenerateScoreForController(int etat, int penalite) {
            switch (etat) {
                case 2: return "A";
                case 3: return "F"; // forfait
                case 4: return "M";
                case 5: return "H";
                case 6: return "X";
                // Any state other than 2 to 6, such as 0 or 1, shows the penalty number, e.g. 3
                // gives "3".
                default: return penalite.ToString();
            }
        }

        /// <summary>
        /// Builds a bold, centred, wrapping score TextBlock in the given colour; with a click
        /// handler it also becomes clickable.
        /// </summary>
        internal static TextBlock createItemTextBlockScore(Rencontre r, string text, int column, Brush foreground, int size = 25, MouseButtonEventHandler clickHandler = null) {
            var textBlock = new TextBlock() {
                Text = text,
                FontSize = 25,
                FontWeight = FontWeights.Bold,
                TextAlignment = TextAlignment.Center,
                TextWrapping = TextWrapping.Wrap,
                Foreground = foreground,
            };

            // Without a handler the block stays passive: no cursor change and no Tag.
            if (clickHandler != null) {
                textBlock.MouseLeftButtonDown += clickHandler;
                textBlock.Cursor = Cursors.Hand;
                // The match is stored in Tag so the click handler can get it back from the sender.
                textBlock.Tag = r;
            }

            return textBlock;
        }
        #endregion Methods (instance internal)

        #region Methods (instance internal override)

        #endregion Methods (instance internal override)

        #region Methods (instance protected)

        #endregion Methods (instance protected)

        #region Methods (instance protected override)

        #endregion Methods (instance protected override)

        #region Methods (instance private)

        #endregion Methods (instance private)

        #region Methods (instance private override)

        #endregion Methods (instance private override)

        #region EventHandler (instance internal)

        #endregion EventHandler (instance internal)

        #region EventHandler (instance protected)

        #endregion EventHandler (instance protected)

        #region EventHandler (instance private)

        #endregion EventHandler (instance private)

        #region EventHandler (instance private)

        #endregion EventHandler (instance private)
    }
}
