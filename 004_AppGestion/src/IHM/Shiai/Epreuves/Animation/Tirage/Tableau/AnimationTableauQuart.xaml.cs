/*
 * Shows a bracket of up to eight fight slots and animates each drawn participant into its slot.
 * Setting Participant pairs the participants into fights, binds one fight per slot control and
 * collapses the slots and connectors that are not needed. Each call to AnimeTableauToInit shows
 * the participant's name in a title. The title rises from the bottom of the host grid to the
 * centre of the viewbox, pauses there, then shrinks into the matching slot. When the storyboard
 * completes, the slot is rebound to a copy of its fight holding the drawn participant, and
 * OnEndToInit is raised so the caller can go on.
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
using System.Windows.Threading;

namespace AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Interaction logic for AnimationTableauQuart.xaml
    /// </summary>
    public partial class AnimationTableauQuart : UserControl, IAnimationTirage
    {
        /// <summary>
        /// Raised from the storyboard's Completed handler once the slot shows the drawn
        /// participant, never when no fight matched.
        /// </summary>
        public event OnEndToInitHandler OnEndToInit;

        /// <summary>
        /// Starts at 8 and is replaced by Init with the number of slots that received a fight; the
        /// animation divides the viewbox height by it to get one slot's rendered height.
        /// </summary>
        public int nb_controle = 8;
        /// <summary>
        /// Design height of a slot control; the animation compares it with the rendered slot height
        /// to scale its offsets.
        /// </summary>
        public static int _height_combat = 100;
        public static int _width_combat = 400;
        public static int nbposition = 4;

        /// <summary>
        /// Assigning a new list through the setter runs Init, which pairs the participants and
        /// binds the slots.
        /// </summary>
        ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        public ObservableCollection<TirageParticipantStruct> Participant { 
            get
            {
                return _participant;
            }
            set
            {
                _participant = value;
                Init();
            }
        }

        /// <summary>
        /// The participant from the latest AnimeTableauToInit call; the Completed handler reads it
        /// once the storyboard ends.
        /// </summary>
        TirageParticipantStruct _last_participant = null;
        ObservableCollection<CombatAnimationStruct> _combats = new ObservableCollection<CombatAnimationStruct>();
        /// <summary>
        /// Slot controls and connectors by their XAML name, so Init can build keys such as "c3" or
        /// "T1_4" from a slot number.
        /// </summary>
        Dictionary<string, FrameworkElement> _controls = new Dictionary<string, FrameworkElement>();

        /// <summary>
        /// Set by Close; once true, AnimeTableauToInit returns at once. A storyboard that is
        /// already running still completes.
        /// </summary>
        bool isClose = false;


        public AnimationTableauQuart(string title)
        {
            InitializeComponent();
            TAB.Content = title;

            // Every slot gets the same design size, matching _width_combat and _height_combat used
            // later to convert offsets.
            c1.Width = _width_combat;
            c2.Width = _width_combat;
            c3.Width = _width_combat;
            c4.Width = _width_combat;
            c5.Width = _width_combat;
            c6.Width = _width_combat;
            c7.Width = _width_combat;
            c8.Width = _width_combat;

            c1.Height = _height_combat;
            c2.Height = _height_combat;
            c3.Height = _height_combat;
            c4.Height = _height_combat;
            c5.Height = _height_combat;
            c6.Height = _height_combat;
            c7.Height = _height_combat;
            c8.Height = _height_combat;

            _controls.Add("c1", c1);
            _controls.Add("c2", c2);
            _controls.Add("c3", c3);
            _controls.Add("c4", c4);
            _controls.Add("c5", c5);
            _controls.Add("c6", c6);
            _controls.Add("c7", c7);
            _controls.Add("c8", c8);

            _controls.Add("T1", T1);
            _controls.Add("T2", T2);
            _controls.Add("T3", T3);
            _controls.Add("T4", T4);
            _controls.Add("T5", T5);
            _controls.Add("T6", T6);
            _controls.Add("T7", T7);
            _controls.Add("T8", T8);

            // Only even-numbered second-level connectors and T1_1_4 / T1_1_8 exist, which is why
            // Init checks ContainsKey before collapsing them.
            _controls.Add("T1_2", T1_2);
            _controls.Add("T1_4", T1_4);
            _controls.Add("T1_6", T1_6);
            _controls.Add("T1_8", T1_8);

            _controls.Add("T1_1_4", T1_1_4);
            _controls.Add("T1_1_8", T1_1_8);

        }

        /// <summary>
        /// Pairs participants in list order: five participants give fights (1,2), (3,4) and (5, no
        /// opponent).
        /// </summary>
        void Init()
        {
            var copy = _participant.ToList();

            // Works on a copy so that removing from the front leaves the public collection
            // untouched.
            while (copy.Count > 0)
            {
                CombatAnimationStruct combat = new CombatAnimationStruct();
                combat.participant1 = copy.FirstOrDefault();
                copy.RemoveAt(0);
                if (copy.Count > 0)
                {
                    combat.participant2 = copy.FirstOrDefault();
                    copy.RemoveAt(0);
                }
                _combats.Add(combat);
            }
            int i = 0;
            // Example: with 3 fights, slots c1–c3 are bound and c4–c8 are collapsed, along with
            // T4–T8, T1_4, T1_6, T1_8, T1_1_4 and T1_1_8.
            for (int c = 1; c <= 8; c++)
            {
                if (_combats.Count >= c)
                {
                    _controls["c" + c.ToString()].DataContext = _combats.ElementAt(c - 1);
                    i++;
                }
                else
                {
                    _controls["c" + c.ToString()].Visibility = Visibility.Collapsed;
                    _controls["T" + c.ToString()].Visibility = Visibility.Collapsed;
                    if(_controls.ContainsKey("T1_" + c.ToString()))
                    {
                        _controls["T1_" + c.ToString()].Visibility = Visibility.Collapsed;
                    }
                    if(_controls.ContainsKey("T1_1_" + c.ToString()))
                    {
                        _controls["T1_1_" + c.ToString()].Visibility = Visibility.Collapsed;
                    }
                }
            }
            // Fights beyond the eighth get no slot and are not counted here.
            nb_controle = i;
        }

        public void Close()
        {
            isClose = true;
        }

        /// <summary>
        /// Builds and starts a storyboard that moves the title from the bottom of Canvas1 to the
        /// viewbox centre, holds it there, then moves it to the slot of the fight holding p's
        /// position. The keyframes sit at AnimationTirage.t0–t3, and the storyboard lasts until t3.
        /// </summary>
        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, bool last)
        {
            if (isClose)
            {
                return;
            }
            this.Title.Content = p.nom + " " + p.serie;
            // Draws seeded participants with a different brush, taken from this control's
            // resources.
            this.Title.Foreground = p.isSerie ? Resources["ColorSerieForeground"] as Brush : Resources["ColorOtherForeground"] as Brush;
            _last_participant = p;

            // Finds the fight by draw position rather than by reference, since p may be a new
            // object for a position already placed.
            CombatAnimationStruct combat = _combats.FirstOrDefault(o => o.participant1.position == _last_participant.position || (o.participant2 != null && o.participant2.position == _last_participant.position));

            // PositiveInfinity is the "no fight found" marker; if it survives, the translation
            // animations are skipped and only the scale and opacity run.
            double _X = double.PositiveInfinity, _XBase = double.PositiveInfinity, _Y = double.PositiveInfinity, _YBase = double.PositiveInfinity;

            double X = double.PositiveInfinity, XBase = double.PositiveInfinity, Y = double.PositiveInfinity, YBase = double.PositiveInfinity;

            if (combat != null)
            {
                foreach (FrameworkElement v in _controls.Values)
                {
                    // Matches by reference, which works because the Completed handler rebinds each
                    // slot to the object it stores in _combats.
                    if (v.DataContext == combat)
                    {
                        double height_ref = viewbox.ActualHeight;
                        double width_ref = viewbox.ActualWidth;

                        //Init
                        Point _p = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                        _XBase = _p.X + width_ref / 2;
                        _YBase = _p.Y + height_ref / 2;

                        // Target point: the slot's corner plus its RenderTransformOrigin, scaled
                        // by the viewbox width and by one slot's share of the viewbox height.
                        Point pt = v.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                        _X = pt.X + v.RenderTransformOrigin.X * width_ref;
                        _Y = pt.Y + v.RenderTransformOrigin.Y * (height_ref / nb_controle);

                        //Fin
                        pt = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));
                        X = pt.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                        XBase = pt.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
                        Y = pt.Y + Canvas1.ActualHeight;
                        YBase = pt.Y + Canvas1.RenderTransformOrigin.Y * Canvas1.ActualHeight;

                        break;
                    }
                }
            }


            // Lifts the title and this control above sibling elements while animating; the
            // Completed handler puts both back to 0.
            Panel.SetZIndex(this.Title, 100);
            Panel.SetZIndex(this, 100);

            var duration = new Duration(AnimationTirage.t3);
            Storyboard sb = new Storyboard();
            sb.AccelerationRatio = 0;
            sb.Completed += sb_CompletedToInit;
            sb.Duration = duration;

            if (!double.IsPositiveInfinity(_XBase))
            {



                // Offsets are divided by the rendered slot height over its design height to bring
                // them back to the unscaled coordinates of the translated element. Example:
                // viewbox height 800 with 4 slots gives 800/4/100 = 2, so a 300-pixel offset
                // becomes 150.
                double _toX = (XBase - _XBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double _fromX = (_XBase - _XBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double _toY = (_X - _XBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                //Animation XX
                System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _xx = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                System.Windows.Media.Animation.Storyboard.SetTargetName(_xx, "canvasTranslate");
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(_xx, new System.Windows.PropertyPath(System.Windows.Media.TranslateTransform.XProperty));
                _xx.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(_toX, KeyTime.FromTimeSpan(AnimationTirage.t0)));
                _xx.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(_toX, KeyTime.FromTimeSpan(AnimationTirage.t1)));
                _xx.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(_toX, KeyTime.FromTimeSpan(AnimationTirage.t2)));
                // X holds at the horizontal offset between Canvas1's origin and the viewbox centre
                // until t2, then moves to the slot's horizontal position at t3.
                _xx.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(_toY, KeyTime.FromTimeSpan(AnimationTirage.t3)));
                sb.Children.Add(_xx);
            }
            if (!double.IsPositiveInfinity(_YBase))
            {
                double _tosY = (_YBase - _YBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double _fromsY = (Y - _YBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                double _fromYBase = (_Y - _YBase) / (viewbox.ActualHeight / nb_controle / _height_combat);
                //Animation YX
                DoubleAnimationUsingKeyFrames _yx = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(_yx, "canvasTranslate");
                Storyboard.SetTargetProperty(_yx, new PropertyPath(TranslateTransform.YProperty));
                // Y starts at the bottom of Canvas1 at t0, reaches the viewbox centre (0) at t1,
                // holds until t2, then moves to the slot's height at t3.
                _yx.KeyFrames.Add(new LinearDoubleKeyFrame(_fromsY, KeyTime.FromTimeSpan(AnimationTirage.t0)));
                _yx.KeyFrames.Add(new LinearDoubleKeyFrame(_tosY, KeyTime.FromTimeSpan(AnimationTirage.t1)));
                _yx.KeyFrames.Add(new LinearDoubleKeyFrame(_tosY, KeyTime.FromTimeSpan(AnimationTirage.t2)));
                _yx.KeyFrames.Add(new LinearDoubleKeyFrame(_fromYBase, KeyTime.FromTimeSpan(AnimationTirage.t3)));
                sb.Children.Add(_yx);
            }

            var s = (((((Title.RenderTransform as TransformGroup).Children)).FirstOrDefault() as ScaleTransform));
            var scaleP = s.ScaleX;
            DoubleAnimationUsingKeyFrames _scale = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(_scale, "canvasScale");
            Storyboard.SetTargetProperty(_scale, new PropertyPath(ScaleTransform.ScaleXProperty));
            // Both scale axes grow from 0 to 3 by t1, hold, and shrink back to 0 as the title
            // lands in the slot at t3.
            _scale.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(AnimationTirage.t0)));
            _scale.KeyFrames.Add(new LinearDoubleKeyFrame(3, KeyTime.FromTimeSpan(AnimationTirage.t1)));
            _scale.KeyFrames.Add(new LinearDoubleKeyFrame(3, KeyTime.FromTimeSpan(AnimationTirage.t2)));
            _scale.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(AnimationTirage.t3)));
            sb.Children.Add(_scale);

            DoubleAnimationUsingKeyFrames _scaleY = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(_scaleY, "canvasScale");
            Storyboard.SetTargetProperty(_scaleY, new PropertyPath("(ScaleTransform.ScaleY)"));
            _scaleY.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(AnimationTirage.t0)));
            _scaleY.KeyFrames.Add(new LinearDoubleKeyFrame(3, KeyTime.FromTimeSpan(AnimationTirage.t1)));
            _scaleY.KeyFrames.Add(new LinearDoubleKeyFrame(3, KeyTime.FromTimeSpan(AnimationTirage.t2)));
            _scaleY.KeyFrames.Add(new LinearDoubleKeyFrame(0, KeyTime.FromTimeSpan(AnimationTirage.t3)));
            sb.Children.Add(_scaleY);

            // Each listed animation's participant list is dimmed to 0.7 during the move; it
            // returns to full opacity only when this draw is the last one.
            foreach (AnimationTableauQuart anim in anims)
            {
                //Animation Opacity
                System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames _op = new System.Windows.Media.Animation.DoubleAnimationUsingKeyFrames();
                System.Windows.Media.Animation.Storyboard.SetTarget(_op, anim.ListParticipant);
                System.Windows.Media.Animation.Storyboard.SetTargetProperty(_op, new System.Windows.PropertyPath("Opacity"));
                _op.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.7, KeyTime.FromTimeSpan(AnimationTirage.t0)));
                _op.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.7, KeyTime.FromTimeSpan(AnimationTirage.t1)));
                _op.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(0.7, KeyTime.FromTimeSpan(AnimationTirage.t2)));
                _op.KeyFrames.Add(new System.Windows.Media.Animation.LinearDoubleKeyFrame(last ? 1 : 0.7, KeyTime.FromTimeSpan(AnimationTirage.t3)));
                sb.Children.Add(_op);
            }

            // Replaces any earlier storyboard under the same key; a ResourceDictionary rejects Add
            // for a key it already holds.
            if (AnimationControl.Resources["Story_ToInit"] != null)
            {
                AnimationControl.Resources.Remove("Story_ToInit");
            }
            AnimationControl.Resources.Add("Story_ToInit", sb);
            sb.Begin();
        }



        /// <summary>
        /// Runs when the storyboard ends: it writes the drawn participant into its fight so the
        /// slot's bindings show it.
        /// </summary>
        void sb_CompletedToInit(object sender, EventArgs e)
        {
            Panel.SetZIndex(this.Title, 0);
            Panel.SetZIndex(this, 0);
            CombatAnimationStruct combat = _combats.FirstOrDefault(o => o.participant1.position == _last_participant.position || (o.participant2 != null && o.participant2.position == _last_participant.position));
            if (combat == null)
            {
                return;
            }
            // A new fight object replaces the old one rather than being edited in place. The
            // slot's DataContext is then set to it, which both refreshes the bindings and keeps
            // the reference match in AnimeTableauToInit working.
            int i = _combats.IndexOf(combat);
            CombatAnimationStruct clone = new CombatAnimationStruct();
            // Only the side whose position equals the drawn participant's is replaced; the other
            // side keeps its current participant or stays null.
            clone.participant1 = combat.participant1.position == _last_participant.position ? _last_participant : combat.participant1;
            clone.participant2 = combat.participant2 != null && combat.participant2.position == _last_participant.position ? _last_participant : combat.participant2;
            // A line is visible when its side has an id of 0; the second line is also visible when
            // there is no second participant.
            clone.line1 = clone.participant1.id == 0 ? Visibility.Visible : Visibility.Collapsed;
            clone.line2 = clone.participant2 == null || clone.participant2.id == 0 ? Visibility.Visible : Visibility.Collapsed;
            _combats[i] = clone;
            _controls["c" + (i + 1).ToString()].DataContext = _combats.ElementAt(i);
            if (OnEndToInit != null)
            {
                OnEndToInit(this);
            }
        }
    }

}
