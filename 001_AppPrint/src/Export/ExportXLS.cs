/*
 * Turns a competition XML document into an Excel workbook with EPPlus. `exportation` first saves a
 * copy of the XML, then fills three sheets: athletes grouped by competition and event,
 * commissaires, and arbitres. `exportationErreurs` writes one sheet of judokas flagged as
 * modified. Every row comes from `GetValuesJudoka`, which starts from the `InitValues` defaults
 * and fills them from the node's attributes and from the reference lists held in
 * `DialogControleur.DC.ServerData`. On every sheet the enum names are written as headers in row 1,
 * and data starts in row 2.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

using OfficeOpenXml; 
using OfficeOpenXml.Style;

using KernelImpl.Noyau.Structures;

using AppPrint.Controles;

namespace AppPrint.Export
{
    public static class ExportXLS
    {
        /// <summary>
        /// Evaluated from the document element, the leading "//" matches every competition element
        /// anywhere in the document, so one file can yield several competition blocks on the
        /// Judokas sheet.
        /// </summary>
        private static string pathCompetition = "//competition";
        private static string pathEpreuve = "./epreuves/epreuve";

        /// <summary>
        /// Only the exact text 'true' or 'false' matches, so a judoka with no present attribute, or
        /// any other value, falls into neither list and gets no row on the Judokas sheet.
        /// </summary>
        private static string pathJudokaPresent = "./inscrits/judoka[@present='true']";
        private static string pathJudokaNonPresent = "./inscrits/judoka[@present='false']";

        /// <summary>
        /// {0} is filled with the athlete's ID attribute text, unquoted, so the comparison is
        /// numeric or by node-set depending on that text. A team's participant carries its judokas,
        /// and ranks them with the team's place.
        /// </summary>
        private static string xpathClassement = "./classement/participant[not(judoka) and @judoka ={0} or judoka/@ID ={0}]";
        /// <summary>
        /// Finds the athlete's per-event registration record; `GetValuesJudoka` reads the `serie2`
        /// and `epreuve` attributes from it.
        /// </summary>
        private static string xpathEJ = "./inscrits/epreuvejudoka[@judoka ={0}]";
        private static string xpathScore = ".//score[@judoka ={0}]";

        /// <summary>
        /// Column order and headers come from the enum names; each name's index plus one is its
        /// 1-based EPPlus column. Every name here must also be a key in `InitValues`, or filling a
        /// row throws `KeyNotFoundException`.
        /// </summary>
        private static List<string> ColumnsJudokaOrdre = Enum.GetNames(typeof(ColumnsJudoka)).ToList();
        private static List<string> ColumnsOtherOrdre = Enum.GetNames(typeof(ColumnsOther)).ToList();

        /// <summary>
        /// Builds a fresh row with every column key present, so lookups by column name never miss.
        /// `Classement` defaults to the text for "did not take part", and `GR_CH` and `Poids`
        /// default to "0"; all other columns are empty.
        /// </summary>
        private static Dictionary<string, string> InitValues()
        {
            Dictionary<string, string> Result = new Dictionary<string, string>();
            Result.Add(ColumnsJudoka.Competition.ToString(), "");
            Result.Add(ColumnsJudoka.C_Age.ToString(), "");
            Result.Add(ColumnsJudoka.Epreuve1.ToString(), "");
            Result.Add(ColumnsJudoka.Epreuve2.ToString(), "");
            Result.Add(ColumnsJudoka.Licence.ToString(), "");
            Result.Add(ColumnsJudoka.Nom.ToString(), "");
            Result.Add(ColumnsJudoka.Prenom.ToString(), "");
            Result.Add(ColumnsJudoka.Date_Naissance.ToString(), "");
            Result.Add(ColumnsJudoka.Grade.ToString(), "");
            Result.Add(ColumnsJudoka.Sexe.ToString(), "");
            Result.Add(ColumnsJudoka.Id_Club.ToString(), "");
            Result.Add(ColumnsJudoka.Nom_Club_Court.ToString(), "");
            Result.Add(ColumnsJudoka.Nom_Club.ToString(), "");
            Result.Add(ColumnsJudoka.Num_Comite.ToString(), "");
            Result.Add(ColumnsJudoka.Nom_Comite.ToString(), "");
            Result.Add(ColumnsJudoka.Nom_Ligue_Court.ToString(), "");
            Result.Add(ColumnsJudoka.Nom_Ligue.ToString(), "");
            Result.Add(ColumnsJudoka.E_1.ToString(), "");
            Result.Add(ColumnsJudoka.ID.ToString(), "");
            Result.Add(ColumnsJudoka.Present.ToString(), "");
            Result.Add(ColumnsJudoka.Classement.ToString(), "n'a pas participé");
            Result.Add(ColumnsJudoka.Qualifie.ToString(), "");
            Result.Add(ColumnsJudoka.GR_CH.ToString(), "0");
            Result.Add(ColumnsJudoka.Poids.ToString(), "0");
            Result.Add(ColumnsJudoka.Pays.ToString(), "");
            Result.Add(ColumnsJudoka.Date.ToString(), "");
            return Result;
        }

        /// <summary>
        /// Builds one row for a person node. When `xepreuve` is null (commissaires, arbitres,
        /// modified judokas), every event-derived column keeps its `InitValues` default, and the
        /// node's ID attribute is never read. Lookups against `ServerData` that find nothing leave
        /// the column as an empty string.
        /// </summary>
        private static Dictionary<string, string> GetValuesJudoka(XmlNode xcompetition, XmlNode xepreuve, XmlNode xjudoka)
        {
            Dictionary<string, string> Result = InitValues();

            if (xcompetition != null)
            {
                // Takes the text of the competition element's first child node, whatever element
                // that is.
                Result[ColumnsJudoka.Competition.ToString()] = xcompetition.FirstChild.InnerText;
            }

            if (xepreuve != null)
            {
                Result[ColumnsJudoka.C_Age.ToString()] = xepreuve.Attributes["nom_cateage"].Value;
                Result[ColumnsJudoka.Epreuve1.ToString()] = xepreuve.Attributes["nom"].Value;

                XmlNode xclassement = xepreuve.SelectSingleNode(String.Format(xpathClassement, xjudoka.Attributes["ID"].Value));
                if (xclassement != null)
                {
                    // A missing or unreadable `classementFinal` reads as 0, and 0 leaves the
                    // default text in place. Places 1 to 8 are written as numbers and anything
                    // above 8 as "NC"; for example, 5 gives "5" and 12 gives "NC".
                    int nClassement = global::Tools.Outils.XMLTools.LectureInt(xclassement.Attributes["classementFinal"], 0);
                    if (nClassement != 0)
                        Result[ColumnsJudoka.Classement.ToString()] = nClassement <= 8 ? nClassement.ToString() : "NC";
                }

                int nGrCh = 0;

                // xpathScore starts with ".//", so it searches only within this event; every score
                // for the athlete in it is summed, and a missing or non-numeric
                // pointsGRCH throws.
                foreach (XmlNode xscore in xepreuve.SelectNodes(String.Format(xpathScore, xjudoka.Attributes["ID"].Value)))
                {
                    nGrCh += int.Parse(xscore.Attributes["pointsGRCH"].Value);
                }
                Result[ColumnsJudoka.GR_CH.ToString()] = nGrCh.ToString();

                // The second event name comes from matching this record's `epreuve` id against the
                // organisation's event list. An unreadable id becomes 0 and most likely matches
                // nothing, which leaves `Epreuve2` empty.
                XmlNode xe1e2 = xepreuve.SelectSingleNode(String.Format(xpathEJ, xjudoka.Attributes["ID"].Value));
                if (xe1e2 != null)
                {
                    if (xe1e2.Attributes["serie2"] != null)
                    {
                        Result[ColumnsJudoka.E_1.ToString()] = xe1e2.Attributes["serie2"].Value;
                    }

                    if (xe1e2.Attributes["epreuve"] != null)
                    {
                        int id = global::Tools.Outils.XMLTools.LectureInt(xe1e2.Attributes["epreuve"], 0);
                        var vepreuve = DialogControleur.DC.ServerData.Organisation.vepreuves.FirstOrDefault(o => o.id == id);
                        Result[ColumnsJudoka.Epreuve2.ToString()] = vepreuve != null ? vepreuve.nom : "";
                    }
                }
            }

            // The attribute is read as ddMMyyyy and rewritten day/month/year. In a .NET custom
            // format the "/" becomes the current culture's date separator.
            DateTime dj = global::Tools.Outils.XMLTools.LectureDate(xjudoka.Attributes["date"], "ddMMyyyy");
            Result[ColumnsJudoka.Date.ToString()] = dj.ToString("dd/MM/yyyy");

            if (xjudoka.Attributes["poidsM"] != null)
            {
                // `poidsM` is stored in thousandths, so 73500 becomes 73.5. Float `ToString` uses
                // the current culture, so the decimal mark may be a comma.
                int nPoidsM = global::Tools.Outils.XMLTools.LecturePoids(xjudoka.Attributes["poidsM"].Value);
                Result[ColumnsJudoka.Poids.ToString()] = (nPoidsM / 1000f).ToString();
            }

            if (xjudoka.Attributes["qualifieE1"] != null)
            {
                Result[ColumnsJudoka.Qualifie.ToString()] = xjudoka.Attributes["qualifieE1"].Value;
            }

            // When the club attribute names no known club, all three club columns become empty and
            // the comite and ligue columns keep their defaults.
            if (xjudoka.Attributes["club"] != null)
            {
                Club club = DialogControleur.DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == xjudoka.Attributes["club"].Value);
                Result[ColumnsJudoka.Id_Club.ToString()] = club != null ? club.id : "";
                Result[ColumnsJudoka.Nom_Club.ToString()] = club != null ? club.nom : "";
                Result[ColumnsJudoka.Nom_Club_Court.ToString()] = club != null ? club.nomCourt : "";
                // comite
                if (club != null)
                {
                    // The comite must match both the club's comite id and its ligue, so a comite
                    // with the same id under a different ligue is not picked.
                    Comite comite = DialogControleur.DC.ServerData.Structures.Comites.FirstOrDefault(o => o.id == club.comite && o.ligue == club.ligue);
                    Result[ColumnsJudoka.Num_Comite.ToString()] = comite != null ? comite.id : "";
                    Result[ColumnsJudoka.Nom_Comite.ToString()] = comite != null ? comite.nom : "";

                    // ligue
                    Ligue ligue = DialogControleur.DC.ServerData.Structures.Ligues.FirstOrDefault(o => o.id == club.ligue);
                    Result[ColumnsJudoka.Nom_Ligue_Court.ToString()] = ligue != null ? ligue.nomCourt : "";
                    Result[ColumnsJudoka.Nom_Ligue.ToString()] = ligue != null ? ligue.nom : "";
                }
            }

            if (xjudoka.Attributes["pays"] != null)
            {
                // `int.Parse` runs inside the lambda for each candidate, so a non-numeric pays
                // attribute throws as soon as the list has at least one entry; an empty list
                // returns null without parsing.
                Pays pays = DialogControleur.DC.ServerData.Structures.LesPays.FirstOrDefault(o => o.code == int.Parse(xjudoka.Attributes["pays"].Value));
                Result[ColumnsJudoka.Pays.ToString()] = pays != null ? pays.nom : "";
            }

            if (xjudoka.Attributes["grade"] != null)
            {
                // Same pattern as the country lookup: a non-numeric grade attribute throws when
                // the grade list is not empty.
                KernelImpl.Noyau.Categories.Ceintures grade = DialogControleur.DC.ServerData.Categories.Grades.FirstOrDefault(o => o.id == int.Parse(xjudoka.Attributes["grade"].Value));
                Result[ColumnsJudoka.Grade.ToString()] = grade != null ? grade.nom : "";
            }

            if (xjudoka.Attributes["remoteID"] != null)
            {
                Result[ColumnsJudoka.ID.ToString()] = xjudoka.Attributes["remoteID"].Value;
            }

            if (xjudoka.Attributes["licence"] != null)
            {
                Result[ColumnsJudoka.Licence.ToString()] = xjudoka.Attributes["licence"].Value;
            }

            if (xjudoka.Attributes["present"] != null)
            {
                Result[ColumnsJudoka.Present.ToString()] = xjudoka.Attributes["present"].Value;
            }

            if (xjudoka.Attributes["sexe"] != null)
            {
                Result[ColumnsJudoka.Sexe.ToString()] = xjudoka.Attributes["sexe"].Value;
            }

            if (xjudoka.Attributes["nom"] != null)
            {
                Result[ColumnsJudoka.Nom.ToString()] = xjudoka.Attributes["nom"].Value;
            }

            if (xjudoka.Attributes["prenom"] != null)
            {
                Result[ColumnsJudoka.Prenom.ToString()] = xjudoka.Attributes["prenom"].Value;
            }

            // Birth date uses the same ddMMyyyy read and dd/MM/yyyy write as the Date column
            // above.
            DateTime dn = global::Tools.Outils.XMLTools.LectureDate(xjudoka.Attributes["naissance"], "ddMMyyyy");
            Result[ColumnsJudoka.Date_Naissance.ToString()] = dn.ToString("dd/MM/yyyy");
            return Result;
        }

        /// <summary>
        /// Writes the XML copy, then the workbook. Rows are written in document order of
        /// competitions and events; within each event, present athletes come before absent ones.
        /// </summary>
        public static void exportation(XmlDocument doc, string filename)
        {
            // The XML copy goes next to the workbook with an .xml extension. If the name holds no
            // ".xlsx", `Replace` leaves it unchanged, and the `FileMode.Create` stream below then
            // overwrites that same file with the workbook.
            doc.Save(filename.Replace(".xlsx", ".xml"));

            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                using (ExcelPackage package = new ExcelPackage())
                {
                    AddInfoPackage(package);

                    var worksheetJud = package.Workbook.Worksheets.Add("Judokas");
                    AddInfoSheet(worksheetJud);

                    int nCurrentRow = 1;

                    // l'entete
                    foreach (string key in ExportXLS.ColumnsJudokaOrdre)
                    {
                        // Header row: each enum name goes in its own column, in enum order.
                        worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsJudokaOrdre.IndexOf(key) + 1].Value = key;
                    }
                    nCurrentRow++;

                    XmlNodeList xcompetitions = doc.DocumentElement.SelectNodes(pathCompetition);
                    foreach (XmlNode xcompetition in xcompetitions)
                    {
                        // Relative path, so only events nested under this competition are visited.
                        XmlNodeList xepreuves = xcompetition.SelectNodes(pathEpreuve);
                        foreach (XmlNode xepreuve in xepreuves)
                        {
                            List<Dictionary<string, string>> presents = new List<Dictionary<string, string>>();
                            XmlNodeList xjudokas_present = xepreuve.SelectNodes(pathJudokaPresent);
                            foreach (XmlNode xjudoka in xjudokas_present)
                            {
                                presents.Add(GetValuesJudoka(xcompetition, xepreuve, xjudoka));
                            }

                            // Placed athletes are ordered by their `Classement` text with the
                            // default string comparer. Digits sort before letters, so places 3, 1
                            // and NC come out as 1, 3, NC, and the "did not take part" text comes
                            // after the numbers.
                            foreach (Dictionary<string, string> judoka in presents.Where(o => o[ColumnsJudoka.Classement.ToString()] != "0").OrderBy(o => o[ColumnsJudoka.Classement.ToString()]))
                            {
                                foreach (string key in ExportXLS.ColumnsJudokaOrdre)
                                {
                                    worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsJudokaOrdre.IndexOf(key) + 1].Value = judoka[key];
                                }
                                nCurrentRow++;
                            }

                            // `Classement` is only ever set to 1–8, "NC" or the default text,
                            // never "0", so this pass matches no rows from what `GetValuesJudoka`
                            // produces.
                            foreach (Dictionary<string, string> judoka in presents.Where(o => o[ColumnsJudoka.Classement.ToString()] == "0").OrderBy(o => o[ColumnsJudoka.Classement.ToString()]))
                            {
                                foreach (string key in ExportXLS.ColumnsJudokaOrdre)
                                {
                                    worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsJudokaOrdre.IndexOf(key) + 1].Value = judoka[key];
                                }
                                nCurrentRow++;
                            }

                            // The list is reused for absent athletes. They are still looked up in
                            // the event's ranking and scores, so their rows carry whatever
                            // `Classement` and `GR_CH` those give.
                            presents = new List<Dictionary<string, string>>();
                            XmlNodeList xjudokas_NonPresent = xepreuve.SelectNodes(pathJudokaNonPresent);
                            foreach (XmlNode xjudoka in xjudokas_NonPresent)
                            {
                                presents.Add(GetValuesJudoka(xcompetition, xepreuve, xjudoka));
                            }

                            // Absent athletes are sorted by the same `Classement` text and come
                            // last within the event.
                            foreach (Dictionary<string, string> judoka in presents.OrderBy(o => o[ColumnsJudoka.Classement.ToString()]))
                            {
                                foreach (string key in ExportXLS.ColumnsJudokaOrdre)
                                {
                                    worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsJudokaOrdre.IndexOf(key) + 1].Value = judoka[key];
                                }
                                nCurrentRow++;
                            }
                        }
                    }

                    // The Commissaires sheet uses `ColumnsOther` headers and takes only those keys
                    // from each full row dictionary.
                    var worksheetCom = package.Workbook.Worksheets.Add("Commissaires");
                    AddInfoSheet(worksheetCom);

                    nCurrentRow = 1;
                    // l'entete
                    foreach (string key in ExportXLS.ColumnsOtherOrdre)
                    {
                        worksheetCom.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = key;
                    }
                    nCurrentRow++;
                    // "//" collects every commissaire in the document, not per competition, so
                    // each appears once whatever its nesting.
                    XmlNodeList xcomissaires = doc.DocumentElement.SelectNodes("//commissaire");
                    foreach (XmlNode xjudoka in xcomissaires)
                    {
                        // No competition or event is passed, so only attribute-based and club,
                        // country and grade columns are filled.
                        Dictionary<string, string> com = GetValuesJudoka(null, null, xjudoka);
                        foreach (string key in ExportXLS.ColumnsOtherOrdre)
                        {
                            worksheetCom.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = com[key];
                        }
                        nCurrentRow++;
                    }

                    // The Arbitres sheet repeats the Commissaires layout: `ColumnsOther` headers
                    // and the same null-context rows.
                    var worksheetArb = package.Workbook.Worksheets.Add("Arbitres");
                    AddInfoSheet(worksheetArb);

                    nCurrentRow = 1;
                    // l'entete
                    foreach (string key in ExportXLS.ColumnsOtherOrdre)
                    {
                        worksheetArb.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = key;
                    }
                    nCurrentRow++;
                    // As with commissaires, arbitres are gathered from the whole document in
                    // document order.
                    XmlNodeList xarbitres = doc.DocumentElement.SelectNodes("//arbitre");
                    foreach (XmlNode xjudoka in xarbitres)
                    {
                        Dictionary<string, string> com = GetValuesJudoka(null, null, xjudoka);
                        foreach (string key in ExportXLS.ColumnsOtherOrdre)
                        {
                            worksheetArb.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = com[key];
                        }
                        nCurrentRow++;
                    }

                    package.SaveAs(fs);
                }
            }
        }

        /// <summary>
        /// Exports one sheet listing every judoka whose `modification` attribute is exactly 'true',
        /// anywhere in the document. It uses the `ColumnsOther` layout and, unlike `exportation`,
        /// saves no XML copy.
        /// </summary>
        public static void exportationErreurs(XmlDocument doc, string filename)
        {
            using (FileStream fs = new FileStream(filename, FileMode.Create))
            {
                using (ExcelPackage package = new ExcelPackage())
                {
                    AddInfoPackage(package);

                    var worksheetJud = package.Workbook.Worksheets.Add("Judokas");
                    AddInfoSheet(worksheetJud);

                    int nCurrentRow = 1;

                    // l'entete
                    foreach (string key in ExportXLS.ColumnsOtherOrdre)
                    {
                        worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = key;
                    }
                    nCurrentRow++;

                    // Called on the document rather than its root, but "//" still searches every
                    // element. Event context is not passed, so these rows carry no ranking or
                    // score.
                    XmlNodeList xjudokas = doc.SelectNodes("//judoka[@modification='true']");
                    foreach (XmlNode xjudoka in xjudokas)
                    {
                        Dictionary<string, string> m_judoka = GetValuesJudoka(null, null, xjudoka);
                        foreach (string key in ExportXLS.ColumnsOtherOrdre)
                        {
                            worksheetJud.Cells[nCurrentRow, ExportXLS.ColumnsOtherOrdre.IndexOf(key) + 1].Value = m_judoka[key];
                        }
                        nCurrentRow++;
                    }
                    package.SaveAs(fs);
                }
            }
        }

        /// <summary>
        /// Sets the workbook's document properties. The comment stamp uses the local date at export
        /// time in day/month/year form.
        /// </summary>
        static void AddInfoPackage(ExcelPackage package)
        {
            package.Workbook.Properties.Author = "Équipe de développement";
            package.Workbook.Properties.Title = "Gestion de compétition JUDO";
            package.Workbook.Properties.Subject = "";
            package.Workbook.Properties.Comments = "Généré le " + DateTime.Now.ToString("dd/MM/yyyy");
        }

        /// <summary>
        /// Sets every sheet to print landscape on A4 in black and white. `FitToWidth` 1 with
        /// `FitToHeight` 0 scales to one page wide with as many pages down as needed. The same
        /// footer text is set for odd and even pages so it shows on all of them.
        /// </summary>
        static void AddInfoSheet(ExcelWorksheet sheet)
        {
            sheet.PrinterSettings.Orientation = eOrientation.Landscape;
            sheet.PrinterSettings.PaperSize = ePaperSize.A4;
            sheet.PrinterSettings.FitToWidth = 1;
            sheet.PrinterSettings.FitToHeight = 0;
            sheet.PrinterSettings.BlackAndWhite = true;
            sheet.HeaderFooter.EvenFooter.CenteredText = "Gestion de compétition JUDO";
            sheet.HeaderFooter.OddFooter.CenteredText = "Gestion de compétition JUDO";
        }
    }
}
