/*
 * Computes, for the first item of a list of combats, how much recovery time its two fighters still
 * need, and returns it as text such as "2mn. 15s. ". Converting that first item also restarts a
 * WinForms timer that counts the shared _pauseTime down once a second and publishes it through the
 * tempsEcouleDepuisDernierCombat dependency property. The combat, its phase, epreuve, competition
 * and fighters are read from the database, while the recovery durations come from DC.GestionTemps.
 * Other items, incomplete data and exceptions give "0s.", and converting back is not supported.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Threading;
using static AppGestion.Controles.DialogControleur;

namespace AppGestion.IHM.Tools.Converter
{
    public class TempsRecuperationConverter : DependencyObject, IValueConverter
    {
        /// <summary>
        /// CLR wrapper over TextProperty; the timer tick writes the formatted countdown here, and
        /// it starts as an empty string.
        /// </summary>
        public string tempsEcouleDepuisDernierCombat
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        // Using a DependencyProperty as the backing store for Text.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("tempsEcouleDepuisDernierCombat", typeof(string), typeof(TempsRecuperationConverter), new PropertyMetadata(""));

        /// <summary>
        /// The one live countdown timer; it is replaced each time the first item is converted.
        /// </summary>
        private Timer timerRecuperation;
        /// <summary>
        /// List that held the first item at its last conversion.
        /// </summary>
        private ItemsControl _listBox;
        /// <summary>
        /// Id of the combat shown in the first item at its last conversion.
        /// </summary>
        private int combat_id;
        /// <summary>
        /// Container of the first item; the tick reads its Content, and it is assigned before any
        /// timer starts, so it is set whenever a tick runs.
        /// </summary>
        private ListBoxItem _listBoxItem;
        /// <summary>
        /// Seconds left on the countdown, starting at 180. It is not reset when a new timer starts,
        /// so a restarted timer carries on from the current value.
        /// </summary>
        private int _pauseTime = 180;



        /// <summary>
        /// Each tick takes one second off, then stops the timer and clamps at 0 once the count
        /// reaches zero. From 180, the first tick gives 179, shown as "00:02:59". It also sets the
        /// first item's vue_combat discipline to "JJ_COMBAT".
        /// </summary>
        private void timerTempsProchainCombat_Tick(object sender, EventArgs e)
        {
            _pauseTime--;
            if (_pauseTime <= 0)
            {
                timerRecuperation.Stop();
                _pauseTime = 0;
            }
            System.TimeSpan timePassed = System.TimeSpan.FromSeconds(_pauseTime);
            tempsEcouleDepuisDernierCombat = FormatTime(timePassed);
            if (_listBoxItem.Content is vue_combat combat)
            {
                combat.combat_discipline = "JJ_COMBAT";
            }
        }

        /// <summary>
        /// Formats hours, minutes and seconds as two digits each; days are dropped, which cannot
        /// matter for a count of at most 180 seconds.
        /// </summary>
        private string FormatTime(TimeSpan time)
        {
            return string.Format("{0:D2}:{1:D2}:{2:D2}", time.Hours, time.Minutes, time.Seconds);
        }

        /// <summary>
        /// Walks up the visual tree from the child's parent until it finds a T; the child itself is
        /// not tested, and null comes back if no ancestor matches.
        /// </summary>
        private static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parent = VisualTreeHelper.GetParent(child);

            while (parent != null && !(parent is T))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }

            return parent as T;
        }

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            object retour;
            try
            {
                // The bound value has to be the item container itself; any other value ends at
                // "0s.".
                if (value is ListBoxItem container)
                {
                    ItemsControl listBox = ItemsControl.ItemsControlFromItemContainer(container);
                    // Only the container at position 0 gets a timer and a recovery computation;
                    // every later item returns "0s.".
                    int index = listBox.ItemContainerGenerator.IndexFromContainer(container);

                    // Each conversion of the first item creates and starts another timer; the
                    // earlier timer is stopped and unhooked first, so only one ticks on the shared
                    // _pauseTime.
                    if (index == 0)
                    {
                        _listBoxItem = container;
                        _listBox = listBox;
                        if (timerRecuperation != null)
                        {
                            timerRecuperation.Stop();
                            timerRecuperation.Tick -= timerTempsProchainCombat_Tick;
                            timerRecuperation.Dispose();
                        }
                        timerRecuperation = new Timer();
                        timerRecuperation.Tick += timerTempsProchainCombat_Tick;
                        timerRecuperation.Interval = 1000;
                        timerRecuperation.Start();

                        // The timer above starts even when the content is not a vue_combat; only
                        // the computation below needs one.
                        if (container.Content is vue_combat vue_combat)
                        {

                            int id = vue_combat.combat_id;
                            this.combat_id = id;

                            if (value != null)
                            {

                                Participant p1 = null;
                                Participant p2 = null;
                                Rencontre rencontre = null;
                                Combat combat = null;
                                Competition comp = null;
                                GestionTemps gestionTemps = null;
                                Epreuve epreuve = null;
                                Phase phase = null;

                                // Each lookup runs only if the previous one found a row, so comp
                                // stays null when any link from combat to competition is missing.
                                using (var ctxJudo = new JudoEntities(DC.ChaineConnexion))
                                {
                                    combat = ctxJudo.Combat.FirstOrDefault(o => o.id == id);
                                    if (combat != null)
                                    {
                                        phase = ctxJudo.Phase.FirstOrDefault(o => o.id == combat.phase);
                                        if (phase != null)
                                        {
                                            epreuve = ctxJudo.Epreuve.FirstOrDefault(o => o.id == phase.epreuve);
                                            if (epreuve != null)
                                            {
                                                comp = ctxJudo.Competition.FirstOrDefault(o => o.id == epreuve.competition);
                                            }
                                        }
                                    }

                                    if (comp != null)
                                    {
                                        // The rule is matched on the epreuve's age category, on
                                        // the sex as a flag (epreuve.sexe == 1 gives true), and on
                                        // the competition's discipline.
                                        gestionTemps = DC.GestionTemps.FirstOrDefault(o => o.CateAge == epreuve.categorieAge && o.sexe == (epreuve.sexe == 1) && o.discipline == comp.discipline);

                                        // In team competitions the fighters come from the
                                        // Rencontre attached to this combat. In individual
                                        // competitions they come from the combat's own participant
                                        // fields, and in both cases a Participant is matched by
                                        // judoka.
                                        if (comp.IsEquipe())
                                        {
                                            rencontre = ctxJudo.Rencontre.FirstOrDefault(o => o.combat == combat.id);
                                            if (rencontre != null)
                                            {
                                                p1 = ctxJudo.Participant.FirstOrDefault(o => o.judoka == rencontre.judoka1);
                                                p2 = ctxJudo.Participant.FirstOrDefault(o => o.judoka == rencontre.judoka2);
                                            }
                                        }
                                        else
                                        {
                                            p1 = ctxJudo.Participant.FirstOrDefault(o => o.judoka == combat.participant1);
                                            p2 = ctxJudo.Participant.FirstOrDefault(o => o.judoka == combat.participant2);
                                        }

                                    }
                                }
                                // Unless both fighters, a timing rule and the combat were all
                                // found, control falls through to "0s.".
                                if (p1 != null && p2 != null && gestionTemps != null && combat != null)
                                {
                                    int tempsEntreDeuxCombats = gestionTemps.tempsRecuperation;

                                    // Le dernier combat a-t-il été effectué ?
                                    Feuille feuille = null;

                                    using (var ctx = new JudoEntities(DC.ChaineConnexion))
                                    {
                                        feuille = ctx.Feuille.FirstOrDefault(o => o.combat == combat.id);
                                    }

                                    // When a Feuille exists for this combat, final-level combats
                                    // use tempsRecupFinal. Niveau 1 gives 2^0 = 1, and references
                                    // "2.1.1" and "2.1.2" also count as final. Niveau 3 gives 4,
                                    // so it keeps tempsRecuperation.
                                    if (feuille != null)
                                    {
                                        if (combat != null)
                                        {
                                            int nombreProfondeur = (int)Math.Pow(2, (double)(combat.niveau - 1));
                                            if (nombreProfondeur == 1 || combat.reference == "2.1.1" || combat.reference == "2.1.2")
                                            {
                                                tempsEntreDeuxCombats = combat == null ? 0 : gestionTemps.tempsRecupFinal;
                                            }
                                            else
                                            {
                                                tempsEntreDeuxCombats = combat == null ? 0 : gestionTemps.tempsRecuperation;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        tempsEntreDeuxCombats = combat == null ? 0 : gestionTemps.tempsRecuperation;
                                    }

                                    Combat dernierCombatEffectue = null;
                                    using (var ctxJudo = new JudoEntities(DC.ChaineConnexion))
                                    {
                                        // This picks the most recently ended combat of the same
                                        // phase among those in the FIN state.
                                        dernierCombatEffectue = ctxJudo.Combat.Where(o => o.phase == phase.id).OrderByDescending(o => o.fin)
                                                                                                                                   .FirstOrDefault(o => o.etat == (int)Combat_etat_enum.FIN);  // fin et non pas termine
                                    }

                                    // Le dernier temps effectué des judokas
                                    if (dernierCombatEffectue == null)
                                    {
                                        retour = "0s";
                                    }
                                    else
                                    {
                                        // Keeps the more recent of the two fighters' last combat
                                        // times; if neither has one, it stays at DateTime.MinValue.
                                        DateTime TempsDernierCombat = DateTime.MinValue;
                                        if (p1.dernierCombat != null)
                                        {
                                            if (p2.dernierCombat != null)
                                            {
                                                if (p1.dernierCombat < p2.dernierCombat)
                                                {
                                                    TempsDernierCombat = (DateTime)p2.dernierCombat;
                                                }
                                                else
                                                {
                                                    TempsDernierCombat = (DateTime)p1.dernierCombat;
                                                }
                                            }
                                            else
                                            {
                                                TempsDernierCombat = (DateTime)p1.dernierCombat;
                                            }
                                        }
                                        else
                                        {
                                            if (p2.dernierCombat != null)
                                            {
                                                TempsDernierCombat = (DateTime)p2.dernierCombat;
                                            }
                                        }

                                        // Temps écoulé depuis le dernier combat
                                        System.TimeSpan tempsEcoule = DateTime.Now - (dernierCombatEffectue != null ? dernierCombatEffectue.fin : DateTime.Now);
                                        // Time elapsed since the more recent of the two fighters'
                                        // last combats.
                                        System.TimeSpan tempsEcouleDepuisDernierCombatTousLesJudokas = DateTime.Now - TempsDernierCombat;

                                        // Time remains only while fewer seconds have passed than
                                        // the rule requires and a last-combat time was found. For
                                        // a rule of 300 s with the last combat 165 s ago, 135 s
                                        // remain: 135 / 60 = 2 and 135 % 60 = 15, giving "2mn.
                                        // 15s. ". TotalSeconds is truncated to whole seconds
                                        // first.
                                        if (tempsEcouleDepuisDernierCombatTousLesJudokas.TotalSeconds < tempsEntreDeuxCombats && TempsDernierCombat != DateTime.MinValue)
                                        {
                                            retour = ((tempsEntreDeuxCombats - (int)tempsEcouleDepuisDernierCombatTousLesJudokas.TotalSeconds) / 60).ToString() + "mn. " + ((tempsEntreDeuxCombats - (int)tempsEcouleDepuisDernierCombatTousLesJudokas.TotalSeconds) % 60).ToString() + "s. ";
                                        }
                                        else
                                        {
                                            retour = "0s.";
                                        }
                                    }
                                    return retour;
                                }
                            }
                        }
                    }
                }
                // Reached by every path above that does not return on its own.
                return "0s.";
            }
            catch (Exception)
            {
                // Any exception, such as a database failure or a container with no owning list, is
                // shown as "0s." rather than breaking the binding.
                return "0s.";
            }
                
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
