/*
 * Lays out one tab of a bracket with up to eight combat slots, and animates each drawn participant
 * flying into its slot. Setting Participant runs Init, which groups the list into combats of two
 * or four participants, binds them to the c1_r…c8_r controls, and hides unused slots and
 * connectors. That has to happen before any animation call. AnimeTableauToInit puts a blank
 * placeholder at the participant's position and flies the title from the bottom of the outer grid,
 * through the viewbox centre, into the slot. When the flight ends, sb_CompletedToInit swaps the
 * real participant back in and raises OnEndToInit; once Close is called, later animations no
 * longer start.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Collections.ObjectModel;
using AppGestion.IHM.Tools.Animation;
using System.Windows.Media;

using AppGestion.noyau.model;
using System.Windows.Controls.Primitives;

namespace AppGestion.IHM.Individuel.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Interaction logic for AnimationTableauQuart.xaml
    /// </summary>
    public partial class AnimationTableauQuart : UserControl , IAnimationTirage
    {
        #region Variables
        /// <summary>
        /// Design size of one combat control, shared by every instance. _height_combat is also the
        /// reference height that AnimeTableauToInit uses to turn screen offsets into viewbox units.
        /// </summary>
        public static int _height_combat = 100;
        public static int _width_combat = 400;
        /// <summary>
        /// Shared across instances. Below 64, Init puts two participants per combat (slots 1 and 3)
        /// and tells each AnimationCombat to show 2 places; from 64 up it fills all four slots.
        /// </summary>
        public static int positions_total = 4;
        /// <summary>
        /// The peak scale of the title flight is twice this value, which is 8 with the default of
        /// 4.
        /// </summary>
        public static int nbcontrol_total = 4;
        public static int max_1 = 0;
        public static int max_2 = 0;
        /// <summary>
        /// Starts at 8, but Init overwrites it with the number of combats actually bound.
        /// AnimeTableauToInit divides the viewbox height by it to get the rendered height of one
        /// row.
        /// </summary>
        public int nb_controle = 8; // nb table par ecran
        /// <summary>
        /// Keyed by XAML element name, so Init can build names such as "c3_r" or "T1_1_8_l" from a
        /// loop index.
        /// </summary>
        private Dictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();
        private ObservableCollection<CombatAnimationStruct> _combats = new ObservableCollection<CombatAnimationStruct>();
        private ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        /// <summary>
        /// Set by Close; once it is true, AnimeTableauToInit returns at once.
        /// </summary>
        private bool isClose = false;
        /// <summary>
        /// Kept between the start of the flight and sb_CompletedToInit, which puts it back into its
        /// slot.
        /// </summary>
        TirageParticipantStruct _last_participant = null;
        private int _tab = 0;
        #endregion
        #region Constructeur
        public AnimationTableauQuart(int tab)
        {
            this.InitializeComponent();
            _tab = tab;

            String lib_tab;

            // Maps the 1-based tab number to a letter: 1 gives code 65, 'A', and 2 gives 'B'.
            lib_tab = Convert.ToChar(tab - 1 + 65).ToString();

            this.TAB.Content = "Tab " + lib_tab;
            // on crée tout
            _controls.Add("c1_r", c1_r);
            _controls.Add("c2_r", c2_r);
            _controls.Add("c3_r", c3_r);
            _controls.Add("c4_r", c4_r);
            _controls.Add("c5_r", c5_r);
            _controls.Add("c6_r", c6_r);
            _controls.Add("c7_r", c7_r);
            _controls.Add("c8_r", c8_r);
            this.c1_r.Width = _width_combat;
            this.c2_r.Width = _width_combat;
            this.c3_r.Width = _width_combat;
            this.c4_r.Width = _width_combat;
            this.c5_r.Width = _width_combat;
            this.c6_r.Width = _width_combat;
            this.c7_r.Width = _width_combat;
            this.c8_r.Width = _width_combat;
            this.c1_r.Height = _height_combat;
            this.c2_r.Height = _height_combat;
            this.c3_r.Height = _height_combat;
            this.c4_r.Height = _height_combat;
            this.c5_r.Height = _height_combat;
            this.c6_r.Height = _height_combat;
            this.c7_r.Height = _height_combat;
            this.c8_r.Height = _height_combat;


            // Connector elements for both sides. The T1_n, T1_1_n and T1_1_1_n names exist only
            // for some values of n, so Init checks ContainsKey before touching them.
            _controls.Add("T1_r", T1_r);
            _controls.Add("T2_r", T2_r);
            _controls.Add("T3_r", T3_r);
            _controls.Add("T4_r", T4_r);
            _controls.Add("T5_r", T5_r);
            _controls.Add("T6_r", T6_r);
            _controls.Add("T7_r", T7_r);
            _controls.Add("T8_r", T8_r);
            _controls.Add("T1_2_r", T1_2_r);
            _controls.Add("T1_4_r", T1_4_r);
            _controls.Add("T1_6_r", T1_6_r);
            _controls.Add("T1_8_r", T1_8_r);
            _controls.Add("T1_1_4_r", T1_1_4_r);
            _controls.Add("T1_1_8_r", T1_1_8_r);
            _controls.Add("T1_1_1_8_r", T1_1_1_8_r);

            _controls.Add("T1_l", T1_l);
            _controls.Add("T2_l", T2_l);
            _controls.Add("T3_l", T3_l);
            _controls.Add("T4_l", T4_l);
            _controls.Add("T5_l", T5_l);
            _controls.Add("T6_l", T6_l);
            _controls.Add("T7_l", T7_l);
            _controls.Add("T8_l", T8_l);
            _controls.Add("T1_2_l", T1_2_l);
            _controls.Add("T1_4_l", T1_4_l);
            _controls.Add("T1_6_l", T1_6_l);
            _controls.Add("T1_8_l", T1_8_l);
            _controls.Add("T1_1_4_l", T1_1_4_l);
            _controls.Add("T1_1_8_l", T1_1_8_l);
            _controls.Add("T1_1_1_8_l", T1_1_1_8_l);
        }
        #endregion
        #region Public
        public event OnEndToInitHandler OnEndToInit;

        /// <summary>
        /// Assigning runs Init at once, so the grouping and nb_controle depend on positions_total
        /// at that moment.
        /// </summary>
        public ObservableCollection<TirageParticipantStruct> Participant
        {
            set
            {
                _participant = value;
                Init();
            }
            get
            {
                return _participant;
            }
        }
        #endregion
        #region Private
        private void Init()
        {
            // Odd tab numbers count as the left side.
            Boolean gauche = _tab % 2 == 1;
            // masque tout les controles de la liste
            foreach (String str in _controls.Keys)
            {
                // Contains is case-sensitive, so only the "T" connector keys match, never the "c"
                // combat keys; every connector with this suffix is hidden.
                if (str.Contains("T") && str.Contains(gauche ? "_l" : "_r"))
                {
                    _controls[str].Visibility = Visibility.Hidden;
                }
            }

            // The opposite suffix. Its connectors stay visible except where the loop below leaves
            // a slot empty.
            String lib_tab = gauche ? "_r" : "_l";
            // rempli les combats
            List<TirageParticipantStruct> liste = _participant.ToList();
            // Takes participants from the copy in order. Example with positions_total 4 and five
            // participants: the combats are (p1, p2), (p3, p4) and (p5), with the second
            // participant stored in participant3 and the last combat holding only participant1.
            while (liste.Count > 0)
            {
                CombatAnimationStruct combat = new CombatAnimationStruct();
                if (AnimationTableauQuart.positions_total < 64)
                {
                    combat.participant1 = liste.FirstOrDefault();
                    liste.RemoveAt(0);
                    if (liste.Count > 0)
                    {
                        combat.participant3 = liste.FirstOrDefault();
                        liste.RemoveAt(0);
                    }
                }
                else
                {
                    combat.participant1 = liste.FirstOrDefault();
                    liste.RemoveAt(0);
                    if (liste.Count > 0)
                    {
                        combat.participant2 = liste.FirstOrDefault();
                        liste.RemoveAt(0);
                    }
                    if (liste.Count > 0)
                    {
                        combat.participant3 = liste.FirstOrDefault();
                        liste.RemoveAt(0);
                    }
                    if (liste.Count > 0)
                    {
                        combat.participant4 = liste.FirstOrDefault();
                        liste.RemoveAt(0);
                    }
                }
                _combats.Add(combat);
            }

            int nb_controle = 0;
            // Only eight slots exist, so combats after the eighth get no control.
            for (int i = 1; i < 9; i++)
            {
                if (_combats.Count >= i)
                {
                    (_controls["c" + i.ToString() + "_r"] as AnimationCombat).Init(positions_total < 64 ? 2 : 4);
                    _controls["c" + i.ToString() + "_r"].DataContext = _combats.ElementAt(i - 1);
                    nb_controle++;
                }
                else
                {
                    // For an empty slot, hides the combat and the connectors leading from it.
                    // Example: i = 6 finds T6 and T1_6 but neither T1_1_6 nor T1_1_1_6, so two
                    // connectors are hidden; i = 8 hides four.
                    _controls["c" + i.ToString() + "_r"].Visibility = Visibility.Hidden;
                    _controls["T" + i.ToString() + lib_tab].Visibility = Visibility.Hidden;
                    if (_controls.ContainsKey("T1_" + i.ToString() + lib_tab))
                        _controls["T1_" + i.ToString() + lib_tab].Visibility = Visibility.Hidden;
                    if (_controls.ContainsKey("T1_1_" + i.ToString() + lib_tab))
                        _controls["T1_1_" + i.ToString() + lib_tab].Visibility = Visibility.Hidden;
                    if (_controls.ContainsKey("T1_1_1_" + i.ToString() + lib_tab))
                        _controls["T1_1_1_" + i.ToString() + lib_tab].Visibility = Visibility.Hidden;
                }
            }
            this.nb_controle = nb_controle;
        }
        #endregion
        #region IAnimationTirage
        public void Close()
        {
            isClose = true;
        }
        /// <summary>
        /// A combat matches when any of its slots holds the position. An empty slot counts as
        /// position 0, so a position of 0 matches any combat that has an empty slot.
        /// </summary>
        private Boolean IsCurrentCombat(CombatAnimationStruct combat, int position)
        {
            Boolean ret = false;
            ret |= (combat.participant1?.position ?? 0) == position;
            ret |= (combat.participant2?.position ?? 0) == position;
            ret |= (combat.participant3?.position ?? 0) == position;
            ret |= (combat.participant4?.position ?? 0) == position;
            return ret;
        }
        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, Boolean last)
        {
            if (isClose) { return; }
            // The title shows name and series, coloured by isSerie from the control's resources.
            Title.Content = p.nom + " " + p.serie;
            this.Flags1.Source = p.flag;
            Title.Foreground = (p.isSerie ? this.Resources["ColorSerieForeground"] : this.Resources["ColorOtherForeground"] ) as System.Windows.Media.Brush;

            _last_participant = p;
            // Blanks the slot while the title is in flight. "{0,N}" pads an empty string to N
            // spaces with N = name length + 5, so "ABC" gives 8 spaces. The position is kept, so
            // the lookup just below still finds the combat.
            SetParticipant(new TirageParticipantStruct() { id = 0, position = p.position, current = true, nom = String.Format("{0," + (p.nom.Count()+5)+"}","") }, p.position);
            CombatAnimationStruct combat = _combats.FirstOrDefault(c => IsCurrentCombat(c, _last_participant.position));
            double x1 = double.PositiveInfinity;
            double x2 = double.PositiveInfinity;
            double dt_x = double.PositiveInfinity;
            double vo_x = double.PositiveInfinity;

            double y1 = double.PositiveInfinity;
            double y2 = double.PositiveInfinity;
            double dt_y = double.PositiveInfinity;
            double vo_y = double.PositiveInfinity;

            // With no matching combat, every coordinate stays infinite and only the two scale
            // animations are added.
            if (combat != null)
            {
                foreach (FrameworkElement control in _controls.Values)
                {
                    // The first registered control bound to this combat becomes the flight target.
                    if (control.DataContext != combat)
                        continue;

                    double canvascombat_height = viewbox.ActualHeight;
                    double canvascombat_width = viewbox.ActualWidth;

                    // vo is the viewbox centre in Canvas1 coordinates, the origin that the
                    // translate offsets are measured from.
                    Point canvascombatinframe = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    vo_x = canvascombatinframe.X + canvascombat_width / 2;
                    vo_y = canvascombatinframe.Y + canvascombat_height / 2;

                    Point combatcontrol = control.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    // Target point: the control's corner plus its RenderTransformOrigin, scaled by
                    // the viewbox width and by one row's height (viewbox height / nb_controle).
                    x1 = combatcontrol.X + control.RenderTransformOrigin.X * canvascombat_width;
                    y1 = combatcontrol.Y + control.RenderTransformOrigin.Y * (canvascombat_height / nb_controle);

                    Point canvas_orign = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                    // Start point: horizontally at Canvas1's RenderTransformOrigin, vertically at
                    // its bottom edge.
                    x2 = canvas_orign.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                    dt_x = canvas_orign.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                    y2 = canvas_orign.Y + Canvas1.ActualHeight;
                    dt_y = canvas_orign.Y + Canvas1.RenderTransformOrigin.Y * Canvas1.ActualHeight;

                    break;
                }
            }

            // Raised so the title and this tab draw above siblings during the flight;
            // sb_CompletedToInit resets both to 0.
            Panel.SetZIndex(TitleBorder, 100);
            Panel.SetZIndex(this, 100);

            // The storyboard lasts until t3, the time of the last keyframe.
            Duration dtime = new Duration(AnimationTirage.t3);
            Storyboard sb = new Storyboard();
            sb.AccelerationRatio = 0.0;
            sb.Completed += new EventHandler(sb_CompletedToInit);
            sb.Duration = dtime;
            if (!double.IsPositiveInfinity(vo_x))
            {
                // Screen offsets are divided by rendered row height over design height. Example: a
                // viewbox 400 high with 8 rows gives 50 / 100 = 0.5, so a 100-pixel offset becomes
                // 200 units. nb_controle is nonzero here because a combat was found.
                double X_2 = (x2 - vo_x) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double X_vo = (vo_x-vo_x) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double X_1 = (x1 - vo_x) / (viewbox.ActualHeight / nb_controle / _height_combat);

                DoubleAnimationUsingKeyFrames DA_translate = new DoubleAnimationUsingKeyFrames();
                DA_translate.SetValue(Storyboard.TargetNameProperty, "canvasTranslate");
                DA_translate.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath("X"));
                // Horizontally, the title holds at the start column until t2, then slides to the
                // slot by t3.
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = X_2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = X_2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = X_2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = X_1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(DA_translate);
            }
            if (!double.IsPositiveInfinity(vo_y))
            {
                double Y_2 = (y2 - vo_y) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double Y_vo = (vo_y - vo_y) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double Y_1 = (y1 - vo_y) / (viewbox.ActualHeight / nb_controle / _height_combat);

                DoubleAnimationUsingKeyFrames DA_translate = new DoubleAnimationUsingKeyFrames();
                DA_translate.SetValue(Storyboard.TargetNameProperty, "canvasTranslate");
                DA_translate.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath("Y"));
                // Vertically, it rises from the bottom edge to the viewbox centre by t1, holds
                // until t2, then drops to the slot by t3.
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = Y_2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = Y_vo, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = Y_vo, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                DA_translate.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = Y_1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(DA_translate);
            }
            double max_x = ((TitleBorder.RenderTransform as TransformGroup).Children.FirstOrDefault() as ScaleTransform).ScaleX;


            DoubleAnimationUsingKeyFrames DA_scalex = new DoubleAnimationUsingKeyFrames();
            DA_scalex.SetValue(Storyboard.TargetNameProperty, "canvasScale");
            DA_scalex.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath("(ScaleTransform.ScaleX)"));
            // Grows from nothing to nbcontrol_total * 2 by t1, holds until t2, and shrinks back to
            // 0 as it lands at t3.
            DA_scalex.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0.0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            DA_scalex.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = nbcontrol_total*2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            DA_scalex.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = nbcontrol_total*2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            DA_scalex.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(DA_scalex);


            DoubleAnimationUsingKeyFrames DA_scaley = new DoubleAnimationUsingKeyFrames();
            DA_scaley.SetValue(Storyboard.TargetNameProperty, "canvasScale");
            DA_scaley.SetValue(Storyboard.TargetPropertyProperty, new PropertyPath("(ScaleTransform.ScaleY)"));
            DA_scaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0.0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            DA_scaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = nbcontrol_total*2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            DA_scaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = nbcontrol_total*2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            DA_scaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(DA_scaley);


            // ResourceDictionary.Add throws on a duplicate key, so the storyboard from a previous
            // call is removed first.
            if (this.AnimationControl.Resources["Story_ToInit"] != null)
                this.AnimationControl.Resources.Remove("Story_ToInit");

            this.AnimationControl.Resources.Add("Story_ToInit", sb);
            sb.Begin();
        }


        /// <summary>
        /// Runs when the flight ends. It lowers the Z-order, replaces the blank placeholder with
        /// the stored participant, then raises OnEndToInit.
        /// </summary>
        private void sb_CompletedToInit(object sender, EventArgs e)
        {
            Panel.SetZIndex(TitleBorder, 0);
            Panel.SetZIndex(this, 0);
            SetParticipant(_last_participant, _last_participant.position);
            if (OnEndToInit != null)
                OnEndToInit(this);
        }

        #endregion

        /// <summary>
        /// In the first combat that holds the position, replaces every slot whose participant is at
        /// that position. Empty slots are skipped here, unlike IsCurrentCombat where they count as
        /// 0. Nothing happens when no combat holds the position.
        /// </summary>
        private void SetParticipant(TirageParticipantStruct participant, int position)
        {
            CombatAnimationStruct combat = _combats.FirstOrDefault(c => IsCurrentCombat(c, position));

            if (combat != null){
                int indexcombat = _combats.IndexOf(combat);
                if (_combats[indexcombat].participant1 != null && _combats[indexcombat].participant1.position == position){
                    _combats[indexcombat].participant1 = participant;
                }
                if (_combats[indexcombat].participant2 != null && _combats[indexcombat].participant2.position == position){
                    _combats[indexcombat].participant2 = participant;
                }
                if (_combats[indexcombat].participant3 != null && _combats[indexcombat].participant3.position == position){
                    _combats[indexcombat].participant3 = participant;
                }
                if (_combats[indexcombat].participant4 != null && _combats[indexcombat].participant4.position == position){
                    _combats[indexcombat].participant4 = participant;
                }
            }
        }
    }
}
