/*
 * Handles the judo-server messages that GestionConnection subscribes, all of them working on the
 * shared DialogControleur.DC. Each list/update pair funnels into one Read method that saves the
 * received XML with FileTools and parses it into DC.ServerData. Only for the first list does it
 * also show a progress message and ask for the next block. The chain runs from the CS acceptance
 * through structures, categories, logos and organisation. There the UI thread builds the main
 * window and asks for the mat before equipes or judokas, then phases and combats, whose reading
 * switches progress off. The acknowledgement handlers flip result flags so GestionConnection stops
 * resending those results.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using KernelImpl.Noyau;
using KernelImpl.Noyau.Deroulement;

using JudoClient;
using Tools.Enum;
using Tools.Outils;
using AppCommissaire.Tools;

using dim = AppCommissaire.IHM.Server;

using AppCommissaire.noyau;


namespace AppCommissaire.Controles
{
    public static class GestionEvent
    {
        /// ////////////////////////////////////////////////////////////////////////////////
        /// GESTION DES EVENEMENTS DE LA LECTURE DU FICHIER XML JUDOCLIENT
        /// ////////////////////////////////////////////////////////////////////////////////

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : sur fermeture connection serveur
        public static void client_OnEndConnection(object sender)
        {
            DialogControleur DC = DialogControleur.DC;
            // Compares with the current client, so an end event from a client already replaced
            // does nothing. On a match it stops that client and sets Client to null through the
            // GestionConnection setter, which raises PropertyChanged.
            if (DC.Connection.Client == (ClientJudo)sender)
            {
                DC.Connection.Client.Client.Stop();
                DC.Connection.Client = null;
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // clientjudo : sur accept Connection aux CentraleSync
        public static void clientjudo_OnAcceptConnectionCS(object sender, XElement element)
        {
            DialogControleur DC = DialogControleur.DC;

            // First request of the download chain. The content of the acceptance message is not
            // read.
            JudoClient.Communication.Structure.DemandeStructures(DC.Connection.Client);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des structures
        public static void client_OnListeStructures(object sender, XElement element)
        {
            ReadStructures(element, false);
        }

        // client : methode appelée lors de la reception de mise a jour des structures
        public static void client_OnUpdateStructures(object sender, XElement element)
        {
            ReadStructures(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadStructures(XElement element, bool isUpdate)
        {
            // The file is written before any parsing, so a message that then fails to parse is
            // still saved.
            FileTools.SaveFile(element, ConstantFile.FileStructures);
            // The message names the block requested at the end of this method, not the one being
            // read. Updates show nothing.
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (catégorie âge, poids) ...");
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Structures.lecture_clubs(element);
            DC.ServerData.Structures.lecture_comites(element);
            DC.ServerData.Structures.lecture_secteurs(element);
            DC.ServerData.Structures.lecture_ligues(element);
            DC.ServerData.Structures.lecture_pays(element);

            // Only the first list moves the chain on. An update refreshes the data and stops here.
            if (!isUpdate)
                JudoClient.Communication.Categories.DemandeCategories(DC.Connection.Client);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des categories
        public static void client_OnListeCategories(object sender, XElement element)
        {
            ReadCategories(element, false);
        }

        // client : methode appelée lors de la reception des categories
        public static void client_OnUpdateCategories(object sender, XElement element)
        {
            ReadCategories(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadCategories(XElement element, bool isUpdate)
        {
            // Same pattern: save, announce logos, read cateages, catepoids and ceintures, then
            // request logos on the first list only.
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FileCategories);
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (logos) ...");
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Categories.lecture_cateages(element);
            DC.ServerData.Categories.lecture_catepoids(element);
            DC.ServerData.Categories.lecture_ceintures(element);

            if (!isUpdate)
                JudoClient.Communication.Logos.DemandeLogos(DC.Connection.Client);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des logos
        public static void client_OnListeLogos(object sender, XElement element)
        {
            ReadLogos(element, false);
        }

        // client : methode appelée lors de la reception des logos
        public static void client_OnUpdateLogos(object sender, XElement element)
        {
            ReadLogos(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadLogos(XElement element, bool isUpdate)
        {
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FileLogos);
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (épreuves) ...");

            DialogControleur DC = DialogControleur.DC;
            // A logo parse failure is logged and swallowed. The finally block still requests the
            // organisation, so a bad logo message does not stall the first download.
            try
            {
                DC.ServerData.Logos.lecture_logos(element);
            }
            catch (Exception exp)
            {
                LogTools.Log(exp, global::Tools.Outils.LogTools.Level.ERROR);
            }
            finally
            {
                if (!isUpdate)
                    JudoClient.Communication.Organisation.DemandeOrganisation(DC.Connection.Client);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des organisations
        public static void client_OnListeOrganisation(object sender, XElement element)
        {
            ReadOrganisation(element, false);
        }

        // client : methode appelée lors de la reception des organisations
        public static void client_OnUpdateOrganisation(object sender, XElement element)
        {
            ReadOrganisation(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadOrganisation(XElement element, bool isUpdate)
        {
            // No progress message is set here. The one from ReadLogos stays until the UI block
            // below changes it.
            FileTools.SaveFile(element, ConstantFile.FileOrganisation);
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Organisation.lecture_competitions(element, DC.ServerData);
            DC.ServerData.Organisation.lecture_epreuves_equipe(element, DC.ServerData);
            DC.ServerData.Organisation.lecture_epreuves(element, DC.ServerData);

            if (!isUpdate)
            {
                // Enum.Parse needs the colour strings to be ConstantCouleur names, matched
                // case-sensitively. Any other value throws, and neither the UI block below nor the
                // rest of the chain is reached.
                DC.couleur1 = (ConstantCouleur)System.Enum.Parse(typeof(ConstantCouleur), DC.ServerData.competition.couleur1);
                DC.couleur2 = (ConstantCouleur)System.Enum.Parse(typeof(ConstantCouleur), DC.ServerData.competition.couleur2);

                // Window creation and the modal dialog need the UI thread. They are queued there
                // at Background priority.
                OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
                {
                    // EQUIPE maps to EquipeWindow, and INDIVIDUELLE and MIXTE map to
                    // IndividuelleWindow. A window is built only when CS is not already of that
                    // type. Any other type value keeps the current CS.
                    switch ((CompetitionTypeEnum)DC.ServerData.competition.type)
                    {
                        case CompetitionTypeEnum.EQUIPE:
                            if (!(DialogControleur.CS is AppCommissaire.IHM.Commissaire.EquipeWindow))
                            {
                                AppCommissaire.IHM.Commissaire.EquipeWindow w = new AppCommissaire.IHM.Commissaire.EquipeWindow();
                                Outils.InitDialogControleur(w);
                            }
                            break;
                        case CompetitionTypeEnum.INDIVIDUELLE:
                        case CompetitionTypeEnum.MIXTE:
                            if (!(DialogControleur.CS is AppCommissaire.IHM.Commissaire.IndividuelleWindow))
                            {
                                AppCommissaire.IHM.Commissaire.IndividuelleWindow w = new AppCommissaire.IHM.Commissaire.IndividuelleWindow();
                                Outils.InitDialogControleur(w);
                            }
                            break;
                    }
                    // Runs for every competition type, on whichever CS results from the switch.
                    DialogControleur.CS.SetCouleurs();
                    DialogControleur.CS.InitKinzas();
                    DialogControleur.SPECT.SetCouleurs();

                    DialogControleur.DC.MI_In(true, "Initialisation des données (tapis) ...");

                    dim.ChoixTapis tapis = new dim.ChoixTapis();
                    tapis.nbTapis = DC.ServerData.competition.nbTapis;
                    // ShowDialog blocks until the dialog closes. While it is open, the
                    // GestionConnection tick sees a modal thread and keeps resetting its clock, so
                    // the link is neither probed nor dropped.
                    tapis.ShowDialog();

                    DialogControleur.DC.MI_In(true, "Initialisation des données (judokas) ...");

                    // Sends DC.Tapis after the dialog closes. The next request depends on
                    // IsCompetitionEquipe, not on the switch above.
                    JudoClient.Communication.Deroulement.SendChoixTapis(DC.Connection.Client, DC.Tapis);

                    if (DC.IsCompetitionEquipe())
                        JudoClient.Communication.Participants.DemandeEquipes(DC.Connection.Client);
                    else
                        JudoClient.Communication.Participants.DemandeJudokas(DC.Connection.Client);
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des compétiteurs
        public static void client_OnListeEquipes(object sender, XElement element)
        {
            ReadEquipes(element, false);
        }

        // client : methode appelée lors de la reception des compétiteurs
        public static void client_OnUpdateEquipes(object sender, XElement element)
        {
            ReadEquipes(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadEquipes(XElement element, bool isUpdate)
        {
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FileEquipes);
            // The message announces phases, which is the block requested below.
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (phases) ...");
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Participants.lecture_epreuves_judokas(element, DC.ServerData);
            DC.ServerData.Participants.lecture_equipes(element);
            DC.ServerData.Participants.lecture_judokas(element, DC.ServerData);

            // The first list continues to the phases. An update instead refreshes the combat list
            // and the judokas on the UI thread, because no later step of the chain runs for it.
            if (!isUpdate)
                JudoClient.Communication.Deroulement.DemandePhases(DC.Connection.Client);
            else
            {
                OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
                {
                    DC.UpdateListCombat();
                    DialogControleur.DC.GestionCombat.UpdateJudokas();
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des judokas
        public static void client_OnListeJudokas(object sender, XElement element)
        {
            ReadJudokas(element, false);
        }

        // client : methode appelée lors de la reception des judokas
        public static void client_OnUpdateJudokas(object sender, XElement element)
        {
            ReadJudokas(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadJudokas(XElement element, bool isUpdate)
        {
            // Same flow as ReadEquipes without lecture_equipes. Both lead to DemandePhases on the
            // first list.
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FileJudokas);
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (phases) ...");
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Participants.lecture_epreuves_judokas(element, DC.ServerData);
            DC.ServerData.Participants.lecture_judokas(element, DC.ServerData);

            if (!isUpdate)
                JudoClient.Communication.Deroulement.DemandePhases(DC.Connection.Client);
            else
            {
                OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
                {
                    DC.UpdateListCombat();
                    DialogControleur.DC.GestionCombat.UpdateJudokas();
                }, System.Windows.Threading.DispatcherPriority.Background);
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des phases
        public static void client_OnListePhases(object sender, XElement element)
        {
            ReadPhases(element, false);
        }

        // client : methode appelée lors de la reception des phases
        public static void client_OnUpdatePhases(object sender, XElement element)
        {
            ReadPhases(element, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadPhases(XElement element, bool isUpdate)
        {
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FilePhases);
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (combats) ...");
            DialogControleur DC = DialogControleur.DC;
            // Runs for updates as well as for the first list. An update then stops after the
            // reads, with no request and no UI refresh.
            DC.ServerData.Deroulement.clear_deroulement();
            DC.ServerData.Deroulement.lecture_phases(element);
            DC.ServerData.Deroulement.lecture_participants(element);
            DC.ServerData.Deroulement.lecture_decoupages(element);
            DC.ServerData.Deroulement.lecture_poules(element);
            DC.ServerData.Deroulement.lecture_groupes(element, DC.ServerData);

            if (!isUpdate)
                JudoClient.Communication.Deroulement.DemandeCombats(DC.Connection.Client);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : methode appelée lors de la reception des combats
        public static void client_OnListeCombats(object sender, XElement element)
        {
            ReadCombats(element, false, true);
        }

        // client : methode appelée lors de la reception des combats
        public static void client_OnUpdateCombats(object sender, XElement element)
        {
            ReadCombats(element, true, false);
        }

        /// <summary>
        /// Tapis updates clear like the first list but show no progress message. Plain combat
        /// updates read without clearing.
        /// </summary>
        public static void client_OnUpdateTapisCombats(object sender, XElement element)
        {
            ReadCombats(element, true, true);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        private static void ReadCombats(XElement element, bool isUpdate, bool all)
        {
            FileTools.SaveFile(element, global::Tools.Enum.ConstantFile.FileCombats);
            if (!isUpdate)
                DialogControleur.DC.MI_In(true, "Initialisation des données (combats) ...");
            DialogControleur DC = DialogControleur.DC;
            // The result of CanDeleteCombat is handed to clear_combats, which runs under the
            // Combats lock only when all is true.
            Combat encours = DC.GestionCombat.CanDeleteCombat();
            if (all)
            {
                using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DC.ServerData.Deroulement.Combats).SyncRoot))
                {
                    DC.ServerData.Deroulement.clear_combats(encours);
                }
            }
            DC.ServerData.Deroulement.lecture_rencontres(element);
            DC.ServerData.Deroulement.lecture_feuilles(element);
            DC.ServerData.Deroulement.lecture_combats(element, DC.ServerData);
            // Runs after every combats message. MI_In(false, ...) ends the progress display opened
            // in GestionConnection.setClient, so on the first list the download chain closes here.
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                DC.UpdateListCombat();
                DialogControleur.DC.MI_In(false, "Initialisation des données (combats) ...");
            }, System.Windows.Threading.DispatcherPriority.Background);
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : un combat a été reçus par le serveur
        public static void client_OnCombatReceived(object sender, int combat)
        {
            DialogControleur DC = DialogControleur.DC;
            using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DC.ResultsCombats).SyncRoot))
            {
                // Unknown ids are ignored, and with duplicate ids only the first key found is
                // marked. A true flag keeps GestionConnection.setClient from sending that combat
                // again.
                Combat c = DC.ResultsCombats.Keys.FirstOrDefault(o => o.id == combat);

                if (c != null)
                {
                    DC.ResultsCombats[c] = true;
                }
            }
        }

        /// ////////////////////////////////////////////////////////////////////////////////
        // client : une rencontre a été reçus par le serveur
        public static void client_OnRencontreReceived(object sender, int combat)
        {
            DialogControleur DC = DialogControleur.DC;
            using (TimedLock l = TimedLock.Lock(((System.Collections.ICollection)DC.ResultsRencontres).SyncRoot))
            {
                // Same rule for rencontres: the int parameter is matched against the id of the
                // rencontre keys.
                var c = DC.ResultsRencontres.Keys.FirstOrDefault(o => o.id == combat);
                if (c != null)
                {
                    DC.ResultsRencontres[c] = true;
                }
            }
        }

    }
}
