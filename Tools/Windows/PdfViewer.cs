using System.IO;
using System.Windows;
using Tools.Outils;

namespace Tools.Windows
{
    /// <summary>
    /// Affiche un PDF : le document est écrit dans un fichier temporaire, ouvert avec le lecteur du système
    /// dès l'affichage de la fenêtre, qui se ferme alors
    /// </summary>
    public class PdfViewer : Window
    {
        private readonly string _fichier;

        public PdfViewer(byte[] pdf)
        {
            _fichier = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName() + ".pdf");
            File.WriteAllBytes(_fichier, pdf);
            Title = "PDF";
            Width = 300;
            Height = 80;
            Content = _fichier;
            ContentRendered += (s, e) =>
            {
                OutilsTools.OpenPDF(_fichier);
                Close();
            };
        }
    }
}
