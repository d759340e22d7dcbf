/*
 * Imports rows of a table, each row a dictionary keyed by the column names below, into the judo
 * database in three steps. LectureClubs resolves or creates the country, league, committee and
 * club of each row, adding new ones both to the database and to the shared lists on DC.
 * CreateEpreuves builds events for every competition and age group found in the rows, and returns
 * each event mapped to the name rows are matched on. LectureJudokas then creates one judoka per
 * row, looks up its club chain in those shared lists, and links it to an event from that map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureTable
    {
        #region COLUMNS
        /// <summary>
        /// Keys looked up in every row dictionary; the Dictionary indexer throws
        /// KeyNotFoundException when a row lacks a key that a method reads.
        /// </summary>
        public static string columnCompetition = "Competition";
        public static string columnCateAge = "C_Age";
        public static string columnDivision = "Division";
        public static string columnEpreuve = "Epreuve";
        public static string columnLicence = "Licence";
        public static string columnNom = "Nom";
        public static string columnPrenom = "Prenom";
        public static string columnDateNaissance = "Date_Naissance";
        public static string columnGrade = "Grade";
        public static string columnSexe = "Sexe";

        /// <summary>
        /// Club, committee, league and country columns, read by both LectureClubs and
        /// LectureJudokas.
        /// </summary>
        public static string columnIdClub = "Id_Club";
        public static string columnNomClub = "Nom_Club";
        public static string columnNomClubCourt = "Nom_Club_Court";
        public static string columnNumComite = "Num_Comite";
        public static string columnNomComite = "Nom_Comite";
        public static string columnNomLigue = "Nom_Ligue";
        public static string columnNomLigueCourt = "Nom_Ligue_Court";
        /// <summary>
        /// Read as the pool number, which LectureJudokas parses into serie2.
        /// </summary>
        public static string columnE1 = "E_1";
        public static string columnPays = "Pays";
        #endregion

        /// <summary>
        /// Runs rows in parallel. Each row resolves or creates a country, then a league, then a
        /// committee, then a club, in that order, because the committee is looked up within the
        /// resolved league and the club within both. Each step holds a TimedLock on the SyncRoot of
        /// the matching shared list, so two threads cannot both miss the same entry and both add
        /// it. MI may be null; when given, it receives progress.
        /// </summary>
        public static void LectureClubs(ICollection<Dictionary<string, string>> lines, global::Tools.Outils.OutilsTools.MontreInformation1 MI)
        {
            // Shared counter, raised with Interlocked so each row gets a distinct number from 1 to
            // max. Threads may report these numbers to MI out of order.
            int index = 0;
            int max = lines.Count;
            Parallel.ForEach(lines, line =>
            {
                try
                {
                    // Each row opens its own context, so no context is used by two threads.
                    using (model.JudoEntities SQL = new model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                    {
                        var ind = Interlocked.Add(ref index, 1);

                        if (MI != null)
                            MI(ind, max, "Importation des clubs");

                        string idclub, nomclub, nomLigueCourt, numcomite, nomcomite, nomligue, nomPays;

                        idclub = line[columnIdClub];
                        nomclub = line[columnNomClub];

                        nomLigueCourt = line[columnNomClubCourt];
                        numcomite = line[columnNumComite];
                        nomcomite = line[columnNomComite];
                        // A blank committee number falls back to the committee name. For example,
                        // number "" and name "Nord" give numcomite "Nord", which becomes the
                        // committee id if one is created.
                        numcomite = !string.IsNullOrWhiteSpace(numcomite) ? numcomite : nomcomite;

                        nomligue = line[columnNomLigue];
                        string nomligueCourt = line[columnNomLigueCourt];
                        // A blank short league name falls back to the full name, then goes through
                        // SubString(…, 0, 15) to fit the short-name field.
                        nomligueCourt = !string.IsNullOrWhiteSpace(nomligueCourt) ? nomligueCourt : nomligue;
                        nomligueCourt = global::Tools.Outils.OutilsTools.SubString(nomligueCourt, 0, 15);

                        nomPays = line[columnPays];

                        model.Pays javaPays = null;

                        using (var lock_pays = global::Tools.Outils.TimedLock.Lock((Controles.DialogControleur.DC.Pays as System.Collections.ICollection).SyncRoot))
                        {
                            // An empty country name falls back to abr3 "FRA". A non-empty name is
                            // tried against abr3, then AbrF, then abr2, then the full name.
                            if (string.IsNullOrWhiteSpace(nomPays))
                                javaPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.abr3 == "FRA");

                            if (javaPays == null && !string.IsNullOrWhiteSpace(nomPays))
                                javaPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.abr3 == nomPays);

                            if (javaPays == null && !string.IsNullOrWhiteSpace(nomPays))
                                javaPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == nomPays);

                            if (javaPays == null && !string.IsNullOrWhiteSpace(nomPays))
                                javaPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.abr2 == nomPays);

                            if (javaPays == null && !string.IsNullOrWhiteSpace(nomPays))
                                javaPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.nom == nomPays);


                            // Nothing matched, so a country is created with code 0 and saved at
                            // once so the database assigns its id. The code is then copied from
                            // that id, and the country is added to the shared list while the lock
                            // is still held, so later rows find it instead of creating another.
                            if (javaPays == null)
                            {
                                javaPays = new model.Pays();
                                javaPays.code = 0;
                                javaPays.nom = nomPays;
                                javaPays.abr2 = global::Tools.Outils.OutilsTools.SubString(nomPays, 0, 25);
                                javaPays.abr3 = global::Tools.Outils.OutilsTools.SubString(nomPays, 0, 25);
                                javaPays.AbrF = global::Tools.Outils.OutilsTools.SubString(nomPays, 0, 25);
                                SQL.Pays.Add(javaPays);
                                SQL.SaveChanges();
                                javaPays.code = javaPays.id;
                                Controles.DialogControleur.DC.Pays.Add(javaPays);
                            }
                        }

                        model.Ligue javaLigue = null;
                        using (var lock_ligue = global::Tools.Outils.TimedLock.Lock((Controles.DialogControleur.DC.Ligues as System.Collections.ICollection).SyncRoot))
                        {

                            // A blank league name selects the league whose id is "FFJ". Otherwise
                            // the name is tried as an id first, then as a league name.
                            if (string.IsNullOrWhiteSpace(nomligue))
                                javaLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == "FFJ");

                            if (javaLigue == null && !string.IsNullOrWhiteSpace(nomligue))
                                javaLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == nomligue);

                            if (javaLigue == null && !string.IsNullOrWhiteSpace(nomligue))
                                javaLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.nom == nomligue);

                            // A created league uses the row's league name as id, code and name. It
                            // is saved and added to the shared list inside the lock, as countries
                            // are.
                            if (javaLigue == null)
                            {
                                javaLigue = new model.Ligue();
                                javaLigue.id = nomligue;
                                javaLigue.code = nomligue.ToString();
                                javaLigue.nom = nomligue;
                                javaLigue.nomCourt = nomligueCourt;
                                SQL.Ligue.Add(javaLigue);
                                SQL.SaveChanges();
                                Controles.DialogControleur.DC.Ligues.Add(javaLigue);
                            }
                        }
                        SQL.SaveChanges();

                        model.Comite javaComite = null;
                        using (var lock_comite = global::Tools.Outils.TimedLock.Lock((Controles.DialogControleur.DC.Comites as System.Collections.ICollection).SyncRoot))
                        {
                            // Every committee lookup is limited to the resolved league's id, so
                            // the same committee number under two leagues gives two separate
                            // records.
                            if (string.IsNullOrWhiteSpace(nomcomite) && string.IsNullOrWhiteSpace(numcomite))
                                javaComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.id == "FFJ" && o.ligue == javaLigue.id);

                            if (javaComite == null && !string.IsNullOrWhiteSpace(numcomite))
                                javaComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.id == numcomite && o.ligue == javaLigue.id);

                            if (javaComite == null && !string.IsNullOrWhiteSpace(nomcomite))
                                javaComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.nom == nomcomite && o.ligue == javaLigue.id);

                            // Since numcomite already fell back to the name, the new id is "FFJ"
                            // only when both the committee number and the name are blank.
                            if (javaComite == null)
                            {
                                javaComite = new model.Comite();
                                javaComite.id = !string.IsNullOrWhiteSpace(numcomite) ? numcomite : "FFJ";
                                javaComite.code = javaComite.id;

                                javaComite.secteur = "FFJ";
                                javaComite.nom = !string.IsNullOrWhiteSpace(nomcomite) ? nomcomite : "FFJ";
                                javaComite.ligue = javaLigue.id;
                                SQL.Comite.Add(javaComite);
                                SQL.SaveChanges();
                                Controles.DialogControleur.DC.Comites.Add(javaComite);
                            }
                        }
                        SQL.SaveChanges();

                        model.Club javaClub = null;
                        using (var lock_club = global::Tools.Outils.TimedLock.Lock((Controles.DialogControleur.DC.Clubs as System.Collections.ICollection).SyncRoot))
                        {
                            // With no club id and no name, the row goes to the "FFJ" club of this
                            // committee and league. A club id is matched across all clubs, while a
                            // club name is matched only within the committee and league.
                            if (string.IsNullOrWhiteSpace(idclub) && string.IsNullOrWhiteSpace(nomclub))
                                javaClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == "FFJ" && o.comite == javaComite.id && o.ligue == javaLigue.id);

                            if (javaClub == null && !string.IsNullOrWhiteSpace(idclub))
                                javaClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == idclub);

                            if (javaClub == null && !string.IsNullOrWhiteSpace(nomclub))
                                javaClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.nom == nomclub && o.comite == javaComite.id && o.ligue == javaLigue.id);

                            if (javaClub == null)
                            {
                                javaClub = new model.Club();
                                // A missing id is generated from the row counter. For example, the
                                // 7th row processed gives "Club7". Because threads claim numbers
                                // in any order, the same file can give different ids from run to
                                // run.
                                javaClub.id = !string.IsNullOrWhiteSpace(idclub) ? idclub : "Club" + ind.ToString();
                                javaClub.nom = !string.IsNullOrWhiteSpace(nomclub) ? nomclub : "FFJ";
                                javaClub.nomCourt = !string.IsNullOrWhiteSpace(nomclub) ? global::Tools.Outils.OutilsTools.SubString(nomclub, 0, 15) : "FFJ";
                                javaClub.comite = javaComite.id;
                                javaClub.ligue = javaLigue.id;

                                // The club goes into the shared list inside the lock, but is
                                // written to the database by the SaveChanges after the lock block.
                                SQL.Club.Add(javaClub);
                                Controles.DialogControleur.DC.Clubs.Add(javaClub);
                            }
                        }
                        SQL.SaveChanges();

                    }
                }
                catch (Exception e)
                {
                    // A failing row is logged and skipped; the other rows keep going.
                    global::Tools.Outils.LogTools.Log(e, global::Tools.Outils.LogTools.Level.ERROR);
                }
            });

        }

        /// <summary>
        /// Works in two passes on one context, saved once at the end. The first pass creates an
        /// event for each combination of competition, age group, sex, individual weight category
        /// and distinct Division value, for combinations where rows exist. The second pass adds a
        /// weightless event for each row name not yet covered. Each dictionary value is the name
        /// that LectureJudokas rebuilds from a row as Division + " " + Epreuve, and uses to find
        /// the event.
        /// </summary>
        public static Dictionary<model.Epreuve, string> CreateEpreuves(ICollection<Dictionary<string, string>> lines, global::Tools.Outils.OutilsTools.MontreInformation1 MI)
        {
            Dictionary<model.Epreuve, string> geteps = new Dictionary<model.Epreuve, string>();

            int max = lines.Count;
            using (var SQL = new model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
            {
                // Copies the age and weight lists and loads all competitions once, so the loops
                // below do not query again.
                var lstcAge = Controles.DialogControleur.DC.cateAges.ToList();
                var lstpoids = Controles.DialogControleur.DC.catePoids.ToList();
                var lstcompets = SQL.Competition.ToList();

                foreach (var competition in lstcompets)
                {
                    foreach (var cateAge in lstcAge)
                    {
                        // Skips age groups that have no row for this competition, matching the
                        // C_Age column against remoteId.
                        if (lines.Count(o => o[columnCateAge] == cateAge.remoteId && o[columnCompetition] == competition.nom) == 0)
                            continue;

                        // Sex 0 stands for rows whose Sexe contains "M", and 1 for rows containing
                        // "F". A value containing neither letter is left out of this pass.
                        for (int sexe = 0; sexe < 2; sexe++)
                        {
                            if (lines.Count(o => o[columnCateAge] == cateAge.remoteId && o[columnCompetition] == competition.nom && ((o[columnSexe].Contains("F") && sexe == 1) || (o[columnSexe].Contains("M") && sexe == 0))) == 0) continue;

                            // Only non-team weight categories of this sex and age group are used,
                            // taken in their ordre.
                            foreach (var cate_poids in lstpoids.Where(o => o.equipe == false && o.sexe == sexe && o.categorieAge == cateAge.id).OrderBy(o => o.ordre))
                            {
                                // Division values are taken from all rows, not just this
                                // competition's, so each weight category gets one event per
                                // distinct division.
                                foreach (var nom in lines.Select(o => o[columnDivision]).Distinct())
                                {
                                    // The Epreuve test is a substring match on the weight category
                                    // name. For example, a name "60" matches any Epreuve text
                                    // holding "60". The filter does not involve the division, so
                                    // gs is the same for every nom.
                                    var gs = lines.Where(o => o[columnCateAge] == cateAge.remoteId && o[columnCompetition] == competition.nom && o[columnEpreuve].Contains(cate_poids.nom) && ((o[columnSexe].Contains("F") && sexe == 1) || (o[columnSexe].Contains("M") && sexe == 0))).ToList();

                                    var ep = new model.Epreuve();
                                    ep.competition = competition.id;
                                    ep.categorieAge = cateAge.id;
                                    ep.anneeMax = cateAge.anneeMax;
                                    ep.anneeMin = cateAge.anneeMin;
                                    ep.categoriePoids = cate_poids.id;
                                    ep.poidsMin = cate_poids.poidsMin;
                                    ep.poidsMax = cate_poids.poidsMax;
                                    ep.ceintureMin = 0;
                                    ep.ceintureMax = 0;
                                    ep.debut = DateTime.Now;
                                    ep.epreuve_equipe = 0;
                                    ep.fin = DateTime.Now.AddDays(1);
                                    // Default name when no row matches. For example, division "D1"
                                    // and weight "60" give "D1 60kg " with a trailing space.
                                    ep.nom = nom + " " + cate_poids.nom + "kg ";
                                    ep.sexe = cate_poids.sexe;
                                    ep.remoteID = "";

                                    // When rows match, the name comes from the first matching
                                    // row's Epreuve. For example, "D1" and "-60" give "D1 -60",
                                    // exactly the string LectureJudokas builds for such a row of
                                    // division D1.
                                    if (gs.Count() > 0)
                                    {
                                        ep.nom = nom + " " + gs.FirstOrDefault()[columnEpreuve];
                                        geteps.Add(ep, nom + " " + gs.FirstOrDefault()[columnEpreuve]);

                                    }
                                    else
                                        geteps.Add(ep, ep.nom);

                                    // Only staged here; ids exist after the single SaveChanges
                                    // below, before LectureJudokas reads them.
                                    SQL.Epreuve.Add(ep);
                                }
                            }
                        }
                    }
                }


                // On créé maintenant les épreuves inexistantes dans la liste
                foreach (var line in lines)
                {
                    // Events added to geteps inside this loop are seen by the next rows' check, so
                    // duplicate rows create only one event.
                    string age = line[columnCateAge];
                    string nomEpreuve = line[columnDivision] + " " + line[columnEpreuve];
                    string sexe = line[columnSexe];
                    var nomcompet = line[columnCompetition];
                    var competition = lstcompets.FirstOrDefault(o => o.nom == nomcompet);

                    var cateAge = lstcAge.FirstOrDefault(o => o.remoteId == age);

                    // Rows whose age group or competition is unknown get no event.
                    if (cateAge == null || competition == null)
                        continue;

                    // nomEpreuve always holds the joining space, so it counts as blank only when
                    // both Division and Epreuve are blank. For example, "" + " " + "" gives " ",
                    // which is skipped. A row is also skipped when an event with the same
                    // competition, name, age group and sex exists.
                    if (string.IsNullOrWhiteSpace(nomEpreuve) || geteps.Count(o => o.Key.competition == competition.id && o.Value == nomEpreuve && o.Key.categorieAge == cateAge.id && o.Key.sexe == (sexe.Contains("F") ? 1 : 0)) > 0)
                        continue;

                    var ep = new model.Epreuve();
                    ep.competition = competition.id;
                    ep.categorieAge = cateAge.id;
                    ep.anneeMax = cateAge.anneeMax;
                    ep.anneeMin = cateAge.anneeMin;
                    // These events carry no weight category, so their weight bounds are 0.
                    ep.categoriePoids = 0;
                    ep.poidsMin = 0;
                    ep.poidsMax = 0;
                    ep.ceintureMin = 0;
                    ep.ceintureMax = 0;
                    ep.debut = DateTime.Now;
                    ep.epreuve_equipe = 0;
                    ep.fin = DateTime.Now.AddDays(1);
                    ep.nom = nomEpreuve;
                    // Unlike the first pass, a Sexe with no "F" counts as 0 here, even if it has
                    // no "M".
                    ep.sexe = sexe.Contains("F") ? 1 : 0;
                    ep.remoteID = "";

                    SQL.Epreuve.Add(ep);
                    geteps.Add(ep, nomEpreuve);
                }

                // The single save writes every staged event and fills in their ids.
                SQL.SaveChanges();
            }

            return geteps;
        }

        /// <summary>
        /// Runs rows in parallel, each in its own context. It reads the shared DC lists without
        /// locks and only finds entries; it never adds them. Unlike LectureClubs, exceptions are
        /// not caught per row, so Parallel.ForEach reports them as an AggregateException. The
        /// epreuves argument is the map returned by CreateEpreuves.
        /// </summary>
        public static void LectureJudokas(ICollection<Dictionary<string, string>> lines, Dictionary<model.Epreuve, string> epreuves, global::Tools.Outils.OutilsTools.MontreInformation1 MI)
        {
            int index = 0;
            int max = lines.Count;
            Parallel.ForEach(lines, line =>
                    {
                        using (var SQL = new model.JudoEntities(Controles.DialogControleur.DC.ChaineConnexion))
                        {
                            var ind = Interlocked.Add(ref index, 1);
                            // Competitions are reloaded from the database for every row.
                            var lstcompets = SQL.Competition.ToList();
                            if (MI != null)
                                MI(ind, max, "Création des judoka");

                            string nomCompet, nomEpreuve, sexe, licence, nom, prenom, dateNaissance, grade, age;
                            string idClub, nomClub, nomLigue, numcomite, nomcomite, nomPays, pool;
                            nomCompet = line[columnCompetition];
                            var competition = lstcompets.FirstOrDefault(o => o.nom == nomCompet);
                            age = line[columnCateAge];
                            nomEpreuve = line[columnDivision] + " " + line[columnEpreuve];
                            sexe = line[columnSexe];
                            licence = line[columnLicence];
                            nom = line[columnNom];
                            prenom = line[columnPrenom];
                            dateNaissance = line[columnDateNaissance];
                            grade = line[columnGrade];
                            idClub = line[columnIdClub];
                            nomClub = line[columnNomClub];
                            numcomite = line[columnNumComite];
                            nomcomite = line[columnNomComite];
                            nomLigue = line[columnNomLigue];
                            nomPays = line[columnPays];
                            pool = line[columnE1];

                            var cateAge = Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.remoteId == age);

                            // A date equal to today is treated as an unreadable birth date. With a
                            // known age group it becomes 1 January of that group's anneeMin; for
                            // example, anneeMin 2008 gives 2008-01-01. Without an age group the
                            // row is dropped before any judoka is built.
                            var date = global::Tools.Outils.XMLTools.LectureDate(dateNaissance, "dd/MM/yyyy");

                            if (date.Date == DateTime.Today && cateAge != null)
                                date = new DateTime(cateAge.anneeMin, 1, 1);
                            else if (date.Date == DateTime.Today && cateAge == null)
                                return;

                            var jud = new model.Judoka();

                            // Club "FFJ" and country code 250 are defaults that the lookups below
                            // replace when they find a match.
                            jud.ajoute = true;
                            jud.categorie = cateAge != null ? cateAge.id : 0;
                            // A grade with no match in Grades gives 0.
                            jud.ceinture = LectureGrade(grade);
                            jud.datePesee = DateTime.Today;
                            jud.equipe = 0;
                            jud.etat = 1;
                            jud.club = "FFJ";
                            jud.licence = licence;
                            jud.modeControle = 0;
                            jud.modePesee = 0;
                            jud.modification = false;
                            jud.naissance = date;
                            jud.nom = nom;
                            jud.passeport = false;
                            jud.pays = 250;
                            jud.poids = 0;
                            jud.poidsMesure = 0;
                            jud.prenom = prenom;
                            jud.present = false;
                            jud.qualifieE0 = 0;
                            jud.qualifieE1 = 0;
                            jud.remoteID = "";

                            // True when Sexe contains "F".
                            jud.sexe = sexe.Contains("F");
                            SQL.Judoka.Add(jud);

                            // The country is tried by abr3, AbrF, abr2, then by the full name or
                            // the name cut to 25 characters. Last comes the country whose code
                            // is 250.
                            var jPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.abr3 == nomPays);

                            if (jPays == null)
                                jPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.AbrF == nomPays);

                            if (jPays == null)
                                jPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.abr2 == nomPays);

                            if (jPays == null)
                            {
                                var name = global::Tools.Outils.OutilsTools.SubString(nomPays, 0, 25);
                                jPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.nom == nomPays || o.nom == name);
                            }

                            if (jPays == null)
                                jPays = Controles.DialogControleur.DC.Pays.FirstOrDefault(o => o.code == 250);

                            jud.pays = jPays.code;

                            // Leagues are tried by name before id, the reverse of LectureClubs,
                            // with the "FFJ" league last.
                            var jLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.nom == nomLigue);

                            if (jLigue == null)
                                jLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == nomLigue);

                            if (jLigue == null)
                                jLigue = Controles.DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == "FFJ");

                            // Committees are tried by name, then number, then "FFJ", always within
                            // the chosen league.
                            var jComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.nom == nomcomite && o.ligue == jLigue.id);

                            if (jComite == null)
                                jComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.id == numcomite && o.ligue == jLigue.id);

                            if (jComite == null)
                                jComite = Controles.DialogControleur.DC.Comites.FirstOrDefault(o => o.id == "FFJ" && o.ligue == jLigue.id);

                            // Here even the club id lookup is limited to the committee and league.
                            // When all three tries fail, the club stays "FFJ".
                            var jClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == idClub && o.comite == jComite.id && o.ligue == jLigue.id);

                            if (jClub == null)
                                jClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.nom == nomClub && o.comite == jComite.id && o.ligue == jLigue.id);

                            if (jClub == null)
                                jClub = Controles.DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == "FFJ" && o.comite == jComite.id && o.ligue == jLigue.id);

                            if (jClub != null)
                            {
                                jud.club = jClub.id;
                            }

                            SQL.Judoka.Add(jud);

                            // Saving first assigns jud.id, which the event entry below refers to.
                            SQL.SaveChanges();

                            // The judoka row is already saved at this point, so a line with no
                            // matching age group or competition still yields a judoka, just
                            // without an event entry.
                            if (cateAge == null || competition == null)
                                return;

                            // Matches competition, rebuilt name, sex and age group. With no match,
                            // FirstOrDefault returns the default pair, whose Key is null.
                            var epreuve = epreuves.FirstOrDefault(o => o.Key.competition == competition.id && o.Value == nomEpreuve && o.Key.sexe == (sexe.Contains("F") ? 1 : 0) && o.Key.categorieAge == cateAge.id).Key;

                            if (epreuve == null)
                                return;
                            var jep = new model.EpreuveJudoka();
                            jep.classement = 0;
                            jep.epreuve = epreuve.id;
                            int d = 0;
                            // A pool value that does not parse, or is empty, leaves serie2 at 0.
                            int.TryParse(pool, out d);
                            jep.serie2 = d;
                            jep.etat = 0;
                            jep.judoka = jud.id;
                            jep.observation = 0;

                            SQL.EpreuveJudoka.Add(jep);
                            SQL.SaveChanges();
                        }
                    });
        }

        /// <summary>
        /// Returns the id of the first age group whose anneeMin to anneeMax range, both ends
        /// included, holds the year. For example, 2010 against a 2009–2010 group gives that group's
        /// id. It returns 0 when no group matches or the lookup throws.
        /// </summary>
        public static int GetCategorie(int annee)
        {
            try
            {
                var ccAge = Controles.DialogControleur.DC.cateAges.FirstOrDefault(o => o.anneeMin <= annee && o.anneeMax >= annee);

                if (ccAge != null)
                    return ccAge.id;

                return 0;
            }
            catch
            {
                return 0;
            }
        }

        /// <summary>
        /// Matches the grade text against remoteId first, then against nom. It returns 0 when
        /// neither matches or the lookup throws, which is the value LectureJudokas then stores as
        /// the belt.
        /// </summary>
        public static int LectureGrade(string legrade)
        {
            try
            {
                var ccP = Controles.DialogControleur.DC.Grades.FirstOrDefault(o => o.remoteId == legrade);
                if (ccP != null)
                {
                    return ccP.id;
                }

                ccP = Controles.DialogControleur.DC.Grades.FirstOrDefault(o => o.nom == legrade);
                if (ccP != null)
                {
                    return ccP.id;
                }

                return 0;
            }
            catch
            {
                return 0;
            }
        }
    }
}
