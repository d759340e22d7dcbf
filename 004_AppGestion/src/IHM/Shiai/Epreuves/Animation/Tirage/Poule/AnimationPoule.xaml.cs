/*
 * Draws one pool during the draw animation: a list of participant slots, tinted with one of the
 * two competition colours. `AnimeTableauToInit` shows the drawn participant's name and flag and
 * plays a storyboard in which they fly from the shared container into this pool, growing and then
 * shrinking, while every pool's list is dimmed. When the storyboard completes, the participant
 * replaces the first placeholder slot (`id` 0) and `OnEndToInit` is raised so the caller can
 * continue. `Close` stops later animations from starting, and `GetNbColonne` gives the grid column
 * count for a number of pools.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using Tools.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.Poule
{
    /// <summary>
    /// Logique d'interaction pour AnimationPoule.xaml
    /// </summary>
    public partial class AnimationPoule : UserControl, IAnimationTirage
    {
        /// <summary>
        /// Reference width of the participant list, also used to convert container distances into
        /// translate offsets.
        /// </summary>
        static private int _width = 200;
        public ObservableCollection<TirageParticipantStruct> Participant { get { return _participant; } set { _participant = value; } }
        public event OnEndToInitHandler OnEndToInit;
        /// <summary>
        /// Set by `AnimeTableauToInit` and placed into the list by `sb_CompletedToInit`; a second
        /// call before completion replaces it.
        /// </summary>
        private TirageParticipantStruct _last_participant = null;
        private ObservableCollection<TirageParticipantStruct> _participant = new ObservableCollection<TirageParticipantStruct>();
        /// <summary>
        /// Set by `Close`; checked only at the start of `AnimeTableauToInit`.
        /// </summary>
        private bool isClose = false;

        /// <summary>
        /// `poule` is the pool number counted from 1, and pools are laid out row by row in `nbcol`
        /// columns.
        /// </summary>
        public AnimationPoule(int poule, int nbcol, int nbligne)
        {
            InitializeComponent();

            //------------gestion des couleurs des poules---------------------
            int numero_poule_esthetique = poule;
            //si nbcol pair et poule a un decale
            if (nbcol%2==0 && ((poule-1)/nbcol) %2 == 1)
            {
                // With an even column count, odd rows are shifted by one so colours form a
                // checkerboard: for `nbcol` 4, pools 1-4 get colours 1,2,1,2 and pools 5-8 get
                // 2,1,2,1, since (5-1)/4 = 1 is odd.
                numero_poule_esthetique++;
            }

            //on recupere les couleurs de la comp...
            Competition cpt = DialogControleur.DC.competition;
            
            global::Tools.Enum.ConstantCouleur col2 = ConstantCouleur.VERT;
            // An odd aesthetic number uses `couleur1` and an even one `couleur2`, both parsed by
            // name into `ConstantCouleur`.
            Enum.TryParse(cpt.couleur1, out col2);
            if (numero_poule_esthetique % 2 == 0)
            {
                col2 = ConstantCouleur.VERT;
                Enum.TryParse(cpt.couleur2, out col2);
            }

            ListParticipant.ItemsSource = _participant;
            ListParticipant.Width = _width;

            Resources.Remove("ColorRadialBackground");
            // The key is built as "Color" + colour name + "Background", so each `ConstantCouleur`
            // value needs a matching resource; removing first avoids a duplicate-key exception.
            Resources.Add("ColorRadialBackground", Resources["Color" + col2.ToString() + "Background"]);
        }

        public void Close()
        {
            // A storyboard already running still finishes and still fills its slot.
            isClose = true;
        }
        //------------------animation cal---------------
        /// <summary>
        /// ToInit
        /// </summary>
        public void AnimeTableauToInit(Grid Canvas1, IList<IAnimationTirage> anims, TirageParticipantStruct p, JudoEntities DC, bool last)
        {
            if (isClose)
                return;

            _last_participant = p;

            // The title shows name and series, coloured differently when `isSerie` is set.
            Title2.Content = p.nom + " " + p.serie;
            Title2.Foreground = (p.isSerie ? Resources["ColorSerieForeground"] : Resources["ColorOtherForeground"]) as Brush;
            Flags1.Source = p.flag;

            //on met au dessus des autre element le temps de l'animation du nom du joueur
            Panel.SetZIndex(Title2Border, 100);
            // The title and the whole pool are drawn above the other pools during the flight;
            // `sb_CompletedToInit` sets both back to 0.
            Panel.SetZIndex(this, 100);
            //on recupere le point d'arret//supersuppérieur/////


            //--gestion des point de reference
            double x1 = Double.PositiveInfinity;
            double x2 = Double.PositiveInfinity;
            double x3 = Double.PositiveInfinity;

            double x4 = Double.PositiveInfinity;
            double y4 = Double.PositiveInfinity;

            double y1 = Double.PositiveInfinity;
            double y2 = Double.PositiveInfinity;
            double y3 = Double.PositiveInfinity;

            // `x8` holds the height and `y8` the width, so (x4, y4) is the centre of `viewbox` in
            // `Canvas1` coordinates.
            double x8 = viewbox.ActualHeight;
            double y8 = viewbox.ActualWidth;

            Point pp = viewbox.TransformToVisual(Canvas1).Transform(new Point(0, 0));

            x4 = pp.X + y8 / 2;
            y4 = pp.Y + x8 / 2;
            // Since (x1, y1) equals (x4, y4), the final offset `oentre` is 0 and the title ends on
            // its own pool.
            x1 = x4;
            y1 = y4;
            
            // `lePoint` is the origin of `Canvas1` in its own coordinates, (0, 0).
            Point lePoint = Canvas1.TransformToVisual(Canvas1).Transform(new Point(0, 0));

            // (x2, y2) is the bottom of `Canvas1` at its render-origin X, where the flight starts;
            // (x3, y3) is its render-origin point, where the title pauses.
            x2 = lePoint.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
            x3 = lePoint.X + Canvas1.RenderTransformOrigin.X * Canvas1.ActualWidth;
            y2 = lePoint.Y + Canvas1.ActualHeight;
            y3 = lePoint.Y + Canvas1.RenderTransformOrigin.Y * Canvas1.ActualHeight;

            //--gestion de l'animation
            Duration tdeb = new Duration(AnimationTirage.t3);

            Storyboard stb = new Storyboard();
            stb.AccelerationRatio = 0;
            stb.Completed += new EventHandler(sb_CompletedToInit);
            stb.Duration = tdeb;

            double zoom = 3.0;

            // Guards against x4 keeping its `PositiveInfinity` start value.
            if (!Double.IsPositiveInfinity(x4))
            {
                // Distances are divided by `viewbox.ActualWidth / _width`: with a viewbox 400 wide
                // and `_width` 200, a 300-unit gap becomes a translate of 150.
                double to1 = (x2 - x4) / (viewbox.ActualWidth / _width);
                double to2 = (x3 - x4) / (viewbox.ActualWidth / _width);
                double oentre = (x1 - x4) / (viewbox.ActualWidth / _width);

                // Path: start point at t0, pause point at t1, held until t2, back to the pool at
                // t3; `stb` lasts exactly t3.
                DoubleAnimationUsingKeyFrames decalX = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(decalX, "canvasTranslate");
                Storyboard.SetTargetProperty(decalX, new PropertyPath(TranslateTransform.XProperty));

                decalX.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = to1,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0)
                   });
                decalX.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = to2,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1)
                    });
                decalX.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = to2,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2)
                    });
                decalX.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = oentre,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3)
                   });

                stb.Children.Add(decalX);
            }

            if (!Double.IsPositiveInfinity(y4))
            {
                // Y offsets use the same width-based divisor as X.
                double to1 = (y2 - y4) / (viewbox.ActualWidth / _width);
                double to2 = (y3 - y4) / (viewbox.ActualWidth / _width);
                double oentre = (y1 - y4) / (viewbox.ActualWidth / _width);

                DoubleAnimationUsingKeyFrames decalY = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTargetName(decalY, "canvasTranslate");
                Storyboard.SetTargetProperty(decalY, new PropertyPath(TranslateTransform.YProperty));

                decalY.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = to1,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0)
                   });
                decalY.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = to2,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1)
                    });
                decalY.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = to2,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2)
                    });
                decalY.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = oentre,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3)
                   });

                stb.Children.Add(decalY);
            }

            // The scale goes 0 to 3 by t1, holds until t2 and returns to 0 at t3, so the title
            // grows from nothing and vanishes into the pool.
            DoubleAnimationUsingKeyFrames zoomX = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(zoomX, "canvasScale");
            Storyboard.SetTargetProperty(zoomX, new PropertyPath("(ScaleTransform.ScaleX)"));

            zoomX.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = 0.0,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0)
               });
            zoomX.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = zoom,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1)
               });
            zoomX.KeyFrames.Add(
                new LinearDoubleKeyFrame
                {
                    Value = zoom,
                    KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2)
                });
            zoomX.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = 0.0,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3)
               });

            stb.Children.Add(zoomX);

            DoubleAnimationUsingKeyFrames zoomY = new DoubleAnimationUsingKeyFrames();
            Storyboard.SetTargetName(zoomY, "canvasScale");
            Storyboard.SetTargetProperty(zoomY, new PropertyPath("(ScaleTransform.ScaleY)"));

            zoomY.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = 0.0,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0)
               });
            zoomY.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = zoom,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1)
               });
            zoomY.KeyFrames.Add(
                new LinearDoubleKeyFrame
                {
                    Value = zoom,
                    KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2)
                });
            zoomY.KeyFrames.Add(
               new LinearDoubleKeyFrame
               {
                   Value = 0.0,
                   KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3)
               });

            stb.Children.Add(zoomY);
            
            // Each entry is cast to `AnimationPoule`, so `anims` may hold only that type or an
            // `InvalidCastException` is thrown.
            foreach (AnimationPoule a in anims)
            {
                DoubleAnimationUsingKeyFrames OpaciteTable = new DoubleAnimationUsingKeyFrames();
                Storyboard.SetTarget(OpaciteTable, a.ListParticipant);
                Storyboard.SetTargetProperty(OpaciteTable, new PropertyPath(Control.OpacityProperty));

                OpaciteTable.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = 0.7,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t0)
                   });
                OpaciteTable.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = 0.7,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t1)
                    });
                OpaciteTable.KeyFrames.Add(
                    new LinearDoubleKeyFrame
                    {
                        Value = 0.7,
                        KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t2)
                    });
                // The lists stay at 0.7 opacity between draws; only a call with `last` set brings
                // them back to 1 at t3.
                OpaciteTable.KeyFrames.Add(
                   new LinearDoubleKeyFrame
                   {
                       Value = last ? 1 : 0.7,
                       KeyTime = KeyTime.FromTimeSpan(AnimationTirage.t3)
                   });

                stb.Children.Add(OpaciteTable);
            }

            // A single storyboard is kept under this fixed key, and each call replaces the
            // previous one.
            if (AnimationControl.Resources["Story_ToInit"] != null)
            {
                AnimationControl.Resources.Remove("Story_ToInit");
            }
            AnimationControl.Resources.Add("Story_ToInit", stb);

            stb.Begin();
        }

        /// <summary>
        /// Needs a slot with `id` 0 in `_participant`: without one, `IndexOf` returns -1 and the
        /// indexer throws.
        /// </summary>
        void sb_CompletedToInit(object sender, EventArgs e)
        {
            Panel.SetZIndex(Title2Border, 0);
            Panel.SetZIndex(this, 0);
            TirageParticipantStruct place = _participant.FirstOrDefault(o => o.id == 0);
            int idx = _participant.IndexOf(place);
            _participant[idx] = _last_participant;

            //le tableau est initialisé...on peut lancer l'affichage des resultats
            if (OnEndToInit != null)
                OnEndToInit(this);
        }

        /// <summary>
        /// For example, 1 pool gives 1 column, 2-4 give 2, 5-9 give 3, 10-15 give 4, 16-24 give 5
        /// and 25 or more give 6; zero or a negative count gives 2.
        /// </summary>
        public static int GetNbColonne(int nbpoule)
        {
            int nb_colonne = 4;
            if (nbpoule == 1)
            {
                nb_colonne = 1;

            }
            else
            if (nbpoule < 5)
            {
                nb_colonne = 2;

            }
            else
            if (nbpoule < 10)
            {
                nb_colonne = 3;

            }
            else
            if (nbpoule < 16)
            {
                nb_colonne = 4;

            }
            else if (nbpoule < 25)
            {
                nb_colonne = 5;
            }
            else
            {
                nb_colonne = 6;               
            }
            return nb_colonne;
        }

        private void Border_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            TirageParticipantStruct p = e.NewValue as TirageParticipantStruct;
            // A flag border is hidden rather than collapsed when there is no flag, so the row
            // keeps its layout; a DataContext that is not a TirageParticipantStruct is ignored.
            if (p == null)
                return;
            if (p.flag == null)
            {
                ((Border)sender).Visibility = Visibility.Hidden;
            }
            else
            {
                ((Border)sender).Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Unlike `Border_DataContextChanged` there is no null check, so the `DataContext` must
        /// already be a `TirageParticipantStruct` when the border loads.
        /// </summary>
        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
            Border border = (Border)sender;
            TirageParticipantStruct p = border.DataContext as TirageParticipantStruct;

            if (p.flag == null)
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
