/*
 * Reads the first worksheet of an Excel workbook through EPPlus and turns its rows into
 * competitions, events and competitors in the data context, in the same order as the CSV reader.
 * GetIndex scans rows from the top for one holding every required column name and stores each
 * name's 1-based column number. It then reads the following rows into dictionaries keyed by column
 * name until it meets a blank row. LectureEpreuves feeds those rows to LectureTable and creates
 * each missing competition along the way. VerifyFormatCompetition reuses the scan only to reject a
 * sheet lacking a column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Struct;
using OfficeOpenXml;
using System.IO;
using AppGestion.noyau.model;
using static Tools.Outils.OutilsTools;
using Tools.CustomException;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureXLSX
    {
        /// <summary>
        /// Returns an empty collection for a blank path or an incomplete header, before clubs or
        /// the database are touched. Otherwise clubs, competitions, events and competitors are
        /// handled in that order, the last step using the event map from CreateEpreuves.
        /// </summary>
        public static ICollection<Epreuve> LectureEpreuves(String fichier, JudoEntities DC, MontreInformation1 MI)
        {
            Dictionary<Epreuve, String> dico = new Dictionary<Epreuve, string>();

            if (String.IsNullOrWhiteSpace(fichier))
                return dico.Keys;

            DataXLSXStruct data = GetIndex(fichier);

            // 0 marks a missing column here because positions are IndexOf + 1. Unlike the CSV
            // reader, the map is never empty, since row 1 is always examined.
            if (data.columns.Values.Contains(0))
                return dico.Keys;

            LectureTable.LectureClubs(data.lines, MI);

            foreach (var el in data.lines)
            {
                String nomcompet = el[LectureTable.columnCompetition];

                Competition comp = DC.Competition.FirstOrDefault(o => o.nom == nomcompet);

                if (comp != null)
                    continue;

                comp = new Competition();
                comp.Init();
                // The competition is filled by LoadExcel from the same workbook, then given the
                // name from the row.
                comp.LoadExcel(fichier);
                comp.nom = nomcompet;
                DC.Competition.Add(comp);
                // Saving at once lets a later row with the same competition name match through the
                // lookup above and be skipped.
                DC.SaveChanges();
            }

            dico = LectureTable.CreateEpreuves(data.lines, MI);
            LectureTable.LectureJudokas(data.lines, dico, MI);

            return dico.Keys;
        }

        /// <summary>
        /// Throws when the header scan ends with any required column unset, including when no
        /// header row was found at all.
        /// </summary>
        public static void VerifyFormatCompetition(String fichier)
        {
            DataXLSXStruct data = GetIndex(fichier);

            if (data.columns.Values.Contains(0))
                throw new XmlFormatException("Le format de fichier n'est pas correct");
        }

        /// <summary>
        /// Header rows are tried from row 1 downward. For example, with a title in row 1, a
        /// non-blank row 2 and the header in row 3: rows 1 and 2 fail, row 3 passes, and data is
        /// read from row 4. Without a header, the map keeps the zeros of the last row tried and no
        /// rows are returned.
        /// </summary>
        private static DataXLSXStruct GetIndex(String fichier)
        {
            IDictionary<String, int> headerIndexMap = new Dictionary<string, int>();
            ICollection<Dictionary<String, String>> content = new List<Dictionary<String, String>>();

            FileInfo fileinfo = new FileInfo(fichier);

            // Row cursor shared by both loops; after the header loop it points at the first data
            // row.
            int iter = 1;
            bool isrowempty = false;

            using (ExcelPackage pck = new ExcelPackage(fileinfo))
            {
                // La feuille 1 est la première : EPPlus compte à partir de 0 sous .NET Core sinon
                pck.Compatibility.IsWorksheets1Based = true;
                ExcelWorksheet worksheet = pck.Workbook.Worksheets[1];

                bool isheader = false;

                while (!isheader && !isrowempty)
                {
                    List<String> tmp = new List<string>();

                    // Only the first 50 columns are searched for names, so a required header
                    // placed further right counts as missing.
                    for (int i = 1; i <= 50; i++)
                        tmp.Add(worksheet.Cells[iter, i].Text);

                    headerIndexMap.Clear();
                    // Adding 1 turns IndexOf's 0-based position into EPPlus's 1-based column
                    // number and turns a missing name's -1 into 0.
                    headerIndexMap.Add(LectureTable.columnCompetition, tmp.IndexOf(LectureTable.columnCompetition) + 1);
                    headerIndexMap.Add(LectureTable.columnCateAge, tmp.IndexOf(LectureTable.columnCateAge) + 1);
                    headerIndexMap.Add(LectureTable.columnDivision, tmp.IndexOf(LectureTable.columnDivision) + 1);
                    headerIndexMap.Add(LectureTable.columnEpreuve, tmp.IndexOf(LectureTable.columnEpreuve) + 1);
                    headerIndexMap.Add(LectureTable.columnLicence, tmp.IndexOf(LectureTable.columnLicence) + 1);
                    headerIndexMap.Add(LectureTable.columnNom, tmp.IndexOf(LectureTable.columnNom) + 1);
                    headerIndexMap.Add(LectureTable.columnPrenom, tmp.IndexOf(LectureTable.columnPrenom) + 1);
                    headerIndexMap.Add(LectureTable.columnDateNaissance, tmp.IndexOf(LectureTable.columnDateNaissance) + 1);
                    headerIndexMap.Add(LectureTable.columnGrade, tmp.IndexOf(LectureTable.columnGrade) + 1);
                    headerIndexMap.Add(LectureTable.columnSexe, tmp.IndexOf(LectureTable.columnSexe) + 1);
                    headerIndexMap.Add(LectureTable.columnIdClub, tmp.IndexOf(LectureTable.columnIdClub) + 1);
                    headerIndexMap.Add(LectureTable.columnNomClub, tmp.IndexOf(LectureTable.columnNomClub) + 1);
                    headerIndexMap.Add(LectureTable.columnNomClubCourt, tmp.IndexOf(LectureTable.columnNomClubCourt) + 1);
                    headerIndexMap.Add(LectureTable.columnNumComite, tmp.IndexOf(LectureTable.columnNumComite) + 1);
                    headerIndexMap.Add(LectureTable.columnNomComite, tmp.IndexOf(LectureTable.columnNomComite) + 1);
                    headerIndexMap.Add(LectureTable.columnNomLigue, tmp.IndexOf(LectureTable.columnNomLigue) + 1);
                    headerIndexMap.Add(LectureTable.columnNomLigueCourt, tmp.IndexOf(LectureTable.columnNomLigueCourt) + 1);
                    headerIndexMap.Add(LectureTable.columnPays, tmp.IndexOf(LectureTable.columnPays) + 1);
                    headerIndexMap.Add(LectureTable.columnE1, tmp.IndexOf(LectureTable.columnE1) + 1);

                    isheader = !(headerIndexMap.Values.Contains(0));

                    ++iter;

                    // The row after a failed header is checked too, so a blank row ends the
                    // search: a header placed below a blank row is never found.
                    isrowempty = IsRowEmpty(iter, worksheet);
                }

                if (isheader)
                {
                    // Rows are read until the first blank one, and anything below it is ignored.
                    // Cell Text is the displayed text, trimmed, so dates and numbers arrive as
                    // formatted in the sheet.
                    while (!isrowempty)
                    {
                        Dictionary<String, String> line = new Dictionary<string, string>();
                        content.Add(line);

                        line.Add(LectureTable.columnCompetition, worksheet.Cells[iter, headerIndexMap[LectureTable.columnCompetition]].Text.Trim());
                        line.Add(LectureTable.columnCateAge, worksheet.Cells[iter, headerIndexMap[LectureTable.columnCateAge]].Text.Trim());
                        line.Add(LectureTable.columnDivision, worksheet.Cells[iter, headerIndexMap[LectureTable.columnDivision]].Text.Trim());
                        line.Add(LectureTable.columnEpreuve, worksheet.Cells[iter, headerIndexMap[LectureTable.columnEpreuve]].Text.Trim());
                        line.Add(LectureTable.columnSexe, worksheet.Cells[iter, headerIndexMap[LectureTable.columnSexe]].Text.Trim());
                        line.Add(LectureTable.columnLicence, worksheet.Cells[iter, headerIndexMap[LectureTable.columnLicence]].Text.Trim());
                        line.Add(LectureTable.columnNom, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNom]].Text.Trim());
                        line.Add(LectureTable.columnPrenom, worksheet.Cells[iter, headerIndexMap[LectureTable.columnPrenom]].Text.Trim());
                        line.Add(LectureTable.columnDateNaissance, worksheet.Cells[iter, headerIndexMap[LectureTable.columnDateNaissance]].Text.Trim());
                        line.Add(LectureTable.columnGrade, worksheet.Cells[iter, headerIndexMap[LectureTable.columnGrade]].Text.Trim());
                        line.Add(LectureTable.columnIdClub, worksheet.Cells[iter, headerIndexMap[LectureTable.columnIdClub]].Text.Trim());
                        line.Add(LectureTable.columnNomClub, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNomClub]].Text.Trim());
                        line.Add(LectureTable.columnNomClubCourt, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNomClubCourt]].Text.Trim());
                        line.Add(LectureTable.columnNumComite, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNumComite]].Text.Trim());
                        line.Add(LectureTable.columnNomComite, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNomComite]].Text.Trim());
                        line.Add(LectureTable.columnNomLigue, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNomLigue]].Text.Trim());
                        line.Add(LectureTable.columnNomLigueCourt, worksheet.Cells[iter, headerIndexMap[LectureTable.columnNomLigueCourt]].Text.Trim());
                        line.Add(LectureTable.columnPays, worksheet.Cells[iter, headerIndexMap[LectureTable.columnPays]].Text.Trim());
                        line.Add(LectureTable.columnE1, worksheet.Cells[iter, headerIndexMap[LectureTable.columnE1]].Text.Trim());

                        ++iter;

                        isrowempty = IsRowEmpty(iter, worksheet);
                    }
                }
            }

            return new DataXLSXStruct()
            {
                columns = headerIndexMap,
                lines = content
            };
        }

        /// <summary>
        /// A row counts as empty when columns 1 to 99 all show blank or whitespace text, so content
        /// only in column 100 or beyond is not seen.
        /// </summary>
        private static Boolean IsRowEmpty(int row, ExcelWorksheet worksheet)
        {
            for (int i = 1; i < 100; i++)
            {
                if (!String.IsNullOrWhiteSpace(worksheet.Cells[row, i].Text))
                    return false;
            }

            return true;
        }
    }
}
