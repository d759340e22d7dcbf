/*
 * Checks the CSV and XLSX entry readers. The private static GetIndex, called by reflection, skips
 * a title row to find the header, maps each column name to its position and reads the following
 * rows with trimmed values. VerifyFormatCompetition accepts such a file and throws
 * XmlFormatException when a required column is missing or an empty row comes before the header.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using AppGestion.noyau.LectureFile;
using OfficeOpenXml;
using Tools.CustomException;
using Tools.Struct;
using Xunit;

namespace Tests.AppGestion
{
    public class LectureFichierTests
    {
        /// <summary>
        /// The 19 header names written by both tests, with E_1 last.
        /// </summary>
        private static readonly string[] Colonnes = { "Competition", "C_Age", "Division", "Epreuve", "Licence", "Nom", "Prenom", "Date_Naissance", "Grade", "Sexe",
            "Id_Club", "Nom_Club", "Nom_Club_Court", "Num_Comite", "Nom_Comite", "Nom_Ligue", "Nom_Ligue_Court", "Pays", "E_1" };

        private static T GetIndex<T>(Type lecture, params object[] arguments)
        {
            // The method is static, so Invoke takes null as target and the arguments are passed in
            // order.
            return (T)lecture.GetMethod("GetIndex", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, arguments);
        }

        [Fact]
        public void CSV_EnTeteCherchee_ValeursNettoyees_ColonneManquanteRefusee()
        {
            string fichier = Path.GetTempFileName();
            // une ligne de titre avant l'en-tête, une colonne en plus au début
            File.WriteAllLines(fichier, new[] { "Liste des inscrits;;", "Extra;" + string.Join(";", Colonnes), "x;" + string.Join(";", Colonnes.Select((c, i) => " v" + i + " ")) }, Encoding.UTF8);
            DataCSVStruct data = GetIndex<DataCSVStruct>(typeof(LectureCSV), fichier, Encoding.UTF8);
            // CSV positions are zero-based: Competition is 1 because of "Extra", and E_1 is 19.
            Assert.Equal((1, 19), (data.columns["Competition"], data.columns["E_1"]));
            // Single proves that the title and header rows were not read as data, and the values
            // come back trimmed.
            Assert.Equal(("v0", "v5"), (data.lines.Single()["Competition"], data.lines.Single()["Nom"]));
            LectureCSV.VerifyFormatCompetition(fichier);

            // The header without "Competition" must be rejected.
            File.WriteAllLines(fichier, new[] { string.Join(";", Colonnes.Skip(1)) });
            Assert.Throws<XmlFormatException>(() => LectureCSV.VerifyFormatCompetition(fichier));
        }

        [Fact]
        public void XLSX_PremiereFeuille_LignesJusquALaPremiereVide_LigneVideAvantEnTeteRefusee()
        {
            string fichier = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xlsx");
            using (ExcelPackage package = new ExcelPackage(new FileInfo(fichier)))
            {
                ExcelWorksheet feuille = package.Workbook.Worksheets.Add("Inscrits");
                // Title in row 1, header in row 2 from column 2, data in rows 3 and 4, row 5
                // empty, text again in row 6.
                feuille.Cells[1, 1].Value = "Liste";
                for (int i = 0; i < Colonnes.Length; i++)
                {
                    feuille.Cells[2, i + 2].Value = Colonnes[i];
                    feuille.Cells[3, i + 2].Value = " v" + i + " ";
                    feuille.Cells[4, i + 2].Value = "w" + i;
                }
                feuille.Cells[6, 2].Value = "après la ligne vide";
                package.Save();
            }
            DataXLSXStruct data = GetIndex<DataXLSXStruct>(typeof(LectureXLSX), fichier);
            // XLSX positions are one-based worksheet columns: Competition is in column 2 and E_1
            // in column 20.
            Assert.Equal((2, 20), (data.columns["Competition"], data.columns["E_1"]));
            // Reading stops at empty row 5, so row 6 never becomes a line.
            Assert.Equal(new[] { "v0", "w0" }, data.lines.Select(o => o["Competition"]));
            LectureXLSX.VerifyFormatCompetition(fichier);

            using (ExcelPackage package = new ExcelPackage(new FileInfo(fichier)))
            {
                package.Workbook.Worksheets.First().InsertRow(2, 1);
                package.Save();
            }
            Assert.Throws<XmlFormatException>(() => LectureXLSX.VerifyFormatCompetition(fichier));
        }
    }
}
