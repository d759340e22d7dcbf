using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Xsl;
using iTextSharp.text;
using iTextSharp.text.html.simpleparser;
using iTextSharp.text.pdf;
using Tools.Enum;
using Tools.Outils;

namespace Tools.Export
{
    /// <summary>
    /// Pages HTML exportées (fichier sans extension + ".html", "_header.html", "_footer.html") réunies en un PDF
    /// </summary>
    public abstract class ExportPDF
    {
        public bool Margin { get; set; }
        public bool Landscape { get; set; }
        public bool Regenere { get; set; }
        /// <summary>
        /// Export en tâche de fond : pas de progression affichée
        /// </summary>
        public bool Background { get; set; }
        public bool Withlogo { get; set; }
        /// <summary>
        /// Image de fond des pages (chemin, avec ou sans extension), vide sans fond
        /// </summary>
        public string Fond { get; set; } = "";
        public ExportEnum Type { get; set; }
        public OutilsTools.MontreInformation1 MI1 { get; set; }

        /// <summary>
        /// Un PDF des fichiers donnés (sans extension), dans leur ordre ; renvoie son chemin ("" sans fichier)
        /// </summary>
        public abstract string ToPDF(List<string> files);

        /// <summary>
        /// Diplômes de l'épreuve : une page par judoka classé, sur le fond Fond
        /// </summary>
        public string ToPDFClassement(XmlDocument xml, string fileName)
        {
            return Diplomes(xml, ExportEnum.DiplomeEpreuve, fileName);
        }

        /// <summary>
        /// Attestations de participation : une page par participant de l'épreuve
        /// </summary>
        public string ToPDFParticipation(XmlDocument xml, string fileName)
        {
            return Diplomes(xml, ExportEnum.ParticipationEpreuve, fileName);
        }

        private string Diplomes(XmlDocument xml, ExportEnum type, string fileName)
        {
            XsltArgumentList args = new XsltArgumentList();
            args.AddParam("type", "", type.ToString());
            args.AddParam("fond", "", Fond ?? "");
            ExportHTML.ToHTMLClassique(xml, type, Landscape, fileName, args);
            return fileName;
        }
    }

    /// <summary>
    /// PDF par iTextSharp (HtmlWorker) ; "&lt;!--page--&gt;" dans une page HTML y commence une nouvelle page
    /// </summary>
    public class ExportPDF_EVO : ExportPDF
    {
        public override string ToPDF(List<string> files)
        {
            if (files.Count == 0)
            {
                return "";
            }
            string pdf = files[0] + (files.Count > 1 ? "_" + files.Count : "") + ".pdf";
            if (!Regenere && File.Exists(pdf))
            {
                return pdf;
            }

            float marge = Margin ? 36 : 10;
            Document doc = new Document(Landscape ? PageSize.A4.Rotate() : PageSize.A4, marge, marge, marge, marge);
            using (FileStream fs = new FileStream(pdf, FileMode.Create))
            {
                PdfWriter writer = PdfWriter.GetInstance(doc, fs);
                string fond = new[] { Fond, Fond + ".png", Fond + ".jpg" }.FirstOrDefault(f => !string.IsNullOrEmpty(Fond) && File.Exists(f));
                if (fond != null)
                {
                    writer.PageEvent = new PageFond(Image.GetInstance(fond));
                }
                doc.Open();
                int i = 0;
                foreach (string file in files)
                {
                    if (i > 0)
                    {
                        doc.NewPage();
                    }
                    AjouteLogo(doc);
                    AjouteHtml(doc, file + "_header.html");
                    AjouteHtml(doc, file + ".html");
                    AjouteHtml(doc, file + "_footer.html");
                    if (!Background && MI1 != null)
                    {
                        MI1(++i, files.Count, "Génération PDF ...");
                    }
                    else
                    {
                        i++;
                    }
                }
                doc.Close();
            }
            return pdf;
        }

        private void AjouteLogo(Document doc)
        {
            string logo = Withlogo && Directory.Exists(ConstantFile.Logo1_dir) ? Directory.GetFiles(ConstantFile.Logo1_dir).FirstOrDefault() : null;
            if (logo != null)
            {
                Image image = Image.GetInstance(logo);
                image.ScaleToFit(80, 80);
                doc.Add(image);
            }
        }

        private static void AjouteHtml(Document doc, string fichier)
        {
            if (!File.Exists(fichier))
            {
                return;
            }
            string[] pages = File.ReadAllText(fichier).Split(new[] { "<!--page-->" }, System.StringSplitOptions.None);
            for (int p = 0; p < pages.Length; p++)
            {
                if (p > 0)
                {
                    doc.NewPage();
                }
                new HtmlWorker(doc).Parse(new StringReader(pages[p]));
            }
        }

        /// <summary>
        /// Image de fond étirée sur toute la page, sous le texte
        /// </summary>
        private class PageFond : PdfPageEventHelper
        {
            private readonly Image _image;

            public PageFond(Image image)
            {
                _image = image;
            }

            public override void OnEndPage(PdfWriter writer, Document document)
            {
                _image.ScaleAbsolute(document.PageSize.Width, document.PageSize.Height);
                _image.SetAbsolutePosition(0, 0);
                writer.DirectContentUnder.AddImage(_image);
            }
        }
    }
}
