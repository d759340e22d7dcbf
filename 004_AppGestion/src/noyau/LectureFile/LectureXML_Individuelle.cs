/*
 * Imports individual competition events and their judokas from an XML document into the database.
 * Each "epreuve" element is first resolved to an age category and, where possible, a weight
 * category. Then one event is created for every active weight category of each age and sex that
 * appears, and XML data is attached where an element matched. Elements left unmatched become
 * events of their own. Judokas under each element are read in parallel, inserted unless their
 * licence is already known, and linked to the event. The static count and maximum fields carry
 * progress across these calls, and CreateEpreuves resets them before any judoka is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
using AppGestion.Controles;
using System.Xml.Linq;
using Tools.Outils;
using Tools.Enum;
using static Tools.Outils.OutilsTools;
using System.Threading.Tasks;
using Tools;
using AppGestion.noyau.LectureFile;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureXML_Individuelle
    {
        public static void CreateEpreuves(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)

        {
            // maximum covers judokas of the whole document, so the shared progress counter
            // advances over every event toward one total.
            maximum = doc.Descendants("judoka").Count();
            count = 0;
            DialogControleur DIC = DialogControleur.DC;
            // catesFromXML keeps, per age category, the elements not yet consumed. catePoidsList
            // maps each element to its matched weight category, or to null.
            IDictionary<CategorieAge, List<XElement>> catesFromXML = new Dictionary<CategorieAge, List<XElement>>();
            IDictionary<XElement, CategoriePoids> catePoidsList = new Dictionary<XElement, CategoriePoids>();
            foreach (XElement xepreuve in doc.Descendants("epreuve"))
            {
                string xage = XMLTools.LectureString(xepreuve.Attribute("categorieAge"));
                xage = (xage == "L") ? "B" : xage;
                string xpoid = XMLTools.LectureString(xepreuve.Attribute("categoriePoids"));
                string sex = XMLTools.LectureString(xepreuve.Attribute("sexe"));
                // When the age code is unknown in a shiai competition, the age category is taken
                // from a used shiai weight category with the same remote code.
                CategorieAge cateage = DIC.cateAges.FirstOrDefault(o => o.remoteId == xage);
                if (cateage == null && competition.IsShiai())
                {
                    CategoriePoids catePoidsShiai = DIC.catePoids.FirstOrDefault(o => o.shiai && o.EstUtilise && o.remoteId == xpoid);
                    if (catePoidsShiai != null)
                    {
                        cateage = DIC.cateAges.FirstOrDefault(o => o.id == catePoidsShiai.categorieAge);
                    }
                }
                if (cateage == null)
                {
                    // An element with no resolvable age category is dropped, together with all of
                    // its judokas.
                    continue;
                }
                if (!catesFromXML.ContainsKey(cateage))
                {
                    catesFromXML[cateage] = new List<XElement>();
                }
                catesFromXML[cateage].Add(xepreuve);
                // These filters must stay in step with the weight-category query in the creation
                // loop below; otherwise a matched element would never be consumed there.
                IList<CategoriePoids> list = DIC.catePoids.Where(o => !o.equipe).ToList();
                list = list.Where(o => o.categorieAge == cateage.id).ToList();
                EpreuveSexeEnum epreuveSexe = EpreuveSexeEnum_Extension.ByCode(sex);
                list = list.Where(o => o.sexe == (int)epreuveSexe).ToList();
                list = list.Where(o => o.EstPara == competition.EstPara).ToList();
                list = list.Where(o => o.discipline == competition.discipline).ToList();
                list = list.Where(o => o.EstUtilise).ToList();
                list = list.Where(o => o.shiai == competition.IsShiai()).ToList();
                // This is null when no filtered category has this code, so the element stays in
                // catesFromXML for the final loop.
                CategoriePoids catePoids = list.FirstOrDefault(o => o.remoteId == xpoid);
                catePoidsList.Add(xepreuve, catePoids);
            }
            // Itérer sur les catégories d'âge
            foreach (CategorieAge cate_age in DIC.cateAges)
            {
                // Vérifier si cate_age est une clé dans catesFromXML
                if (!catesFromXML.ContainsKey(cate_age))
                {
                    continue;
                }
                for (int sexe = 0; sexe < 2; sexe++)
                {
                    // A sex is handled only if at least one element of this age matched a weight
                    // category of that sex.
                    if (catePoidsList.Values.Count(o => o != null && o.sexe == sexe && o.categorieAge == cate_age.id) == 0)
                    {
                        continue;
                    }
                    // Itérer sur les catégories de poids pour cette catégorie d'âge et ce sexe
                    foreach (CategoriePoids cate_p in DIC.catePoids.Where(o => !o.equipe && o.sexe == sexe && o.categorieAge == cate_age.id && o.discipline == competition.discipline && o.EstPara == competition.EstPara && o.EstUtilise && o.shiai == competition.IsShiai()).OrderBy(o => Convert.ToInt32(o.ordre)).ToList())
                    {
                        EpreuveSexeEnum sexeP = (EpreuveSexeEnum)cate_p.sexe;
                        Epreuve epreuve = CreateEpreuve(null, sexeP.ToCode(), cate_age, cate_p, competition, DC);
                        DC.Epreuve.Add(epreuve);
                        // Saving here gives the event its id, which the judoka links read through
                        // separate contexts.
                        DC.SaveChanges();
                        // On récupère la XElement associée à cette catégorie de poids (si elle existe)
                        var xElement = catePoidsList.FirstOrDefault(o => o.Value != null && o.Value.id == cate_p.id).Key;
                        if (xElement != null)
                        {
                            epreuve.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xElement.Attribute("gradeMax")));
                            // A missing maximum grade becomes Grade7D_ID - 1, and a missing
                            // minimum becomes Grade1D_ID.
                            epreuve.ceintureMax = epreuve.ceintureMax == GradeNO_ID ? Grade7D_ID - 1 : epreuve.ceintureMax;
                            epreuve.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xElement.Attribute("gradeMin")));
                            epreuve.ceintureMin = epreuve.ceintureMin == GradeNO_ID ? Grade1D_ID : epreuve.ceintureMin;
                            epreuve.remoteID = XMLTools.LectureString(xElement.Attribute("idRemoteEpreuve"));
                            // Removing the element marks it consumed, so the final loop does not
                            // create a second event for it.
                            catesFromXML[cate_age].Remove(xElement);
                            LectureJudokas(xElement, epreuve, epreuve, MI);
                        }
                    }
                }
            }
            // What remains is the elements without a weight match plus duplicate matches, each
            // named from its own XML attributes.
            foreach (CategorieAge cate_age in catesFromXML.Keys)
            {
                foreach (XElement xepreuve in catesFromXML[cate_age])
                {
                    string sex = XMLTools.LectureString(xepreuve.Attribute("sexe"));
                    EpreuveSexeEnum sexP = EpreuveSexeEnum_Extension.ByCode(sex);
                    Epreuve epreuveT = CreateEpreuve(xepreuve, sexP.ToCode(), cate_age, null, competition, DC);
                    DC.Epreuve.Add(epreuveT);
                    DC.SaveChanges();
                    LectureJudokas(xepreuve, epreuveT, epreuveT, MI);
                }
            }
        }
        public static Epreuve CreateEpreuve(XElement xepreuve, string sexe, CategorieAge cateage, CategoriePoids catepoids, Competition competition, JudoEntities DC)
        {
            Epreuve epreuve = new Epreuve();
            // Without an age category, a fixed category id and the year range 1900 to the current
            // year are used.
            epreuve.categorieAge = (cateage != null) ? cateage.id : 6;
            epreuve.anneeMin = (cateage != null) ? cateage.anneeMin : 1900;
            epreuve.anneeMax = (cateage != null) ? cateage.anneeMax : DateTime.Today.Year;
            EpreuveSexeEnum performerEnum = EpreuveSexeEnum_Extension.ByCode(sexe);
            epreuve.sexe = (int)performerEnum;
            if (catepoids != null)
            {
                epreuve.categoriePoids = catepoids.id;
                epreuve.poidsMax = catepoids.poidsMax;
                epreuve.poidsMin = catepoids.poidsMin;
            }
            else
            { 
                epreuve.categoriePoids = 0;
                epreuve.poidsMax = 0;
                epreuve.poidsMin = 0;
            }
            if (xepreuve != null)
            {
                epreuve.nom = XMLTools.LectureString(xepreuve.Attribute("nom"));
                // The sex code and age code are appended when the name lacks the age code. For
                // example, "Tournoi" with sex "F" and age code "X" becomes "Tournoi F X".
                if (!epreuve.nom.Contains(cateage.remoteId))
                {
                    epreuve.nom += " " + XMLTools.LectureString(xepreuve.Attribute("sexe")) + " " + cateage.remoteId;
                }
                if (catepoids != null && !epreuve.nom.Contains(catepoids.nom))
                {
                    epreuve.nom += " " + catepoids.nom + "kg";
                }
                epreuve.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMax")));
                epreuve.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMin")));
                epreuve.remoteID = XMLTools.LectureString(xepreuve.Attribute("idRemoteEpreuve"));
            }
            else if(catepoids != null)
            {
                // The dash is stripped, so "-60" gives "60 kg", or just "60" for shiai.
                epreuve.nom = catepoids.nom.Replace("-", "") + ((competition.IsShiai())?"":" kg");
                epreuve.ceintureMax = 0;
                epreuve.ceintureMin = 0;
                epreuve.remoteID = "";
            }
            else
            {
                // Within this class, CreateEpreuve is always given either an element or a weight
                // category, so this branch is not reached from here.
                epreuve.nom = EpreuveSexeEnum_Extension.ToString(performerEnum);
                epreuve.ceintureMax = 0;
                epreuve.ceintureMin = 0;
                epreuve.remoteID = "";
            }
            epreuve.competition = competition.id;
            epreuve.fin = DateTime.Now;
            // The start date comes from the controller's current competition, not from the
            // competition parameter.
            epreuve.debut = DialogControleur.DC.competition.date;
            return epreuve;
        }
        public static void LectureJudokas(XElement xepreuve, Epreuve affectationF, Epreuve affectationM, OutilsTools.MontreInformation1 MI)
        {
            ICollection<Judoka> judokas = new List<Judoka>();
            // This is a snapshot taken before the parallel loop. Judokas inserted by other
            // iterations are found only by the per-iteration database query.
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                judokas = DC.Judoka.ToList();
            }
            Parallel.ForEach(xepreuve.Descendants("judoka"), xjudoka =>
            {
                if (MI != null)
                {
                    // The list's SyncRoot serves as the lock around the increment, and the
                    // callback then reports count as read at that moment.
                    using (TimedLock.Lock(((System.Collections.ICollection)judokas).SyncRoot))
                    {
                        System.Threading.Interlocked.Add(ref count, 1);
                    }
                    MI(count, maximum, "Importation des judokas");
                }
                try
                {
                    // Each iteration opens its own context because an Entity Framework context
                    // cannot be shared between threads.
                    using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                    {
                        string licjudoka = XMLTools.LectureString(xjudoka.Attribute("licence"));
                        Judoka judoka = DC.Judoka.FirstOrDefault(o => o.licence == licjudoka);
                        Judoka judoka1 = judokas.FirstOrDefault(o => o.licence == licjudoka);
                        // On recherche un judoka avec le n° de licence dans la base
                        if ((judoka != null || judoka1 != null) && RegexLicence.IsMatch(licjudoka))
                        {
                            // Si un judoka de la liste porte ce numéro de licence, on ne     l'importe pas
                            // Ce cas est exceptionnel et ne devrait se faire que s'il y a une erreur dans le fichier d'importation
                            return;
                        }
                        // If the "naissance" attribute is missing, .Value throws and the catch
                        // below skips this judoka.
                        DateTime naiss = XMLTools.LectureDate(xjudoka.Attribute("naissance").Value, "dd/MM/yyyy");
                        judoka = new Judoka();
                        judoka.LoadXmlExtranet(xjudoka, DC);
                        DC.Judoka.Add(judoka);
                        // The first save assigns the judoka id that the EpreuveJudoka row needs.
                        DC.SaveChanges();
                        // A true sexe selects affectationF, but both calls in this class pass the
                        // same event for either sex.
                        Epreuve epreuve = (judoka.sexe) ? affectationF : affectationM;
                        // Affectation de l'épreuve associée à leur judoka
                        EpreuveJudoka epreuveJudoka = AffecteEpreuveJudoka(xjudoka, judoka, epreuve);
                        DC.EpreuveJudoka.Add(epreuveJudoka);
                        DC.SaveChanges();
                    }
                }
                catch (Exception exe)
                {
                    // A failure is logged and only this judoka is lost, while the other iterations
                    // continue.
                    LogTools.Log(exe, LogTools.Level.DEBUG1);
                }
            });
        }
        public static EpreuveJudoka AffecteEpreuveJudoka(XElement xjudoka, Judoka judoka1, Epreuve ep)
        {
            EpreuveJudoka epreuveJudoka = new EpreuveJudoka();
            // A missing qualifieE1 reads as 0. serie2 is set only for values up to 2, so 3 leaves
            // it at its default.
            int serie = XMLTools.LectureInt(xjudoka.Attribute("qualifieE1"), 0);
            if (serie <= 2)
            {
                epreuveJudoka.serie2 = serie;
            }
            epreuveJudoka.classement = 0;
            if (ep != null)
            {
                epreuveJudoka.epreuve = ep.id;
            }
            epreuveJudoka.etat = 0;
            epreuveJudoka.judoka = judoka1.id;
            epreuveJudoka.observation = 0;
            if (xjudoka.Attribute("qualifieE1") != null)
            {
                string qualifieE1Value = xjudoka.Attribute("qualifieE1").Value;
                QualifieEnum qualifieE1;
                // Enum.TryParse accepts a member name or numeric text. Anything else leaves
                // observation at 0.
                if (Enum.TryParse(qualifieE1Value, out qualifieE1))
                {
                    epreuveJudoka.observation = (int)qualifieE1;
                }
            }
            int corg = XMLTools.LectureInt(xjudoka.Attribute("corg"), 0);
            // A missing or zero corg gives 100 points, while corg 35 gives 35.
            epreuveJudoka.points = (corg == 0) ? 100 : corg;
            return epreuveJudoka;
        }
        /// <summary>
        /// These fields are shared by all calls. CreateEpreuves resets them, and LectureJudokas
        /// increments count and reads maximum.
        /// </summary>
        private static int count = 0;
        private static int maximum = 0;
    }
}
