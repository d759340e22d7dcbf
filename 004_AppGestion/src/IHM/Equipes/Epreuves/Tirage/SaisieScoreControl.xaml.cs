/*
 * Dialog for entering the result of a team match. InitWindow must be called with a Combat before
 * the dialog is shown: it loads the team names, points and victory counts, and hides the controls
 * of an absent participant. The add and remove buttons change local victory counters, which never
 * go below zero. Validation parses the typed points and picks the winner by victories, then by
 * points. A full tie needs confirmation. The result is saved through Combat.Save, Combat.Update is
 * run over the phase's matches and sheets, and the dialog closes with DialogResult true.
 */
using System.Linq;
using System.Windows;
using AppGestion.noyau.model;
using System.Collections.Generic;

namespace AppGestion.IHM.Equipes.Epreuves.Tirage
{
    /// <summary>
    /// Interaction logic for SaisieScoreControl.xaml
    /// </summary>
    public partial class SaisieScoreControl
    {
        /// <summary>
        /// After a successful validation this returns the match reloaded from the phase's match
        /// list, not the instance given to InitWindow.
        /// </summary>
        public Combat Combat
        {
            get { return _combat; }
        }

        private Combat _combat = null;
        private JudoEntities _dc = null;

        /// <summary>
        /// Working victory counts, copied from the match in InitWindow and changed only by
        /// AddPoints; they reach the match only when validation saves them.
        /// </summary>
        private int nbVictoire1 = 0;
        private int nbVictoire2 = 0;

        /// <summary>
        /// Stays null unless validation completes.
        /// </summary>
        public IList<Combat> updated_combats = null;

        public SaisieScoreControl(JudoEntities DC)
        {
            InitializeComponent();
            global::Tools.Outils.OutilsTools.ShowInTaskbar(this);
            _dc = DC;
            // Only ButValider_Click sets this to true, so any other way of closing reports false.
            DialogResult = false;
        }
        public void InitWindow(Combat combat)
        {
            _combat = combat;



            if (_combat !=null)
            {
                Header = "Saisie du score : " + _combat.details;

                // participant1 counts as absent only when null, while participant2 below is also
                // absent when it is 0.
                if (_combat.participant1 != null)
                {
                    Equipe p = _dc.Equipe.FirstOrDefault(o => o.id == _combat.participant1);

                    Nom1.Text = p.libelle;
                }
                else
                {
                    Nom1.Visibility = Visibility.Hidden;
                    nbVictoireAdd1.Visibility = Visibility.Hidden;
                    nbVictoireRemove1.Visibility = Visibility.Hidden;
                    nbVictoireText1.Visibility = Visibility.Hidden;
                }

                if (_combat.participant2 != null && _combat.participant2 != 0)
                {
                    Equipe p = _dc.Equipe.FirstOrDefault(o => o.id == _combat.participant2);
                    Nom2.Text = p.libelle;
                }
                else
                {
                    Nom2.Visibility = Visibility.Hidden;
                    nbVictoireAdd2.Visibility = Visibility.Hidden;
                    nbVictoireRemove2.Visibility = Visibility.Hidden;
                    nbVictoireText2.Visibility = Visibility.Hidden;
                }

                // Points are kept only as text and parsed on validation, unlike victories, which
                // are tracked in fields.
                PointsText1.Text = combat.score1.ToString();
                nbVictoireText1.Text = combat.nbVictoire1.ToString();
                nbVictoire1 = combat.nbVictoire1;

                PointsText2.Text = combat.score2.ToString();
                nbVictoireText2.Text = combat.nbVictoire2.ToString();
                nbVictoire2 = combat.nbVictoire2;
            }
        }

