/*
 * Dialog that creates a new fight from typed fighter names, time limits, a golden score choice and
 * two colours, then closes. On confirm it builds either a rencontre or a single combat, depending
 * on whether the current competition is a team one, and refreshes the matching list. Both paths
 * read the form and create two participants plus two linked judokas with fresh negative ids. They
 * then store the chosen colours on DialogControleur.DC and insert the new entry at the front of
 * its shared collection. Each shared collection is locked with TimedLock while it is scanned for
 * ids or appended to.
 */
using AppCommissaire.Controles;
using static AppCommissaire.Controles.GestionTemps;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Participants;
using System;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using Telerik.Windows.Controls;
using Tools.Enum;
using Tools.Outils;

namespace AppCommissaire.IHM
{
    public partial class AddCombat : RadWindow
    {
        public AddCombat()
        {
            InitializeComponent();

            OutilsTools.ShowInTaskbar(this);

            // TotalSeconds is a double, so a stored value like 12.5 seconds shows as a decimal.
            // int.TryParse later rejects it, and the create methods then use their own fallback.
            TextTemps.Text = TimeCombat.HasValue ? TimeCombat.Value.TotalSeconds.ToString() : "240";
            TextTempsIppon.Text = TimeImmobilisationIppon.HasValue ? TimeImmobilisationIppon.Value.TotalSeconds.ToString() : "20";
            TextTempsWaza.Text = TimeImmobilisationWaza.HasValue ? TimeImmobilisationWaza.Value.TotalSeconds.ToString() : "10";
            TextTempsYuko.Text = TimeImmobilisationYuko.HasValue ? TimeImmobilisationYuko.Value.TotalSeconds.ToString() : "5";

            // Both boxes list every ConstantCouleur value, and the lines below preselect Blanc for
            // the first fighter and Bleu for the second.
            CbxCouleur1.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));
            CbxCouleur2.ItemsSource = Enum.GetValues(typeof(ConstantCouleur));

            CbxCouleur1.SelectedItem = ConstantCouleur.Blanc;
            CbxCouleur2.SelectedItem = ConstantCouleur.Bleu;

