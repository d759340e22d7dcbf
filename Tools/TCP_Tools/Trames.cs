using System;
using System.Text;

namespace Tools.TCP_Tools
{
    /// <summary>
    /// Trames serverjudo reçues en morceaux : le texte lu s'ajoute au tampon, seules les trames entières en sortent
    /// </summary>
    public static class Trames
    {
        public const string FinTrame = "</serverjudo>";

        /// <summary>
        /// Ajoute le texte lu au tampon et en retire le texte jusqu'à la dernière fin de trame, qui est rendu ;
        /// null tant qu'aucune trame n'est entière (la suite attend les lectures suivantes)
        /// </summary>
        public static string Entieres(StringBuilder tampon, string lu)
        {
            tampon.Append(lu);
            // Une fin de trame ne peut finir que dans ce qui vient d'arriver
            int debut = Math.Max(0, tampon.Length - lu.Length - FinTrame.Length);
            int fin = tampon.ToString(debut, tampon.Length - debut).LastIndexOf(FinTrame, StringComparison.Ordinal);
            if (fin < 0)
            {
                return null;
            }
            fin += debut + FinTrame.Length;
            string entieres = tampon.ToString(0, fin);
            tampon.Remove(0, fin);
            return entieres;
        }
    }
}
