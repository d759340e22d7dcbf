/*
 * Static handlers for ClientJudo events that drive the data download one step at a time. Accepting
 * the weighing connection requests structures. Each list handler saves the received XML to a local
 * file, loads it into DialogControleur.DC.ServerData and requests the next list. The chain ends
 * with the participants list, which binds judokas to the window and clears the busy indicator. The
 * organisation step chooses team or individual participants and opens the matching window. Update
 * events reuse the list handlers, and busy-text changes go through ExecOnUiThread at background
 * priority.
 */
using AppPesee.IHM.Commissaire;
using AppPesee.noyau;
using AppPesee.Tools;
using JudoClient;
using JudoClient.Communication;
using System;
using System.Linq;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using Tools.Enum;
using Tools.Outils;

namespace AppPesee.Controles
{
    public static class GestionEvent
    {
        public static void client_OnEndConnection(object sender)
        {
            // Only the current client is shut down; an end event from a client that has already
            // been replaced is ignored.
            if (DialogControleur.DC.Connection.Client == (ClientJudo)sender)
            {
                ((ClientJudo)sender).Client.Stop();
                DialogControleur.DC.Connection.Client = null;
            }
        }


        public static void clientjudo_OnAcceptConnectionPesee(object sender, XElement element)
        {
            // First step of the chain started by Connexion.DemandConnectionPesee in
            // GestionConnection.
            Structure.DemandeStructures(DialogControleur.DC.Connection.Client);
        }