            GoldenScore.IsChecked = true;


        }

        /// <summary>
        /// The competition type decides between a rencontre and a combat. The matching list is
        /// refreshed only after the create method has inserted the new entry, so the refresh
        /// includes it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            if (DialogControleur.DC.IsCompetitionEquipe())
            {
                CreateRencontre();
                DialogControleur.DC.UpdateListRencontre();
            }
            else
            {
                CreateCombat();
                DialogControleur.DC.UpdateListCombat();
            }
            // Nothing here validates the form, so empty names still produce an entry whose details
            // read " VS ".
            this.Close();
        }


        /// <summary>
        /// Builds a combat from the form, registers its two participants and judokas, and inserts
        /// it at the front of Deroulement.Combats. It returns the combat, which the click handler
        /// does not use.
        /// </summary>
        private Combat CreateCombat()
        {
            var data = DialogControleur.DC;
            int tempsCombat = 240;
            int tempsHippon = 20;
            int tempsWaza = 15;
            int tempsYuko = 10;

            // TryParse writes 0 to the out variable when parsing fails, so each default is
            // assigned again here. An empty or non-numeric field gives 240, 20, 15 or 10 seconds.
            if (!int.TryParse(TextTemps.Text, out tempsCombat)) tempsCombat = 240;
            if (!int.TryParse(TextTempsIppon.Text, out tempsHippon)) tempsHippon = 20;
            if (!int.TryParse(TextTempsWaza.Text, out tempsWaza)) tempsWaza = 15;
            if (!int.TryParse(TextTempsYuko.Text, out tempsYuko)) tempsYuko = 10;


            var combat = DialogControleur.Manager.ManagerDeroulement.CreateCombat();
            using (TimedLock.Lock(data.ServerData.Deroulement.Combats.SyncRoot))
            {
                // New ids sit below every existing one. An empty list, or one whose smallest id is
                // positive, gives -1; otherwise the result is the smallest id minus one, so ids
                // {4, -2, -5} give -6. The lock keeps the list stable while Min scans it.
                combat.id = data.ServerData.Deroulement.Combats.Count > 0 ? (data.ServerData.Deroulement.Combats.Min(o => o.id) > 0 ? -1 : data.ServerData.Deroulement.Combats.Min(o => o.id) - 1) : -1;
            }
            combat.numero = 0;
            combat.reference = "";
            combat.score1 = 0;
            combat.penalite1 = 0;
            combat.score2 = 0;
            combat.penalite2 = 0;
            combat.phase = 0;
            combat.programmation = DateTime.Now;
            combat.fin = DateTime.Now;
            combat.debut = DateTime.Now;
            combat.temps = 0;
            combat.etat = 0;
            combat.arbitre1 = 0;
            combat.arbitre2 = 0;
            combat.arbitre3 = 0;
            combat.niveau = 0;
            combat.vainqueur = null;
            combat.virtuel = false;
            combat.epreuve = 0;
            // The combat takes the mat stored on DialogControleur.DC, while the counters and
            // referee fields start at zero and the dates at the current time.
            combat.tapis = data.Tapis;
            combat.groupe = 0;
            combat.tempsRecuperation = 0;
            combat.tempsCombat = tempsCombat;
            combat.tempsHippon = tempsHippon;
            combat.tempsWazaAri = tempsWaza;
            combat.tempsYuko = tempsYuko;
            combat.goldenScore = GoldenScore.IsChecked.Value;
            combat.isNewCombat = true;

            Participant p1 = null;
            Participant p2 = null;

            Judoka j1 = null;
            Judoka j2 = null;

            // Each participant is added before the next one is created, so CreateParticipant sees
            // the first id and gives the second a lower one. With no participants yet, p1 gets -1
            // and p2 gets -2.
            using (TimedLock.Lock(data.ServerData.Deroulement.Participants.SyncRoot))
            {
                p1 = CreateParticipant();
                DialogControleur.DC.ServerData.Deroulement.Participants.Add(p1);

                p2 = CreateParticipant();
                DialogControleur.DC.ServerData.Deroulement.Participants.Add(p2);
            }

            // Each judoka reuses its participant's judoka value as its id, so participant1 and
            // participant2 below hold judoka ids.
            using (TimedLock.Lock(data.ServerData.Participants.Judokas.SyncRoot))
            {
                j1 = CreateJudoka1(p1);
                DialogControleur.DC.ServerData.Participants.Judokas.Add(j1);

                j2 = CreateJudoka2(p2);
                DialogControleur.DC.ServerData.Participants.Judokas.Add(j2);
            }

            combat.participant1 = p1.judoka;
            combat.participant2 = p2.judoka;

            // The details use the surnames as typed, not the uppercased form stored on the
            // judokas.
            combat.details = TextNomJ1.Text + " VS " + TextNomJ2.Text;


            // The chosen colours are stored on DialogControleur.DC before the SetCouleurs and
            // InitKinzas calls that follow.
            DialogControleur.DC.couleur1 = (ConstantCouleur)CbxCouleur1.SelectedItem;
            DialogControleur.DC.couleur2 = (ConstantCouleur)CbxCouleur2.SelectedItem;
            DialogControleur.CS.SetCouleurs();
            DialogControleur.CS.InitKinzas();
            DialogControleur.CS.InitKinzas();
            DialogControleur.SPECT.SetCouleurs();

            // Index 0 puts the new combat first in the collection, ahead of the list refresh done
            // by the click handler.
            DialogControleur.DC.ServerData.Deroulement.Combats.Insert(0, combat);

            return combat;
        }

        /// <summary>
        /// Follows the same flow as CreateCombat for team competitions but writes to
        /// Deroulement.Rencontres. The judoka ids go to judoka1 and judoka2, and combat-only fields
        /// such as numero, phase and tapis are not set.
        /// </summary>
        private void CreateRencontre()
        {
            var data = DialogControleur.DC;
            int tempsCombat = 240;
            int tempsHippon = 20;
            int tempsWaza = 15;
            int tempsYuko = 10;

            if (!int.TryParse(TextTemps.Text, out tempsCombat)) tempsCombat = 240;
            if (!int.TryParse(TextTempsIppon.Text, out tempsHippon)) tempsHippon = 20;
            if (!int.TryParse(TextTempsWaza.Text, out tempsWaza)) tempsWaza = 15;
            if (!int.TryParse(TextTempsYuko.Text, out tempsYuko)) tempsYuko = 10;

            var rencontre = DialogControleur.Manager.ManagerDeroulement.CreateRencontre();
            using (TimedLock.Lock(data.ServerData.Deroulement.Rencontres.SyncRoot))
            {
                // Uses the same negative id scheme as combats, computed over Rencontres.
                rencontre.id = data.ServerData.Deroulement.Rencontres.Count > 0 ? (data.ServerData.Deroulement.Rencontres.Min(o => o.id) > 0 ? -1 : data.ServerData.Deroulement.Rencontres.Min(o => o.id) - 1) : -1;
            }
            rencontre.score1 = 0;
            rencontre.penalite1 = 0;
            rencontre.score2 = 0;
            rencontre.penalite2 = 0;
            rencontre.programmation = DateTime.Now;
            rencontre.fin = DateTime.Now;
            rencontre.debut = DateTime.Now;
            rencontre.temps = 0;
            rencontre.etat = 0;
            rencontre.arbitre1 = 0;
            rencontre.arbitre2 = 0;
            rencontre.arbitre3 = 0;
            rencontre.vainqueur = null;
            rencontre.tempsRecuperation = 0;
            rencontre.tempsCombat = tempsCombat;
            rencontre.tempsHippon = tempsHippon;
            rencontre.tempsWazaAri = tempsWaza;
            rencontre.tempsYuko = tempsYuko;
            rencontre.goldenScore = GoldenScore.IsChecked.Value;
            rencontre.isNewRencontre = true;

            Participant p1 = null;
            Participant p2 = null;

            Judoka j1 = null;
            Judoka j2 = null;

            using (TimedLock.Lock(data.ServerData.Deroulement.Participants.SyncRoot))
            {
                p1 = CreateParticipant();
                DialogControleur.DC.ServerData.Deroulement.Participants.Add(p1);

                p2 = CreateParticipant();
                DialogControleur.DC.ServerData.Deroulement.Participants.Add(p2);
            }

            using (TimedLock.Lock(data.ServerData.Participants.Judokas.SyncRoot))
            {
                j1 = CreateJudoka1(p1);
                DialogControleur.DC.ServerData.Participants.Judokas.Add(j1);

                j2 = CreateJudoka2(p2);
                DialogControleur.DC.ServerData.Participants.Judokas.Add(j2);
            }

            rencontre.judoka1 = p1.judoka;
            rencontre.judoka2 = p2.judoka;

            rencontre.details = TextNomJ1.Text + " VS " + TextNomJ2.Text;


            DialogControleur.DC.couleur1 = (ConstantCouleur)CbxCouleur1.SelectedItem;
            DialogControleur.DC.couleur2 = (ConstantCouleur)CbxCouleur2.SelectedItem;
            DialogControleur.CS.SetCouleurs();
            DialogControleur.CS.InitKinzas();
            DialogControleur.SPECT.SetCouleurs();

            DialogControleur.DC.ServerData.Deroulement.Rencontres.Insert(0, rencontre);
        }

        /// <summary>
        /// Creates a participant but does not add it. Its judoka value follows the negative id
        /// scheme over Deroulement.Participants, so callers hold that collection's lock and add
        /// each participant before creating the next.
        /// </summary>
        private Participant CreateParticipant()
        {
            var data = DialogControleur.DC;

            var p = DialogControleur.Manager.ManagerDeroulement.CreateParticipant();
            p.judoka = data.ServerData.Deroulement.Participants.Count > 0 ? (data.ServerData.Deroulement.Participants.Min(o => o.judoka) > 0 ? -1 : data.ServerData.Deroulement.Participants.Min(o => o.judoka) - 1) : -1;
            p.phase = 0;
            p.ranking = 0;
            p.classementAvant = 0;
            p.classementFinal = 0;
            p.qualifie = true;
            p.position = 0;
            p.ordreTirage = 0;
            p.poule = 0;
            p.positionOriginal = 0;
            p.nbVictoires = 0;
            p.cumulPoints = 0;
            p.dernierCombat = DateTime.Now;

            return p;
        }

        //JUDOKA 1
        private Judoka CreateJudoka1(Participant p)
        {
            // Fills the first fighter from the form. The id equals the participant's judoka value,
            // the surname is uppercased and the first name passes through
            // OutilsTools.FormatPrenom. The other fields get fixed placeholders, including sexe
            // true, country code 250 and a birth date of now.
            var j = DialogControleur.Manager.ManagerParticipants.CreateJudoka();
            j.id = p.judoka;
            j.remoteID = "";
            j.licence = "";
            j.nom = TextNomJ1.Text.ToUpper();
            j.prenom = OutilsTools.FormatPrenom(TextPrenomJ1.Text);
            j.sexe = true;
            j.naissance = DateTime.Now;
            j.pays = 250;
            j.club = "";
            j.ceinture = 0;
            j.categorie = 0;
            j.poids = 0;
            j.poidsMesure = 0;
            j.poidsKg = 0;
            j.present = true;
            return j;
        }

        private Judoka CreateJudoka2(Participant p)
        {
            // Works the same way as CreateJudoka1 but reads the second fighter's name fields.
            var j = DialogControleur.Manager.ManagerParticipants.CreateJudoka();
            j.id = p.judoka;
            j.remoteID = "";
            j.licence = "";
            j.nom = TextNomJ2.Text.ToUpper();
            j.prenom = OutilsTools.FormatPrenom(TextPrenomJ2.Text);
            j.sexe = true;
            j.naissance = DateTime.Now;
            j.pays = 250;
            j.club = "";
            j.ceinture = 0;
            j.categorie = 0;
            j.poids = 0;
            j.poidsMesure = 0;
            j.poidsKg = 0;
            j.present = true;
            return j;
        }
    }
}