        private void AddPoints(object sender, RoutedEventArgs e)
        {
            Telerik.Windows.Controls.RadButton b = (Telerik.Windows.Controls.RadButton)sender;

            // The four buttons share this handler and it dispatches on the button Name, so a
            // button with any other name falls to default and does nothing.
            switch (b.Name)
            {
                case "nbVictoireAdd1":
                    ++nbVictoire1;
                    nbVictoireText1.Text = nbVictoire1.ToString();
                    break;
                case "nbVictoireAdd2":
                    ++nbVictoire2;
                    nbVictoireText2.Text = nbVictoire2.ToString();
                    break;
                case "nbVictoireRemove1":
                    // Removal stops at zero: a count of 0 stays 0, and a count of 3 becomes 2.
                    nbVictoire1 = nbVictoire1 <= 0 ? nbVictoire1 : nbVictoire1 - 1;
                    nbVictoireText1.Text = nbVictoire1.ToString();
                    break;
                case "nbVictoireRemove2":
                    nbVictoire2 = nbVictoire2 <= 0 ? nbVictoire2 : nbVictoire2 - 1;
                    nbVictoireText2.Text = nbVictoire2.ToString();
                    break;
                default:
                    break;
            }
        }

        private void ButValider_Click(object sender, RoutedEventArgs e)
        {
            Combat com =
                _dc.Combat.FirstOrDefault(o => o.id == _combat.id);

            int nb1 = this.nbVictoire1;
            int nb2 = this.nbVictoire2;

            int points1, points2;
            // If either points field is not an integer, the click does nothing and the dialog
            // stays open without saving.
            if (!int.TryParse(PointsText1.Text, out points1) || !int.TryParse(PointsText2.Text, out points2))
                return;

            int? vainqueur = null;
            
            // Victories decide first, then points. For example, 2–2 victories with points 10
            // against 7 gives participant1. With equal points the else branch picks participant2,
            // but the tie check below then replaces that.
            if (nb1 > nb2)
                vainqueur = com.participant1;
            else if (nb2 > nb1)
                vainqueur = com.participant2;
            else if (nb1 == nb2)
            {
                if (points1 > points2)
                {
                    vainqueur = com.participant1;
                }
                else
                    vainqueur = com.participant2;
            }

            com.debut = System.DateTime.Now;
            com.fin = System.DateTime.Now;

            // On a full tie, accepting sets the winner value passed to Save to int.MinValue.
            // Refusing returns before anything is saved.
            if (nb1 == nb2 && points1 == points2)
            {
                Telerik.Windows.Controls.DialogParameters param = new Telerik.Windows.Controls.DialogParameters();

                param.OkButtonContent = "Oui";
                param.CancelButtonContent = "Non";

                param.Content = "Etes-vous sûr de vouloir mettre égalité ?\n\rSi le module Kinza est activé, alors le vainqueur doit être validé par décision.";
                param.Header = "Egalité";

                global::Tools.Windows.ConfirmWindow win = new global::Tools.Windows.ConfirmWindow(param);

                win.ShowDialog();

                if (win.DialogResult != null && (bool)win.DialogResult)
                    vainqueur = int.MinValue;
                else
                    return;
            }

            // Both participants are saved with the Present state.
            com.Save(vainqueur, points1, points2, 0,0,0,0,nb1,nb2,
                global::Tools.Enum.EtatCombattantEnum.Present,
            global::Tools.Enum.EtatCombattantEnum.Present
            , _dc, true);
            
            // The phase's matches and sheets are loaded for Update. The saved match is then taken
            // from allCombats, so the instance passed to Update belongs to that list.
            IList<Combat> allCombats = _dc.Combat.Where(c => c.phase == _combat.phase).ToList();
            IList<Feuille> allFeuilles = _dc.Feuille.Where(c => c.phase == _combat.phase).ToList();
            IList<Combat> updated = new List<Combat>();

            com = allCombats.FirstOrDefault(o => o.id == _combat.id);

            // The scored match is put first in updated, before anything Update adds to it.
            updated.Add(com);
            com.Update(_dc, allFeuilles, ref allCombats, ref updated);

            // Callers read updated_combats after the dialog closes to refresh the scored match and
            // the matches that Update changed.
            updated_combats = updated;

            // The Combat property now exposes the reloaded instance.
            _combat = com;

            this.DialogResult = true;

            this.Close();
        }
    }
}
