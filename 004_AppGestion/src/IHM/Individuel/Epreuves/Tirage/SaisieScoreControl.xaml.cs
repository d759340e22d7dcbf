/*
 * Lets an operator enter or correct an individual bout's score as three 0–9 digit counters per
 * competitor, plus penalties and a winner checkbox. The bout is then saved and its result carried
 * through its phase. InitWindow fills the controls from the bout it is given. ButValider_Click
 * finds that bout again by id in the context passed to the constructor, decides the winner, saves
 * it, then reloads the phase so Update can pass the result on. After DialogResult is true, the
 * caller reads the outcome through Combat and updated_combats. InitWindow must run first, because
 * validation reads _combat.id.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppGestion.IHM.Individuel.Epreuves.Tirage
{
    /// <summary>
    /// Saisie du score d'un combat individuel, ouverte par un double-clic sur le combat (poule ou tableau).
    /// Le score est rangé comme ailleurs : ippon, waza-ari, yuko en chiffres (1 0 3 donne 103) ; les shidos en pénalités.
    /// </summary>
    public partial class SaisieScoreControl : RadWindow
    {
        public Combat Combat { get { return _combat; } }

        private Combat _combat = null;
        private JudoEntities _dc = null;

        /// <summary>
        /// Null tant que rien n'est enregistré ; après Valider, le combat saisi puis les combats que la mise à jour de la phase a changés.
        /// </summary>
        public IList<Combat> updated_combats = null;

        public SaisieScoreControl(JudoEntities DC)
        {
            InitializeComponent();
            this.ShowInTaskbar();
            _dc = DC;
        }

        public void InitWindow(Combat combat)
        {
            _combat = combat;
            if (_combat == null)
            {
                return;
            }
            Header = "Saisie du score : " + _combat.details;
            // Names are looked up while holding the shared judoka list's SyncRoot; a competitor
            // missing from the list shows an empty name.
            using (TimedLock.Lock(((ICollection)DialogControleur.DC.vjudokas).SyncRoot))
            {
                vue_judoka j1 = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _combat.participant1);
                vue_judoka j2 = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == _combat.participant2);
                Nom1.Text = j1 == null ? "" : j1.nom + " " + j1.prenom;
                Nom2.Text = j2 == null ? "" : j2.nom + " " + j2.prenom;
            }
            Affiche(_combat.score1, IpponText1, WazaAriText1, YukoText1);
            Affiche(_combat.score2, IpponText2, WazaAriText2, YukoText2);
            ShidoText1.Text = _combat.penalite1.ToString();
            ShidoText2.Text = _combat.penalite2.ToString();
            Vainqueur1.IsChecked = _combat.etatJ1 == (int)EtatCombattantEnum.Vainqueur;
            Vainqueur2.IsChecked = _combat.etatJ2 == (int)EtatCombattantEnum.Vainqueur;
        }

        /// <summary>
        /// Splits a stored score into its digits, e.g. 213 gives ippon 2, waza-ari 1, yuko 3.
        /// </summary>
        private static void Affiche(int score, TextBlock ippon, TextBlock waza, TextBlock yuko)
        {
            ippon.Text = (score / 100).ToString();
            waza.Text = (score / 10 % 10).ToString();
            yuko.Text = (score % 10).ToString();
        }

        /// <summary>
        /// + ou - sur le compteur nommé par Tag, entre 0 et 9 (un chiffre du score).
        /// </summary>
        private void Compteur_Click(object sender, RoutedEventArgs e)
        {
            RadButton b = sender as RadButton;
            TextBlock t = FindName((string)b.Tag) as TextBlock;
            // Tag holds the name of the TextBlock to change; any content other than "+" counts as
            // minus.
            int valeur = int.Parse(t.Text) + ((string)b.Content == "+" ? 1 : -1);
            // Clamping keeps each counter one digit, so 9 plus one stays 9 and 0 minus one stays
            // 0, and Score can rebuild the number.
            t.Text = Math.Max(0, Math.Min(9, valeur)).ToString();
        }

        private static int Score(TextBlock ippon, TextBlock waza, TextBlock yuko)
        {
            // Inverse of Affiche: counters 2, 1, 3 give 213.
            return int.Parse(ippon.Text) * 100 + int.Parse(waza.Text) * 10 + int.Parse(yuko.Text);
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            Combat c = _dc.Combat.FirstOrDefault(o => o.id == _combat.id);
            int score1 = Score(IpponText1, WazaAriText1, YukoText1);
            int score2 = Score(IpponText2, WazaAriText2, YukoText2);
            EtatCombattantEnum etat1 = Vainqueur1.IsChecked == true ? EtatCombattantEnum.Vainqueur : EtatCombattantEnum.Present;
            EtatCombattantEnum etat2 = Vainqueur2.IsChecked == true ? EtatCombattantEnum.Vainqueur : EtatCombattantEnum.Present;

            // La case « Vainqueur » l'emporte (décision) ; sinon le plus haut score gagne
            int? vainqueur = Vainqueur1.IsChecked == true ? c.participant1 : Vainqueur2.IsChecked == true ? c.participant2
                : score1 > score2 ? c.participant1 : score2 > score1 ? c.participant2 : null;
            // No ticked box and equal scores leave no winner, so a draw must be confirmed;
            // answering anything but "Oui" returns without saving.
            if (vainqueur == null)
            {
                DialogParameters parameters = new DialogParameters
                {
                    OkButtonContent = "Oui",
                    CancelButtonContent = "Non",
                    Content = "Etes-vous sûr de vouloir mettre égalité ?",
                    Header = "Egalité"
                };
                ConfirmWindow messageBox = new ConfirmWindow(parameters);
                messageBox.ShowDialog();
                if (messageBox.DialogResult != true)
                {
                    return;
                }
                // A confirmed draw reaches Save as int.MinValue rather than null.
                vainqueur = int.MinValue;
            }

            // Start and end are both set to the moment of entry, because the bout was not timed
            // here.
            c.debut = DateTime.Now;
            c.fin = DateTime.Now;
            c.Save(vainqueur, score1, score2, 0, 0, int.Parse(ShidoText1.Text), int.Parse(ShidoText2.Text), 0, 0, etat1, etat2, _dc, true);

            // Toute la phase est relue pour que Update propage le résultat aux combats suivants
            IList<Combat> combats = _dc.Combat.Where(o => o.phase == c.phase).ToList();
            IList<Feuille> feuilles = _dc.Feuille.Where(o => o.phase == c.phase).ToList();
            IList<Combat> updated = new List<Combat>();
            // The saved bout is taken from the freshly loaded list, so Update works on the same
            // instances it receives in combats; the list of changed bouts starts with it.
            c = combats.FirstOrDefault(o => o.id == _combat.id);
            updated.Add(c);
            c.Update(_dc, feuilles, ref combats, ref updated);
            updated_combats = updated;
            // From here on the Combat property returns this reloaded instance rather than the one
            // passed to InitWindow.
            _combat = c;

            DialogResult = true;
            Close();
        }
    }
}
