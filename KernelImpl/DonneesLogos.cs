using System;
using System.IO;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;

namespace KernelImpl
{
    /// <summary>
    /// Logos envoyés par le serveur (message LOGOS) : les images des sponsors, affichées en boucle
    /// sur l'écran des spectateurs
    /// </summary>
    public class DonneesLogos
    {
        /// <summary>
        /// Chemins des images des sponsors, écrites dans le dossier temporaire des logos
        /// </summary>
        public Liste<string> Sponsors { get; } = new Liste<string>();

        /// <summary>
        /// Chaque logo_sponsor porte son image en base64 (valeur) et son nom de fichier (nom)
        /// </summary>
        public void lecture_logos(XElement element)
        {
            Directory.CreateDirectory(ConstantFile.Logo_tmp_dir);
            using (TimedLock.Lock(Sponsors.SyncRoot))
            {
                Sponsors.Clear();
                foreach (XElement logo in element.Descendants("logo_sponsor"))
                {
                    string fichier = ConstantFile.Logo_tmp_dir + logo.Element("nom").Value;
                    File.WriteAllBytes(fichier, Convert.FromBase64String(logo.Element("valeur").Value));
                    Sponsors.Add(fichier);
                }
            }
        }
    }
}
