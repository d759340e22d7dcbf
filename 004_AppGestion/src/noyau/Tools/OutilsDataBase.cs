/*
 * Creates the competition database file and keeps its schema and reference data matched to the
 * application version. CreerNewMDF writes a fresh .mdf into DirectorySave by copying a per-version
 * template, which GetDataBaseTemplate extracts from an embedded resource. The Creer methods each
 * open a JudoEntities context on the given connection string and load an XML reference document.
 * Where a date range applies, they hand every block whose date1 to date2 range contains the given
 * date to the matching LectureXML reader. MiseAJourShemaBD compares the version stored on the
 * competitions with the app version, runs the embedded update script on mismatch, then forces
 * MiseAJourDataBD to reload clubs. Both update methods store the version as app version,
 * underscore, then a "u"-formatted timestamp.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Tools.Outils;
using AppGestion.noyau.model;
using Tools.Enum;
using AppGestion.noyau.LectureFile;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using log4net;


namespace AppGestion.noyau.Tools {
    public static class OutilsDataBase {
        public static void CreerNewMDF(string filename) {
            // An existing file is replaced together with its log file, whose name is derived by
            // turning ".mdf" into "_log.ldf", so the filename is expected to end in ".mdf".
            if (File.Exists(ConstantFile.DirectorySave + filename)) {
                FileAndDirectTools.DeleteFile(ConstantFile.DirectorySave + filename);
                FileAndDirectTools.DeleteFile((ConstantFile.DirectorySave + filename).Replace(".mdf", "_log.ldf"));
            }
            // The template is read into a single buffer sized to the stream length and written out
            // in one call.
            using (Stream reader = GetDataBaseTemplate()) {
                using (FileStream writer = new FileStream(ConstantFile.DirectorySave + filename, FileMode.Create)) {
                    byte[] bytes = new byte[reader.Length];
                    reader.Read(bytes, 0, (int)reader.Length);
                    writer.Write(bytes, 0, bytes.Length);
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// When isShiai is false, child elements whose remoteId attribute is "TOUS" are dropped
        /// before loading.
        /// </summary>
        public static void CreerCateAge(DateTime date, string chaine,bool isShiai=false) {
            using (var DC = new JudoEntities(chaine)) {
                XDocument doc;
                var file = ConstantFile.FileAges;
                // A file under the application's data\data folder takes precedence over the
                // embedded age-category resource.
                string localConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data", file);
                if (File.Exists(localConfig)) {
                    doc = XDocument.Load(localConfig);
                }
                else {
                    using (var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.CateAge))) {
                        doc = XDocument.Load(reader);
                    }
                }
                foreach (var c in doc.Descendants("categorieAges")) {
                    // Both bounds are read in ddMMyyyy format.
                    DateTime date1 = XMLTools.LectureDate(c.Attribute("date1"), "ddMMyyyy", DateTime.Now);
                    DateTime date2 = XMLTools.LectureDate(c.Attribute("date2"), "ddMMyyyy", DateTime.Now);
                    // The range test is inclusive at both ends, and every block whose range
                    // contains the date is loaded, not just the first.
                    if (date1 <= date && date2 >= date) {
                        //il faut créer toutes les catég
                        //et si l'utilisateurn en veut pas bah on affichera pas
                        var x = new XElement(c);
                        if (!isShiai) {
                            x.Elements().Where(e => (string)e.Attribute("remoteId") == "TOUS").Remove();
                        }
                        LectureXML.LectureCategoriesAge(DC, x, null);


                    }
                }
            }
        }

        /// <summary>
        /// Follows the same pattern as CreerCateAge, including the local-file override, but loads
        /// weight blocks without any filtering.
        /// </summary>
        public static void CreerCatePoids(DateTime date, string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                XDocument doc;
                var file = ConstantFile.FilePoids;
                string localConfig = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", "data", file);
                if (File.Exists(localConfig)) {
                    doc = XDocument.Load(localConfig);
                }
                else {
                    using (var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.CatePoids))) {
                        doc = XDocument.Load(reader);
                    }
                }

                foreach (var c in doc.Descendants("categoriesPoids")) {
                    DateTime date1 = XMLTools.LectureDate(c.Attribute("date1"), "ddMMyyyy", DateTime.Now);
                    DateTime date2 = XMLTools.LectureDate(c.Attribute("date2"), "ddMMyyyy", DateTime.Now);
                    if (date1 <= date && date2 >= date) {
                        LectureXML.LectureCategoriesPoids(DC, c, null);
                    }
                }
            }
        }

        /// <summary>
        /// Reads only the embedded time-management resource; no local override is checked.
        /// </summary>
        public static void CreerGestionTemps(DateTime date, string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.GestionTemps));
                var doc = XDocument.Load(reader);
                foreach (var c in doc.Descendants("gestionsTemps")) {
                    DateTime date1 = XMLTools.LectureDate(c.Attribute("date1"), "ddMMyyyy", DateTime.Now);
                    DateTime date2 = XMLTools.LectureDate(c.Attribute("date2"), "ddMMyyyy", DateTime.Now);
                    if (date1 <= date && date2 >= date) {
                        LectureXML.LectureGestionTemps(DC, c, null);
                    }
                }
            }
        }

        /// <summary>
        /// Before each matching belt block is read, every existing Ceintures row is removed and the
        /// removal saved, so the file's grades replace the stored ones.
        /// </summary>
        public static void CreerGrades(DateTime date, string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.Grades));
                var doc = XDocument.Load(reader);
                foreach (var c in doc.Descendants("ceintures")) {
                    DateTime date1 = XMLTools.LectureDate(c.Attribute("date1"), "ddMMyyyy", DateTime.Now);
                    DateTime date2 = XMLTools.LectureDate(c.Attribute("date2"), "ddMMyyyy", DateTime.Now);
                    if (date1 <= date && date2 >= date) {
                        //on efface toutes les grades actuels
                        var rates = DC.Ceintures.ToList();
                        foreach (var r in rates) {
                            DC.Ceintures.Remove(r);
                        }
                        DC.SaveChanges();
                        LectureXML.LectureGrade(DC, c, null);
                    }
                }
            }
        }

        /// <summary>
        /// Every ligues block is loaded, whatever the date.
        /// </summary>
        public static void CreerLigues(DateTime date, string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.Ligues));
                var doc = XDocument.Load(reader);
                foreach (var c in doc.Descendants("ligues")) {
                    LectureXML.LectureLigue(DC, c, null);
                }
            }
        }

        /// <summary>
        /// Every comites block is loaded, whatever the date.
        /// </summary>
        public static void CreerComites(DateTime date, string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                var reader = XmlReader.Create(ResourcesTools.GetAssembyResource(ConstantResource.Comites));
                var doc = XDocument.Load(reader);
                foreach (var c in doc.Descendants("comites")) {
                    LectureXML.LectureComite(DC, c, null);
                }
            }
        }

        private static string GetDataBaseName() {
            string v = OutilsTools.GetVersionApp(true).ToString();
            // The name embeds the app version, so each version keeps its own template file under
            // BD_dir.
            return ConstantFile.BD_dir + "Judo_" + v + ".mdf";
        }

        private static Stream GetDataBaseTemplate() {
            // The template is extracted when the versioned file is missing, and always in debug
            // mode, so that it follows the embedded resource.
            if (!File.Exists(GetDataBaseName()) || OutilsTools.IsDebug) {
                //on copie la base de données
                Stream reader = ResourcesTools.GetAssembyResource(global::Tools.Enum.ConstantResource.Data_Base);
                using (FileStream writer = new FileStream(GetDataBaseName(), FileMode.Create)) {
                    byte[] bytes = new byte[reader.Length];
                    reader.Read(bytes, 0, (int)reader.Length);
                    writer.Write(bytes, 0, bytes.Length);
                    reader.Close();
                }
            }
            // The caller owns the returned stream; CreerNewMDF disposes of it through its using
            // block.
            return new FileStream(GetDataBaseName(), FileMode.Open);
        }

        /// <summary>
        /// Returns true when the update script was run, meaning the stored version differed from
        /// the app version or the app is in debug mode.
        /// </summary>
        public static bool MiseAJourShemaBD(string chaine) {
            using (var DC = new JudoEntities(chaine)) {
                var b = true;
                try {
                    // Any exception here, such as no competition row or a null version, is treated
                    // as a version mismatch.
                    var arr = DC.Competition.FirstOrDefault().version.Split(new char[] { '_' });
                    string version = arr.FirstOrDefault();
                    // With three or more segments, the first two are kept as the version, so
                    // "A_B_ts" compares as "A_B" while "A_ts" compares as "A".
                    if (arr.Length > 2) {
                        version = arr[0] + "_" + arr[1];
                    }
                    string currentVersion = OutilsTools.GetVersionApp(true).ToString();
                    if (version != currentVersion) {
                        b = false;
                    }
                   
                }
                catch {
                    b = false;
                }
                finally {
                    //il faut vérifier si un ancien shéma peut éxister
                    try {
                        // The update runs in the finally block, so a failed version read still
                        // leads to the script being applied.
                        if (!b || OutilsTools.IsDebug) {
                            Stream file = ResourcesTools.GetAssembyResource(global::Tools.Enum.ConstantResource.Data_Update);
                            using (StreamReader reader = new StreamReader(file)) {
                                var script = reader.ReadToEnd();
                                // The script is split at "--GO" markers, and each non-blank batch
                                // is sent as its own command.
                                foreach (var k in script.Split(new string[] { "--GO" }, StringSplitOptions.RemoveEmptyEntries)) {
                                    if (!String.IsNullOrWhiteSpace(k.Trim())) {
                                        DC.Database.ExecuteSqlCommand(k);
                                    }
                                }
                            }
                            foreach (var c in DC.Competition) {
                                // Restamps every competition with the current version and time;
                                // MiseAJourDataBD later reads that timestamp back.
                                c.version = OutilsTools.GetVersionApp(true).ToString() + "_" + DateTime.Now.ToString("u");
                            }
                            DC.SaveChanges();
                            // The force flag makes the clubs reload regardless of dates after a
                            // schema update.
                            MiseAJourDataBD(chaine, true);
                        }
                    }
                    catch (Exception ex) {
                        LogTools.Log(ex, LogTools.Level.Warn);
                        // The underlying error is logged as a warning, then replaced by a generic
                        // exception for the caller.
                        throw new Exception("Problème lors de l'exécution de la requète SQL de mise à jour de la base de données.");
                    }
                }
                return !b || OutilsTools.IsDebug;
            }
        }

        

        public static void MiseAJourDataBD(string chaine,bool force=false) {
            // Without the extra clubs file, the method does nothing.
            if (!File.Exists(global::Tools.Enum.ConstantFile.Extra_ClubsFile)) { 
                return;
            }
            XDocument doc = XDocument.Load(global::Tools.Enum.ConstantFile.Extra_ClubsFile);
            // The root clubs element carries a "u"-formatted date; a missing or malformed value
            // throws here, outside the try block.
            DateTime dateFileClubs = DateTime.ParseExact(doc.Document.Element("clubs").Attribute("date").Value, "u", null);

            using (var DC = new JudoEntities(chaine)) {
                //si la base n'est pas mise à jour, ou qu'elle est plus vielle que les infos fournies
                //il faut la mettre à jour
                var b = true;
                try {
                    var arr = DC.Competition.FirstOrDefault().version.Split(new char[] { '_' });
                    // The timestamp is the last underscore-separated segment of the stored
                    // version.
                    string dateVersion = arr.LastOrDefault();
                    DateTime dateJ = DateTime.ParseExact(dateVersion, "u", null);
                    // Clubs are reloaded when the stored date is older than the file's date or
                    // when the caller forces it.
                    if (dateJ < dateFileClubs | force) {
                        b = false;
                    }
                }
                catch {
                    // An unreadable or missing stored version also triggers a reload.
                    b = false;
                }
                finally {
                    try {
                        if (!b) {
                            XDocument doc2 = XDocument.Load(global::Tools.Enum.ConstantFile.Extra_ClubsFile);
                            LectureXML.LectureClubs(DC, doc2, OutilsChargement.MontreInformations);
                            //on met la date de la version
                            foreach (var c in DC.Competition) {
                                // The restamp records the reload time, so the next call skips the
                                // reload until a newer clubs file appears.
                                c.version = OutilsTools.GetVersionApp(true).ToString() + "_" + DateTime.Now.ToString("u");
                            }
                            DC.SaveChanges();

                        }
                    }
                    catch (Exception ex) {
                        // Unlike the schema update, a failed club reload is only logged and never
                        // reaches the caller.
                        LogTools.Log(ex, LogTools.Level.Warn);
                    }
                }
            }
        }
    }
}
