/*
 * Imports team competitions from an XML export into the database. CreateEpreuves inspects the
 * document's layout and builds team events (Epreuve_Equipe) with their individual weight events
 * (Epreuve), registers unknown judokas, then creates teams and attaches them to team events. Each
 * event row is saved as soon as it is built, so its generated id can be stored on the rows that
 * point to it. Team import runs either sequentially over club elements, reusing the caller's
 * context, or in a parallel loop over team elements that opens one context per team. The static
 * counters feed the progress callback of the sequential path and are reset by CreateEpreuves.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureXML_Equipe
    {
        /// <summary>
        /// Number of teams reported so far by the sequential LectureEquipes; incremented once per
        /// team element found inside a club and reset to zero by CreateEpreuves.
        /// </summary>
        static int count;
        /// <summary>
        /// Total number of team elements in the document, set by CreateEpreuves and used as the
        /// denominator of the sequential progress report; a direct call to the sequential
        /// LectureEquipes reuses whatever the last CreateEpreuves call stored.
        /// </summary>
        static int maximum;

        /// <summary>
        /// Chooses one import path from the document shape, checked in this order: any
        /// epreuve_equipe element; every team marked with sex x (case-insensitive); a club holding
        /// an equipes element; an epreuve holding an equipe element. When none matches, nothing is
        /// imported. DC is the context used for inserts, and MI, when not null, receives progress.
        /// </summary>
        public static void CreateEpreuves(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            // Set before any path runs, so progress for this document starts at zero.
            maximum = doc.Descendants("equipe").Count();
            count = 0;
            DialogControleur DCP = DialogControleur.DC;
            //Lecture epreuve equipe
            if (doc.Descendants("epreuve_equipe").Count() > 0)
            {
                CreateWithEpreuveEquipe(doc, competition, DC, MI);
            }
            else
            {
                //detecter equipe mixte
                bool equipeMixte = true;
                // With no equipe element at all the flag stays true, so such a document goes down
                // the mixed path.
                foreach (XElement cxequipe in doc.Descendants("equipe"))
                {
                    string sexe = XMLTools.LectureString(cxequipe.Attribute("sexe"));
                    if (sexe.ToLower() != "x")
                        equipeMixte = false;

                }
                if (equipeMixte)
                {
                    CreateWithEpreuveEquipeMixte(doc, competition, DC, MI);
                }
                else
                {


                    //Pas d'epreuve equipe mais epreuve dans club
                    foreach (XElement xclub in doc.Descendants("club"))
                    {
                        // One club containing an equipes element is enough to send the whole
                        // document through CreateWithOutEpreuveEquipe and stop here.
                        if (xclub.Descendants("equipes").Count() > 0)
                        {
                            CreateWithOutEpreuveEquipe(doc, competition, DC, MI);
                            return;
                        }
                    }

                    // Layout where teams sit under individual events; it is handled by
                    // CreateOldFile, which uses the parallel team import.
                    foreach (XElement xepreuve2 in doc.Descendants("epreuve"))
                    {
                        if (xepreuve2.Descendants("equipe").Count() > 0)
                        {
                            CreateOldFile(doc, competition, DC, MI);
                            return;
                        }
                    }

                }

            }
        }

        /// <summary>
        /// Layout with explicit team events: each epreuve_equipe element becomes one
        /// Epreuve_Equipe, and each epreuve nested in it becomes an Epreuve tied to it. A team
        /// event whose age category is unknown is skipped together with its nested events.
        /// </summary>
        private static void CreateWithEpreuveEquipe(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            //Creation epreuve individuelle
            foreach (XElement xepreuve_equipe in doc.Descendants("epreuve_equipe"))
            {
                Epreuve_Equipe epreuve_Equipe = CreateEpreuveEquipe(xepreuve_equipe, competition);
                if (epreuve_Equipe == null)
                {
                    continue;
                }
                DC.Epreuve_Equipe.Add(epreuve_Equipe);
                // Saving here gives the team event its database id, which is copied onto each
                // nested event below.
                DC.SaveChanges();
                foreach (XElement xepreuve in xepreuve_equipe.Descendants("epreuve"))
                {
                    Epreuve epr = CreateEpreuve(xepreuve, competition);
                    if (epr == null)
                    {
                        continue;
                    }
                    epr.epreuve_equipe = epreuve_Equipe.id;
                    DC.Epreuve.Add(epr);
                    DC.SaveChanges();
                    // Registers the new judokas of this event in a separate context and links them
                    // to epr, which therefore must already be saved.
                    LectureJudokas(xepreuve, epr);
                }


            }
            // Teams are read only after all events exist, because their lookup goes through the
            // event views.
            LectureEquipes(doc, DC, MI, competition);
        }

        /// <summary>
        /// Mixed layout with one mixed team event per age category: the first event of a category
        /// creates it and later ones reuse it. Example: events -60 and -70 in the same age category
        /// give one team event named after the category plus " Mixte", and both events point to it.
        /// </summary>
        private static void CreateWithEpreuveEquipeMixte(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            //Creation epreuve individuelle
            foreach (XElement xepreuve2 in doc.Descendants("epreuve"))
            {

                Epreuve ep = CreateEpreuve(xepreuve2, competition);
                if (ep == null)
                {
                    continue;
                }
                // Each event is saved before the next element is read, so the second event of an
                // age category finds the first one here and shares its team event.
                var epreuve = DC.Epreuve.FirstOrDefault(o => o.categorieAge == ep.categorieAge && o.competition == ep.competition);
                if (epreuve == null)
                {
                    Epreuve_Equipe epreuve_Equipe = CreateEpreuveEquipeMixte(ep, competition);
                    if (epreuve_Equipe == null)
                    {
                        // When the age category id cannot be resolved, the individual event is
                        // dropped as well.
                        continue;
                    }
                    DC.Epreuve_Equipe.Add(epreuve_Equipe);
                    DC.SaveChanges();
                    ep.epreuve_equipe = epreuve_Equipe.id;
                }
                else
                {
                    ep.epreuve_equipe = epreuve.epreuve_equipe;
                }
                DC.Epreuve.Add(ep);
                DC.SaveChanges();

                LectureJudokas(xepreuve2, ep);
            }
            LectureEquipes(doc, DC, MI, competition);
        }

        /// <summary>
        /// Same flow as the mixed case, but events are grouped by sex as well, so each pair of age
        /// category and sex gets its own team event labelled with the category and the sex.
        /// </summary>
        private static void CreateWithOutEpreuveEquipe(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            //Creation epreuve individuelle
            foreach (XElement xepreuve2 in doc.Descendants("epreuve"))
            {

                Epreuve ep = CreateEpreuve(xepreuve2, competition);
                if (ep == null)
                {
                    continue;
                }
                // Because sex is part of the key, a men's and a women's event of one age category
                // end up in two different team events.
                var epreuve = DC.Epreuve.FirstOrDefault(o => o.sexe == ep.sexe && o.categorieAge == ep.categorieAge && o.competition == ep.competition);
                if (epreuve == null)
                {
                    Epreuve_Equipe epreuve_Equipe = CreateEpreuveEquipe(ep, competition);
                    if (epreuve_Equipe == null)
                    {
                        continue;
                    }
                    DC.Epreuve_Equipe.Add(epreuve_Equipe);
                    DC.SaveChanges();
                    ep.epreuve_equipe = epreuve_Equipe.id;
                }
                else
                {
                    ep.epreuve_equipe = epreuve.epreuve_equipe;
                }
                DC.Epreuve.Add(ep);
                DC.SaveChanges();

                LectureJudokas(xepreuve2, ep);
            }
            LectureEquipes(doc, DC, MI, competition);
        }



        /// <summary>
        /// Builds an unsaved team event from an already built Epreuve and returns null when the age
        /// category id is not in the cached list. Belt limits are set to 0 and epreuveRef to -1.
        /// </summary>
        private static Epreuve_Equipe CreateEpreuveEquipe(Epreuve epreuve, Competition competition)
        {
            CategorieAge ca = AppGestion.Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == epreuve.categorieAge);
            if (ca == null)
            {
                return null;
            }
            Epreuve_Equipe f = new Epreuve_Equipe();
            // The stored sex integer is cast directly to the enum, so it must hold a valid enum
            // value.
            EpreuveSexeEnum sexe = (EpreuveSexeEnum)epreuve.sexe;
            f.libelle = ca.nom + " " + EpreuveSexeEnum_Extension.ToString(sexe);
            f.competition = competition.id;
            f.debut = DateTime.Now;
            f.fin = DateTime.Now;
            f.remoteID = "0";
            f.anneeMax = ca.anneeMax;
            f.anneeMin = ca.anneeMin;
            f.categorieAge = ca.id;
            f.ceintureMax = 0;
            f.ceintureMin = 0;
            f.epreuveRef = -1;
            return f;
        }

        /// <summary>
        /// Mixed counterpart of the builder above: the label is the category name plus " Mixte",
        /// and type is set to 1, which the sex-specific builder leaves unset.
        /// </summary>
        private static Epreuve_Equipe CreateEpreuveEquipeMixte(Epreuve epreuve, Competition competition)
        {
            CategorieAge ca = AppGestion.Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.id == epreuve.categorieAge);
            if (ca == null)
            {
                return null;
            }
            Epreuve_Equipe f = new Epreuve_Equipe();
            f.libelle = ca.nom + " Mixte";
            f.competition = competition.id;
            f.debut = DateTime.Now;
            f.fin = DateTime.Now;
            f.remoteID = "0";
            f.type = 1;
            f.anneeMax = ca.anneeMax;
            f.anneeMin = ca.anneeMin;
            f.categorieAge = ca.id;
            f.ceintureMax = 0;
            f.ceintureMin = 0;
            f.epreuveRef = -1;
            return f;
        }

        /// <summary>
        /// Builds an unsaved team event from an epreuve_equipe element and returns null when its
        /// categorieAge is not a known remote id.
        /// </summary>
        private static Epreuve_Equipe CreateEpreuveEquipe(XElement xepreuve, Competition competition)
        {
            string xage = XMLTools.LectureString(xepreuve.Attribute("categorieAge"));
            string xpoid = XMLTools.LectureString(xepreuve.Attribute("id"));
            string xnom = XMLTools.LectureString(xepreuve.Attribute("libelle"));
            CategorieAge ca = AppGestion.Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.remoteId == xage);
            if (ca == null)
            {
                return null;
            }
            Epreuve_Equipe f = new Epreuve_Equipe();
            f.libelle = xnom;
            f.competition = competition.id;
            f.debut = DateTime.Now;
            f.fin = DateTime.Now;
            f.remoteID = "0";
            f.anneeMax = ca.anneeMax;
            f.anneeMin = ca.anneeMin;
            f.categorieAge = ca.id;
            f.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMax")));
            f.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMin")));
            // The element's id attribute replaces the "0" set above; the sequential LectureEquipes
            // later matches each team's epreuve attribute against this remoteID.
            f.remoteID = xpoid;
            f.epreuveRef = -1;
            return f;
        }

        /// <summary>
        /// Builds an unsaved individual event from an epreuve element, with epreuve_equipe left at
        /// 0 for the caller to set.
        /// </summary>
        private static Epreuve CreateEpreuve(XElement xepreuve2, Competition competition)
        {
            string xage = XMLTools.LectureString(xepreuve2.Attribute("categorieAge"));
            string xpoid = XMLTools.LectureString(xepreuve2.Attribute("categoriePoids"));
            string xsexe = XMLTools.LectureString(xepreuve2.Attribute("sexe"));
            string xnom = XMLTools.LectureString(xepreuve2.Attribute("nom"));
            // Weight category is looked up first by name, age category and sex, then by remote id.
            // An unknown age category makes this method return null.
            CategorieAge cateage = AppGestion.Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.remoteId == xage);
            if (cateage == null)
            {
                return null;
            }
            CategoriePoids catpoid = null;
            if (cateage != null)
            {
                // Only "F" counts as female (1); any other code, including an empty one, is
                // matched as 0.
                int sexe = xsexe == "F" ? 1 : 0;
                catpoid = AppGestion.Controles.DialogControleur.DC.catePoids.FirstOrDefault(o => o.nom == xnom && o.categorieAge == cateage.id && o.sexe == sexe);
            }
            if (catpoid == null)
            {
                // This fallback matches on the remote id alone, without the age category or sex
                // filter.
                catpoid = AppGestion.Controles.DialogControleur.DC.catePoids.FirstOrDefault(o => o.remoteId == xpoid);
            }
            Epreuve ep = new Epreuve();
            ep.competition = competition.id;
            ep.anneeMax = cateage.anneeMax;
            ep.anneeMin = cateage.anneeMin;
            ep.categorieAge = cateage.id;
            ep.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve2.Attribute("gradeMax")));
            ep.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve2.Attribute("gradeMin")));
            ep.debut = DateTime.Now;
            ep.fin = DateTime.Now;
            ep.remoteID = "0";
            ep.epreuve_equipe = 0;
            // A resolved weight category supplies the name, weight range and sex. Otherwise the
            // XML name and sex code are used, with a weight range of 0 to 1000 and weight category
            // 0.
            if (catpoid != null)
            {
                ep.categoriePoids = catpoid.id;
                ep.nom = catpoid.nom;
                ep.poidsMax = catpoid.poidsMax;
                ep.poidsMin = catpoid.poidsMin;
                ep.sexe = catpoid.sexe;
            }
            else
            {
                ep.categoriePoids = 0;
                ep.nom = xnom;
                ep.poidsMax = 1000;
                ep.poidsMin = 0;
                ep.sexe = (int)EpreuveSexeEnum_Extension.ByCode(xsexe);
            }
            return ep;
        }

        /// <summary>
        /// Inserts the judokas listed under an event element that are not yet in the database, and
        /// links each new one to affectation through an EpreuveJudoka row. It works in its own
        /// context built from the shared connection string, so its changes are separate from the
        /// caller's context.
        /// </summary>
        public static void LectureJudokas(XElement xepreuve, Epreuve affectation)
        {
            ICollection<Judoka> judokaInsert = new List<Judoka>();
            using (JudoEntities DC1 = new JudoEntities(AppGestion.Controles.DialogControleur.DC.ChaineConnexion))
            {
                // Snapshot of the existing judokas, taken once; rows added during this loop are
                // seen only by the database query on the next line.
                judokaInsert = DC1.Judoka.ToList();
                foreach (XElement xjudoka in xepreuve.Descendants("judoka"))
                {
                    try
                    {
                        string licjudoka = XMLTools.LectureString(xjudoka.Attribute("licence"));
                        Judoka judoka = DC1.Judoka.FirstOrDefault(o => o.licence == licjudoka);
                        Judoka judokaExist = judokaInsert.FirstOrDefault(o => o.licence == licjudoka);

                        // A judoka whose licence is already known is skipped, and then no
                        // EpreuveJudoka is created for this event. An empty licence never counts
                        // as known, so such judokas are always inserted, even if they repeat.
                        if ((judoka != null || judokaExist != null) && licjudoka != "")
                        {
                            continue;
                        }

                        // A judoka element without a naissance attribute throws here; like any
                        // failure in this block, it is logged and only that judoka is skipped.
                        DateTime dtnaiss = XMLTools.LectureDate(xjudoka.Attribute("naissance").Value, "dd/MM/yyyy");
                        judoka = new Judoka();
                        judoka.LoadXmlExtranet(xjudoka, DC1);
                        DC1.Judoka.Add(judoka);
                        // The judoka must be saved first, so its generated id is available to the
                        // EpreuveJudoka built next.
                        DC1.SaveChanges();
                        EpreuveJudoka ej = LectureXML_Individuelle.AffecteEpreuveJudoka(xjudoka, judoka, affectation);

                        DC1.EpreuveJudoka.Add(ej);
                        DC1.SaveChanges();
                    }
                    catch (Exception e1)
                    {
                        LogTools.Log(e1);
                    }
                }
            }
        }

        /// <summary>
        /// Builds an unsaved event registration from a judoka element. Example: qualifieE1="1" and
        /// no corg give serie2 1, observation 0 and points 100, while corg="250" gives points 250.
        /// </summary>
        public static EpreuveJudoka AffecteEpreuveJudoka(XElement xjudoka, Judoka judoka1, Epreuve ep)
        {
            EpreuveJudoka epj = new EpreuveJudoka();
            int serie2 = XMLTools.LectureInt(xjudoka.Attribute("qualifieE1"), 0);
            // serie2 keeps its default when the value read is above 2.
            if (serie2 <= 2)
            {
                epj.serie2 = serie2;
            }
            epj.classement = 0;
            if (ep != null)
            {
                epj.epreuve = ep.id;
            }
            epj.etat = 0;
            epj.judoka = judoka1.id;
            epj.observation = 0;
            // Any qualifieE1 value containing R sets observation to 5, whatever serie2 became.
            if (xjudoka.Attribute("qualifieE1") != null)
                if (xjudoka.Attribute("qualifieE1").Value.Contains("R"))
                    epj.observation = 5;
            int points = XMLTools.LectureInt(xjudoka.Attribute("corg"), 0);
            // A missing or zero corg is stored as 100 points.
            epj.points = points == 0 ? 100 : points;
            return epj;
        }

        /// <summary>
        /// Carries a saved team, the judokas to move into it, and its team event (null when none
        /// was found) between the two passes of the sequential LectureEquipes.
        /// </summary>
        struct EquipeJudoka
        {
            public Equipe equipe { get; set; }
            public List<Judoka> judokas { get; set; }
            public vue_epreuve_equipe epreuve { get; set; }
        }

        /// <summary>
        /// Sequential team import using the caller's context. First pass: for each club element,
        /// every team inside it is saved, matched to a team event and paired with the judokas whose
        /// equipe value equals the team's XML id. Second pass: those judokas receive the team's
        /// database id, and equipe.CreateJudoka is called when a team event was found.
        /// </summary>
        public static void LectureEquipes(XDocument doc, JudoEntities DC, OutilsTools.MontreInformation1 MI, Competition competition)
        {
            ICollection<EquipeJudoka> equipeJudokas = new List<EquipeJudoka>();
            // Loaded once and tracked by DC, so the edits made in the second pass are written by
            // DC.SaveChanges.
            ICollection<Judoka> judokas = DC.Judoka.ToList();

            foreach (XElement xclub in doc.Descendants("club"))
            {
                // The club id is read from ID and, if that is empty, from id; a club missing from
                // the cached list gives null.
                string idclub = XMLTools.LectureString(xclub.Attribute("ID"));
                if (string.IsNullOrEmpty(idclub))
                {
                    idclub = XMLTools.LectureString(xclub.Attribute("id"));
                }
                Club club = AppGestion.Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == idclub);

                foreach (XElement xequipe in xclub.Descendants("equipe"))
                {
                    if (MI != null)
                    {
                        // The lock and the interlocked add guard only the counter; the callback
                        // receives the value read afterwards.
                        using (TimedLock.Lock((equipeJudokas as ICollection).SyncRoot))
                        {
                            Interlocked.Add(ref count, 1);
                        }
                        MI(count, maximum, "Importation des equipes");
                    }
                    Equipe equipe = new Equipe();
                    equipe.LoadXml(xequipe, club);
                    DC.Equipe.Add(equipe);
                    // Saved at once so that equipe.id is known in the second pass.
                    DC.SaveChanges();

                    int remote = XMLTools.LectureInt(xequipe.Attribute("id"), 0);

                    int epreuves = XMLTools.LectureInt(xequipe.Attribute("epreuve"), 0);
                    string idstring = epreuves.ToString();
                    // The epreuve attribute is compared with the remoteID stored on team events
                    // built from epreuve_equipe ids; this lookup is not filtered by competition.
                    vue_epreuve_equipe epreuve = DC.vue_epreuve_equipe.FirstOrDefault(o => o.remoteID == idstring);
                    // Fallback for a missing or unmatched epreuve attribute: take the first event
                    // of this competition with the team's sex (F gives 1, any other code 0) and
                    // the team event it belongs to. Example: a team with sexe F and epreuve 0 gets
                    // the team event of the competition's first women's event.
                    if (epreuve == null || epreuves == 0)
                    {
                        epreuve = null;

                        string sexe = XMLTools.LectureString(xequipe.Attribute("sexe"));
                        EpreuveSexeEnum se = EpreuveSexeEnum_Extension.ByCode(sexe);
                        vue_epreuve ep = DC.vue_epreuve.FirstOrDefault(o => o.sexe == (sexe == "F" ? 1 : 0) && o.competition == competition.id);
                        if (ep != null)
                        {
                            epreuve = DC.vue_epreuve_equipe.FirstOrDefault(o => o.id == ep.id_epreuve_equipe);
                        }
                    }

                    equipeJudokas.Add(new EquipeJudoka()
                    {
                        epreuve = epreuve,
                        equipe = equipe,
                        judokas = judokas.Where(o => o.equipe == remote).ToList()
                    });
                }
            }

            // Reassignment waits until every team has been selected. Changing ids during the first
            // pass could let a judoka already given a database id, say 12, be picked again by a
            // later team whose XML id is 12.
            foreach (EquipeJudoka equipeJudoka in equipeJudokas)
            {
                foreach (Judoka judoka in equipeJudoka.judokas)
                {
                    judoka.equipe = equipeJudoka.equipe.id;
                }
                DC.SaveChanges();

                // A team without a team event keeps its judokas, but no entries are created for
                // it.
                if(equipeJudoka.epreuve!=null)
                equipeJudoka.equipe.CreateJudoka(
                    equipeJudoka.epreuve,
                    DC);
            }

        }

        /// <summary>
        /// Legacy layout: epreuve elements are grouped by resolved age category, skipping unknown
        /// ones. Each element gets one team event per sex letter in its sexe attribute, filled with
        /// the weight categories that ListeCate returns. Teams are then read by the parallel
        /// LectureEquipes rather than the sequential one.
        /// </summary>
        private static void CreateOldFile(XDocument doc, Competition competition, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            //On récupère les age des épreuves
            DialogControleur DCP = DialogControleur.DC;
            // Keys are the instances returned from the cached cateAges list, so events of the same
            // category fall into one group.
            IDictionary<CategorieAge, List<XElement>> catAge = new Dictionary<CategorieAge, List<XElement>>();
            foreach (XElement xepreuve in doc.Descendants("epreuve"))
            {
                string xage = XMLTools.LectureString(xepreuve.Attribute("categorieAge"));
                string xsexe = XMLTools.LectureString(xepreuve.Attribute("sexe"));
                CategorieAge cateage = DCP.cateAges.FirstOrDefault(o => o.remoteId == xage);
                if (cateage == null)
                {
                    continue;
                }
                if (!catAge.ContainsKey(cateage))
                {
                    catAge[cateage] = new List<XElement>();
                }
                catAge[cateage].Add(xepreuve);
            }
            foreach (CategorieAge cateage in catAge.Keys)
            {
                foreach (XElement xepreuve in catAge[cateage])
                {
                    string xsexe = XMLTools.LectureString(xepreuve.Attribute("sexe"));
                    // The two tests are independent, so a sexe value containing both F and M
                    // yields two team events from one element.
                    if (xsexe.Contains("F"))
                    {
                        CreateEpreuveEquipe(xepreuve, "F", cateage, competition, DC);
                    }
                    if (xsexe.Contains("M"))
                    {
                        CreateEpreuveEquipe(xepreuve, "M", cateage, competition, DC);
                    }
                }
            }
            LectureEquipes(doc, competition, MI);

        }

        /// <summary>
        /// Creates and saves a team event for one sex and age category, then one individual event
        /// for each weight category of that sex and age returned by CategoriePoids.ListeCate,
        /// excluding id 0. The nom attribute of xepreuve is read without a null check.
        /// </summary>
        public static void CreateEpreuveEquipe(XElement xepreuve, string xsexe, CategorieAge cateage, Competition competition, JudoEntities DC)
        {
            Epreuve_Equipe ep = new Epreuve_Equipe();
            if (!string.IsNullOrWhiteSpace(xepreuve.Attribute("nom").Value))
            {
                ep.libelle = xepreuve.Attribute("nom").Value;
            }
            else
            {
                ep.libelle = cateage.nom + " ";
            }
            EpreuveSexeEnum sexe = EpreuveSexeEnum_Extension.ByCode(xsexe);
            // The stored label is the age category name followed by the text of the sex code.
            ep.libelle = cateage.nom + " " + EpreuveSexeEnum_Extension.ToString(sexe);
            ep.competition = competition.id;
            ep.debut = DateTime.Now;
            ep.fin = DateTime.Now;
            ep.remoteID = "0";
            ep.anneeMax = cateage.anneeMax;
            ep.anneeMin = cateage.anneeMin;
            ep.categorieAge = cateage.id;
            ep.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMax")));
            ep.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMin")));
            ep.epreuveRef = -1;
            DC.Epreuve_Equipe.Add(ep);
            // Saved before the loop so that each weight event can reference ep.id.
            DC.SaveChanges();

            int toto = (int)sexe;
            CompetitionDisciplineEnum compeD = CompetitionDisciplineEnum_Extension.ByString2(competition.discipline);
            //Lecture categorie poids
            List<CategoriePoids> catpoids = CategoriePoids.ListeCate(toto, cateage.id, true, competition.IsShiai(), competition.EstPara, CompetitionDisciplineEnum_Extension.ToString2(compeD), DC).Where(o => o.id != 0).ToList();
            foreach (CategoriePoids categoriePoids in catpoids)
            {
                Epreuve epreuve = new Epreuve();
                epreuve.competition = competition.id;
                epreuve.nom = categoriePoids.nom;
                epreuve.anneeMax = cateage.anneeMax;
                epreuve.anneeMin = cateage.anneeMin;
                epreuve.categorieAge = cateage.id;
                epreuve.categoriePoids = categoriePoids.id;
                epreuve.ceintureMax = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMax")));
                epreuve.ceintureMin = LectureXML.LectureGrade(XMLTools.LectureString(xepreuve.Attribute("gradeMin")));
                epreuve.debut = DateTime.Now;
                epreuve.fin = DateTime.Now;
                epreuve.poidsMax = categoriePoids.poidsMax;
                epreuve.poidsMin = categoriePoids.poidsMin;
                epreuve.sexe = categoriePoids.sexe;
                epreuve.remoteID = "0";
                epreuve.epreuve_equipe = ep.id;
                DC.Epreuve.Add(epreuve);

            }
            // All weight events of this team event are written in one save.
            DC.SaveChanges();
        }

        /// <summary>
        /// Parallel team import for a whole competition, run in three passes for sex codes 0, 1 and
        /// 2 over every equipe element; each pass keeps only the teams whose sex code matches it.
        /// Each team gets its own context, missing clubs are created, duplicate names within a pass
        /// are numbered, and the team is attached to the team event of the first individual event
        /// of that sex. Returns every team saved across the passes.
        /// </summary>
        public static ICollection<Equipe> LectureEquipes(XDocument doc, Competition competition, OutilsTools.MontreInformation1 MI)
        {
            JudoEntities DC;
            ICollection<Equipe> equipes = new List<Equipe>();
            List<vue_epreuve> epreuves = new List<vue_epreuve>();
            List<vue_epreuve_equipe> epreuves_equipe = null;

            using (DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                // Loads the competition's team events, then keeps the individual events whose team
                // event is among them, scanning the whole event view.
                epreuves_equipe = DC.vue_epreuve_equipe.Where(o => o.competition == competition.id).ToList();
                foreach (vue_epreuve epreuve in DC.vue_epreuve)
                {
                    if (epreuves_equipe.Count(o => o.id == epreuve.id_epreuve_equipe) > 0)
                    {
                        epreuves.Add(epreuve);
                    }
                }
            }
            equipes = new List<Equipe>();
            for (int sexe = 0; sexe <= 2; sexe++)
            {
                ICollection<Equipe> equipes1 = new List<Equipe>();
                // These locals hide the static fields. Every element is counted in every pass, so
                // the progress reaches maximum three times.
                int maximum = doc.Descendants("equipe").Count();
                int index = 0;

                // Iterations run concurrently; shared lists are touched only under the locks
                // below, and a failure is logged and ends only that team's iteration.
                Parallel.ForEach(doc.Descendants("equipe"), xequipe =>
                {
                    try
                    {
                        using (JudoEntities DC1 = new JudoEntities(DialogControleur.DC.ChaineConnexion))
                        {
                            if (MI != null)
                            {
                                using (TimedLock.Lock((equipes1 as ICollection).SyncRoot))
                                {
                                    Interlocked.Add(ref index, 1);
                                }
                                MI(index, maximum, "Importation des equipes");
                            }

                            EpreuveSexeEnum s = EpreuveSexeEnum_Extension.ByCode(XMLTools.LectureString(xequipe.Attribute("sexe")));
                            int a = (int)s;

                            if (a != sexe)
                                return;

                            Equipe equipe = new Equipe();
                            equipe.LoadXml(xequipe);
                            // Club lookup and creation run under one lock on the cached club list,
                            // so lookups and creations by parallel teams do not interleave.
                            using (TimedLock.Lock((DialogControleur.DC.Clubs as ICollection).SyncRoot))
                            {
                                Club club = equipe.Club;
                                Comite comite = equipe.Comite;
                                Ligue ligue = equipe.Ligue;

                                // A team from a country that has no club of its own is attached to
                                // a club whose id is the country's three-letter abbreviation; that
                                // club is created through CreateClubPays when it is absent.
                                if(club == null && equipe.pays!=0)
                                {
                                   Pays pays = equipe.Pays;
                                    //on ne trouve pas le club

                                    club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == pays.abr3);
                                    if(pays!=null && club==null)
                                    {
                                        club = LectureXML.CreateClubPays(pays, equipe.club, DC1);
                                    }
                                    equipe.club = club.id;
                                }
                                else
                                if (club == null && !string.IsNullOrWhiteSpace(equipe.club) && comite != null && ligue != null)
                                {
                                    //on ne trouve pas le club et le comite/ligue sont renseigné on crée le club
                                    club = LectureXML.CreateClub(equipe.club, equipe.ligue, comite, ligue, DC1);
                                    // Reached only when the club is unknown but a club code,
                                    // comite and ligue are all present, so the club can be created
                                    // from them.
                                    equipe.club = club.id;
                                }
                                


                            }
                            using (TimedLock.Lock((equipes1 as ICollection).SyncRoot))
                            {
                                // A repeated name gets a suffix equal to the number of names in
                                // this pass that contain it. Example: with Paris already saved,
                                // the next one becomes Paris 1; with Paris and Paris 1 saved, the
                                // third becomes Paris 2. Names that merely contain it, such as
                                // Paris Est, also add to the count.
                                if (equipes1.Count(o => o.libelle == equipe.libelle) > 0)
                                    equipe.libelle = equipe.libelle + " " +
                                    equipes1.Count(o => o.libelle.Contains(equipe.libelle)).ToString();
                                // The save happens under the same lock as the name check, so two
                                // teams cannot pick the same suffix.
                                DC1.Equipe.Add(equipe);
                                DC1.SaveChanges();
                                equipes.Add(equipe);
                                equipes1.Add(equipe);
                            }


                            // Every team of a given sex goes to the team event of the first
                            // individual event of that sex; nothing is attached when the
                            // competition has no such event.
                            vue_epreuve ep = epreuves.FirstOrDefault(o => o.sexe == sexe);
                            if (ep != null)
                            {
                                vue_epreuve_equipe epreuve = epreuves_equipe.FirstOrDefault(o => o.id == ep.id_epreuve_equipe);
                                if (epreuve != null)
                                {
                                    equipe.CreateJudoka(epreuve, DC1);
                                }
                            }

                        }
                    }
                    catch (Exception e1)
                    {
                        LogTools.Log(e1);
                    }
                });
            }
            return equipes;
        }

        /// <summary>
        /// Entry point from a file path; a blank path returns an empty list without touching the
        /// database. It checks the format, imports clubs, resolves the competition and then runs
        /// the parallel team import.
        /// </summary>
        public static ICollection<Equipe> LectureEquipes(String fichier, Competition compet, JudoEntities DC, OutilsTools.MontreInformation1 MI)
        {
            ICollection<Equipe> equipes = new List<Equipe>();
            if (string.IsNullOrWhiteSpace(fichier))
            {
                return equipes;
            }
            XDocument doc = XDocument.Load(fichier);
            LectureXML.VerifyFormatCompetition(doc);
            LectureXML.LectureClubs(DC, doc, MI);
            int countall = doc.Descendants("equipe").Count();
            XElement xinfo = doc.Descendants("information").FirstOrDefault();
            // Without an information element the remote id stays empty.
            string remoteId = xinfo != null ? XMLTools.LectureString(xinfo.Attribute("ID")) : "";

            // A competition passed in takes precedence; otherwise it is looked up by the
            // information ID, and created from the document when no row matches.
            Competition competition = compet ?? DC.Competition.FirstOrDefault(o => o.remoteId == remoteId);
            if (competition == null)
            {
                competition = LectureXML.CreateCompetition(doc, DC);
            }
            // No team events are created on this path, so teams attach to events only if the
            // competition already has them.
            return LectureEquipes(doc, competition, MI);
        }
    }
}
