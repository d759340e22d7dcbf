using System;
using System.Windows;
using System.Windows.Media;

namespace AppCommissaire.noyau
{
    /// <summary>
    /// A spark that slows down, drifts downward and fades out until it is removed.
    /// </summary>
    public class Particle
    {
        public Point Position;
        public double Speed;
        public double Angle;
        public double Alpha = 1.0;
        public double Decay;
        public Brush Color;

        // Dans la boucle de mise à jour
        public bool Update()
        {
            // With this factor the speed falls to about 60% after 10 updates.
            Speed *= 0.95; // Ralentissement
            Position = new Point(
                Position.X + Math.Cos(Angle) * Speed,
                Position.Y + Math.Sin(Angle) * Speed + 0.05 // + Gravité légère
            );
            // With a Decay of 0.02, a particle starting at alpha 1.0 is removed after 50 updates.
            // A Decay of zero means the particle is never removed.
            Alpha -= Decay;
            return Alpha <= 0.0; // Indique si la particule doit être supprimée
        }
    }
}
