/*
 * Imports a competition XML file through the data context DC. The file is checked against an
 * embedded competition schema, its clubs are upserted, and the Competition row is found or
 * created. Epreuve creation is then handed to the individual, shiai or team reader according to
 * the competition type. The other loaders add one new entity per matching descendant of an element
 * to a reference table. The club creators add to both DC1 and the in-memory DialogControleur.DC
 * lists. The lookups at the end read DialogControleur.DC and fall back to 0 or the France code.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Schema;
using Tools;
using Tools.CustomException;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureXML
    {
        /// <summary>
        /// Passing a non-null competition skips the remoteId lookup and creation, so the file's
        /// epreuves are attached to that competition whatever its remoteId.
        /// </summary>
        public static ICollection<Epreuve> LectureEpreuves(string fichier, JudoEntities DC, Competition competition, OutilsTools.MontreInformation1 MI)
        {
            ICollection<Epreuve> epreuves = new List<Epreuve>();

            if (string.IsNullOrWhiteSpace(fichier))
                return epreuves;

            // A missing file or malformed XML throws here, before any change is made to DC.
            XDocument xdoc = XDocument.Load(fichier);
            VerifyFormatCompetition(xdoc);
            // LectureClubs saves its changes itself, so imported clubs stay stored even when the
            // duplicate check below throws.
            LectureClubs(DC, xdoc, MI);
            int nbjudoka = xdoc.Descendants("judoka").Count();
            var info = xdoc.Descendants("information").FirstOrDefault();

            // The identifier is read from "ID" first, then "id", because either casing may appear.
            // If there is no information element, the remote id stays empty.
            string remoteId = info != null? XMLTools.LectureString(info.Attribute("ID")) : "";
            if (remoteId == "" && info != null)
            {
                remoteId = XMLTools.LectureString(info.Attribute("id"));
            }

            if (competition == null)
            {
                // A stored competition with the same remoteId means the file was imported already;
                // only a team competition is allowed through, and a new competition is still
                // created from the file afterwards.
                competition = DC.Competition.Where(o => o.remoteId == remoteId).FirstOrDefault();
                if (competition != null && !competition.IsEquipe())
                    throw new XmlFormatException("Cette compétition a déjà été importé !");
                competition = CreateCompetition(xdoc, DC);
                // An undefined type takes the type of the first stored competition with a known
                // type. Without one it becomes Kata, so the switch below always has a known case to follow.
                if (competition.type == (int)CompetitionTypeEnum.Undefine)
                {
                    var last = DC.Competition.Where(o => o.type != (int)CompetitionTypeEnum.Undefine).FirstOrDefault();
                    if (last == null)
                        competition.type = (int)CompetitionTypeEnum.Kata;
                    else
                        competition.type = last.type;
                }
            }

            // A type outside these four cases, such as an Undefine competition passed in by the
            // caller, creates no epreuves; the pending changes are still saved.
            switch ((CompetitionTypeEnum)competition.type)
            {
                case CompetitionTypeEnum.Individuel:
                case CompetitionTypeEnum.Kata:
                    LectureXML_Individuelle.CreateEpreuves(xdoc, competition, DC, MI);
                    break;
                case CompetitionTypeEnum.Shiai:
                    LectureXML_Individuelle.CreateEpreuves(xdoc, competition, DC, MI);
                    // DeverouilleEpreuves runs on the same context after the shiai epreuves are
                    // added and before the final save.
                    LectureXML_Shiai.DeverouilleEpreuves(DC);
                    break;
                case CompetitionTypeEnum.Equipe:
                    LectureXML_Equipe.CreateEpreuves(xdoc, competition, DC, MI);
                    break;
            }

            DC.SaveChanges();

            return epreuves;
        }

        /// <summary>
        /// Init runs first so LoadXml overwrites its defaults with the file's values; the
        /// competition is saved at once, before any epreuve is created for it.
        /// </summary>
        public static Competition CreateCompetition(XDocument xdoc, JudoEntities DC)
        {
            Competition competition = new Competition();
            competition.Init();
            competition.LoadXml(xdoc);
            DC.Competition.Add(competition);
            DC.SaveChanges();
            return (competition);
        }

        /// <summary>
        /// Any failure against the competition schema ends in XmlFormatException. The judoka schema
        /// is tried only to pick the message, so a file that passes it is still rejected and tells
        /// the user to fetch the competition file.
        /// </summary>
        public static void VerifyFormatCompetition(XDocument doc)
        {
            // Chargement du XSD
            System.Xml.XmlReader xsdFileComp = System.Xml.XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.XSDCompetitions));
            XmlSchemaSet xsdComp = new XmlSchemaSet();
            // The empty string adds the schema for its own target namespace as read from the file.
            xsdComp.Add("", xsdFileComp);
            bool errors = false;
            doc.Validate(xsdComp, (o, valid) =>
            {
                // Every validation event sets the flag, warnings included, and its severity and
                // message are printed to the console.
                errors = true;
                Console.WriteLine(valid.Severity);
                Console.WriteLine(valid.Message);
            });

            if (errors)
            {
                System.Xml.XmlReader xsdFileJudo = System.Xml.XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.XSDJudokas));
                XmlSchemaSet xsdJudo = new XmlSchemaSet();
                xsdJudo.Add("", xsdFileJudo);
                errors = false;
                doc.Validate(xsdJudo, (o, valide) =>
                {
                    errors = true;
                });

                if (errors)
                    throw new XmlFormatException("Le format de fichier n'est pas correct");
                else
                    throw new XmlFormatException("Le fichier que vous essayer d'importer est de type \"JUDOKA\". \nTéléchagez le fichier \"COMPETITION\" avant de l'importer. ");
            }

        }
        /// <summary>
        /// Club ids come from the "ID" attribute, or from "id" when that is empty. An id already
        /// handled earlier in this file is skipped, so the first element with a given id wins. An
        /// existing club is updated, and a missing one is added to both DC and
        /// DialogControleur.DC.Clubs.
        /// </summary>
        public static void LectureClubs(JudoEntities DC, XDocument doc, OutilsTools.MontreInformation1 MI)
        {
            List<string> lesclubsImportes = new List<string>();

            int nbelement = doc.Descendants("club").Count();
            int i = 0;
            foreach (XElement item in doc.Descendants("club"))
            {
                if (MI != null)
                {
                    i++;
                    // Progress is reported with a 1-based index and the total, e.g. 3 of 10 clubs.
                    MI(i, nbelement, "Importation des clubs");
                }
                string idclub = XMLTools.LectureString(item.Attribute("ID"));
                if (string.IsNullOrEmpty(idclub))
                {
                    idclub = XMLTools.LectureString(item.Attribute("id"));
                }
                if (lesclubsImportes.Contains(idclub))
                {
                    continue;
                }

                Club leClub = DC.Club.Where(o => o.id == idclub).FirstOrDefault();
                if (leClub == null)
                {
                    // "ID".ToLower() is "id", so this retries the lookup with the lowercase
                    // attribute value.
                    string idclubBas = XMLTools.LectureString(item.Attribute("ID".ToLower()));
                    leClub = DC.Club.Where(o => o.id == idclubBas).FirstOrDefault();
                    if (leClub != null)
                        idclub = idclubBas;
                }
                if (leClub == null)
                {
                    leClub = new Club();
                    leClub.LoadXml(item);
                    DC.Club.Add(leClub);
                    DialogControleur.DC.Clubs.Add(leClub);
                }
                // A second Club parsed from the same element supplies the file's values; comite,
                // ligue, nom and nomCourt of the stored club are overwritten with them.
                Club leClubimport = new Club();
                leClubimport.LoadXml(item);
                if (leClub.comite != leClubimport.comite)
                {
                    leClub.comite = leClubimport.comite;
                }
                if (leClub.ligue != leClubimport.ligue)
                {
                    leClub.ligue = leClubimport.ligue;
                }
                if (leClub.nom != leClubimport.nom)
                {
                    leClub.nom = leClubimport.nom;
                }
                if (leClub.nomCourt != leClubimport.nomCourt)
                {
                    leClub.nomCourt = leClubimport.nomCourt;
                }
                lesclubsImportes.Add(idclub);
            }
            // All club additions and updates are saved in one call after the loop.
            DC.SaveChanges();
        }
        /// <summary>
        /// Every categorieAge descendant becomes a new entity; nothing is looked up first, so rows
        /// already stored are not matched.
        /// </summary>
        public static void LectureCategoriesAge(JudoEntities DC, System.Xml.Linq.XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("categorieAge").Count();
            int i = 0;
            foreach (XElement item in xelement.Descendants("categorieAge"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des catégories d'âge");
                }
                CategorieAge categorieAge = new CategorieAge();
                categorieAge.LoadXml(item);
                DC.CategorieAge.Add(categorieAge);
            }

            DC.SaveChanges();
        }
        /// <summary>
        /// Each weight category is saved as soon as it is added, and the context is saved once more
        /// after the loop.
        /// </summary>
        public static void LectureCategoriesPoids(JudoEntities DC, System.Xml.Linq.XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("categoriePoids").Count();
            int i = 0;
            foreach (XElement item in xelement.Descendants("categoriePoids"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des catégories de poids");
                }
                CategoriePoids categoriePoids = new CategoriePoids();
                categoriePoids.LoadXml(item);
                DC.CategoriePoids.Add(categoriePoids);
                DC.SaveChanges();
            }

            DC.SaveChanges();
        }
        /// <summary>
        /// Every ceinture descendant is added as a new Ceintures row and all are saved together at
        /// the end.
        /// </summary>
        public static void LectureGrade(JudoEntities DC, XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("ceinture").Count();
            int i = 0;

            foreach (XElement item in xelement.Descendants("ceinture"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des grades");
                }
                Ceintures ceintures = new Ceintures();
                ceintures.LoadXml(item);
                DC.Ceintures.Add(ceintures);
            }
            DC.SaveChanges();
        }
        /// <summary>
        /// Every ligue descendant is added as a new Ligue, with no check against stored leagues.
        /// </summary>
        public static void LectureLigue(JudoEntities DC, XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("ligue").Count();
            int i = 0;
            foreach (XElement item in xelement.Descendants("ligue"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des ligues");
                }
                Ligue ligue = new Ligue();
                ligue.LoadXml(item);
                DC.Ligue.Add(ligue);
            }

            DC.SaveChanges();
        }
        /// <summary>
        /// Every comite descendant is added as a new Comite and saved once after the loop.
        /// </summary>
        public static void LectureComite(JudoEntities DC, XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("comite").Count();
            int i = 0;
            foreach (XElement item in xelement.Descendants("comite"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des comites");
                }
                Comite comite = new Comite();
                comite.LoadXml(item);
                DC.Comite.Add(comite);
            }

            DC.SaveChanges();
        }
        /// <summary>
        /// Every gestionTemps descendant is added as a new GestionTemps row.
        /// </summary>
        public static void LectureGestionTemps(JudoEntities DC, XElement xelement, OutilsTools.MontreInformation1 MI)
        {
            int nbelement = xelement.Descendants("gestionTemps").Count();
            int i = 0;
            foreach (XElement item in xelement.Descendants("gestionTemps"))
            {
                if (MI != null)
                {
                    i++;
                    MI(i, nbelement, "Importation des comites");
                }
                GestionTemps gestionTemps = new GestionTemps();
                gestionTemps.LoadXml(item);
                DC.GestionTemps.Add(gestionTemps);
            }

            DC.SaveChanges();
        }

        /// <summary>
        /// ligue and comite must not be null since their ids are read; libelle fills both nom and
        /// nomCourt, and the club is saved before it joins the in-memory list.
        /// </summary>
        public static Club CreateClub(string id, string libelle, Comite comite, Ligue ligue, JudoEntities DC1)
        {
            Club newClub = new Club() { id = id, ligue = ligue.id, comite = comite.id, nom = libelle, nomCourt = libelle };
            DC1.Club.Add(newClub);
            DC1.SaveChanges();
            DialogControleur.DC.Clubs.Add(newClub);
            return newClub;
        }

        /// <summary>
        /// The league and committee keyed by the country's abr3 are created only when absent from
        /// the in-memory DialogControleur.DC lists; DC1 itself is not searched for them.
        /// </summary>
        public static Club CreateClubPays(Pays pays, string nom, JudoEntities DC1)
        {
            if (DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == pays.abr3) == null)
            {
                Ligue newLigue = new Ligue() { id = pays.abr3, code = pays.abr3, nom = pays.nom.ToUpper(), nomCourt = pays.abr3 };
                DC1.Ligue.Add(newLigue);
                DialogControleur.DC.Ligues.Add(newLigue);
            }
            if (DialogControleur.DC.Comites.FirstOrDefault(o => o.id == pays.abr3) == null)
            {
                Comite newComite = new Comite() { id = pays.abr3, code = pays.abr3, secteur = "FFJ",  nom = pays.nom, ligue = pays.abr3 };
                DC1.Comite.Add(newComite);
                DialogControleur.DC.Comites.Add(newComite);
            }
            // An empty nom falls back to country values: for abr3 "BEL" and pays nom "Belgique",
            // the club gets id "BEL", nom "BELGIQUE" and nomCourt "BEL".
            Club newClub = new Club() { id = nom != "" ? nom : pays.abr3, ligue = pays.abr3, comite = pays.abr3, nom = nom != "" ? nom : pays.nom.ToUpper(), nomCourt = nom != "" ? nom : pays.abr3 };
            DC1.Club.Add(newClub);
            DialogControleur.DC.Clubs.Add(newClub);
            DC1.SaveChanges();
            return newClub;
        }

        #region Control de la conformité 

        /// <summary>
        /// Returns the id of the first age category whose inclusive range holds the year, e.g.
        /// anneeMin 2010 and anneeMax 2011 match 2011; no match or any exception gives 0.
        /// </summary>
        public static int GetCategorie(int annee)
        {
            try
            {
                var cat = DialogControleur.DC.cateAges.FirstOrDefault(o => o.anneeMin <= annee && annee <= o.anneeMax);
                if (cat != null)
                    return cat.id;
                else
                    return 0;
            }
            catch { return 0; }
        }
        /// <summary>
        /// A grade is matched on remoteId first, then on nom; no match or any exception gives 0.
        /// </summary>
        public static int LectureGrade(string legrade)
        {
            try
            {
                Ceintures a_grade = DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == legrade);
                if (a_grade != null)
                    return a_grade.id;
                a_grade = DialogControleur.DC.Grades.FirstOrDefault(o => o.nom == legrade);
                if (a_grade != null)
                    return a_grade.id;
                return 0;
            }
            catch { return 0; }
        }
        /// <summary>
        /// The attribute may be an XAttribute or an XmlAttribute, and its value is matched on AbrF
        /// or abr3. An unmatched value, any other object type, or null yields the code of the
        /// country whose AbrF is "FRA".
        /// </summary>
        public static int LecturePays(object lepays)
        {
            try
            {
                Pays a_pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == "FRA");
                if (lepays is XAttribute)
                {
                    Pays b_pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == (lepays as XAttribute).Value || o.abr3 == (lepays as XAttribute).Value);
                    return (b_pays == null) ? a_pays.code : b_pays.code;
                }
                if (lepays is System.Xml.XmlAttribute)
                {
                    Pays b_pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == (lepays as System.Xml.XmlAttribute).Value || o.abr3 == (lepays as System.Xml.XmlAttribute).Value);
                    return (b_pays == null) ? a_pays.code : b_pays.code;
                }
                return a_pays.code;
            }
            catch
            {
                // After an exception the France lookup is repeated so the caller still gets a
                // country code.
                Pays a_pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == "FRA");
                return a_pays.code;
            }
        }

        #endregion
    }
}
