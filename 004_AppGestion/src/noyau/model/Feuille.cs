/*
 * Describes one sheet in a tree of sheets: pere holds the parent's id, source1 and source2 hold
 * the two entries, niveau holds the depth, and combat optionally links a Combat. ToXml writes
 * every field as an attribute. Combat1 and getCombat1 set and resolve the combat link by id, and
 * Enfants queries the sheets whose pere is this id.
 */
namespace AppGestion.noyau.model
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;

    public class Feuille
    {
        public int id { get; set; }
        public bool repechage { get; set; }
        public int source1 { get; set; }
        public int source2 { get; set; }
        public String reference { get; set; }
        public String ref1 { get; set; }
        public String ref2 { get; set; }
        public bool typeSource { get; set; }
        public int numero { get; set; }
        public int ordre { get; set; }

        public int pere { get; set; }

        public int classement1 { get; set; }
        public int classement2 { get; set; }
        public int niveau { get; set; }
        public int? combat { get; set; }
        public int phase { get; set; }

        public XElement ToXml()
        {
            XElement xfeuille = new XElement("feuille");
            xfeuille.SetAttributeValue("id", id.ToString());
            xfeuille.SetAttributeValue("numero", numero.ToString());
            // Bool and nullable values go in directly; when combat is null, SetAttributeValue
            // leaves the "combat" attribute out.
            xfeuille.SetAttributeValue("repechage", repechage);
            xfeuille.SetAttributeValue("source1", source1.ToString());
            xfeuille.SetAttributeValue("source2", source2.ToString());
            xfeuille.SetAttributeValue("reference", reference);
            xfeuille.SetAttributeValue("ref1", ref1);
            xfeuille.SetAttributeValue("ref2", ref2);
            xfeuille.SetAttributeValue("ordre", ordre);
            xfeuille.SetAttributeValue("niveau", niveau.ToString());
            xfeuille.SetAttributeValue("combat", combat);
            xfeuille.SetAttributeValue("typeSource", typeSource);
            xfeuille.SetAttributeValue("pere", pere);
            xfeuille.SetAttributeValue("classement1", classement1);
            xfeuille.SetAttributeValue("classement2", classement2);
            xfeuille.SetAttributeValue("phase", phase);
            return xfeuille;
        }

        public Combat Combat1 {
            set { 
                // The setter only stores the id, so value must not be null; there is no getter.
                combat = value.id;  
            }
        }


        public Combat getCombat1(JudoEntities DC)
        {
            // When combat is null, no row with a non-null id matches, so the result is null.
            return DC.Combat.FirstOrDefault(o => o.id == this.combat);
        }


        public List<Feuille> Enfants(JudoEntities DC)
        {
            return DC.Feuille.Where(o => o.pere == this.id).ToList();
        }

        public int TailleArbre {
            get {
                // Counts down from 20 by level; for example, niveau 3 gives 17.
                return 20 - niveau;
            }
        }

        public string etiquette {
            // Returns the reference string unchanged.
            get { return this.reference; }
        }
    }
}
