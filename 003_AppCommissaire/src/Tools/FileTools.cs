/*
 * Persists competition data to XML files under ConstantFile.SaveCSDirectory and reloads them.
 * SaveFile stamps a document with today's date and writes it. Any write that cannot be done,
 * because the file is locked or the write fails, stays in notSave and is retried on later calls.
 * SaveInFile serialises the current results held by DialogControleur.DC through SaveFile.
 * LoadOldData asks for confirmation and then runs import_DoWork through DC.RunImport.
 * import_DoWork reads the tapis file, the full file, each part file, and then the results file, in
 * that order. A file is applied only if it exists, parses, and is dated today or later.
 */
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using KernelImpl.Noyau;
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using KernelImpl.Noyau.Structures;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppCommissaire.Tools
{
    public static class FileTools
    {
        /// <summary>
        /// Maps a file type to its latest unsaved document. It lives across calls so that skipped
        /// or failed writes are retried, and it is only touched under its SyncRoot lock.
        /// </summary>
        private static Dictionary<string, XDocument> notSave = new Dictionary<string, XDocument>();

        public static void SaveFile(XElement element, string fileType)
        {
            var document = new XDocument();
            document.Add(element);
            // XDocument.Descendants includes the root, so the element may itself be named "valeur"
            // (as in SaveInFile) or contain one. If there is none, FirstOrDefault returns null and
            // the call throws.
            document.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            // Combined with the inner test, only FileCSAll reaches the deletions. Removing today's
            // part files matters because import_DoWork applies part files after the full file; a
            // leftover part file would otherwise overwrite the newer full data.
            if (fileType == ConstantFile.FileCSAll || fileType == ConstantFile.FileJudoTV || fileType == ConstantFile.FileCombatsRealises)
            {
                if (fileType != ConstantFile.FileCombatsRealises && fileType != ConstantFile.FileJudoTV)
                {
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileStructures + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCategories + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileLogos + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileOrganisation + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileEquipes + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileJudokas + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FilePhases + ConstantFile.ExtensionXML);
                    FileAndDirectTools.DeleteFile(ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCombats + ConstantFile.ExtensionXML);
                }
            }

            using (TimedLock.Lock(((ICollection)notSave).SyncRoot))
            {
                // Removing first lets the Add below succeed when the type is already pending, so
                // the newer document replaces the older one.
                notSave.Remove(fileType);

                // A full save supersedes any part documents still pending.
                if (fileType == ConstantFile.FileCSAll)
                {
                    foreach (var part in new[] { ConstantFile.FileStructures, ConstantFile.FileCategories, ConstantFile.FileLogos, ConstantFile.FileOrganisation, ConstantFile.FileEquipes, ConstantFile.FileJudokas, ConstantFile.FilePhases, ConstantFile.FileCombats })
                    {
                        notSave.Remove(part);
                    }
                }

                notSave.Add(fileType, document);

                // The keys are copied with ToList because successful writes remove entries from
                // notSave inside the loop.
                foreach (var noSave in notSave.Keys.ToList())
                {
                    var doc = notSave[noSave];
                    var filenameXML = ConstantFile.SaveCSDirectory + "/" + noSave + ConstantFile.ExtensionXML;
                    // An existing file locked by another process is skipped. Its document stays
                    // pending for the next SaveFile call.
                    if (File.Exists(filenameXML) && FileAndDirectTools.IsFileLocked(filenameXML))
                    {
                        continue;
                    }
                    FileAndDirectTools.NeedAccessFile(filenameXML);

                    try
                    {
                        // FileMode.Create truncates any existing file. The entry is removed only
                        // after Save returns. An exception leaves it pending, and ReleaseFile
                        // always balances NeedAccessFile.
                        using (var fs = new FileStream(filenameXML, FileMode.Create))
                        {
                            doc.Save(fs);
                        }
                        notSave.Remove(noSave);
                    }
                    catch
                    {
                    }
                    finally
                    {
                        FileAndDirectTools.ReleaseFile(filenameXML);
                    }

                }
            }
        }

        /// <summary>
        /// Returns true when either the combats part file or the full file holds a "valeur" dated
        /// today or later. The other part files and the tapis file are not checked.
        /// </summary>
        public static bool ExistOldData()
        {

            var filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCombats + ConstantFile.ExtensionXML;
            var element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                return true;
            }
            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCSAll + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Builds a "valeur" element with the date and tapis number. Combat and rencontre results
        /// go under "transmis" when their dictionary value is true and under "nontransmis"
        /// otherwise. Each ResultsFeuilles entry is added directly under "valeur". The result is
        /// saved as FileCombatsRealises.
        /// </summary>
        public static void SaveInFile()
        {
            var document = new XDocument();
            var element = new XElement("valeur");
            document.Add(element);
            element.SetAttributeValue("date", DateTime.Now.Date.ToString("dd-MM-yyyy"));
            element.SetAttributeValue("tapis", DialogControleur.DC.Tapis);
            var element1 = new XElement("transmis");
            element.Add(element1);
            var element2 = new XElement("nontransmis");
            element.Add(element2);
            // ResultsCombats is locked before Feuilles, and both locks are held while the combats
            // are serialised with ServerData.
            using (TimedLock.Lock((DialogControleur.DC.ResultsCombats as ICollection).SyncRoot))
            {
                using (TimedLock.Lock((DialogControleur.DC.ServerData.Deroulement.Feuilles as ICollection).SyncRoot))
                {
                    foreach (var resultsCombat in DialogControleur.DC.ResultsCombats.Keys)
                    {
                        if (DialogControleur.DC.ResultsCombats[resultsCombat])
                        {
                            element1.Add(resultsCombat.ToXml(DialogControleur.DC.ServerData));
                        }
                        else
                        {
                            element2.Add(resultsCombat.ToXml(DialogControleur.DC.ServerData));
                        }
                    }
                }
            }

            using (TimedLock.Lock((DialogControleur.DC.ResultsRencontres as ICollection).SyncRoot))
            {
                foreach (var resultsRencontre in DialogControleur.DC.ResultsRencontres.Keys)
                {
                    if (DialogControleur.DC.ResultsRencontres[resultsRencontre])
                    {
                        element1.Add(resultsRencontre.ToXml());
                    }
                    else
                    {
                        element2.Add(resultsRencontre.ToXml());
                    }
                }
            }

            using (TimedLock.Lock((DialogControleur.DC.ResultsFeuilles as ICollection).SyncRoot))
            {
                foreach (var resultFeuille in DialogControleur.DC.ResultsFeuilles)
                {
                    element.Add(resultFeuille.ToXml());
                }
            }
            // SaveFile stamps the date again on this same element and writes it, or leaves it
            // pending if the file is locked.
            SaveFile(element, ConstantFile.FileCombatsRealises);
        }

        public static void LoadOldData()
        {
            DialogParameters p = new DialogParameters();
            p.OkButtonContent = "Oui";
            p.CancelButtonContent = "Non";
            p.Content = "Des données ont été sauvegardées.\nEtes-vous sûr de vouloir les recharger ?\n";
            p.Header = "Rechargement des données";
            var fen = new ConfirmWindow(p);
            fen.ShowDialog();
            // A dialog closed without a choice gives a null DialogResult and is treated like
            // "Non": nothing is loaded.
            if (fen.DialogResult == null || !fen.DialogResult.Value)
                return;

            DialogControleur.DC.RunImport(import_DoWork, null);
        }

        /// <summary>
        /// Files are applied in a fixed order, so a part file dated today overrides what the full
        /// file loaded for the same data. The results file comes last, so its feuilles and combats
        /// are read after the structure they belong to.
        /// </summary>
        public static void import_DoWork(object sender, DoWorkEventArgs args)
        {
            var dc = DialogControleur.DC;
            var filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileTapis + ConstantFile.ExtensionXML;
            var element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                // element.Value is the concatenated text of the "valeur" element, and it must
                // parse as an integer, or int.Parse throws.
                var intValue = int.Parse(element.Value);
                dc.Tapis = intValue;
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCSAll + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                // Within the full file, the sections are read in the same order as the part files
                // below: structures, categories, logos, organisation, participants, then
                // déroulement.
                dc.ServerData.Structures.lecture_clubs(element);
                dc.ServerData.Structures.lecture_comites(element);
                dc.ServerData.Structures.lecture_secteurs(element);
                dc.ServerData.Structures.lecture_ligues(element);
                dc.ServerData.Structures.lecture_pays(element);

                dc.ServerData.Categories.lecture_cateages(element);
                dc.ServerData.Categories.lecture_catepoids(element);
                dc.ServerData.Categories.lecture_ceintures(element);

                dc.ServerData.Logos.lecture_logos(element);

                dc.ServerData.Organisation.lecture_competitions(element, dc.ServerData);
                dc.ServerData.Organisation.lecture_epreuves_equipe(element, dc.ServerData);
                dc.ServerData.Organisation.lecture_epreuves(element, dc.ServerData);

                dc.ServerData.Participants.lecture_epreuves_judokas(element, dc.ServerData);
                dc.ServerData.Participants.lecture_equipes(element);
                dc.ServerData.Participants.lecture_judokas(element, dc.ServerData);

                // The déroulement is cleared before phases, participants, découpages, poules and
                // groupes are read. Combats are cleared, passing the result of
                // GestionCombat.CanDeleteCombat, before rencontres, feuilles and combats are read.
                dc.ServerData.Deroulement.clear_deroulement();
                dc.ServerData.Deroulement.lecture_phases(element);
                dc.ServerData.Deroulement.lecture_participants(element);
                dc.ServerData.Deroulement.lecture_decoupages(element);
                dc.ServerData.Deroulement.lecture_poules(element);
                dc.ServerData.Deroulement.lecture_groupes(element, dc.ServerData);
                var combat = dc.GestionCombat.CanDeleteCombat();
                dc.ServerData.Deroulement.clear_combats(combat);
                dc.ServerData.Deroulement.lecture_rencontres(element);
                dc.ServerData.Deroulement.lecture_feuilles(element);
                dc.ServerData.Deroulement.lecture_combats(element, dc.ServerData);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileStructures + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Structures.lecture_clubs(element);
                dc.ServerData.Structures.lecture_comites(element);
                dc.ServerData.Structures.lecture_secteurs(element);
                dc.ServerData.Structures.lecture_ligues(element);
                dc.ServerData.Structures.lecture_pays(element);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCategories + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Categories.lecture_cateages(element);
                dc.ServerData.Categories.lecture_catepoids(element);
                dc.ServerData.Categories.lecture_ceintures(element);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileLogos + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Logos.lecture_logos(element);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileOrganisation + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Organisation.lecture_competitions(element, dc.ServerData);
                dc.ServerData.Organisation.lecture_epreuves_equipe(element, dc.ServerData);
                dc.ServerData.Organisation.lecture_epreuves(element, dc.ServerData);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileEquipes + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Participants.lecture_epreuves_judokas(element, dc.ServerData);
                dc.ServerData.Participants.lecture_equipes(element);
                dc.ServerData.Participants.lecture_judokas(element, dc.ServerData);
            }

            // The judokas part file reads epreuves_judokas and judokas but not equipes, unlike the
            // equipes part file above.
            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileJudokas + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Participants.lecture_epreuves_judokas(element, dc.ServerData);
                dc.ServerData.Participants.lecture_judokas(element, dc.ServerData);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FilePhases + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Deroulement.clear_deroulement();
                dc.ServerData.Deroulement.lecture_phases(element);
                dc.ServerData.Deroulement.lecture_participants(element);
                dc.ServerData.Deroulement.lecture_decoupages(element);
                dc.ServerData.Deroulement.lecture_poules(element);
                dc.ServerData.Deroulement.lecture_groupes(element, dc.ServerData);
            }

            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCombats + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                var combat = dc.GestionCombat.CanDeleteCombat();
                dc.ServerData.Deroulement.clear_combats(combat);
                dc.ServerData.Deroulement.lecture_rencontres(element);
                dc.ServerData.Deroulement.lecture_feuilles(element);
                dc.ServerData.Deroulement.lecture_combats(element, dc.ServerData);
            }

            // This is the file SaveInFile writes. Its feuilles and combats are read again, and the
            // whole element is then passed to Outils.lecture_transmis_non_transmis.
            filename = ConstantFile.SaveCSDirectory + "/" + ConstantFile.FileCombatsRealises + ConstantFile.ExtensionXML;
            element = LoadFileValeur(filename);
            if (element != null && FileIsToday(element))
            {
                dc.ServerData.Deroulement.lecture_feuilles(element);
                dc.ServerData.Deroulement.lecture_combats(element, dc.ServerData);
                Outils.lecture_transmis_non_transmis(element);
            }
        }

        /// <summary>
        /// Returns the first "valeur" descendant, or null when the file is missing or fails to
        /// load. Load errors are logged rather than thrown. NeedAccessFile and ReleaseFile bracket
        /// the read, even on failure.
        /// </summary>
        private static XElement LoadFileValeur(string filename)
        {
            if (File.Exists(filename))
            {
                FileAndDirectTools.NeedAccessFile(filename);
                try
                {
                    XDocument doc = null;
                    using (var fs = new FileStream(filename, FileMode.Open))
                    {
                        doc = XDocument.Load(fs);
                    }
                    return doc.Descendants("valeur").FirstOrDefault();
                }
                catch (Exception e)
                {
                    LogTools.Log(e);
                }
                finally
                {
                    FileAndDirectTools.ReleaseFile(filename);
                }
            }
            return null;
        }

        private static bool FileIsToday(XElement element)
        {
            // When the attribute is missing or unreadable, DateTime.MinValue is passed as the
            // fallback. A date from a previous day fails the test, while today or a later date
            // passes.
            var date = XMLTools.LectureDate(element.Attribute("date"), "dd-MM-yyyy", DateTime.MinValue);
            return date >= DateTime.Today;
        }
    }
}
