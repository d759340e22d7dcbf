/*
 * Search and import routines run on BackgroundWorker threads for the weighing window.
 * RechercheWork builds a view for every server judoka, filters them by the words typed, then adds
 * matching people from the extra XML file as new, not yet present judokas. Collection changes go
 * through ExecOnUiThread into AddPersonneInGridView, which moves items into the bound collection
 * in batches. ImportWork merges or copies an XML file into the extra judokas file and reloads it
 * into DC.XmlJudokas, which later searches query.
 */
using KernelImpl.Noyau.Categories;
using KernelImpl.Noyau.Participants;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.IO;
using Tools.Outils;
using Tools.Enum;
using System.ComponentModel;
using System.Xml;
using AppPesee.Controles;

namespace AppPesee.noyau
{
    public static class OutilsRecherche
    {
        /// <summary>
        /// Snapshotted by AddPersonneInGridView; when the value no longer matches the snapshot, an
        /// insertion under way stops.
        /// </summary>
        static private int numberRecherche = 0;


        /// <summary>
        /// args.Argument must be an object[] holding the DialogControleur, the search text and the
        /// target collection, in that order.
        /// </summary>
        public static void RechercheWork(object s, DoWorkEventArgs args)
        {
            args.Result = false;

            BackgroundWorker tacheIncrementation = s as BackgroundWorker;
            DialogControleur DC = (args.Argument as object[]).FirstOrDefault() as DialogControleur;
            string expression = (args.Argument as object[]).ElementAt(1) as string;

            ObservableCollection<vue_judoka> source = (args.Argument as object[]).ElementAt(2) as ObservableCollection<vue_judoka>;
            List<vue_judoka> vjs = new List<vue_judoka>();

            foreach (var x in DC.ServerData.Participants.Judokas)
                vjs.Add(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(x, DialogControleur.DC.ServerData));

            // The grid collection belongs to the UI thread, so it is only cleared or filled
            // through ExecOnUiThread.
            OutilsTools.ExecOnUiThread(App.Current, () => source.Clear(),
            System.Windows.Threading.DispatcherPriority.Background);

            // Empty text shows every server judoka and skips the XML lookup.
            if (expression == "")
            {
                OutilsTools.ExecOnUiThread(App.Current, () => AddPersonneInGridView(source, vjs, ref tacheIncrementation),
                System.Windows.Threading.DispatcherPriority.Background);
                args.Result = source.Count;

                return;
            }

            string chaine = RechercheXmlTools.traiteChaine(expression);
            // Each word must appear in the surname, first name or licence, and the words narrow
            // the list in turn. With "dupont 12", only people matching both words remain. An empty
            // word, as produced by two spaces, matches everyone.
            string[] arr = chaine.ToLower().Split(' ');

            foreach (string word in arr)
            {
                vjs = vjs.Where(o => o.nom.ToLower().Contains(word) || o.prenom.ToLower().Contains(word) || o.licence.ToLower().Contains(word)).ToList();
            }
            OutilsTools.ExecOnUiThread(App.Current, () => AddPersonneInGridView(source, vjs, ref tacheIncrementation),
                System.Windows.Threading.DispatcherPriority.Background);


            // No extra file loaded, so only server judokas are shown.
            if (DialogControleur.DC.XmlJudokas == null)
            {
                args.Result = source.Count;
                return;
            }

            XmlNodeList resultat = RechercheXmlTools.RechercheXml(DialogControleur.DC.XmlJudokas, RechercheXmlTools.getRequeteXpath(expression));

            // Result true means the text found exactly one person in the XML file and none among
            // server judokas.
            if (resultat.Count == 1 && vjs.Count == 0)
                args.Result = true;

            // Caches the age category id for each birth year, so the category list is scanned once
            // per year rather than once per person.
            Dictionary<int, int> annee_categorie = new Dictionary<int, int>();


            foreach (XmlNode nd in resultat)
            {
                if (tacheIncrementation.CancellationPending)
                {
                    args.Cancel = true;
                    return;
                }

                string licence = nd.Attributes["licence"].Value;

                // A licence already known to the server is skipped, so the same person is never
                // listed twice.
                if (DC.ServerData.Participants.Judokas.Count(o => o.licence == licence) > 0)
                    continue;

                Judoka jdkAdd = DialogControleur.Manager.ManagerParticipants.CreateJudoka();

                jdkAdd = DialogControleur.Manager.ManagerParticipants.CreateJudoka();
                jdkAdd.licence = licence;
                jdkAdd.nom = nd.Attributes["nom"].Value.ToUpper();
                jdkAdd.prenom = OutilsTools.FormatPrenom(nd.Attributes["prenom"].Value);
                // sexe is true only for "F".
                jdkAdd.sexe = nd.Attributes["sexe"].Value == "F";
                jdkAdd.remoteID = nd.Attributes["ID"].Value;

                DateTime dt = XMLTools.LectureDate(nd.Attributes["naissance"], "dd/MM/yyyy");

                jdkAdd.naissance = dt;
                int annee = dt.Year;

                if (!annee_categorie.ContainsKey(annee))
                {
                    // The category whose year range holds the birth year; 0 marks a year that no
                    // category covers.
                    CategorieAge caj = DC.ServerData.Categories.CAges.FirstOrDefault(o => o.anneeMax >= annee && o.anneeMin <= annee);
                    if (caj != null)
                        annee_categorie.Add(annee, caj.id);
                    else
                        annee_categorie.Add(annee, 0);
                }
                jdkAdd.categorie = annee_categorie[annee];
                string grade = nd.Attributes["grade"].Value;

                // The grade is matched first on remoteId and then on nom; 0 when neither matches.
                Ceintures ct = DC.ServerData.Categories.Grades.FirstOrDefault(o => o.remoteId == grade);
                if (ct != null)
                    jdkAdd.ceinture = ct.id;
                else
                {
                    ct = DC.ServerData.Categories.Grades.FirstOrDefault(o => o.nom == grade);
                    if (ct != null)
                        jdkAdd.ceinture = ct.id;
                    else
                        jdkAdd.ceinture = 0;
                }
                jdkAdd.club = nd.Attributes["club"].Value;

                // A person from the file starts with fixed defaults: not present, no weight yet,
                // weighing and check modes 1, and ajoute set to mark them as added from the XML.
                jdkAdd.datePesee = DateTime.Now;
                jdkAdd.etat = 0;
                jdkAdd.modeControle = 1;
                jdkAdd.modePesee = 1;
                jdkAdd.modification = false;
                jdkAdd.passeport = false;
                jdkAdd.pays = 250;
                jdkAdd.poids = 0;
                jdkAdd.poidsMesure = 0;
                jdkAdd.present = false;
                jdkAdd.ajoute = true;


                vjs.Add(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(jdkAdd, DialogControleur.DC.ServerData));

                // Once more than 100 people wait in vjs, they are pushed to the grid early so
                // results appear while the loop goes on.
                if (vjs.Count > 100)
                    OutilsTools.ExecOnUiThread(App.Current, () => AddPersonneInGridView(source, vjs, ref tacheIncrementation),
                    System.Windows.Threading.DispatcherPriority.Background);
            }
            OutilsTools.ExecOnUiThread(App.Current, () => AddPersonneInGridView(source, vjs, ref tacheIncrementation),
                System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Drains personnes from the front into source, so the caller's list is empty afterwards.
        /// App.DoEvents runs after the 75th, 150th and every further 75th item, keeping the window
        /// responsive during long inserts.
        /// </summary>
        static private void AddPersonneInGridView<T>(ObservableCollection<T> source, List<T> personnes, ref BackgroundWorker tacheIncrementation)
        {
            int tempRecherche = numberRecherche;

            int iddle = 1;
            while (personnes.Count > 0)
            {
                if (tempRecherche != numberRecherche)
                    return;

                source.Add(personnes.FirstOrDefault());
                personnes.RemoveAt(0);
                if (iddle == 75)
                {
                    iddle = 0;
                    App.DoEvents();
                }
                iddle++;
            }
            App.DoEvents();

        }

        /// <summary>
        /// The busy indicator is switched on first, on the UI thread; ImportCompleted switches it
        /// off.
        /// </summary>
        public static void ImportWork(object s, DoWorkEventArgs args)
        {

            OutilsTools.ExecOnUiThread(App.Current, () => { DialogControleur.CS.RadBusyIndicator1.IsIndeterminate = true; DialogControleur.CS.RadBusyIndicator1.IsBusy = true; App.DoEvents(); },
            System.Windows.Threading.DispatcherPriority.Background);

            string fileToImport = (args.Argument as object[]).FirstOrDefault() as string;

            // When the extra file already exists, the judokas and clubs children of the imported
            // file are appended to the loaded document, which is then saved over the file.
            // Otherwise the imported file becomes the extra file.
            if (File.Exists(ConstantFile.Extra_JudokasFile))
            {
                XmlDocument xdoc = new XmlDocument();
                xdoc.Load(fileToImport);

                XmlNode xnOld = xdoc.DocumentElement.SelectSingleNode("descendant::judokas");
                XmlNode xn = DialogControleur.DC.XmlJudokas.DocumentElement.SelectSingleNode("descendant::judokas");
                xn.InnerXml += xnOld.InnerXml;
                xnOld = xdoc.DocumentElement.SelectSingleNode("descendant::clubs");
                xn = DialogControleur.DC.XmlJudokas.DocumentElement.SelectSingleNode("descendant::clubs");
                xn.InnerXml += xnOld.InnerXml;
                DialogControleur.DC.XmlJudokas.Save(ConstantFile.Extra_JudokasFile);
            }
            else
                File.Copy(fileToImport, ConstantFile.Extra_JudokasFile, true);
            App.DoEvents();
            // Reloads from disk, so DC.XmlJudokas matches the file on either path.
            DialogControleur.DC.XmlJudokas = new XmlDocument();
            DialogControleur.DC.XmlJudokas.Load(ConstantFile.Extra_JudokasFile);
        }
        public static void ImportCompleted(object s, RunWorkerCompletedEventArgs args)
        {
            DialogControleur.CS.RadBusyIndicator1.IsBusy = false;
        }

        /// <summary>
        /// Deletes the extra file and clears XmlJudokas; later searches then stop before the XML
        /// step.
        /// </summary>
        public static void RemoveListJudoka()
        {
            FileAndDirectTools.DeleteFile(ConstantFile.Extra_JudokasFile);
            DialogControleur.DC.XmlJudokas = null;
        }
    }
}
