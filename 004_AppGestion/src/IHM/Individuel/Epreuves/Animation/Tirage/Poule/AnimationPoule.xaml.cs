/*
 * Shows one pool of a draw as a coloured card listing its participant slots, and animates each
 * drawn participant into it. The constructor picks the pool's colour from its place in the grid
 * and sizes the list from the static combat width, which GetNbColonne chooses for the whole draw.
 * AnimeTableauToInit shows the participant's name, grows the card out of a point on the host grid
 * and shrinks it back while dimming the other pools. On completion sb_CompletedToInit puts that
 * participant in the placeholder slot and raises OnEndToInit. Close stops later draws from
 * animating.
 */
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Animation;
using System.Windows;
using System.Windows.Media.Effects;
using System.Windows.Media;
using AppGestion.Controles;
using AppGestion.IHM.Tools;
using Tools.Outils;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Epreuves.Animation.Tirage.Poule
{
    public partial class AnimationPoule : UserControl, IAnimationTirage
    {
        #region Fields
        /// <summary>
        /// Number of rows of the pool grid, set from nbligne; it sets the peak zoom of the draw
        /// animation.
        /// </summary>
        int _max = 2;
        /// <summary>
        /// Combat width in layout units, shared by every pool. GetNbColonne overwrites it and the
        /// constructor reads it, so GetNbColonne must run before the pools are built for the chosen
        /// width to apply.
        /// </summary>
        public static int _width_combat = 200;
        /// <summary>
        /// Slots shown in ListParticipant; the slot with id 0 is the one the next drawn participant
        /// fills.
        /// </summary>
        ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        int _poule = 0;
        /// <summary>
        /// Participant being animated, kept until the storyboard completes so the completion
        /// handler can put it in the list.
        /// </summary>
        TirageParticipantStruct _last_participant = null;

        /// <summary>
        /// Once set by Close, AnimeTableauToInit starts no new animation; a running one still
        /// completes.
        /// </summary>
        bool isClose = false;
        #endregion

        public ObservableCollection<TirageParticipantStruct> Participant
        {
            get { return _participant; }
            set
            {
                _participant = value;
            }
        }
        #region Constructor public
        public AnimationPoule(int poule, int count, int nbcol, int nbligne)
        {
            InitializeComponent();
            _poule = poule;
            _max = nbligne;
            Title.Content = "P." + poule.ToString();
            int p = poule;
            // With an even column count, consecutive numbers would give the same colours in every
            // row, so p is shifted by one on odd rows to make a checkerboard. For example, with 4
            // columns pool 5 is in row 1, becomes 6 and takes couleur2, while pool 1 in row 0
            // stays odd and takes couleur1.
            if (nbcol % 2 == 0)
            {
                if ((poule - 1) / nbcol % 2 == 1)
                {
                    p++;
                }
            }
            var comp = DialogControleur.DC.competition;
            ConstantCouleur c = ConstantCouleur.couleur02;
                // The competition's colour names are parsed as ConstantCouleur values; the chosen
                // value selects the resource Color{value}Background.
                Enum.TryParse<ConstantCouleur>(comp.couleur1, out c);
            if (p % 2 == 0)
            {
                c = ConstantCouleur.couleur02;
                Enum.TryParse<ConstantCouleur>(comp.couleur2, out c);
            }
            
            // The key is removed first because Add throws on a key that already exists.
            Resources.Remove("ColorRadialBackground");
            Resources.Add("ColorRadialBackground", Resources["Color" + c.ToString() + "Background"]);

            ListParticipant.ItemsSource = _participant;
            ListParticipant.Width = _width_combat + 20;
            // Each slot gets 40 units of height, the same figure GetNbColonne uses per row.
            ListParticipant.Height = 40 * count;
            
        }
        public void Close()
        {
            isClose = true;
        }
        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, bool last)
        {
            if (isClose) return;

            _last_participant = p;
            Title2.Content = p.nom + " " + p.serie;
            Title2.Foreground = p.isSerie ? Resources["ColorSerieForeground"] as Brush : Resources["ColorOtherForeground"] as Brush;
            Flags1.Source = p.flag;
            // Needs a slot with id 0; without one FirstOrDefault returns null and this throws. The
            // placeholder is flagged current and given as many spaces as the drawn name has
            // characters, since {0,N} pads an empty string to N columns.
            _participant.FirstOrDefault(o => o.id == 0).current = true;
            _participant.FirstOrDefault(o => o.id == 0).nom = string.Format("{0," + p.nom.Count().ToString() + "}", "");
            // Raised so the card and its title draw above the neighbouring pools during the zoom.
            Panel.SetZIndex(Title2Border, 100);
            Panel.SetZIndex(this, 100);
            double x12 = double.PositiveInfinity;
            double x1 = double.PositiveInfinity;
            double x2 = double.PositiveInfinity;
            double x22 = double.PositiveInfinity;
            double y1 = double.PositiveInfinity;
            double y2 = double.PositiveInfinity;
            double y21 = double.PositiveInfinity;
            double y22 = double.PositiveInfinity;

            // w holds the viewbox height and w2 its width.
            double w = viewbox.ActualHeight, w2 = viewbox.ActualWidth;
            Point p1Canvas2 = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));

            // Centre of the viewbox in Canvas1 coordinates; x12 and y21 equal it, so the final
            // translation is zero and the card ends in place.
            x22 = p1Canvas2.X + w2 / 2;
            y22 = p1Canvas2.Y + w / 2;
            x12 = x22;
            y21 = y22;

            // Transforming Canvas1 to itself gives (0,0), so x1 and y1 are Canvas1's
            // render-transform origin and y2 its bottom edge.
            Point p12Canvas2 = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));
            x1 = p12Canvas2.X + (Canvas1.RenderTransformOrigin.X) * (Canvas1.ActualWidth);
            x2 = p12Canvas2.X + (Canvas1.RenderTransformOrigin.X) * (Canvas1.ActualWidth);
            y2 = p12Canvas2.Y + Canvas1.ActualHeight;
            y1 = p12Canvas2.Y + (Canvas1.RenderTransformOrigin.Y) * (Canvas1.ActualHeight);

            Duration DaTranslate = new Duration(AnimationTirage.t3);
            Storyboard sb = new Storyboard();
            sb.AccelerationRatio = 0;
            sb.Completed += sb_CompletedToInit;
            sb.Duration = DaTranslate;
            if (!Double.IsPositiveInfinity(x22))
            {
                // Offsets are divided by the viewbox width over _width_combat, turning Canvas1
                // pixels into the units of the viewbox content; with a 400-pixel viewbox and width
                // 200, each offset is halved.
                double ax1 = (x1 - x22) / (viewbox.ActualWidth / _width_combat);
                double ax2 = (x2 - x22) / (viewbox.ActualWidth / _width_combat);
                double ax12 = (x12 - x22) / (viewbox.ActualWidth / _width_combat);
                DoubleAnimationUsingKeyFrames daclose1 = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(daclose1, "canvasTranslate");
                Storyboard.SetTargetProperty(daclose1, new PropertyPath(TranslateTransform.XProperty));
                // X holds at the start point until t1, moves to x2 (the same X) by t2 and returns
                // to 0 at t3.
                daclose1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ax1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                daclose1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ax1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                daclose1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ax2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                daclose1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ax12, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(daclose1);
            }
            if (!Double.IsPositiveInfinity(y22))
            {
                double ay1 = (y1 - y22) / (viewbox.ActualWidth / _width_combat);
                double ay2 = (y2 - y22) / (viewbox.ActualWidth / _width_combat);
                double ay21 = (y21 - y22) / (viewbox.ActualWidth / _width_combat);
                DoubleAnimationUsingKeyFrames daclose2 = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(daclose2, "canvasTranslate");
                Storyboard.SetTargetProperty(daclose2, new PropertyPath(TranslateTransform.YProperty));
                // Y starts at the origin point, reaches the bottom of Canvas1 by t1, holds until
                // t2, then returns to 0 by t3.
                daclose2.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ay1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                daclose2.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ay2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                daclose2.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ay2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                daclose2.KeyFrames.Add(new LinearDoubleKeyFrame { Value = ay21, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(daclose2);
            }

            double d = canvasScale.ScaleX;
            DoubleAnimationUsingKeyFrames sa3 = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(sa3, "canvasScale");
            Storyboard.SetTargetProperty(sa3, new PropertyPath("(ScaleTransform.ScaleX)"));
            sa3.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            // Integer arithmetic: _max 5 gives a peak scale of 7 and _max 4 gives 6. The card
            // grows from 0, holds, then shrinks back to 0.
            sa3.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 3 * _max / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            sa3.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 3 * _max / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            sa3.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(sa3);

            DoubleAnimationUsingKeyFrames sa4 = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(sa4, "canvasScale");
            Storyboard.SetTargetProperty(sa4, new PropertyPath("(ScaleTransform.ScaleY)"));
            sa4.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
            sa4.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 3 * _max / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
            sa4.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 3 * _max / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
            sa4.KeyFrames.Add(new LinearDoubleKeyFrame { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
            sb.Children.Add(sa4);

            // Every entry of anims is cast to AnimationPoule. Their lists stay at opacity .7 and
            // return to full opacity at t3 only for the last draw.
            foreach (AnimationPoule cBI in anims)
            {
                DoubleAnimationUsingKeyFrames fadeInAnimation1 = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTarget(fadeInAnimation1, cBI.ListParticipant);
                Storyboard.SetTargetProperty(fadeInAnimation1, new PropertyPath("Opacity"));
                fadeInAnimation1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = .7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                fadeInAnimation1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = .7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                fadeInAnimation1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = .7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                fadeInAnimation1.KeyFrames.Add(new LinearDoubleKeyFrame { Value = last ? 1 : .7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(fadeInAnimation1);
            }
            // Store the Storyboard in Resources for later access
            if (AnimationControl.Resources["Story_ToInit"] != null)
            {
                // Replaces the previous storyboard kept under this key, since Add would throw on a
                // duplicate.
                AnimationControl.Resources.Remove("Story_ToInit");
            }
            AnimationControl.Resources.Add("Story_ToInit", sb);
            sb.Begin();
        }

        private void sb_CompletedToInit(object sender, EventArgs e)
        {

            Panel.SetZIndex(Title2Border, 0);
            Panel.SetZIndex(this, 0);

            // The placeholder is unflagged before being replaced, and the drawn participant takes
            // its index so slot order is kept; the collection reports the replacement to
            // ListParticipant.
            _participant.FirstOrDefault(o => o.id == 0).current = false;
            TirageParticipantStruct todelete = _participant.FirstOrDefault(o => o.id == 0);
            int index = _participant.IndexOf(todelete);
            _participant[index] = _last_participant;
            // Listeners are notified only after the list holds the new participant.
            if (OnEndToInit != null)
            {
                OnEndToInit(this);
            }
        }
        #endregion

        public event OnEndToInitHandler OnEndToInit;

        /// <summary>
        /// Tries combat widths 200 to 900 in steps of 100 and keeps the one whose grid of pools
        /// comes closest to a 16:9 ratio, then returns the column count for it. For example, 4
        /// pools of 4 rows: width 300 gives 2 columns and 2 rows, ratio 600/320 = 1.875, off by
        /// about 0.1, the best of the eight, so 300 is stored and 2 returned.
        /// </summary>
        public static int GetNbColonne(int nbpoule, int max)
        {
            int w_g = 200;
            double scale = 1000.0f;
            double scale2 = 1000f;
            int res_w = 200;
            while (w_g < 1000)
            {
                // A pool is w_g wide and 40*max high, so a 16:9 grid needs columns² ≈
                // nbpoule*max*40*16/(9*w_g).
                int nbcol2 = (int)Math.Round(Math.Sqrt(1.0 * nbpoule * max * 40 * 16 / (9 * w_g)), 0);
                nbcol2 = nbcol2 == 0 ? 1 : nbcol2;
                int rem = 0;
                int res2 = Math.DivRem(nbpoule, nbcol2, out rem);
                // Rows are the ceiling of nbpoule over the column count.
                res2 = rem == 0 ? res2 : res2 + 1;
                double c2 = 1.0 * nbcol2 * w_g / (1.0 * 40 * max * res2);
                scale2 = c2 - 16.0f / 9;
                // The strict comparison keeps the smaller width on ties.
                if (Math.Abs(scale2) < scale)
                {
                    scale = Math.Abs(scale2);
                    res_w = w_g;
                }
                w_g += 100;
            }
            // Sets the static width shared by every pool as a side effect.
            _width_combat = res_w;
            double c = 1.0 * nbpoule * max * 40 * 16 / (9 * res_w);

            // Recomputes the column count from the chosen width with the same rounding as the
            // loop.
            return (int)Math.Round(Math.Sqrt(c), 0);
        }

        private void Border_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Hides a slot's flag border when its participant has no flag; values of other types
            // are ignored.
            if (!(e.NewValue is TirageParticipantStruct)) return;
            if ((e.NewValue as TirageParticipantStruct).flag == null)
            {
                (sender as Border).Visibility = Visibility.Collapsed;
            }
            else
            {
                (sender as Border).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Applies the same visibility rule when the border loads, reading its current DataContext.
        /// </summary>
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            Border b = (sender as Border);
            if ((b.DataContext as TirageParticipantStruct).flag == null)
            {
                (sender as Border).Visibility = Visibility.Collapsed;
            }
            else
            {
                (sender as Border).Visibility = Visibility.Visible;
            }
        }
    }
}
