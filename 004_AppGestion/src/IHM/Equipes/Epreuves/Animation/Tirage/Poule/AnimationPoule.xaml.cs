/*
 * Shows one pool of a draw as a coloured, titled list of participants, and animates each drawn
 * participant's label flying into it. The static GetNbColonne sets the shared _width_combat, which
 * each constructor uses for the list width and each animation uses to scale canvas distances, so
 * it is meant to run before pools are built. For each draw, AnimeTableauToInit marks the list's
 * id-0 placeholder and starts a storyboard that moves and scales the label from the host grid into
 * the pool while dimming every pool. When the storyboard completes, sb_CompletedToInit swaps the
 * placeholder for the drawn participant and raises OnEndToInit. Close stops later draws from
 * animating.
 */
using AppGestion.Controles;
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

namespace AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour AnimationPoule.xaml
    /// </summary>
    public partial class AnimationPoule : UserControl, IAnimationTirage
    {
        /// <summary>
        /// Shared by every pool. GetNbColonne overwrites it with the chosen width, so constructors
        /// and animations read whatever the last layout call picked.
        /// </summary>
        public static int _width_combat = 200;
        /// <summary>
        /// Number of rows per pool (nbligne from the constructor). It sets the peak label scale,
        /// (3*_max)/2.
        /// </summary>
        private int _max = 2;
        /// <summary>
        /// The participant being animated, kept from AnimeTableauToInit until the storyboard
        /// completes and it replaces the placeholder.
        /// </summary>
        private TirageParticipantStruct _last_participant = null;
        public event OnEndToInitHandler OnEndToInit;
        public ObservableCollection<TirageParticipantStruct> Participant { get { return _participant; } set { _participant = value; } }
        /// <summary>
        /// Bound as the list's ItemsSource. Draws expect it to hold an entry with id 0 as a
        /// placeholder, and each draw turns one such entry into a real participant.
        /// </summary>
        private ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        int _poule = 0;
        bool isClose = false;
        public AnimationPoule(int poule, int count, int nbcol,int nbligne)
        {
            InitializeComponent();
            _poule = poule;
            _max = nbligne;
            Title.Content = "P." + poule;
            int position = poule;

            // With an even column count, plain parity of the pool number would give each column a
            // single colour, so on every second row the position is shifted by one. Example with 4
            // columns: pool 1 keeps position 1 and couleur1; pool 5 sits below it, (5-1)/4 = 1 is
            // odd, so its position becomes 6 and it gets couleur2.
            if (nbcol % 2 == 0)
            {
                if ((poule - 1) / nbcol % 2 == 1)
                {
                    position++;
                }
            }

            Competition c = DialogControleur.DC.competition;
            global::Tools.Enum.ConstantCouleur couleur = global::Tools.Enum.ConstantCouleur.Bleu;
            // Odd positions take the competition's first colour and even positions its second.
            Enum.TryParse(c.couleur1, out couleur);
            if (position % 2 == 0)
            {
                couleur = global::Tools.Enum.ConstantCouleur.Bleu;
                Enum.TryParse(c.couleur2, out couleur);
            }
            
            // Points the ColorRadialBackground key at the Color...Background resource of the
            // chosen colour. The old entry is removed first because Add throws on an existing key.
            this.Resources.Remove("ColorRadialBackground");
            this.Resources.Add("ColorRadialBackground", this.Resources["Color"+couleur+"Background"]);
            ListParticipant.ItemsSource = _participant;
            // Each row is 40 units high, so the list holds count participants; its width is 20
            // units beyond the shared combat width.
            ListParticipant.Width = (_width_combat+20);
            ListParticipant.Height = (40 * count);

        }

        /// <summary>
        /// Only sets a flag. A storyboard already running is not stopped, and it still raises
        /// OnEndToInit.
        /// </summary>
        public void Close(){
            isClose = true;
        }



        /// <summary>
        /// Starts the animation of drawn participant p towards this pool. Every item in anims must
        /// be an AnimationPoule, because the loop below casts each one. The last flag decides
        /// whether all pools return to full opacity at the end.
        /// </summary>
        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims,TirageParticipantStruct p,JudoEntities DC,Boolean last)
        {
            if(isClose){
                return;
            }
            Title2.Content = p.nom + " " + p.serie;
            Title2.Foreground = (p.isSerie ? this.Resources["ColorSerieForeground"] : this.Resources["ColorOtherForeground"]) as Brush;
            Flags1.Source = p.flag;
            // The first id-0 entry becomes the current slot, and its name is padded to as many
            // spaces as p.nom has characters, so a six-letter name gives six spaces and the row
            // keeps its width while the label travels. If no id-0 entry exists, FirstOrDefault
            // returns null and this line throws.
            _participant.FirstOrDefault(o => o.id == 0).current = true;
            _participant.FirstOrDefault(o => o.id == 0).nom = String.Format("{0," + p.nom.Count() + "}", "");
            _last_participant = p;
            // Raised so the flying label and this pool draw above the neighbouring pools; both are
            // reset to 0 on completion.
            Panel.SetZIndex(Title2Border, 100);
            Panel.SetZIndex(this, 100); 

            double Xdecalage = Double.PositiveInfinity;
            double Xstart = Double.PositiveInfinity;
            double Xend = Double.PositiveInfinity;
            double Ystart = Double.PositiveInfinity;
            double Yend = Double.PositiveInfinity;
            double Ydecalage = Double.PositiveInfinity;
            double YOrigin = Double.PositiveInfinity;
            double XOrigin = Double.PositiveInfinity;
            double ViewBoxHeight = this.viewbox.ActualHeight;
            double ViewBoxWidth = this.viewbox.ActualWidth;

            // The centre of the viewbox in Canvas1 coordinates is where the label comes to rest.
            Point pOrigin = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));
            YOrigin = pOrigin.Y + ViewBoxHeight / 2;
            XOrigin = pOrigin.X + ViewBoxWidth / 2;
            Xdecalage = XOrigin;
            Ydecalage = YOrigin;

            // Canvas1 transformed to itself gives (0,0). So the horizontal start is the
            // render-transform origin of Canvas1, and vertically Yend is its bottom edge and
            // Ystart its render-transform origin.
            Point pcanvas = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));
            Xstart = pcanvas.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
            Xend = pcanvas.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
            Yend = pcanvas.Y + Canvas1.ActualHeight;
            Ystart = pcanvas.Y + Canvas1.RenderTransformOrigin.Y * Canvas1.ActualHeight;

            Duration duration3 = new Duration(AnimationTirage.t3);
            
            Storyboard sb = new Storyboard();
            sb.AccelerationRatio = .0;
            sb.Completed += new EventHandler(sb_CompletedToInit);
            sb.Duration = duration3;

           // Offsets are measured from the viewbox centre and divided by viewbox width /
           // _width_combat. For example, with a 400-wide viewbox and a width of 200 the divisor is
           // 2, so a 300 px offset becomes 150. Since Xdecalage equals XOrigin, x3 is 0. Since
           // Xstart equals Xend, x2 equals x1, so the label holds its start X until t2 and reaches
           // 0 at t3.
           if (!Double.IsPositiveInfinity(XOrigin)){
                    double x1 = (Xstart - XOrigin)/(viewbox.ActualWidth/AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 
                    double x2 = (Xend - XOrigin)/(viewbox.ActualWidth/AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 
                    double x3 = (Xdecalage - XOrigin)/(viewbox.ActualWidth/AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 

                    DoubleAnimationUsingKeyFrames animationx = new DoubleAnimationUsingKeyFrames();
                    Storyboard.SetTargetName(animationx, "canvasTranslate");
                    Storyboard.SetTargetProperty(animationx, new PropertyPath("X"));
                    animationx.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = x1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                    animationx.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = x1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                    animationx.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = x2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                    animationx.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = x3, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                    sb.Children.Add(animationx); 
           }
           // The label starts at the bottom edge of Canvas1 (y1), rises to its transform origin by
           // t1, holds there until t2, and reaches 0 at t3. The Y offsets use the width ratio as
           // well, so both axes share one scale.
           if (!Double.IsPositiveInfinity(YOrigin))
           {
               double y1 = (Yend - YOrigin)/(viewbox.ActualWidth/AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 
               double y2 = (Ystart - YOrigin) / (viewbox.ActualWidth / AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 
               double y3 = (Ydecalage - YOrigin) / (viewbox.ActualWidth / AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule.AnimationPoule._width_combat); 

               DoubleAnimationUsingKeyFrames animationy = new DoubleAnimationUsingKeyFrames();
               Storyboard.SetTargetName(animationy, "canvasTranslate");
               Storyboard.SetTargetProperty(animationy, new PropertyPath("Y"));
               animationy.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = y1, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
               animationy.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = y2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
               animationy.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = y2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
               animationy.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = y3, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
               sb.Children.Add(animationy);
          }
           double scaleorigine = canvasScale.ScaleX;
           // Both scale axes grow from 0 to (3*_max)/2 by t1, hold, and shrink back to 0 as the
           // label lands. The division is integer, so with 3 rows the peak is 9/2 = 4.
           DoubleAnimationUsingKeyFrames animationscale = new DoubleAnimationUsingKeyFrames();
           Storyboard.SetTargetName(animationscale, "canvasScale");
           Storyboard.SetTargetProperty(animationscale, new PropertyPath("(ScaleTransform.ScaleX)"));
           animationscale.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
           animationscale.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = (3*_max)/2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
           animationscale.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = (3 * _max) / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
           animationscale.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
           sb.Children.Add(animationscale);

           DoubleAnimationUsingKeyFrames animationscaley = new DoubleAnimationUsingKeyFrames();
           Storyboard.SetTargetName(animationscaley, "canvasScale");
           Storyboard.SetTargetProperty(animationscaley, new PropertyPath("(ScaleTransform.ScaleY)"));
           animationscaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
           animationscaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = (3 * _max) / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
           animationscaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = (3 * _max) / 2, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
           animationscaley.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
           sb.Children.Add(animationscaley);

           // Every pool's participant list, this one included, is held at 0.7 opacity during the
           // draw. It returns to 1 only when last is true, so the lists stay dimmed between draws
           // until the final one.
           foreach (AnimationPoule anim in anims)
            {
                DoubleAnimationUsingKeyFrames animation2 = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTarget(animation2, anim.ListParticipant);
                Storyboard.SetTargetProperty(animation2, new PropertyPath("Opacity"));
                animation2.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0.7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0) });
                animation2.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0.7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1) });
                animation2.KeyFrames.Add(new LinearDoubleKeyFrame() { Value = 0.7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2) });
                animation2.KeyFrames.Add(new LinearDoubleKeyFrame() { Value =last?1:0.7, KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3) });
                sb.Children.Add(animation2);
            }

            // Only one Story_ToInit storyboard is kept in AnimationControl's resources. The
            // previous draw's storyboard is removed before the new one is added and started.
            if (AnimationControl.Resources["Story_ToInit"] != null)
            {
                AnimationControl.Resources.Remove("Story_ToInit");
            }
            AnimationControl.Resources.Add("Story_ToInit", sb);
            sb.Begin();
        }

        /// <summary>
        /// Lowers the Z-order again, then writes _last_participant into the slot of the current
        /// id-0 placeholder. The ObservableCollection indexer raises a replace notification, so the
        /// bound list shows the real entry. Listeners are notified last.
        /// </summary>
        void sb_CompletedToInit(object sender, EventArgs e)
        {
            Panel.SetZIndex(Title2Border, 0);
            Panel.SetZIndex(this, 0);
            _participant.FirstOrDefault(o => o.id == 0).current = false;
            // After current is cleared, the same placeholder is found again by id, since it is
            // still the first id-0 entry.
            var current = _participant.FirstOrDefault(o => o.id == 0);
            int index = _participant.IndexOf(current);
            _participant[index] = _last_participant;


            if (OnEndToInit != null)
                OnEndToInit(this);
        }

        public static int GetNbColonne(int nbpoule,int max)
        {
            int largeur = 200;
            double coltotal = 1000;
            double val = 1000;
            int large = 200;
            // Tries widths 200 to 900 in steps of 100. For each width, c is the column count that
            // would make the grid 16:9, given that pools are 40*max high, with a minimum of 1. l
            // is the row count, rounded up, and val is how far c*width/(40*max*l) is from 16/9.
            // Because the comparison is strict, ties keep the earlier width. Example with 8 pools
            // of 4 rows: width 200 gives c=3, l=3, ratio 1.25; width 300 gives c=3, l=3, ratio
            // 1.875, a gap of about 0.097. Width 600 gives the same gap but comes later, so 300
            // wins.
            for (; largeur < 1000; largeur += 100)
            {
                int c = (int)Math.Round(Math.Sqrt((double)nbpoule * max * (40 * 16) / (9.0 * largeur)), 0);
                c = c == 0 ? 1 : c;
                int div = 0;
                int l = Math.DivRem(nbpoule, c, out div);
                l = (div == 0) ? l : l + 1;
                val = (double)c * largeur / (40.0 * max * l) - 16f / 9;
                if (Math.Abs(val) < coltotal)
                {
                    coltotal = Math.Abs(val);
                    large = largeur;
                }
            }
            // Side effect: all pools built afterwards and all their animations use this width.
            _width_combat = large;

            // Recomputes the column count with the chosen width. In the example above this is
            // round(sqrt(7.59)) = 3. Unlike c in the loop, it is not raised to 1, so it can be 0.
            double col = ((double)nbpoule * max * (40 * 16) / (9.0 * large));
            return (int)Math.Round(Math.Sqrt(col), 0);
        }

        /// <summary>
        /// Hides the flag box when the team has no flag, keeping its space so names stay aligned.
        /// A DataContext that is not a TirageParticipantStruct hides the box as well.
        /// </summary>
        private void Border_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TirageParticipantStruct data = e.NewValue as TirageParticipantStruct;
            if (data == null || data.flag == null)
            {
                ((Border)sender).Visibility = Visibility.Hidden;
            }
            else
            {
                ((Border)sender).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Applies the same flag rule when the border is loaded, using the DataContext it holds at
        /// that moment. The DataContext must be a TirageParticipantStruct, or data is null and
        /// data.flag throws.
        /// </summary>
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            Border b = (Border)sender;
            TirageParticipantStruct data = b.DataContext as TirageParticipantStruct;
            if (data.flag == null)
            {
                ((Border)sender).Visibility = Visibility.Hidden;
            }
            else
            {
                ((Border)sender).Visibility = Visibility.Visible;
            }
        }
    }
}
