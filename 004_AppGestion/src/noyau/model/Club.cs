/*
 * Represents a club whose names are stored as child elements and whose id, comite and ligue are
 * stored as attributes of a "club" XML element. When it loads, it also checks that its comite and
 * ligue exist in the controller's lists. If they are absent, it looks them up in the database and
 * creates placeholders when the database lacks them too, so later lookups by club can resolve.
 */
using AppGestion.Controles;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    public class Club
    {
        public string id { get; set; }
        public string nomCourt { get; set; }
        public string nom { get; set; }
        public string comite { get; set; }
        public string ligue { get; set; }

        public void LoadXml(XElement xclub)
        {
            nomCourt = XMLTools.LectureString(xclub.Element("nomCourt"));
            nom = XMLTools.LectureString(xclub.Element("nom"));

            // The uppercase "ID" attribute is tried first. The lowercase "id" is read only when
            // that gives an empty value.
            id = XMLTools.LectureString(xclub.Attribute("ID"));
            if (string.IsNullOrEmpty(id))
            {
                id = XMLTools.LectureString(xclub.Attribute("id"));
            }
            comite = XMLTools.LectureString(xclub.Attribute("comite"));
            ligue = XMLTools.LectureString(xclub.Attribute("ligue"));

            // An empty ligue is filled from the first loaded comite with the same id. If no comite
            // matches, it stays empty.
            if (ligue == "" && comite != "")
            {
                var c = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == comite);
                if (c != null)
                    ligue = c.ligue;
            }

            // The comite is matched on the pair of id and ligue, not on the id alone.
            var comiteAVerifier = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == comite && o.ligue == ligue);
            var ligueAVerifier = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == ligue);

            // When both are already in memory, no database context is opened.
            if (comiteAVerifier != null && ligueAVerifier != null)
            {
                return;
            }

            using (var ctx = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                if (ligueAVerifier == null)
                {
                    // A placeholder ligue is created only when the database has none. It uses the
                    // ligue code as id, code, name and short name, and it is added to both the
                    // context and the shared list.
                    var l = ctx.Ligue.FirstOrDefault(o => o.id == ligue);
                    if (l == null)
                    {
                        l = new Ligue();
                        l.id = ligue;
                        l.code = ligue;
                        l.nom = ligue;
                        l.nomCourt = ligue;
                        ctx.Ligue.Add(l);
                        DialogControleur.DC.Ligues.Add(l);
                    }
                }


                if (comiteAVerifier == null)
                {
                    var c = ctx.Comite.FirstOrDefault(o => o.id == comite && o.ligue == ligue);
                    if (c == null)
                    {
                        c = new Comite();
                        c.id = comite;
                        c.code = c.id;
                        // A placeholder comite gets sector "FFJ" and a name equal to its code.
                        c.secteur = "FFJ";
                        c.nom = comite;
                        c.ligue = ligue;
                        ctx.Comite.Add(c);
                        DialogControleur.DC.Comites.Add(c);
                    }
                }

                // Saves whatever placeholders were added above. If nothing was added, nothing is
                // written.
                ctx.SaveChanges();
            }
        }

        public XElement ToXml()
        {
            XElement xe = new XElement("club");
            xe.Add(new XElement("nomCourt", nomCourt.ToString()));
            xe.Add(new XElement("nom", nom.ToString()));
            xe.SetAttributeValue("ID", id.ToString());
            int c = 0;
            // A numeric comite is padded to two digits, so "5" becomes "05". A code such as "2A"
            // is written unchanged.
            if (int.TryParse(comite, out c))
            {
                xe.SetAttributeValue("comite", c.ToString("00"));
            }
            else
            {
                xe.SetAttributeValue("comite", comite);
            }
            // nom, nomCourt, id and ligue must be non-null here because ToString is called on each
            // of them.
            xe.SetAttributeValue("ligue", ligue.ToString());
            return xe;
        }

        public override string ToString()
        {
            return nomCourt;
        }
    }
}
