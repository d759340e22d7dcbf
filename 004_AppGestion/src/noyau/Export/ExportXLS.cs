/*
 * Writes competition data to Excel workbooks with EPPlus. exportation builds a Judoka sheet plus
 * Commissaires and Arbitres sheets, and exportationErreurs builds one sheet of judokas flagged as
 * modified. Each row starts as a dictionary from InitValues, keyed by ColumnsJudoka names with
 * default text, and GetValuesJudoka or GetValuesOther then overwrites it from a judoka or an
 * IPersonne. The column order lists pick which keys become columns and in what order, so every
 * name in them must exist as a key or the dictionary indexer throws. ColumnsJudokaOrdre is shared
 * static state that exportation reassigns per competition type. Both exports fill the package in
 * memory and write it to the file stream at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.model;
using OfficeOpenXml;
using System.IO;
using OfficeOpenXml.Style;
using Tools.Enum;
using AppGestion.Controles;

namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Holds no per-export state besides the column order lists. Judoka, epreuve and
    /// current-competition data come from DialogControleur.DC, while commissaires, arbitres and
    /// phase participants come from the JudoEntities passed to exportation.
    /// </summary>
    public static class ExportXLS
    {

        //Ordre des colonnes
        static List<string> ColumnsJudokaOrdre = Enum.GetNames(typeof(ColumnsJudoka)).ToList();
        /// <summary>
        /// Column order for the commissaire and arbitre sheets and for the error export. It is
        /// never reassigned, unlike ColumnsJudokaOrdre, which exportation replaces per competition
        /// type and which stays replaced for later calls in the same process.
        /// </summary>
        static List<string> ColumnsOtherOrdre = Enum.GetNames(typeof(ColumnsOther)).ToList();
        
        /// <summary>
        /// Builds a fresh row with one key for each listed ColumnsJudoka name, so later indexer
        /// writes replace entries rather than add them. Adding a name to any order enum needs a
        /// matching entry here, because rows are read by indexer and a missing key throws
        /// KeyNotFoundException. Most defaults are empty, the numeric columns default to "0", and
        /// Classement defaults to "n'a pas participé".
        /// </summary>
        private static Dictionary<string, string> InitValues()
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            values.Add(ColumnsJudoka.Competition.ToString(), "");
            values.Add(ColumnsJudoka.C_Age.ToString(), "");
            values.Add(ColumnsJudoka.Epreuve1.ToString(), "");
            values.Add(ColumnsJudoka.Epreuve2.ToString(), "");
            values.Add(ColumnsJudoka.Licence.ToString(), "");
            values.Add(ColumnsJudoka.Nom.ToString(), "");
            values.Add(ColumnsJudoka.Prenom.ToString(), "");
            values.Add(ColumnsJudoka.Date_Naissance.ToString(), "");
            values.Add(ColumnsJudoka.Grade.ToString(), "");
            values.Add(ColumnsJudoka.Sexe.ToString(), "");
            values.Add(ColumnsJudoka.Id_Club.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Club_Court.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Club.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Equipe.ToString(), "");
            values.Add(ColumnsJudoka.Num_Comite.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Comite.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Ligue_Court.ToString(), "");
            values.Add(ColumnsJudoka.Nom_Ligue.ToString(), "");
            values.Add(ColumnsJudoka.E_1.ToString(), "");
            values.Add(ColumnsJudoka.ID.ToString(), "");
            values.Add(ColumnsJudoka.Present.ToString(), "");
            values.Add(ColumnsJudoka.Classement.ToString(), "n'a pas participé");
            values.Add(ColumnsJudoka.Qualifie.ToString(), "");
            values.Add(ColumnsJudoka.GR_CH.ToString(), "0");
            values.Add(ColumnsJudoka.Poids.ToString(), "0");
            values.Add(ColumnsJudoka.Pays.ToString(), "");
            values.Add(ColumnsJudoka.Date.ToString(), "");
            values.Add(ColumnsJudoka.NbCombat.ToString(), "0");
            values.Add(ColumnsJudoka.Poule.ToString(), "0");
            values.Add(ColumnsJudoka.Rattrapage.ToString(), "0");
            return values;
        }

        /// <summary>
        /// Turns one judoka into a row. The Date column comes from the controller's current
        /// competition, not from the competition argument. Club, comite, ligue and pays columns
        /// fall back to empty text when the related object is null.
        /// </summary>
        private static Dictionary<string, string> GetValuesJudoka(vue_judoka judoka, Competition competition, List<vue_combat> combats, Participant participant=null)
        {
            judoka.CalculeCombatPoint();
            Dictionary<string, string> values = InitValues();
            values[ColumnsJudoka.Date.ToString()] = DialogControleur.DC.competition.date.ToString("dd/MM/yyyy");
            values[ColumnsJudoka.Competition.ToString()] = judoka.nom_compet;
            values[ColumnsJudoka.C_Age.ToString()] = judoka.nomCategorieAge;
            vue_epreuve epreuve = DialogControleur.DC.vepreuves.FirstOrDefault(o => o.id == judoka.idepreuve);
            // Epreuve1 prefers the team epreuve name, falls back to the individual epreuve name,
            // then to empty text. Epreuve2 holds only the individual epreuve name or empty text.
            values[ColumnsJudoka.Epreuve1.ToString()] = DialogControleur.DC.vepreuves_equipe.FirstOrDefault(o => o.id == judoka.idepreuve_equipe)?.nom ?? epreuve?.nom ?? "";
            values[ColumnsJudoka.Epreuve2.ToString()] = epreuve?.nom ?? "";
            values[ColumnsJudoka.ID.ToString()] = judoka.remoteId;
            values[ColumnsJudoka.Licence.ToString()] = judoka.licence;
            values[ColumnsJudoka.Nom.ToString()] = judoka.nom;
            values[ColumnsJudoka.Prenom.ToString()] = judoka.prenom;
            values[ColumnsJudoka.Date_Naissance.ToString()] = judoka.naissance.ToString("dd/MM/yyyy");
            values[ColumnsJudoka.Grade.ToString()] = judoka.nomCeinture;
            values[ColumnsJudoka.Sexe.ToString()] = judoka.lib_sexe;
            values[ColumnsJudoka.E_1.ToString()] = judoka.points.ToString();
            // The measured weight is cast to float before formatting, and ToString uses the
            // current culture, so the decimal separator follows the machine settings.
            values[ColumnsJudoka.Poids.ToString()] = ((float)judoka.poidsMesure).ToString();
            values[ColumnsJudoka.Present.ToString()] = judoka.EstPresent() ? "Oui" : "Non";
            values[ColumnsJudoka.GR_CH.ToString()] = judoka.nbpoints_marques.ToString();
            values[ColumnsJudoka.NbCombat.ToString()] = judoka.nbcombat.ToString();
            // A judoka who cannot take part is shown as not having participated. Otherwise the
            // given participant's classementFinal is used, or else the judoka's own classement,
            // and any value above 7 becomes NC. For example, 3 gives "3" and 9 gives "NC". Rows
            // from the classement 0 passes get no participant, so they show "0".
            if (judoka.PeuxParticiter())
            {
                if (participant != null)
                {
                    values[ColumnsJudoka.Classement.ToString()] = participant.classementFinal <= 7 ? participant.classementFinal.ToString() : "NC";
                }
                else
                {
                    values[ColumnsJudoka.Classement.ToString()] = judoka.classement <= 7 ? judoka.classement.ToString():"NC";
                }
            }
            else
            {
                values[ColumnsJudoka.Classement.ToString()] = "n'a pas participé";
            }
            // qualifie1 is cast to QualifieEnum and written by member name; a number with no
            // matching member is written as its digits.
            values[ColumnsJudoka.Qualifie.ToString()] = ((QualifieEnum)judoka.qualifie1).ToString();
            // Combats are matched on licence with the judoka as either fighter. Poule takes the
            // combat_reference of the first combat whose epreuve name does not contain RATTRAPAGE
            // (case-sensitive ordinal match). Rattrapage takes the epreuve name of the first
            // combat whose name does contain it. With no match, both become empty text rather than
            // the "0" default.
            values[ColumnsJudoka.Poule.ToString()] = combats.FirstOrDefault(o => (o.judoka1_licence == judoka.licence || o.judoka2_licence == judoka.licence) && !o.epreuve_nom.Contains("RATTRAPAGE"))?.combat_reference ?? "";
            values[ColumnsJudoka.Rattrapage.ToString()] = combats.FirstOrDefault(o => (o.judoka1_licence == judoka.licence || o.judoka2_licence == judoka.licence) && o.epreuve_nom.Contains("RATTRAPAGE"))?.epreuve_nom ?? "";
            values[ColumnsJudoka.Id_Club.ToString()] = judoka.Club?.id ?? "";
            values[ColumnsJudoka.Nom_Club.ToString()] = judoka.Club?.nom ?? "";
            values[ColumnsJudoka.Nom_Club_Court.ToString()] = judoka.Club?.nomCourt ?? "";
            values[ColumnsJudoka.Num_Comite.ToString()] = judoka.Comite?.id ?? "";
            values[ColumnsJudoka.Nom_Comite.ToString()] = judoka.Comite?.nom ?? "";
            values[ColumnsJudoka.Nom_Equipe.ToString()] = judoka.lib_equipe;
            values[ColumnsJudoka.Nom_Ligue_Court.ToString()] = judoka.Ligue?.nomCourt ?? "";
            values[ColumnsJudoka.Nom_Ligue.ToString()] = judoka.Ligue?.nom?? "";
            values[ColumnsJudoka.Pays.ToString()] = judoka.Pays?.nom ?? "";
            return values;
        }

        /// <summary>
        /// Fills identity, affiliation, grade and presence for a commissaire or arbitre. Every
        /// competition-specific column keeps its InitValues default, for example Classement stays
        /// "n'a pas participé" and NbCombat stays "0".
        /// </summary>
        private static Dictionary<string, string> GetValuesOther(IPersonne ohter)
        {
            Dictionary<string, string> values = InitValues();
            values[ColumnsJudoka.Id_Club.ToString()] = ohter.Club?.id ?? "";
            values[ColumnsJudoka.Nom_Club.ToString()] = ohter.Club?.nom ?? "";
            values[ColumnsJudoka.Nom_Club_Court.ToString()] = ohter.Club?.nomCourt ?? "";
            values[ColumnsJudoka.Num_Comite.ToString()] = ohter.Comite?.id ?? "";
            values[ColumnsJudoka.Nom_Comite.ToString()] = ohter.Comite?.nom ?? "";
            // Here the short league column is filled from the league id, whereas the judoka row
            // uses the league's short name.
            values[ColumnsJudoka.Nom_Ligue_Court.ToString()] = ohter.Ligue?.id ?? "";
            values[ColumnsJudoka.Nom_Ligue.ToString()] = ohter.Ligue?.nom ?? "";
            values[ColumnsJudoka.Pays.ToString()] = ohter.Pays?.nom ?? "";
            values[ColumnsJudoka.Grade.ToString()] = ohter.Grade;
            values[ColumnsJudoka.ID.ToString()] = ohter.RemoteID;
            values[ColumnsJudoka.Licence.ToString()] = ohter.Licence;
            values[ColumnsJudoka.Present.ToString()] = ohter.Present ? "Oui" : "Non";
            values[ColumnsJudoka.Sexe.ToString()] = ohter.Sexe;
            values[ColumnsJudoka.Nom.ToString()] = ohter.Nom;
            values[ColumnsJudoka.Prenom.ToString()] = ohter.Prenom;
            values[ColumnsJudoka.Date_Naissance.ToString()] = ohter.Date_Naissance.ToString("dd/MM/yyyy");
            return values;
        }




        /// <summary>
        /// Writes the full competition export to filename. The judoka column order is chosen from
        /// the competition type and combats are loaded. The Judoka sheet is then filled epreuve by
        /// epreuve, before the Commissaires and Arbitres sheets are built.
        /// </summary>
        public static void exportation(Competition competition, JudoEntities DC, string filename)
        {
            // Equipe, Individuel and Kata each select their own order enum. Any other type leaves
            // ColumnsJudokaOrdre as set by a previous call or by the field initializer.
            switch ((CompetitionTypeEnum)competition.type)
            {
                case CompetitionTypeEnum.Equipe:
                    ColumnsJudokaOrdre = Enum.GetNames(typeof(ColumnsEquipeJudoka)).ToList();
                    break;
                case CompetitionTypeEnum.Individuel:
                    ColumnsJudokaOrdre = Enum.GetNames(typeof(ColumnsIndJudoka)).ToList();
                    break;
                case CompetitionTypeEnum.Kata:
                    ColumnsJudokaOrdre = Enum.GetNames(typeof(ColumnsShaiJudoka)).ToList();
                    break;
            }
            List<vue_combat> vCombats = new List<vue_combat>();
            // A separate short-lived context reads the combats. ToList runs the query before the
            // using block disposes the context, so the list stays usable afterwards.
            using (JudoEntities DCJudo = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                vCombats = DCJudo.ListeCombat(competition.type).ToList();
            }
            // FileMode.Create creates or truncates the file immediately; content reaches it only
            // through SaveAs once all sheets are built.
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                using (var package = new ExcelPackage())
                {
                    AddInfoPackage(package);
                    var worksheetjudo = package.Workbook.Worksheets.Add("Judoka");
                    AddInfoSheet(worksheetjudo);

                    // EPPlus cells are 1-based, so row 1 holds the labels and each column index is
                    // the name's position in the order list plus one.
                    int ligne = 1;

                    //Libellés
                    foreach (string column in ColumnsJudokaOrdre)
                    {
                        worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = column;
                    }
                    ligne++;
   
                    // Keys already written during this export, shared across all epreuves and all
                    // three passes. Each key is therefore written at most once, even when a judoka
                    // matches several epreuves or passes.
                    List<string> licences = new List<string>();
                    string licence = "";
                    // The branch follows DialogControleur.DC.competition, not the competition
                    // argument. Team competitions group judokas by team epreuve and others by
                    // individual epreuve. Within each epreuve, rows come in three passes: ranked
                    // participants, then participants with classement 0, then judokas who cannot
                    // take part.
                    if (DialogControleur.DC.competition.IsEquipe())
                    {
                        foreach (var ep in DialogControleur.DC.vepreuves_equipe.Where(o => o.competition == competition.id))
                        {
                            //Participants
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => o.idepreuve_equipe == ep.id && o.classement != 0 && o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                // The key joins nom, prenom, sexe text and club value, not the
                                // licence. For example, nom "A", prenom "B", sexe 1 and club 7
                                // give "AB17".
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                // Team exports pass no participant, so Classement comes from the
                                // judoka's own classement.
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                            //Abandons
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => o.idepreuve_equipe == ep.id && o.classement == 0 && o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                            //Pas participé
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => !o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                        }
                    }
                    else
                    {
                        foreach (var ep in DialogControleur.DC.vepreuves.Where(o => o.competition == competition.id))
                        {
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => o.idepreuve == ep.id && o.classement != 0 && o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                Participant participant = null;
                                // A phase participant is looked up only for ranked judokas of an
                                // epreuve with a positive phase; lifted comparisons against a null
                                // phase are false. When both phases are positive, phase2 wins:
                                // phase1 3 and phase2 5 look up phase 5.
                                if (ep.phase1 > 0 || ep.phase2 > 0)
                                {
                                    int phase_id = 0;
                                    if (ep.phase1 != null && ep.phase1 > 0)
                                    {
                                        phase_id = ep.phase1.Value;
                                    }
                                    if (ep.phase2 != null && ep.phase2 > 0)
                                    {
                                        phase_id = ep.phase2.Value;
                                    }

                                    // Participants are queried from the DC argument, once per
                                    // ranked judoka. When no row matches, participant stays null
                                    // and the judoka's own classement is used.
                                    participant = DC.Participant.FirstOrDefault(o => o.judoka == judoka.id && o.phase == phase_id);
                                }
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats, participant);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                            // Participants with classement 0 get no participant lookup, so their
                            // Classement column shows "0".
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => o.idepreuve == ep.id && o.classement == 0 && o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                            // Same unfiltered pass as in the team branch: it repeats for every
                            // individual epreuve, and keys already written make the later
                            // iterations skip.
                            foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => !o.PeuxParticiter() && o.idcompet == competition.id))
                            {
                                licence = judoka.nom + judoka.prenom + judoka.sexe.ToString() + judoka.club;
                                if (licences.Contains(licence)) continue;
                                licences.Add(licence);
                                Dictionary<string, string> values = GetValuesJudoka(judoka, competition, vCombats);
                                foreach (string column in ColumnsJudokaOrdre)
                                {
                                    worksheetjudo.Cells[ligne, ColumnsJudokaOrdre.IndexOf(column) + 1].Value = values[column];
                                }
                                ligne++;
                            }
                        }
                    }


                    //ARBITRES ET COMMISSAIRES

                    var worksheetcommi = package.Workbook.Worksheets.Add("Commissaires");
                    // Commissaires are read in full from the DC argument, with no filter on
                    // competition, and use the fixed ColumnsOtherOrdre columns.
                    AddInfoSheet(worksheetcommi);
                    // The row counter restarts because each sheet carries its own label row.
                    ligne = 1;
                    //Libellés
                    foreach (string column in ColumnsOtherOrdre)
                    {
                        worksheetcommi.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = column;
                    }
                    ligne++;
                    foreach (Commissaire commissaire in DC.Commissaire.ToList())
                    {
                        Dictionary<string, string> values = GetValuesOther(commissaire);
                        foreach (string column in ColumnsOtherOrdre)
                        {
                            worksheetcommi.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = values[column];
                        }
                        ligne++;
                    }

                    // Same layout as the Commissaires sheet, filled from the full Arbitre set of
                    // the DC argument.
                    var worksheetarbitre = package.Workbook.Worksheets.Add("Arbitres");
                    AddInfoSheet(worksheetarbitre);
                    ligne = 1;
                    //Libellés
                    foreach (string column in ColumnsOtherOrdre)
                    {
                        worksheetarbitre.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = column;
                    }
                    ligne++;
                    foreach (Arbitre arbitre in DC.Arbitre.ToList())
                    {
                        Dictionary<string, string> values = GetValuesOther(arbitre);
                        foreach (string column in ColumnsOtherOrdre)
                        {
                            worksheetarbitre.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = values[column];
                        }
                        ligne++;
                    }

                    package.SaveAs(stream);
                }
            }
        }


        /// <summary>
        /// Exports judokas whose modification flag is set into a single sheet. It uses the judoka
        /// row builder with the ColumnsOtherOrdre column set, so each name in that set must be a
        /// key produced by InitValues.
        /// </summary>
        public static void exportationErreurs(string filename)
        {
            using (var stream = new FileStream(filename, FileMode.Create))
            {
                using (var package = new ExcelPackage())
                {
                    AddInfoPackage(package);
                    var worksheet = package.Workbook.Worksheets.Add("Judokas");
                    AddInfoSheet(worksheet);

                    int ligne = 1;

                    //Libellés
                    foreach (string column in ColumnsOtherOrdre)
                    {
                        worksheet.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = column;
                    }
                    ligne++;
                    //Judokas
                    foreach (var judoka in DialogControleur.DC.vjudokas.Where(o => o.modification))
                    {
                        // No combats are loaded for this export, so the empty list leaves Poule
                        // and Rattrapage as empty text.
                        Dictionary<string, string> values = GetValuesJudoka(judoka, DialogControleur.DC.competition, new List<vue_combat>());
                        foreach (string column in ColumnsOtherOrdre)
                        {
                            worksheet.Cells[ligne, ColumnsOtherOrdre.IndexOf(column) + 1].Value = values[column];
                        }
                        ligne++;
                    }

                    package.SaveAs(stream);
                }
            }
        }


        /// <summary>
        /// Sets workbook metadata. Comments records the generation day as dd/MM/yyyy from the local
        /// clock.
        /// </summary>
        private static void AddInfoPackage(ExcelPackage package)
        {
            package.Workbook.Properties.Author = "Equipe Logicielle";
            package.Workbook.Properties.Title = "Gestion de compétition JUDO";
            package.Workbook.Properties.Subject = "";
            package.Workbook.Properties.Comments = "Généré le " + DateTime.Now.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Print setup applied to every sheet: landscape A4 in black and white.
        /// </summary>
        private static void AddInfoSheet(ExcelWorksheet sheet)
        {
            sheet.PrinterSettings.Orientation = OfficeOpenXml.eOrientation.Landscape;
            sheet.PrinterSettings.PaperSize = OfficeOpenXml.ePaperSize.A4;
            // FitToWidth 1 with FitToHeight 0 scales all columns onto one page width, while rows
            // run over as many pages as needed.
            sheet.PrinterSettings.FitToWidth = 1;
            sheet.PrinterSettings.FitToHeight = 0;
            sheet.PrinterSettings.BlackAndWhite = true;
            // Both even and odd footers are set, so every printed page carries the same centered
            // text.
            sheet.HeaderFooter.EvenFooter.CenteredText = "Gestion de compétition JUDO";
            sheet.HeaderFooter.OddFooter.CenteredText = "Gestion de compétition JUDO";
        }


    }
}
