/*
 * Describes one event of a competition, with weight, grade, birth-year and sex bounds.
 * RemoveJudokas deletes the judokas linked to it through the vue_judoka view and saves, and ToXml
 * exports its bounds together with the names and remote ids of its age and weight categories,
 * looked up in DialogControleur.DC.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using AppGestion.Controles;

namespace AppGestion.noyau.model
{
    public class Epreuve
    {
        public int id { get; set; }
        public string nom { get; set; }
        public DateTime debut { get; set; }
        public DateTime fin { get; set; }
        public string remoteID { get; set; }
        public int competition { get; set; }
        public int categoriePoids { get; set; }
        public int poidsMin { get; set; }
        public int poidsMax { get; set; }
        public int ceintureMin { get; set; }
        public int ceintureMax { get; set; }
        public int anneeMin { get; set; }
        public int anneeMax { get; set; }
        //0=> Sexe Masculin , 1 Sexe Féminin;
        public int sexe { get; set; }
        public int categorieAge { get; set; }
        public int epreuve_equipe { get; set; }


        /// <summary>
        /// Takes the ids from the view rows for this event, finds each in the full Judoka list
        /// loaded in memory, removes it and commits all removals with one SaveChanges call.
        /// </summary>
        public void RemoveJudokas(JudoEntities DC)
        { 
            List<vue_judoka> lst_judoka = DC.vue_judoka.Where(o => o.idepreuve == id).ToList();
            List<Judoka> judokas = DC.Judoka.ToList();
            foreach (vue_judoka judoka in lst_judoka)
            {
                Judoka j = judokas.FirstOrDefault(o => o.id == judoka.id); 
                DC.Judoka.Remove(j);
            }
            DC.SaveChanges();   
        }   

        public XElement ToXml()
        {
            XElement e = new XElement("epreuve");
            e.SetAttributeValue("categorieAge", categorieAge.ToString());
            e.SetAttributeValue("categoriePoids", categoriePoids.ToString());
            e.SetAttributeValue("nom", nom.ToString());
            e.SetAttributeValue("gradeMin", ceintureMin.ToString());
            e.SetAttributeValue("gradeMax", ceintureMax.ToString());
            e.SetAttributeValue("idRemoteEpreuve", remoteID);
            e.SetAttributeValue("ID",id);
            e.SetAttributeValue("competition", competition);
            // 0 is written as "M" and every other value as "F".
            e.SetAttributeValue("sexe", sexe == 0 ? "M" : "F");
            e.SetAttributeValue("anneeMin", anneeMin);
            e.SetAttributeValue("anneeMax", anneeMax);
            e.SetAttributeValue("poidsMin", poidsMin);
            e.SetAttributeValue("poidsMax", poidsMax);
            e.SetAttributeValue("equipeEP", epreuve_equipe);

            // The age category is used without a null check, so categorieAge must match an entry
            // in DC.cateAges.
            CategorieAge ageCat = DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == categorieAge);
            e.SetAttributeValue("nom_cateage", ageCat.nom);
            e.SetAttributeValue("remoteId_cateage", ageCat.remoteId);

            CategoriePoids poidsCat = DialogControleur.DC.catePoids.FirstOrDefault(o => o.id == categoriePoids);
            // The weight category is optional: when none matches, its two attributes are left out.
            if(poidsCat!=null)
            {
                e.SetAttributeValue("nom_catepoids", poidsCat.nom);
                e.SetAttributeValue("remoteId_catepoids", poidsCat.remoteId);
            }

            return e;
        }
        /// <summary>
        /// Returns the name, which is what a plain string conversion shows.
        /// </summary>
        public override string ToString()
        {
            return nom;
        }
    }
}
