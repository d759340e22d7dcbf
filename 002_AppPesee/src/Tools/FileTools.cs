/*
 * Saves and restores the weigh-in data as XML files in ConstantFile.SavePeseeDirectory, each named
 * after a file type. SaveInFile builds the registration document from DC.results and hands it to
 * SaveFile. SaveFile keeps a pending in-memory copy per file type and writes each pending document
 * whose file is not locked. ExistOldData and LoadOldData look for files stamped with today's date
 * and, after the user confirms, run import_DoWork through DC.RunImport to read them back into
 * DC.ServerData. Both sides share LoadFileValeur and FileIsToday, so a file is read only if it has
 * a root "valeur" element dated today or later.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AppPesee.Controles;
using AppPesee.noyau;
using KernelImpl.Noyau.Participants;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;
using Tools.Windows;

namespace AppPesee.Tools
{
	public static class FileTools
	{
		/// <summary>
		/// Documents still waiting to be written, keyed by file type. An entry stays until its
		/// write succeeds, so a locked file is retried on the next SaveFile call with the latest
		/// document for that type.
		/// </summary>
		private static Dictionary<string, XDocument> notSave = new Dictionary<string, XDocument>();
		public static void SaveFile(XDocument doc, string fileType)
		{
			// Saving any part file deletes the saved global file, so old combined data is not
			// reloaded alongside newer parts.
			if (fileType != ConstantFile.FilePeseeAll && fileType != ConstantFile.FileInscription)
			{
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FilePeseeAll + ConstantFile.ExtensionXML);
			}
			else if (fileType != ConstantFile.FileInscription)
			{
				// Saving the global file deletes the five separate part files instead; saving the
				// registration file deletes nothing.
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileStructures + ConstantFile.ExtensionXML);
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileCategories + ConstantFile.ExtensionXML);
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileOrganisation + ConstantFile.ExtensionXML);
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileEquipes + ConstantFile.ExtensionXML);
				FileAndDirectTools.DeleteFile(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileJudokas + ConstantFile.ExtensionXML);
			}

			// Every access to notSave happens under its SyncRoot, so concurrent SaveFile calls
			// cannot interleave updates and writes.
			using (TimedLock.Lock(((System.Collections.ICollection)notSave).SyncRoot))
			{
				// Mise à jour du fichier en mémoire
				notSave.Remove(fileType);

				// Removing before adding replaces any older pending document of the same type, so
				// only the newest version is ever written.
				notSave.Add(fileType, doc);


				// The keys are copied with ToList because entries are removed inside the loop;
				// enumerating Keys directly would throw once the dictionary changed.
				foreach (string key in notSave.Keys.ToList())
				{
					XDocument dtmp = notSave[key];
					string FileName = ConstantFile.SavePeseeDirectory + "/" + key + ConstantFile.ExtensionXML;

					//Si le fichier n'existe pas ou n'est pas verrouillé
					if (!File.Exists(FileName) || !FileAndDirectTools.IsFileLocked(FileName))
					{
						// Access is claimed before writing and released in the finally block, so
						// the file is released even when the save throws.
						FileAndDirectTools.NeedAccessFile(FileName);
						try
						{
							// FileMode.Create creates the file or truncates an existing one, so
							// the file holds only this document.
							using (var stream = new FileStream(FileName, FileMode.Create))
							{
								dtmp.Save(stream);
							}
							// The entry is dropped only after a successful save. On an exception
							// the error is logged and the document stays pending for the next
							// call.
							notSave.Remove(key);
						}
						catch (Exception e)
						{
							LogTools.Log(e);
						}
						finally
						{
							FileAndDirectTools.ReleaseFile(FileName);
						}

					}
				}
			}
		}




		/// <summary>
		/// Test si le fichier des données existe à la date du jour (date du PC)
		/// </summary>
		/// <returns></returns>
		public static bool ExistOldData()
		{
			// Returns true as soon as the organisation file or the global file is dated today. The
			// other part files and the registration file are not checked.
			string FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileOrganisation + ConstantFile.ExtensionXML;
			XElement root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
				return true;
			}
			FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FilePeseeAll + ConstantFile.ExtensionXML;
			root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
				return true;
			}
			return false;
		}

		public static void SaveInFile()
		{
			XDocument xdoc = new XDocument();
			XElement valeur = new XElement("valeur");
			xdoc.Add(valeur);
			// The date is written day-month-year with two-digit day and month, matching the format
			// that FileIsToday parses.
			valeur.SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));

			XElement transmis = new XElement("transmis");
			valeur.Add(transmis);

			XElement nontransmis = new XElement("nontransmis");
			valeur.Add(nontransmis);
			DialogControleur DC = DialogControleur.DC;
			// Each result goes under transmis or nontransmis according to its transmis flag. Both
			// branches write the judoka, its event entry when present, its club and, for negative
			// team ids only, its team.
			for (int i = 0; i < DC.results.Count; i++)
			{
				var result = DC.results.ElementAt(i);
				// The club and team are looked up per result, so a club shared by several judokas
				// is written once for each of them. A missing match is null and is skipped.
				var Club = DC.ServerData.Structures.Clubs.FirstOrDefault(o => o.id == result.judoka.club);
				var Equipe = DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == result.judoka.equipe);
				
				if (result.transmis)
				{
					XElement judoka = result.judoka.ToXml(DC.ServerData);
					if (DC.ServerData.competition != null)
						judoka.SetAttributeValue("competitionRemoteId", DC.ServerData.competition.remoteId);
					transmis.Add(judoka);
					if (result.ej != null)
					{
						transmis.Add(result.ej.ToXml());
					}
					if (Club != null)
					{
						transmis.Add(Club.ToXml());
					}
					if (Equipe != null && Equipe.id < 0)
					{
						transmis.Add(Equipe.ToXml());
					}
				}
				else
				{
					XElement judoka = result.judoka.ToXml(DC.ServerData);
					if (DC.ServerData.competition != null)
						judoka.SetAttributeValue("competitionRemoteId", DC.ServerData.competition.remoteId);
					nontransmis.Add(judoka);
					if (result.ej != null)
					{
						// Unlike the transmitted branch, the event entry here also gets the
						// competitionRemoteId attribute.
						XElement EJ = result.ej.ToXml();
						if (DC.ServerData.competition != null)
							EJ.SetAttributeValue("competitionRemoteId", DC.ServerData.competition.remoteId);
						nontransmis.Add(EJ);
					}
					if (Club != null)
					{
						nontransmis.Add(Club.ToXml());
					}
					if (Equipe != null && Equipe.id < 0)
					{
						nontransmis.Add(Equipe.ToXml());
					}
				}
			}
			// Saved as the registration file, which does not delete any other saved file in
			// SaveFile.
			SaveFile(xdoc, ConstantFile.FileInscription);
		}

        public static void LoadOldData()
        {
			DialogParameters DP = new DialogParameters();
			DP.OkButtonContent = "Oui";
			DP.CancelButtonContent = "Non";
			DP.Content = "Des données ont été sauvegardées.\nEtes-vous sûr de vouloir les recharger ?\n";
			DP.Header = "Rechargement des données";
			ConfirmWindow confirm = new ConfirmWindow(DP);
			confirm.ShowDialog();
			// Closing the window without choosing leaves DialogResult null, which cancels the
			// reload just like "Non".
			if (!confirm.DialogResult.HasValue || !confirm.DialogResult.Value)
			{
				return;
			}

            // Passes import_DoWork as the work handler with a null argument; all input comes from
            // the files on disk.
            DialogControleur.DC.RunImport(new System.ComponentModel.DoWorkEventHandler(import_DoWork), null);
        }

		public static void import_DoWork(object sender, System.ComponentModel.DoWorkEventArgs args)
		{
            // Reads the files in a fixed order: global, structures, categories, organisation,
            // teams, judokas, then registration. Each is used only if LoadFileValeur finds it and
            // FileIsToday accepts its date, and each later file's readers are applied over the
            // data loaded by earlier ones.
            DialogControleur D = DialogControleur.DC;
            // Lecture du fichier global
            string FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FilePeseeAll + ConstantFile.ExtensionXML;
			XElement root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
				// Structures, categories and organisation are read before the participants, and
				// ServerData is passed to the organisation and participant readers.
				D.ServerData.Structures.lecture_clubs(root);
				D.ServerData.Structures.lecture_comites(root);
				D.ServerData.Structures.lecture_secteurs(root);
				D.ServerData.Structures.lecture_ligues(root);
				D.ServerData.Structures.lecture_pays(root);

                D.ServerData.Categories.lecture_cateages(root);
                D.ServerData.Categories.lecture_catepoids(root);
                D.ServerData.Categories.lecture_ceintures(root);

                D.ServerData.Organisation.lecture_competitions(root, D.ServerData);
                D.ServerData.Organisation.lecture_epreuves_equipe(root, D.ServerData);
                D.ServerData.Organisation.lecture_epreuves(root, D.ServerData);
                // Toutes lectures des participants devient caduque
                D.ServerData.Participants.Judokas.Clear();
                D.ServerData.Participants.EJS.Clear();
                D.ServerData.Participants.Equipes.Clear();

                D.ServerData.Deroulement.lecture_participants(root);
                D.ServerData.Participants.lecture_epreuves_judokas(root, D.ServerData);
				D.ServerData.Participants.lecture_equipes(root);
                D.ServerData.Participants.lecture_judokas(root, D.ServerData);
            }
                // Lecture des structures
                FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileStructures + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
				D.ServerData.Structures.lecture_clubs(root);
				D.ServerData.Structures.lecture_comites(root);
				D.ServerData.Structures.lecture_secteurs(root);
				D.ServerData.Structures.lecture_ligues(root);
				D.ServerData.Structures.lecture_pays(root);
			}

			// Lecture des catégories
			FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileCategories + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
                D.ServerData.Categories.lecture_cateages(root);
                D.ServerData.Categories.lecture_catepoids(root);
                D.ServerData.Categories.lecture_ceintures(root);
            }


            // Lecture de l'organisation des competitions
            FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileOrganisation + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
                D.ServerData.Organisation.lecture_competitions(root, D.ServerData);
                D.ServerData.Organisation.lecture_epreuves_equipe(root, D.ServerData);
                D.ServerData.Organisation.lecture_epreuves(root, D.ServerData);
            }

            // Lecture de jokas et équipes
            FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileEquipes + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
                // The teams file empties all three participant collections before reading,
                // discarding participants loaded from the global file.
                D.ServerData.Participants.Judokas.Clear();
                D.ServerData.Participants.EJS.Clear();
                D.ServerData.Participants.Equipes.Clear();

                D.ServerData.Deroulement.lecture_participants(root);
                D.ServerData.Participants.lecture_epreuves_judokas(root, D.ServerData);
				D.ServerData.Participants.lecture_equipes(root);
                D.ServerData.Participants.lecture_judokas(root, D.ServerData);
            }

            // Lecture des seuls judokas
            FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileJudokas + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
                // The judokas-only file empties judokas and event entries but keeps Equipes, so
                // teams read from earlier files stay.
                D.ServerData.Participants.Judokas.Clear();
                D.ServerData.Participants.EJS.Clear();

                D.ServerData.Deroulement.lecture_participants(root);
                D.ServerData.Participants.lecture_epreuves_judokas(root, D.ServerData);
                D.ServerData.Participants.lecture_judokas(root, D.ServerData);
            }

            // Lecture des judokas
            FileName = ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileInscription + ConstantFile.ExtensionXML;
            root = LoadFileValeur(FileName);
			if (root != null && FileIsToday(root))
			{
				// The registration file clears nothing; its clubs and participants are read over
				// what earlier files loaded. The same root is then given to
				// Outils.lecture_transmis_non_transmis.
				D.ServerData.Structures.lecture_clubs(root);
                D.ServerData.Deroulement.lecture_participants(root);
                D.ServerData.Participants.lecture_epreuves_judokas(root, D.ServerData);
                D.ServerData.Participants.lecture_equipes(root);
                D.ServerData.Participants.lecture_judokas(root, D.ServerData);
                Outils.lecture_transmis_non_transmis(root);
            }
        }






		/// <summary>
		/// Charge l'élément "valeur" du fichier de données
		/// </summary>
		/// <param name="filename">le nom du fichier à tester (complet)</param>
		/// <returns></returns>
		private static XElement LoadFileValeur(string filename)
		{
			// Returns the first "valeur" element of the file, or null when the file is missing,
			// has none, or cannot be opened or parsed. Errors are logged, not thrown.
			if (File.Exists(filename))
			{
				FileAndDirectTools.NeedAccessFile(filename);
				try
				{
					XDocument xdocument = null;
					using (var stream = new FileStream(filename, FileMode.Open))
					{
						xdocument = XDocument.Load(stream);
					}
					return xdocument.Descendants("valeur").FirstOrDefault();
				}
				catch (Exception e)
				{
					LogTools.Log(e);
				}
				finally
				{
					// Runs on every path, including the early return from inside the try, so the
					// claimed access is always released.
					FileAndDirectTools.ReleaseFile(filename);
				}
			}
			return null;
		}

		/// <summary>
		/// Compare la date du fichier à la date du jour
		/// </summary>
		/// <param name="element"></param>
		/// <returns></returns>
		private static bool FileIsToday(XElement element)
		{
			// DateTime.MinValue is the fallback passed to LectureDate, a value the comparison
			// below always rejects.
			var d = XMLTools.LectureDate(element.Attribute("date"), "dd-MM-yyyy", DateTime.MinValue);
			// A date later than today's PC date is also accepted, not just an exact match.
			return (d >= DateTime.Today);
		}
	}
}
