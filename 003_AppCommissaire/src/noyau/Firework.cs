/*
 * Holds one rising firework; each Update moves it up by Speed until it reaches TargetY.
 */
using System.Windows;
using System.Windows.Media;

namespace AppCommissaire.noyau
{
    public class Firework
    {
        public Point Position;
        public double TargetY;
        public double Speed;
        public Brush Color;

        // Dans la boucle de mise à jour
        public bool Update() {
            Position = new Point(Position.X, Position.Y - Speed);
            // True once Position.Y has dropped to TargetY or below.
            return Position.Y <= TargetY;
        }
    }
}
