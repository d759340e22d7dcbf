/*
 * Reads a semicolon-separated export of entries and turns it into competitions, events and
 * competitors in the data context. GetIndex finds the header line that holds every required column
 * name and records where each column sits. It then turns each later line into a dictionary keyed
 * by column name. LectureEpreuves passes those dictionaries to LectureTable for clubs, creates any
 * competition whose name is not yet stored, and then lets LectureTable build the events and attach
 * competitors. VerifyFormatCompetition runs the same parse only to reject a file whose header
 * lacks a column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Struct;
using Tools.Outils;
using System.IO;
using AppGestion.noyau.model;
using static Tools.Outils.OutilsTools;
using Tools.CustomException;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureCSV
    {
        /// <summary>
        /// Returns the events built from the file, or an empty collection when the path is blank or
        /// the header lacks a column; those early exits touch neither the clubs nor the database.
        /// Clubs are read first, then competitions, then events, then competitors, because
        /// LectureJudokas takes the event map that CreateEpreuves returns.
        /// </summary>
        public static ICollection<Epreuve> LectureEpreuves(String fichier, JudoEntities DC, MontreInformation1 MI)
        {
            Dictionary<Epreuve, String> dico = new Dictionary<Epreuve, string>();

            if (String.IsNullOrWhiteSpace(fichier))
                return dico.Keys;

            // The detected encoding is only a default: the reader in GetIndex also looks for a
            // byte order mark, which takes precedence when present.
            System.Text.Encoding enc = FileAndDirectTools.GetFileEncoding(fichier);

            DataCSVStruct data = GetIndex(fichier, enc);

            // -1 is GetIndex's marker for a required column absent from the header, and it also
            // stays in the map when no line qualified as a header. An empty file gives an empty
            // map, which passes this check and simply yields no lines.
            if (data.columns.Values.Contains(-1))
                return dico.Keys;

            LectureTable.LectureClubs(data.lines, MI);

            foreach (var el in data.lines)
            {
                String nomcompet = el[LectureTable.columnCompetition];

                // Competitions are matched by exact name only.
                Competition comp = DC.Competition.FirstOrDefault(o => o.nom == nomcompet);

                if (comp != null)
                    continue;

                comp = new Competition();
                comp.Init();
                // The competition is loaded from the text file, then given the name from the line.
                comp.LoadCSV(fichier);
                comp.nom = nomcompet;
                DC.Competition.Add(comp);
                // Saving inside the loop means a later line with the same competition name finds
                // this row through the lookup above and is skipped, so each name is created once.
                DC.SaveChanges();
            }

            // The returned map replaces the empty one, so its keys become the result.
            dico = LectureTable.CreateEpreuves(data.lines, MI);
            LectureTable.LectureJudokas(data.lines, dico, MI);

            return dico.Keys;
        }

        /// <summary>
        /// Throws when the header lacks a required column and returns quietly otherwise, including
        /// for an empty file, whose column map stays empty.
        /// </summary>
        public static void VerifyFormatCompetition(String fichier)
        {
            System.Text.Encoding enc = FileAndDirectTools.GetFileEncoding(fichier);
            DataCSVStruct data = GetIndex(fichier, enc);

            if (data.columns.Values.Contains(-1))
                throw new XmlFormatException("Le format de fichier n'est pas correct");
        }

        private static DataCSVStruct GetIndex(String fichier, System.Text.Encoding enc)
        {
            IDictionary<String, int> headerIndexMap = new Dictionary<string, int>();
            ICollection<Dictionary<String, String>> content = new List<Dictionary<String, String>>();

            using (StreamReader reader = new StreamReader(fichier, enc, true))
            {
                bool isheader = false;

                while (!isheader && !reader.EndOfStream)
                {
                    string rawheader = reader.ReadLine();

                    List<String> header = new List<string>(16);

                    // Splitting keeps empty fields, so a blank cell still occupies a position and
                    // later indexes stay aligned with the header.
                    foreach (String r in rawheader.Split(new string[] { ";" }, StringSplitOptions.None))
                        header.Add(r);

                    // Cleared on each attempt so that only the candidate line's positions remain.
                    headerIndexMap.Clear();
                    headerIndexMap.Add(LectureTable.columnCompetition, header.IndexOf(LectureTable.columnCompetition));
                    headerIndexMap.Add(LectureTable.columnCateAge, header.IndexOf(LectureTable.columnCateAge));
                    headerIndexMap.Add(LectureTable.columnDivision, header.IndexOf(LectureTable.columnDivision));
                    headerIndexMap.Add(LectureTable.columnEpreuve, header.IndexOf(LectureTable.columnEpreuve));
                    headerIndexMap.Add(LectureTable.columnLicence, header.IndexOf(LectureTable.columnLicence));
                    headerIndexMap.Add(LectureTable.columnNom, header.IndexOf(LectureTable.columnNom));
                    headerIndexMap.Add(LectureTable.columnPrenom, header.IndexOf(LectureTable.columnPrenom));
                    headerIndexMap.Add(LectureTable.columnDateNaissance, header.IndexOf(LectureTable.columnDateNaissance));
                    headerIndexMap.Add(LectureTable.columnGrade, header.IndexOf(LectureTable.columnGrade));
                    headerIndexMap.Add(LectureTable.columnSexe, header.IndexOf(LectureTable.columnSexe));
                    headerIndexMap.Add(LectureTable.columnIdClub, header.IndexOf(LectureTable.columnIdClub));
                    headerIndexMap.Add(LectureTable.columnNomClub, header.IndexOf(LectureTable.columnNomClub));
                    headerIndexMap.Add(LectureTable.columnNomClubCourt, header.IndexOf(LectureTable.columnNomClubCourt));
                    headerIndexMap.Add(LectureTable.columnNumComite, header.IndexOf(LectureTable.columnNumComite));
                    headerIndexMap.Add(LectureTable.columnNomComite, header.IndexOf(LectureTable.columnNomComite));
                    headerIndexMap.Add(LectureTable.columnNomLigue, header.IndexOf(LectureTable.columnNomLigue));
                    headerIndexMap.Add(LectureTable.columnNomLigueCourt, header.IndexOf(LectureTable.columnNomLigueCourt));
                    headerIndexMap.Add(LectureTable.columnPays, header.IndexOf(LectureTable.columnPays));
                    headerIndexMap.Add(LectureTable.columnE1, header.IndexOf(LectureTable.columnE1));

                    isheader = !(headerIndexMap.Values.Contains(-1));
                }

                if (isheader)
                {
                    List<String> rawline = null;

                    while (!reader.EndOfStream)
                    {
                        string line = reader.ReadLine();
                        // Fields are picked by position, so each data line needs at least as many
                        // fields as the highest header index used. Every row dictionary gets all
                        // 19 keys, with trimmed values.
                        rawline = line.Split(new string[] { ";" }, StringSplitOptions.None).ToList();

                        Dictionary<String, String> linedata = new Dictionary<string, string>();
                        content.Add(linedata);

                        linedata.Add(LectureTable.columnCompetition, rawline.ElementAt(headerIndexMap[LectureTable.columnCompetition]).Trim());
                        linedata.Add(LectureTable.columnCateAge, rawline.ElementAt(headerIndexMap[LectureTable.columnCateAge]).Trim());
                        linedata.Add(LectureTable.columnDivision, rawline.ElementAt(headerIndexMap[LectureTable.columnDivision]).Trim());
                        linedata.Add(LectureTable.columnEpreuve, rawline.ElementAt(headerIndexMap[LectureTable.columnEpreuve]).Trim());
                        linedata.Add(LectureTable.columnSexe, rawline.ElementAt(headerIndexMap[LectureTable.columnSexe]).Trim());
                        linedata.Add(LectureTable.columnLicence, rawline.ElementAt(headerIndexMap[LectureTable.columnLicence]).Trim());
                        linedata.Add(LectureTable.columnNom, rawline.ElementAt(headerIndexMap[LectureTable.columnNom]).Trim());
                        linedata.Add(LectureTable.columnPrenom, rawline.ElementAt(headerIndexMap[LectureTable.columnPrenom]).Trim());
                        linedata.Add(LectureTable.columnDateNaissance, rawline.ElementAt(headerIndexMap[LectureTable.columnDateNaissance]).Trim());
                        linedata.Add(LectureTable.columnGrade, rawline.ElementAt(headerIndexMap[LectureTable.columnGrade]).Trim());
                        linedata.Add(LectureTable.columnIdClub, rawline.ElementAt(headerIndexMap[LectureTable.columnIdClub]).Trim());
                        linedata.Add(LectureTable.columnNomClub, rawline.ElementAt(headerIndexMap[LectureTable.columnNomClub]).Trim());
                        linedata.Add(LectureTable.columnNomClubCourt, rawline.ElementAt(headerIndexMap[LectureTable.columnNomClubCourt]).Trim());
                        linedata.Add(LectureTable.columnNumComite, rawline.ElementAt(headerIndexMap[LectureTable.columnNumComite]).Trim());
                        linedata.Add(LectureTable.columnNomComite, rawline.ElementAt(headerIndexMap[LectureTable.columnNomComite]).Trim());
                        linedata.Add(LectureTable.columnNomLigue, rawline.ElementAt(headerIndexMap[LectureTable.columnNomLigue]).Trim());
                        linedata.Add(LectureTable.columnNomLigueCourt, rawline.ElementAt(headerIndexMap[LectureTable.columnNomLigueCourt]).Trim());
                        linedata.Add(LectureTable.columnPays, rawline.ElementAt(headerIndexMap[LectureTable.columnPays]).Trim());
                        linedata.Add(LectureTable.columnE1, rawline.ElementAt(headerIndexMap[LectureTable.columnE1]).Trim());
                    }
                }
            }

            // columns lets callers test for a missing header, and lines carries the parsed rows in
            // file order.
            return new DataCSVStruct()
            {
                columns = headerIndexMap,
                lines = content
            };
        }

    }
}
