using System.IO;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml.Linq;
using Tools.Enum;

namespace KernelImpl.Noyau.Structures
{
    /// <summary>
    /// Club : élément "club" (ID, comite, ligue en attributs ; nom, nomCourt en éléments)
    /// </summary>
    public class Club : IElementXml
    {
        public string id { get; set; }
        public string nom { get; set; }
        public string nomCourt { get; set; }
        public string comite { get; set; }
        public string ligue { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Id(x);
            nom = LectureXml.Texte(x, "nom");
            nomCourt = LectureXml.Texte(x, "nomCourt");
            comite = LectureXml.Texte(x, "comite");
            ligue = LectureXml.Texte(x, "ligue");
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("club");
            xe.Add(new XElement("nomCourt", nomCourt));
            xe.Add(new XElement("nom", nom));
            xe.SetAttributeValue("ID", id);
            // Un comité numérique s'écrit sur deux chiffres, comme côté serveur
            int c;
            xe.SetAttributeValue("comite", int.TryParse(comite, out c) ? c.ToString("00") : comite);
            xe.SetAttributeValue("ligue", ligue);
            return xe;
        }

        public override string ToString()
        {
            return nomCourt;
        }
    }

    /// <summary>
    /// Comité : élément "comite" (ID, ligue en attributs ; nom en élément)
    /// </summary>
    public class Comite : IElementXml
    {
        public string id { get; set; }
        public string nom { get; set; }
        public string ligue { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Id(x);
            nom = LectureXml.Texte(x, "nom");
            ligue = LectureXml.Texte(x, "ligue");
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("comite");
            xe.SetAttributeValue("ID", id);
            xe.SetAttributeValue("ligue", ligue);
            xe.Add(new XElement("nom", nom));
            return xe;
        }

        public override string ToString()
        {
            return nom;
        }
    }

    /// <summary>
    /// Ligue : élément "ligue" (ID en attribut ; nom, nomCourt en éléments)
    /// </summary>
    public class Ligue : IElementXml
    {
        public string id { get; set; }
        public string nom { get; set; }
        public string nomCourt { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Id(x);
            nom = LectureXml.Texte(x, "nom");
            nomCourt = LectureXml.Texte(x, "nomCourt");
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("ligue");
            xe.SetAttributeValue("ID", id);
            xe.Add(new XElement("nom", nom));
            xe.Add(new XElement("nomCourt", nomCourt));
            return xe;
        }

        public override string ToString()
        {
            return nom;
        }
    }

    /// <summary>
    /// Secteur : élément "secteur" (ID ; nom, nomCourt)
    /// </summary>
    public class Secteur : IElementXml
    {
        public string id { get; set; }
        public string nom { get; set; }
        public string nomCourt { get; set; }

        public void LoadXml(XElement x)
        {
            id = LectureXml.Id(x);
            nom = LectureXml.Texte(x, "nom");
            nomCourt = LectureXml.Texte(x, "nomCourt");
        }
    }

    /// <summary>
    /// Pays : élément "pays" (code numérique, abr3, nom) ; les judokas le désignent par son code
    /// </summary>
    public class Pays : IElementXml
    {
        public int code { get; set; }
        public string nom { get; set; }
        public string abr3 { get; set; }

        public void LoadXml(XElement x)
        {
            code = LectureXml.Entier(LectureXml.Texte(x, "code"));
            nom = LectureXml.Texte(x, "nom");
            abr3 = LectureXml.Texte(x, "abr3");
        }

        /// <summary>
        /// Drapeau du pays : l'image abr3.svg_800.png du dossier des drapeaux, null s'il n'y en a pas
        /// </summary>
        public ImageSource GetFlag()
        {
            string fichier = ConstantFile.MediaFlags_dir + abr3 + ".svg_800.png";
            return File.Exists(fichier) ? new BitmapImage(new System.Uri(fichier)) : null;
        }

        public override string ToString()
        {
            return nom;
        }
    }
}
