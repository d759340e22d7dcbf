using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

namespace Tools.Outils
{
    /// <summary>
    /// Ressources embarquées des programmes
    /// </summary>
    public static class ResourcesTools
    {
        /// <summary>
        /// Ressource embarquée de ce nom (nom complet ou sa fin après un point), cherchée dans le programme appelant puis dans le programme lancé (null si absente)
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Stream GetAssembyResource(string nom)
        {
            foreach (Assembly a in new[] { Assembly.GetCallingAssembly(), Assembly.GetEntryAssembly() })
            {
                string ressource = a?.GetManifestResourceNames().FirstOrDefault(n => n == nom || n.EndsWith("." + nom));
                if (ressource != null)
                {
                    return a.GetManifestResourceStream(ressource);
                }
            }
            return null;
        }
    }
}
