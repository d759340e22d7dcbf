using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Xml;
using System.Xml.Linq;
using AppPesee.Controles;
using AppPesee.noyau;
using AppPesee.Tools;
using AppGestion.Server.Communication;
using global::JudoClient;
using KernelImpl;
using KernelImpl.Noyau.Participants;
using Tools.Enum;
using Tools.Outils;
using Xunit;
using Base = global::AppGestion.noyau.model;
using SansBase = Tests.AppGestion.SansBase;
using Gestion = global::AppGestion.Controles;

namespace Tests.AppPesee
{
    /// <summary>
    /// Pesée de 002 sur des données lues comme GestionEvent les lit. Le constructeur de
    /// DialogControleur crée le minuteur WPF de GestionConnection : le contrôleur est pris sans
    /// constructeur, ses données posées à la main. Les refus (sexe, âge, grade, paiement bloqué)
    /// passent par LogTools.Alert, qui nomme System.Windows.Application : ils ne tournent pas ici.
    /// Les contrôleurs sont statiques : ces tests ne tournent pas en parallèle de ceux de la table de marque.
    /// </summary>
    [Collection("DialogControleur")]
    public class PeseeTests
    {
        private static DialogControleur Controleur(int poidsMax = 73, bool mineur = false, string statut = "", bool inscrit = true)
        {
            int annee = mineur ? DateTime.Today.Year - 15 : 1990;
            XElement valeur = XElement.Parse($@"<valeur>
  <ligues><ligue ID='IDF'><nom>Ile-de-France</nom><nomCourt>IDF</nomCourt></ligue></ligues>
  <comites><comite ID='75' ligue='IDF'><nom>Paris</nom></comite></comites>
  <clubs><club ID='C1' comite='75' ligue='IDF'><nomCourt>JCP</nomCourt><nom>Judo Club Paris</nom></club></clubs>
  <competitions><competition ID='1' RemoteID='R1' type='2' estPayante='{statut != ""}'><titre>Open</titre></competition></competitions>
  <epreuves><epreuve ID='10' nom='-73' sexe='M' competition='1' poidsMin='66' poidsMax='{poidsMax}' anneeMin='1900' anneeMax='2100'/></epreuves>
  <judokas><judoka ID='5' licence='M010190MARTI01' nom='MARTIN' prenom='Paul' sexe='M' naissance='0101{annee}' club='C1'
    statutPaiement='{statut}' autoriseCombattre='true'/></judokas>
  {(inscrit ? "<epreuvejudokas><epreuvejudoka id='7' judoka='5' epreuve='10'/></epreuvejudokas>" : "")}
</valeur>");
            DialogControleur dc = (DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(DialogControleur));
            dc.ServerData = new JudoData();
            dc.ServerData.Structures.lecture_clubs(valeur);
            dc.ServerData.Structures.lecture_comites(valeur);
            dc.ServerData.Structures.lecture_ligues(valeur);
            dc.ServerData.Organisation.lecture_competitions(valeur, dc.ServerData);
            dc.ServerData.Organisation.lecture_epreuves(valeur, dc.ServerData);
            dc.ServerData.Participants.lecture_epreuves_judokas(valeur, dc.ServerData);
            dc.ServerData.Participants.lecture_judokas(valeur, dc.ServerData);
            dc.Gestion_Pesee = new GestionPesee();
            dc.results = new List<SaveInscription>();
            DialogControleur.DC = dc;
            return dc;
        }

        /// <summary>
        /// Saisie de la ligne de la grille, comme Poids_LostFocus_1 / Present_Click_1
        /// </summary>
        private static int Pese(DialogControleur dc, bool present, double? poids)
        {
            Judoka j = dc.ServerData.Participants.Judokas.Single();
            OutilsInscription.SetInscriptionStruct struc = new OutilsInscription.SetInscriptionStruct(DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(j, dc.ServerData));
            struc.present = present;
            struc.poids = (float?)poids;
            return OutilsInscription.SetEpreuveJudoka(struc, j);
        }

        [Theory]
        [InlineData(73, false, "", false, null, 3, 0)]              // absent
        [InlineData(73, false, "", true, 70.0, 4, 70000)]           // dans la catégorie
        [InlineData(73, false, "", true, 74.0, 5, 74000)]           // hors poids
        [InlineData(73, false, "", false, 70.0, 4, 70000)]          // un premier poids vaut présence
        [InlineData(73, true, "", true, 73.0625, 4, 73062)]         // moins de 18 ans : 100 g de tolérance
        [InlineData(73, false, "", true, 73.0625, 5, 73062)]        // adulte : pas de tolérance
        [InlineData(0, false, "", true, 90.0, 4, 90000)]            // catégorie ouverte vers le haut
        [InlineData(73, false, "ATTENTE", true, 70.0, 4, 70000)]    // non payé mais autorisé à combattre
        public void SetEpreuveJudoka_DonneLEtat(int poidsMax, bool mineur, string statut, bool present, double? poids, int etat, int grammes)
        {
            DialogControleur dc = Controleur(poidsMax, mineur, statut);
            Assert.Equal(etat, Pese(dc, present, poids));
            Judoka j = dc.ServerData.Participants.Judokas.Single();
            Assert.Equal((etat, etat != 3, grammes), (dc.ServerData.Participants.EJS.Single().etat, j.present, j.poidsMesure));
        }

        [Fact]
        public void SetEpreuveJudoka_SansInscription_CreeLInscription()
        {
            DialogControleur dc = Controleur(inscrit: false);
            Assert.Equal(3, Pese(dc, false, null));
            EpreuveJudoka ej = dc.ServerData.Participants.EJS.Single();
            Assert.Equal((5, 0, 3), (ej.judoka, ej.epreuve, ej.etat));
        }

        /// <summary>
        /// Présent et pesé sans inscription ni épreuve : aucune limite de poids ne s'applique
        /// </summary>
        [Fact]
        public void SetEpreuveJudoka_SansEpreuve_PresentPese()
        {
            DialogControleur dc = Controleur(inscrit: false);
            Assert.Equal(4, Pese(dc, true, 70));
            Assert.Equal(4, dc.ServerData.Participants.EJS.Single().etat);
        }

        /// <summary>
        /// Un judoka marqué 6 (catégorie inadéquate) puis repesé dans une épreuve qui lui convient perd cet état
        /// </summary>
        [Fact]
        public void SetEpreuveJudoka_EtatCategorieInadequateEfface()
        {
            DialogControleur dc = Controleur();
            dc.ServerData.Participants.Judokas.Single().etat = 6;
            Assert.Equal(4, Pese(dc, true, 70));
        }

        [DllImport("libc")] private static extern int posix_openpt(int flags);
        [DllImport("libc")] private static extern int grantpt(int fd);
        [DllImport("libc")] private static extern int unlockpt(int fd);
        [DllImport("libc")] private static extern IntPtr ptsname(int fd);
        [DllImport("libc")] private static extern int write(int fd, byte[] octets, int nombre);
        [DllImport("libc")] private static extern int close(int fd);

        /// <summary>
        /// La balance joue sur un pseudo-terminal : sa trame donne le poids pris quand rien n'est saisi
        /// </summary>
        [Fact]
        public void SetEpreuveJudoka_PrendLePoidsDeLaBalance()
        {
            DialogControleur dc = Controleur();
            int maitre = posix_openpt(2 | 256); // O_RDWR | O_NOCTTY
            grantpt(maitre);
            unlockpt(maitre);
            SerialPort port = PeseeTools.GetSerialPort(Marshal.PtrToStringAnsi(ptsname(maitre)));
            port.Open();
            try
            {
                dc.Gestion_Pesee.Pesee = new PeseeTools(port);
                ManualResetEventSlim lu = new ManualResetEventSlim();
                dc.Gestion_Pesee.Pesee.OnDataReceived += s => lu.Set();
                byte[] trame = Encoding.ASCII.GetBytes("ST,GS,+  72.50kg\r\n");
                write(maitre, trame, trame.Length);
                Assert.True(lu.Wait(5000));

                Assert.Equal(4, Pese(dc, true, null));
                Assert.Equal(72500, dc.ServerData.Participants.Judokas.Single().poidsMesure);
            }
            finally
            {
                port.Close();
                close(maitre);
            }
        }

        /// <summary>
        /// Un licencié trouvé dans la liste XML (id 0, son ID en remoteID) devient un judoka local
        /// d'id négatif, avec son club pris dans la liste ; la même licence le retrouve ensuite
        /// </summary>
        [Fact]
        public void CreateJudoka_LicencieDeLaListe()
        {
            DialogControleur dc = Controleur();
            dc.XmlJudokas = new XmlDocument();
            dc.XmlJudokas.LoadXml(@"<valeur><judokas><judoka ID='R9' licence='F020305DUPON01' nom='Dupont' prenom='marie' sexe='F' naissance='02/03/2005' grade='3' club='C2'/></judokas>
<clubs><club ID='C2' comite='75' ligue='IDF'><nomCourt>JCM</nomCourt><nom>Judo Club Montmartre</nom></club></clubs></valeur>");
            XmlNode licencie = RechercheXmlTools.RechercheXml(dc.XmlJudokas, RechercheXmlTools.getRequeteXpath("F020305DUPON01")).Cast<XmlNode>().Single();
            Judoka trouve = new Judoka { licence = licencie.Attributes["licence"].Value, nom = licencie.Attributes["nom"].Value, prenom = licencie.Attributes["prenom"].Value,
                remoteID = licencie.Attributes["ID"].Value, club = licencie.Attributes["club"].Value };

            vue_judoka vj = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(trouve, dc.ServerData);
            OutilsInscription.CreateJudoka(vj);
            Judoka j = dc.ServerData.Participants.Judokas.Single(o => o.licence == "F020305DUPON01");
            Assert.Equal((-1, -1, "DUPONT", "Marie"), (vj.id, j.id, j.nom, j.prenom));
            Assert.Equal("Judo Club Montmartre", dc.ServerData.Structures.Clubs.Single(o => o.id == "C2").nom);

            vj = DialogControleur.Manager.ManagerParticipants.CreateVueJudoka(trouve, dc.ServerData);
            OutilsInscription.CreateJudoka(vj);
            Assert.Equal((-1, 2), (vj.id, dc.ServerData.Participants.Judokas.Count));
        }

        /// <summary>
        /// La pesée part au serveur en trame INSCRIPTION, que TraitementPesee de 004 enregistre dans sa base
        /// (le judoka et son inscription à l'épreuve, le club, son comité et sa ligue qu'il ne connaissait pas) ;
        /// elle reste dans le fichier des inscriptions, non transmise tant que le serveur n'a pas répondu
        /// </summary>
        [Fact]
        public void SaveInscription_EnregistreeParTraitementPesee()
        {
            DialogControleur dc = Controleur();
            Pese(dc, true, 70);
            FileAndDirectTools.InitDataDirectories();
            TcpListener serveur = new TcpListener(IPAddress.Loopback, 0);
            serveur.Start();
            GestionConnection connexion = (GestionConnection)RuntimeHelpers.GetUninitializedObject(typeof(GestionConnection));
            ClientJudo client = new ClientJudo("127.0.0.1", ((IPEndPoint)serveur.LocalEndpoint).Port);
            typeof(GestionConnection).GetField("_client", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(connexion, client);
            typeof(DialogControleur).GetField("_connection", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(dc, connexion);
            XElement trame;
            try
            {
                using (TcpClient distant = serveur.AcceptTcpClient())
                {
                    dc.SaveInscription(dc.ServerData.Participants.Judokas.Single());
                    distant.ReceiveTimeout = 5000;
                    StreamReader lecteur = new StreamReader(distant.GetStream());
                    StringBuilder recu = new StringBuilder();
                    int c;
                    while (!recu.ToString().EndsWith("</serverjudo>") && (c = lecteur.Read()) >= 0)
                    {
                        recu.Append((char)c);
                    }
                    trame = XElement.Parse(recu.ToString());
                }
                Assert.False(dc.results.Single().transmis);
                XElement fichier = XElement.Load(ConstantFile.SavePeseeDirectory + "/" + ConstantFile.FileInscription + ConstantFile.ExtensionXML);
                Assert.Equal("70000", fichier.Element("nontransmis").Element("judoka").Attribute("poidsM").Value);
            }
            finally
            {
                client.Client.Stop();
                serveur.Stop();
            }

            // 004 : le judoka et son inscription existent, le club est inconnu du contrôleur
            Base.Judoka judoka = new Base.Judoka { id = 5, licence = "M010190MARTI01", nom = "MARTIN" };
            Base.EpreuveJudoka inscription = new Base.EpreuveJudoka { id = 7, judoka = 5, epreuve = 10, etat = 3 };
            SansBase DC = new SansBase { Competition = new Tests.AppGestion.Table<Base.Competition>(), Judoka = new Tests.AppGestion.Table<Base.Judoka>(), EpreuveJudoka = new Tests.AppGestion.Table<Base.EpreuveJudoka>(), Equipe = new Tests.AppGestion.Table<Base.Equipe>() };
            DC.Competition.Add(new Base.Competition { remoteId = "R1" });
            DC.Judoka.Add(judoka);
            DC.EpreuveJudoka.Add(inscription);
            Gestion.DialogControleur gestion = (Gestion.DialogControleur)RuntimeHelpers.GetUninitializedObject(typeof(Gestion.ControleurIndividuel));
            (gestion.Clubs, gestion.Comites, gestion.Ligues, gestion.Pays, gestion.cateAges) = (new List<Base.Club>(), new List<Base.Comite>(), new List<Base.Ligue>(), new List<Base.Pays>(), new List<Base.CategorieAge>());
            Gestion.DialogControleur.DC = gestion;
            try
            {
                Assert.Equal((int)ServerCommandEnum.INSCRIPTION, int.Parse(trame.Element("command").Value));
                IList<Base.Judoka> enregistres = new List<Base.Judoka>();
                new TraitementPesee(null).SaveResultatInscription(trame, DC, ref enregistres, true);
                Assert.Same(judoka, enregistres.Single());
                Assert.Equal((true, 70000, 4, 4), (judoka.present, judoka.poidsMesure, judoka.etat, inscription.etat));
                Assert.Equal(("C1", "75", "IDF"), (DC.Club.Local.Single().id, DC.Comite.Local.Single().id, DC.Ligue.Local.Single().id));
            }
            finally
            {
                Gestion.DialogControleur.DC = null;
            }
        }

        /// <summary>
        /// Les données du jour rechargées (import_DoWork) rendent l'inscription non transmise avec
        /// son inscription à l'épreuve, que le client suivant renvoie ; l'export la donne avec le
        /// club, son comité et sa ligue, que TraitementPesee lit pour un club qu'il ne connaît pas.
        /// Le renvoi de GestionConnection.setClient nomme la fenêtre (WPF) : il ne tourne pas ici.
        /// </summary>
        [Fact]
        public void Rechargement_RendLInscriptionARenvoyer()
        {
            DialogControleur dc = Controleur();
            Pese(dc, true, 70);
            FileAndDirectTools.InitDataDirectories();
            dc.results.Add(new SaveInscription { judoka = dc.ServerData.Participants.Judokas.Single(), ej = dc.ServerData.Participants.EJS.Single() });
            FileTools.SaveInFile();
            dc.results.Clear();
            FileTools.import_DoWork(null, null);
            Assert.Equal((5, 7, false), (dc.results.Single().judoka.id, dc.results.Single().ej?.id, dc.results.Single().transmis));
            Assert.Equal(new[] { "judoka", "epreuvejudoka", "club", "comite", "ligue" }, dc.Exporter().Select(o => o.Name.LocalName));
        }
    }
}