        public static void client_OnListeStructures(object sender, XElement element)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            // Expects at least one valeur element; with none, the call is made on null and throws.
            // The first one gets today's date as two-digit day, two-digit month and four-digit
            // year joined by dashes.
            xdoc.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(xdoc, ConstantFile.FileStructures);
            DialogControleur DC = DialogControleur.DC;
            // Parsing happens after the file is written, so the saved copy exists even if parsing
            // throws.
            DC.ServerData.Structures.lecture_clubs(element);
            DC.ServerData.Structures.lecture_comites(element);
            DC.ServerData.Structures.lecture_secteurs(element);
            DC.ServerData.Structures.lecture_ligues(element);
            DC.ServerData.Structures.lecture_pays(element);
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                DialogControleur.CS.RadBusyIndicator1.BusyContent = "Initialisation des données (catégorie âge, poids) ...";
            }, DispatcherPriority.Background);
            // This handler also serves OnUpdateStructures, so a structures update requests
            // categories again and re-runs the rest of the chain.
            JudoClient.Communication.Categories.DemandeCategories(DialogControleur.DC.Connection.Client);
        }
        public static void client_OnListeCategories(object sender, XElement element)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            xdoc.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(xdoc, ConstantFile.FileCategories);
            DialogControleur DC = DialogControleur.DC;
            DC.ServerData.Categories.lecture_cateages(element);
            DC.ServerData.Categories.lecture_catepoids(element);
            DC.ServerData.Categories.lecture_ceintures(element);
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                DialogControleur.CS.RadBusyIndicator1.BusyContent = "Initialisation des données (Liste des licenciés) ...";
            }, DispatcherPriority.Background);
            // Next step; like the structures handler, this one also serves the update event and so
            // re-runs the chain.
            JudoClient.Communication.Participants.DemandeLicencies(DialogControleur.DC.Connection.Client);
        }

        public static void client_OnListeLicencies(object sender, XElement element)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            XmlDocument xmlDoc = XMLTools.ToXmlDocument(xdoc);
            // The file and XmlJudokas are replaced only when a judokas element exists anywhere
            // below the root. Otherwise the previous XmlJudokas stays, and the chain still goes on
            // to organisation.
            XmlNode n = xmlDoc.DocumentElement.SelectSingleNode("descendant::judokas");
            if (n != null)
            {
                // XmlJudokas is loaded back from the saved file into a fresh document instead of
                // reusing xmlDoc.
                xmlDoc.Save(ConstantFile.Extra_JudokasFile);
                DialogControleur.DC.XmlJudokas = new XmlDocument();
                DialogControleur.DC.XmlJudokas.Load(ConstantFile.Extra_JudokasFile);
            }
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                DialogControleur.CS.RadBusyIndicator1.BusyContent = "Initialisation des données (Épreuves) ...";
            }, DispatcherPriority.Background);
            JudoClient.Communication.Organisation.DemandeOrganisation(DialogControleur.DC.Connection.Client);
        }

        public static void client_OnListeOrganisation(object sender, XElement element)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            xdoc.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(xdoc, ConstantFile.FileOrganisation);
            DialogControleur DC = DialogControleur.DC;
            // Competitions are read first; the branch below chooses the mode from the first
            // competition's type.
            DC.ServerData.Organisation.lecture_competitions(element, DC.ServerData);
            DC.ServerData.Organisation.lecture_epreuves_equipe(element, DC.ServerData);
            DC.ServerData.Organisation.lecture_epreuves(element, DC.ServerData);
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                // Equipe requests teams and uses EquipeWindow; Individuel and Shiai both request
                // judokas, each with its own window. With no competition, FirstOrDefault returns
                // null and this line throws. Any other type requests no participants list.
                if (DC.ServerData.Organisation.Competitions.FirstOrDefault().type == Type_Competition.Equipe)
                {
                    JudoClient.Communication.Participants.DemandeEquipes(DialogControleur.DC.Connection.Client);
                    // A new window is made only when the current one is of another type, so
                    // reconnecting keeps a window of the right type open.
                    if (!(DialogControleur.CS is EquipeWindow))
                    {
                        EquipeWindow wnd = new EquipeWindow();
                        Outils.InitDialogControleur(wnd);
                    }
                }
                else if (DC.ServerData.Organisation.Competitions.FirstOrDefault().type == Type_Competition.Individuel)
                {
                    JudoClient.Communication.Participants.DemandeJudokas(DialogControleur.DC.Connection.Client);
                    if (!(DialogControleur.CS is IndividuelleWindow))
                    {
                        IndividuelleWindow wnd = new IndividuelleWindow();
                        Outils.InitDialogControleur(wnd);
                    }
                }
                else if (DC.ServerData.Organisation.Competitions.FirstOrDefault().type == Type_Competition.Shiai)
                {
                    JudoClient.Communication.Participants.DemandeJudokas(DialogControleur.DC.Connection.Client);
                    if (!(DialogControleur.CS is ShiaiWindow))
                    {
                        ShiaiWindow wnd = new ShiaiWindow();
                        Outils.InitDialogControleur(wnd);
                    }
                }
                DialogControleur.CS.RadBusyIndicator1.BusyContent = "Initialisation des données (Judoka) ...";
            }, DispatcherPriority.Background);
        }

        public static void client_OnListeEquipes(object sender, XElement element)
        {
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            xdoc.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(xdoc, ConstantFile.FileEquipes);
            DialogControleur DC = DialogControleur.DC;
            // All three collections are cleared first, so a full or updated list replaces the data
            // instead of adding to it. Teams are read before judokas.
            DialogControleur.DC.ServerData.Participants.Judokas.Clear();
            DialogControleur.DC.ServerData.Participants.EJS.Clear();
            DialogControleur.DC.ServerData.Participants.Equipes.Clear();
            DialogControleur.DC.ServerData.Deroulement.lecture_participants(element);
            DialogControleur.DC.ServerData.Participants.lecture_epreuves_judokas(element, DC.ServerData);
            DialogControleur.DC.ServerData.Participants.lecture_equipes(element);
            DialogControleur.DC.ServerData.Participants.lecture_judokas(element, DC.ServerData);
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                // Last step of the chain: binding the judokas and clearing the busy indicator ends
                // the loading begun in GestionConnection.setClient.
                DialogControleur.CS.BindJudoka(DC.ServerData.Participants.Judokas);
                DialogControleur.CS.RadBusyIndicator1.IsBusy = false;
            }, DispatcherPriority.Background);
        }

        public static void client_OnListeJudokas(object sender, XElement element)
        {
            // Each judoka element is stamped with the competition remote id before saving, so the
            // local file carries it. With no competition loaded, nothing is added.
            foreach (XElement el in element.Descendants("judoka"))
            {
                if (DialogControleur.DC.ServerData.competition != null) el.SetAttributeValue("competitionRemoteId", DialogControleur.DC.ServerData.competition.remoteId);
            }
            XDocument xdoc = new XDocument();
            xdoc.Add(element);
            xdoc.Descendants("valeur").FirstOrDefault().SetAttributeValue("date", DateTime.Today.ToString("dd-MM-yyyy"));
            FileTools.SaveFile(xdoc, ConstantFile.FileJudokas);
            DialogControleur DC = DialogControleur.DC;
            // Unlike the team handler, this one does not clear Equipes.
            DialogControleur.DC.ServerData.Participants.Judokas.Clear();
            DialogControleur.DC.ServerData.Participants.EJS.Clear();
            DialogControleur.DC.ServerData.Deroulement.lecture_participants(element);
            DialogControleur.DC.ServerData.Participants.lecture_epreuves_judokas(element, DC.ServerData);
            DialogControleur.DC.ServerData.Participants.lecture_judokas(element, DC.ServerData);
            OutilsTools.ExecOnUiThread(System.Windows.Application.Current, () =>
            {
                DialogControleur.CS.BindJudoka(DC.ServerData.Participants.Judokas);
                DialogControleur.CS.RadBusyIndicator1.IsBusy = false;
            }, DispatcherPriority.Background);
        }

        public static void client_OnInscriptionReceived(object sender, int judoka)
        {
            DialogControleur DC = DialogControleur.DC;
            // Marks the first result for this judoka id as transmitted so
            // GestionConnection.setClient stops resending it. With no matching result, res is null
            // and the assignment throws.
            SaveInscription res = DC.results.FirstOrDefault(o => o.judoka.id == judoka);
            res.transmis = true;
        }
    }
}
