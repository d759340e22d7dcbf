/*
 * Turns a group of fights assigned to a mat into a flat "groupe" element, with every property
 * written as an attribute. The start and end times are each split into a date attribute and a time
 * attribute.
 */
using System;
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Groupe de combats d'un découpage de phase, affecté à un tapis. Elément "groupe"
    /// </summary>
    public partial class Groupe_Combats
    {
        public int id { get; set; }
        public int numero { get; set; }
        public int decoupage { get; set; }
        public int tapis { get; set; }
        public string libelle { get; set; }
        public Nullable<DateTime> horaire_debut { get; set; }
        public Nullable<DateTime> horaire_fin { get; set; }

        /// <summary>
        /// Builds a new element on each call. A null libelle leaves its attribute out, because
        /// SetAttributeValue removes an attribute whose value is set to null.
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("groupe");
            xe.SetAttributeValue("id", id);
            xe.SetAttributeValue("numero", numero);
            xe.SetAttributeValue("decoupage", decoupage);
            xe.SetAttributeValue("tapis", tapis);
            xe.SetAttributeValue("libelle", libelle);
            // Horaires en ddMMyyyy et HHmmss, vides s'ils ne sont pas fixés
            xe.SetAttributeValue("date_debut", horaire_debut.HasValue ? horaire_debut.Value.ToString("ddMMyyyy") : "");
            // HH is the 24-hour clock, so a start at 14:30:05 gives time_debut 143005 and a start
            // at 2:30 in the afternoon never gives 023005.
            xe.SetAttributeValue("time_debut", horaire_debut.HasValue ? horaire_debut.Value.ToString("HHmmss") : "");
            xe.SetAttributeValue("date_fin", horaire_fin.HasValue ? horaire_fin.Value.ToString("ddMMyyyy") : "");
            xe.SetAttributeValue("time_fin", horaire_fin.HasValue ? horaire_fin.Value.ToString("HHmmss") : "");
            return xe;
        }
    }
}
