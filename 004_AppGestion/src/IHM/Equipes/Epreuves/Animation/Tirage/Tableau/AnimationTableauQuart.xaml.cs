/*
 * Shows one tab of a draw bracket and animates each drawn participant flying into its slot.
 * Assigning Participant runs Init, which groups the list into combats of two or four participants,
 * binds the combats to up to eight combat controls, and hides unused controls and bracket lines.
 * For each participant, AnimeTableauToInit shows the name and flag, puts a blank placeholder in
 * the participant's slot, and runs a storyboard that moves and scales the title from the bottom of
 * the given grid to the combat control. When the storyboard completes, the real participant
 * replaces the placeholder and OnEndToInit is raised. Close makes later AnimeTableauToInit calls
 * return at once.
 */
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Logique d'interaction pour AnimationTableauQuart.xaml
    /// </summary>
    public partial class AnimationTableauQuart : UserControl, IAnimationTirage
    {
        // nombre de controle actif
        public int nb_controle = 8;

        /// <summary>
        /// Raised from sb_CompletedToInit only after the placeholder has been swapped back to the
        /// real participant, so listeners see the final slot contents.
        /// </summary>
        public event OnEndToInitHandler OnEndToInit;

        /// <summary>
        /// These statics are shared by every instance; the constructor applies them to each combat
        /// control, and _height_combat is also the unit height in the realScale computation.
        /// </summary>
        public static int _height_combat = 100;
        public static int _width_combat = 400;
        /// <summary>
        /// Below 64, each combat holds two participants (slots 1 and 3); otherwise it holds four.
        /// Since this is static, it must be set before Participant is assigned, or Init groups with
        /// the old value.
        /// </summary>
        public static int positions_total = 4;
        /// <summary>
        /// Sets the peak scale of the title animation to 2 * nbcontrol_total, so the default 4
        /// gives a peak of 8.
        /// </summary>
        public static int nbcontrol_total = 4;
        public static int max_1 = 0;
        public static int max_2 = 0;

        /// <summary>
        /// Keys equal the control field names. Init builds keys such as "c"+i+"_r" and "T"+i+"_l"
        /// by string, so a missing c or T{i} key throws; only the T1_ keys are guarded by
        /// ContainsKey.
        /// </summary>
        private Dictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();
        /// <summary>
        /// Filled by Init in participant order. Each combat becomes the DataContext of one c{i}_r
        /// control, which is how AnimeTableauToInit finds the control that owns a position.
        /// </summary>
        private ObservableCollection<CombatAnimationStruct> _combats = new ObservableCollection<CombatAnimationStruct>();        
        private ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        public ObservableCollection<TirageParticipantStruct> Participant
        {
            get { return _participant; }
            set
            {
                // Assigning the collection is what builds the combats and sets visibility, so it
                // must follow construction and precede any animation call.
                _participant = value;
                Init();
            }
        }

        /// <summary>
        /// Set by Close and checked only at the start of AnimeTableauToInit, so a storyboard that
        /// is already running still completes and raises OnEndToInit.
        /// </summary>
        private bool isClose = false;
        /// <summary>
        /// Holds the real participant while the placeholder occupies the slot; sb_CompletedToInit
        /// puts it back.
        /// </summary>
        private TirageParticipantStruct _last_participant = null;

        private int _tab = 0;
        public AnimationTableauQuart(int tab)
        {
            InitializeComponent();
            _tab = tab;
            // Maps the tab number to a letter: tab 1 gives 65, which is 'A', and tab 2 gives 'B'.
            string t = Convert.ToChar(tab - 1 + 65).ToString();
            TAB.Content = "Tab " + t;
            _controls.Add("c1_r", c1_r); _controls.Add("c2_r", c2_r);
            _controls.Add("c3_r", c3_r); _controls.Add("c4_r", c4_r);
            _controls.Add("c5_r", c5_r); _controls.Add("c6_r", c6_r);
            _controls.Add("c7_r", c7_r); _controls.Add("c8_r", c8_r);

            c1_r.Width = _width_combat; c2_r.Width = _width_combat;
            c3_r.Width = _width_combat; c4_r.Width = _width_combat;
            c5_r.Width = _width_combat; c6_r.Width = _width_combat;
            c7_r.Width = _width_combat; c8_r.Width = _width_combat;

            c1_r.Height = _height_combat; c2_r.Height = _height_combat;
            c3_r.Height = _height_combat; c4_r.Height = _height_combat;
            c5_r.Height = _height_combat; c6_r.Height = _height_combat;
            c7_r.Height = _height_combat; c8_r.Height = _height_combat;

            _controls.Add("T1_r", T1_r); _controls.Add("T2_r", T2_r);
            _controls.Add("T3_r", T3_r); _controls.Add("T4_r", T4_r);
            _controls.Add("T5_r", T5_r); _controls.Add("T6_r", T6_r);
            _controls.Add("T7_r", T7_r); _controls.Add("T8_r", T8_r);

            _controls.Add("T1_2_r", T1_2_r); _controls.Add("T1_4_r", T1_4_r);
            _controls.Add("T1_6_r", T1_6_r); _controls.Add("T1_8_r", T1_8_r);

            _controls.Add("T1_1_4_r", T1_1_4_r); _controls.Add("T1_1_8_r", T1_1_8_r);
            _controls.Add("T1_1_1_8_r", T1_1_1_8_r);

            _controls.Add("T1_l", T1_l); _controls.Add("T2_l", T2_l);
            _controls.Add("T3_l", T3_l); _controls.Add("T4_l", T4_l);
            _controls.Add("T5_l", T5_l); _controls.Add("T6_l", T6_l);
            _controls.Add("T7_l", T7_l); _controls.Add("T8_l", T8_l);

            _controls.Add("T1_2_l", T1_2_l); _controls.Add("T1_4_l", T1_4_l);
            _controls.Add("T1_6_l", T1_6_l); _controls.Add("T1_8_l", T1_8_l);

            _controls.Add("T1_1_4_l", T1_1_4_l); _controls.Add("T1_1_8_l", T1_1_8_l);
            _controls.Add("T1_1_1_8_l", T1_1_1_8_l);

        }

        private void Init()
        {
            // Odd tabs hide every bracket line ending in _l and keep the _r ones; even tabs do the
            // reverse.
            bool isLeft = (_tab % 2 == 1);
            foreach (string k in _controls.Keys)
            {
                // Only the line keys contain "T", so the c{i}_r combat controls are never hidden
                // here.
                if (k.Contains("T") && k.Contains(isLeft ? "_l" : "_r"))
                    (_controls[k]).Visibility = Visibility.Collapsed;
            }
            // str_key names the side that stays visible, so the per-combat hiding below acts on
            // the lines still shown.
            string str_key = isLeft ? "_r" : "_l";

            // Works on a copy so that RemoveAt consumes participants without changing
            // _participant.
            List<TirageParticipantStruct> participants = _participant.ToList();
            while (participants.Count > 0)
            {
                CombatAnimationStruct combat = new CombatAnimationStruct();
                // Pairs participants in list order. For example, 5 participants give (1,2), (3,4)
                // and (5 alone), leaving slot 3 of the last combat null.
                if (AnimationTableauQuart.positions_total < 64)
                {
                    combat.participant1 = participants.FirstOrDefault();
                    participants.RemoveAt(0);

                    if (participants.Count > 0)
                    {
                        combat.participant3 = participants.FirstOrDefault();
                        participants.RemoveAt(0);
                    }
                }
                else
                {
                    // Takes up to four participants in order. For example, 6 participants give
                    // (1,2,3,4) and then (5,6) in slots 1 and 2.
                    combat.participant1 = participants.FirstOrDefault();
                    participants.RemoveAt(0);

                    if (participants.Count > 0)
                    {
                        combat.participant2 = participants.FirstOrDefault();
                        participants.RemoveAt(0);
                    }

                    if (participants.Count > 0)
                    {
                        combat.participant3 = participants.FirstOrDefault();
                        participants.RemoveAt(0);
                    }

                    if (participants.Count > 0)
                    {
                        combat.participant4 = participants.FirstOrDefault();
                        participants.RemoveAt(0);
                    }
                }

                _combats.Add(combat);
            }

            int j = 0;
            // Only eight combat controls exist, so combats past the eighth are bound to none. Each
            // bound control is initialised with 2 or 4 slots, matching the grouping above.
            for (int i = 1; i <= 8; i++)
            {
                if (_combats.Count >= i)
                {
                    (_controls["c" + i + "_r"] as AnimationCombat).Init(AnimationTableauQuart.positions_total < 64 ? 2 : 4);
                    _controls["c" + i + "_r"].DataContext = _combats.ElementAt(i - 1);
                    j++;
                }
                else
                {
                    // For an absent combat i, hides its control and line T{i}, plus the deeper
                    // lines that exist for it. For example, i=8 also hides T1_8, T1_1_8 and
                    // T1_1_1_8, while i=3 hides only T3.
                    _controls["c" + i + "_r"].Visibility = Visibility.Collapsed;

                    _controls["T" + i + str_key].Visibility = Visibility.Collapsed;
                    if (_controls.ContainsKey("T1_" + i + str_key)) _controls["T1_" + i + str_key].Visibility = Visibility.Collapsed;
                    if (_controls.ContainsKey("T1_1_" + i + str_key)) _controls["T1_1_" + i + str_key].Visibility = Visibility.Collapsed;
                    if (_controls.ContainsKey("T1_1_1_" + i + str_key)) _controls["T1_1_1_" + i + str_key].Visibility = Visibility.Collapsed;

                }
            }
            // nb_controle becomes the number of combats shown. AnimeTableauToInit divides the
            // viewbox height by it to get one combat's height.
            nb_controle = j;
        }

        public void Close()
        {
            isClose = true;
        }

        private bool IsCurrentCombat(CombatAnimationStruct combat, int position)
        {
            // An empty slot counts as position 0, so a lookup with position 0 matches any combat
            // that has an empty slot.
            bool b = false;
            b |= (combat.participant1?.position ?? 0) == position;
            b |= (combat.participant2?.position ?? 0) == position;
            b |= (combat.participant3?.position ?? 0) == position;
            b |= (combat.participant4?.position ?? 0) == position;
            return b;
        }

        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, bool last)
        {
            if (isClose)
                return;

            Title.Content = p.nom + " " + p.serie;
            Flags1.Source = p.flag;
            Title.Foreground = p.isSerie ? this.Resources["ColorSerieForeground"] as Brush : this.Resources["ColorOtherForeground"] as Brush;

            _last_participant = p;
            // The placeholder keeps p.position so SetParticipant finds the same slot. Its name is
            // blank: "{0,N}" applied to an empty string gives N spaces, so a 6-letter name becomes
            // 11 spaces.
            this.SetParticipant(new TirageParticipantStruct { id = 0, position = p.position, current = true, nom = string.Format("{0," + (p.nom.Count() + 5) + "}", "") }, p.position);

            // Null when no combat holds this position; the locations then stay infinite and both
            // translation animations are skipped.
            CombatAnimationStruct combat = _combats.FirstOrDefault(c => this.IsCurrentCombat(c, _last_participant.position));
            // Positive infinity serves as the "not found" marker that is tested before each
            // translation animation is built.
            double locationRBxReal = Double.PositiveInfinity;
            double locationTLxReal = Double.PositiveInfinity;
            double locationRBxVise = Double.PositiveInfinity;
            double locationTLxVise = Double.PositiveInfinity;

            double locationRByReal = Double.PositiveInfinity;
            double locationTLyReal = Double.PositiveInfinity;
            double locationRByVise = Double.PositiveInfinity;
            double locationTLyVise = Double.PositiveInfinity;
            if (combat != null)
            {
                foreach (var control in _controls.Values)
                {
                    // Only the c{i}_r controls get a combat as DataContext in Init, so the match
                    // is the combat control.
                    if (control.DataContext != combat)
                        continue;

                    // width holds the viewbox's ActualHeight and heigth its ActualWidth. They are
                    // used consistently below: heigth for X and width for Y.
                    double width = viewbox.ActualHeight;
                    double heigth = viewbox.ActualWidth;

                    // The target point is the viewbox centre in Canvas1 coordinates.
                    Point locationCanvas = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    locationRBxVise = locationCanvas.X + heigth / 2;
                    locationRByVise = locationCanvas.Y + width / 2;

                    // The arrival point is the control origin offset by its RenderTransformOrigin,
                    // scaled by the viewbox width horizontally and by one combat's share of the
                    // viewbox height vertically.
                    Point locationControl = control.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    locationRBxReal = locationControl.X + control.RenderTransformOrigin.X * heigth;
                    locationRByReal = locationControl.Y + control.RenderTransformOrigin.Y * (width / nb_controle);

                    Point locationMainGrid = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    locationTLxReal = locationMainGrid.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                    locationTLxVise = locationMainGrid.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                    // The start point is horizontally at Canvas1's render origin and vertically at
                    // Canvas1's bottom edge.
                    locationTLyReal = locationMainGrid.Y + Canvas1.ActualHeight;
                    locationTLyVise = locationMainGrid.Y + Canvas1.RenderTransformOrigin.Y * Canvas1.ActualHeight;
                    break;
                }
            }

            // Raising the Z-index lets the flying title draw above sibling tabs;
            // sb_CompletedToInit sets it back to 0.
            System.Windows.Controls.Panel.SetZIndex(TitleBorder, 100);
            System.Windows.Controls.Panel.SetZIndex(this, 100);
            Duration duration = new Duration(AnimationTirage.t3);

            Storyboard sb = new Storyboard();
            sb.AccelerationRatio = 0;
            sb.Completed += sb_CompletedToInit;
            sb.Duration = duration;

            if (!Double.IsPositiveInfinity(locationRBxVise))
            {
                // Converts screen pixels into the viewbox's unscaled units. For example, a viewbox
                // height of 400 with 4 combats of 100 gives 1, so offsets are unchanged; a height
                // of 200 gives 0.5, so offsets double.
                double realScale = viewbox.ActualHeight / nb_controle / _height_combat;
                // Offsets are measured from the viewbox centre. X holds at the start position
                // until t2, then slides to the control by t3.
                double tDepX = (locationTLxReal - locationRBxVise) / realScale;
                double tFinX = (locationRBxVise - locationRBxVise) / realScale;
                double tCom = (locationRBxReal - locationRBxVise) / realScale;

                DoubleAnimationUsingKeyFrames GrowAnimation = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(GrowAnimation, "canvasTranslate");
                Storyboard.SetTargetProperty(GrowAnimation, new PropertyPath("X"));
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tDepX, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tDepX, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tDepX, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tCom, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(GrowAnimation);
            }
            if (!Double.IsPositiveInfinity(locationRByVise))
            {
                double realScale = viewbox.ActualHeight / nb_controle / _height_combat;
                // Y starts at the grid bottom, rises to the viewbox centre (offset 0) by t1, holds
                // until t2, then drops to the control by t3.
                double tDepY = (locationTLyReal - locationRByVise) / realScale;
                double tFinY = (locationRByVise - locationRByVise) / realScale;
                double tCom = (locationRByReal - locationRByVise) / realScale;

                DoubleAnimationUsingKeyFrames GrowAnimation = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(GrowAnimation, "canvasTranslate");
                Storyboard.SetTargetProperty(GrowAnimation, new PropertyPath("Y"));
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tDepY, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tFinY, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tFinY, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                GrowAnimation.KeyFrames.Add(new LinearDoubleKeyFrame { Value = tCom, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(GrowAnimation);
            }


            double currentScale = ((TitleBorder.RenderTransform as TransformGroup).Children.FirstOrDefault() as ScaleTransform).ScaleX;
            DoubleAnimationUsingKeyFrames GrowAnimationX = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(GrowAnimationX, "canvasScale");
            Storyboard.SetTargetProperty(GrowAnimationX, new PropertyPath("(ScaleTransform.ScaleX)"));
            // Scale goes 0, then 2 * nbcontrol_total by t1, holds until t2, then returns to 0 by
            // t3, so the title grows while rising and shrinks while landing on the control.
            GrowAnimationX.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            GrowAnimationX.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 2 * nbcontrol_total, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            GrowAnimationX.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 2 * nbcontrol_total, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            GrowAnimationX.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(GrowAnimationX);

            DoubleAnimationUsingKeyFrames GrowAnimationY = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(GrowAnimationY, "canvasScale");
            Storyboard.SetTargetProperty(GrowAnimationY, new PropertyPath("(ScaleTransform.ScaleY)"));
            GrowAnimationY.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            GrowAnimationY.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 2 * nbcontrol_total, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            GrowAnimationY.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 2 * nbcontrol_total, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            GrowAnimationY.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(GrowAnimationY);

            // Each call builds a new storyboard, so the previous one under the key is removed
            // first to keep a single entry.
            if (AnimationControl.Resources["Story_ToInit"] != null)
                AnimationControl.Resources.Remove("Story_ToInit");
            AnimationControl.Resources.Add("Story_ToInit", sb);

            sb.Begin();
        }

        void sb_CompletedToInit(object sender, EventArgs e)
        {
            // Restores the normal z-order and swaps the placeholder back to the participant saved
            // by the latest AnimeTableauToInit call.
            System.Windows.Controls.Panel.SetZIndex(TitleBorder, 0);
            System.Windows.Controls.Panel.SetZIndex(this, 0);
            this.SetParticipant(_last_participant, _last_participant.position);
            OnEndToInit?.Invoke(this);
        }

        /// <summary>
        /// mise a jour du participant quand deux lifne de tableau se joigne pour ne former qu'une seule ligne
        /// </summary>
        private void SetParticipant(TirageParticipantStruct participant, int position)
        {
            // Finds the first combat holding the position and replaces every slot with that
            // position. It does nothing when no combat matches.
            CombatAnimationStruct combat = _combats.FirstOrDefault(c => this.IsCurrentCombat(c, position));
            if (combat != null)
            {
                int index = this._combats.IndexOf(combat);
                if (this._combats[index].participant1 != null && this._combats[index].participant1.position == position)
                    this._combats[index].participant1 = participant;

                if (this._combats[index].participant2 != null && this._combats[index].participant2.position == position)
                    this._combats[index].participant2 = participant;

                if (this._combats[index].participant3 != null && this._combats[index].participant3.position == position)
                    this._combats[index].participant3 = participant;

                if (this._combats[index].participant4 != null && this._combats[index].participant4.position == position)
                    this._combats[index].participant4 = participant;
            }
        }
    }
}
