/*
 * Code-behind for the individual-bout scoring window: it lists bouts, drives the bout and
 * hold-down timers, shows scores and fighter states, and saves results, forwarding every user
 * action to the shared DialogControleur.DC (GestionCombat, GestionTemps, GestionScore). The flow
 * runs one way and comes back: buttons and keyboard commands call GestionTemps or GestionScore,
 * and those call back into the public SetScore, SetEtat, SetTimer, StartTimer and StopTimer
 * methods here to refresh the controls. Selecting a list item sets GestionCombat.CurrentCombat,
 * and most handlers do nothing while it is null. Saving a bout hands the result to
 * GestionCombat.SaveCombat and then moves the selection to the first playable bout. Import and
 * export of XML backups run on a BackgroundWorker and marshal their file dialogs through the
 * Dispatcher.
 */
using AppCommissaire.Controles;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Telerik.Windows.Controls;
using Microsoft.Win32;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using Tools.Outils;
using Tools.Windows;
using JudoClient;
using Tools.CustomException;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Collections.ObjectModel;
using System.Linq;
using AppCommissaire.noyau;
using AppCommissaire.noyau.Enum;
using Tools.Export;
using AppCommissaire.Tools;
using Tools.Enum;
using KernelImpl.Noyau;
using AppCommissaire.IHM.Server;

namespace AppCommissaire.IHM.Commissaire
{
	/// <summary>
	/// Logique d'interaction pour IndividuelleWindow.xaml
	/// </summary>
	/// 
	public partial class IndividuelleWindow : Window, ICommissaireWindow
	{
		/// <summary>
		/// Backing store for the Combats property and the ItemsSource of ListBoxCombats; the list
		/// view shows whatever is put into this collection.
		/// </summary>
		private ObservableCollection<Combat> _combats = new ObservableCollection<Combat>();

        /// <summary>
        /// True between the first Sonomama press (clocks frozen) and the Yoshi press that restarts
        /// them; copied into GestionTemps.IsSonomama each time it changes.
        /// </summary>
        bool _sonomama = false;


		// osaekomi
		Storyboard _storyboard1 = null, _storyboard2 = null;
		

		/// <summary>
		/// Builds the window from XAML first, because SetCouleurs reads colour resources that
		/// InitializeComponent loads and the named controls used below exist only after it.
		/// </summary>
		public IndividuelleWindow()
		{
			InitializeComponent();
			
			SetCouleurs();
			Outils.InitDialogControleur(this);

			// Both connection indicators bind to the same controller instance, so their visibility
			// follows its connection state.
			NetworkConnecte.DataContext = DialogControleur.DC;
			NetworkNonConnecte.DataContext = DialogControleur.DC;

			this.ListBoxCombats.ItemsSource = Combats;


			// The reload button appears only when FileTools reports leftover data from an earlier
			// session.
			if (FileTools.ExistOldData())
				ButLoadOld.Visibility = Visibility.Visible;
			else
				ButLoadOld.Visibility = Visibility.Collapsed;

            // The random-result button is shown only in debug builds, as reported by
            // OutilsTools.IsDebug.
            ButResultAleatoire.Visibility = OutilsTools.IsDebug ? Visibility.Visible : Visibility.Collapsed;

			InitKinzas();
		}

		/// <summary>
		/// Items.Refresh rebuilds the item views from the current objects, for changes made to
		/// Combat fields that the list would not otherwise notice.
		/// </summary>
		public void UpdateAffichageCombats()
		{
			this.ListBoxCombats.Items.Refresh();
		}

		public void UpdateAffichageJudokas()
		{
			// With no current bout the lookup uses phase id 0; if no phase has that id, phase is
			// null and the fighters are shown without club, league or country.
			Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
			Phase phase = DialogControleur.DC.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == (combat?.phase ?? 0));
			SetAffichageDetailJudokas(phase);
		}

		/// <summary>
		/// Stops the network client when one exists before shutting the whole application down, so
		/// closing this window ends the program.
		/// </summary>
		private void MainWin_Closed_1(object sender, EventArgs e)
		{
			if( DialogControleur.DC.Connection.Client != null )
				DialogControleur.DC.Connection.Client.Client.Stop();
			Application.Current.Shutdown();
		}

		/// <summary>
		/// The close is cancelled only when the dialog returns an explicit false (Non); a null
		/// result, such as the dialog being dismissed another way, lets the window close.
		/// </summary>
		private void MainWindow1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			DialogParameters parametres = new DialogParameters();
			parametres.OkButtonContent = "Oui";
			parametres.CancelButtonContent = "Non";
			parametres.Content = "Voulez-vous vraiment fermer l'application ?";
			parametres.Header = "Fermeture de l'application";

			ConfirmWindow fenetre = new ConfirmWindow(parametres);
			fenetre.ShowDialog();

			if (fenetre.DialogResult.HasValue && !fenetre.DialogResult.Value)
				e.Cancel = true;
		}

		/// <summary>
		/// Requests the bout list from the server; with no client the click does nothing.
		/// </summary>
		private void ButSynchro_Click(object sender, RoutedEventArgs e)
		{
			if (DialogControleur.DC.Connection.Client != null)
				JudoClient.Communication.Deroulement.DemandeCombats(DialogControleur.DC.Connection.Client);
		}

		/* Méthode pour la gestion Judo TV */
		private void ButJudoTv_Click(object sender, RoutedEventArgs e)
		{
			(new JudoTvParamsWindow()).ShowDialog();
		}

        /// <summary>
        /// Acts as a toggle on the bout clock: starts it when StartTimer0 is false, otherwise stops
        /// it (Mate) and resets the hold-down time. Nothing happens while no list item is selected.
        /// </summary>
        void ButHajime_Click_1(object sender, RoutedEventArgs e)
		{
			if (this.ListBoxCombats.SelectedItem == null)
				return;

			// Before starting, a bout in golden score re-initialises the spectator display and the
			// main window so both show the golden-score state. A bout created by hand
			// (isNewCombat) carries its own goldenScore flag; any other bout relies on
			// GestionTemps.IsInGoldenScore, and the same applies when no bout is current.
			if (!DialogControleur.DC.GestionCombat.GestionTemps.StartTimer0)
			{
				// Si le combat est un nouveau combat
				if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
				{
					if (DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
					{
						if (DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore)
						{
							DialogControleur.SPECT.InitSpectateurWindow();
							DialogControleur.CS.InitMainWindow();
						}
					}
					else
					{
						if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
						{
							DialogControleur.SPECT.InitSpectateurWindow();
							DialogControleur.CS.InitMainWindow();
						}
					}
				}
				else
				{
					if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
					{
						DialogControleur.SPECT.InitSpectateurWindow();
						DialogControleur.CS.InitMainWindow();
					}
				}

				DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.COMBAT, waza: 0, isSonomama: false);
			}
			else
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.COMBAT, IsSonomama: false, resetTimeOsaekomi: true);

			// Each press, start or stop, also ends the winner animation on the spectator window
			// and puts keyboard focus back on the window.
			DialogControleur.SPECT.StopAnimationVainqueurIndividuel();
			this.Focus();


		}

		/// <summary>
		/// First press freezes the bout clock and both hold-down clocks with IsSonomama true and
		/// relabels the button Yoshi. Second press restarts the bout clock and each hold-down whose
		/// StartOseakmi flag is still set; _sonomama stays true during those restarts and is
		/// cleared only afterwards, so GestionTemps sees them as a resume from sonomama.
		/// </summary>
		void ButSonomama_Click_1(object sender, RoutedEventArgs e)
		{
			if (!_sonomama)
			{
				_sonomama = true;
				DialogControleur.DC.GestionCombat.GestionTemps.IsSonomama = _sonomama;
				LabelSonomama.Content = "Yoshi";
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.COMBAT, IsSonomama: _sonomama, resetTimeOsaekomi: true);
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.OSAEKOMI_JUDOKA_1, IsSonomama: _sonomama, resetTimeOsaekomi: true);
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.OSAEKOMI_JUDOKA_2, IsSonomama: _sonomama, resetTimeOsaekomi: true);
			}
			else
			{
				LabelSonomama.Content = "Sonomama";
				DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.COMBAT, waza: 0, isSonomama: _sonomama);

				if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1)
					DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.OSAEKOMI_JUDOKA_1, waza: 0, isSonomama: _sonomama);

				if (DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2)
					DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.OSAEKOMI_JUDOKA_2, waza: 0, isSonomama: _sonomama);

				_sonomama = false;
				DialogControleur.DC.GestionCombat.GestionTemps.IsSonomama = _sonomama;
			}
		}

		public void InitKinzas()
		{
			
		}

		/// <summary>
		/// Points the J1/J2 resource keys at the colour pair chosen for each fighter: with couleur1
		/// giving the text X, J1Background becomes the resource "ColorXBackground". Each key is
		/// removed first because ResourceDictionary.Add throws when the key already exists, which
		/// matters when this runs again after a colour change.
		/// </summary>
		public void SetCouleurs()
		{
			DialogControleur dc = DialogControleur.DC;
			this.Resources.Remove("J1Background");
			this.Resources.Remove("J1Foreground");
			this.Resources.Remove("J2Background");
			this.Resources.Remove("J2Foreground");
			this.Resources.Add("J1Background", this.Resources["Color" + dc.couleur1.ToString() + "Background"]);
			this.Resources.Add("J1Foreground", this.Resources["Color" + dc.couleur1.ToString() + "Foreground"]);
			this.Resources.Add("J2Background", this.Resources["Color" + dc.couleur2.ToString() + "Background"]);
			this.Resources.Add("J2Foreground", this.Resources["Color" + dc.couleur2.ToString() + "Foreground"]);
		}

		/** Partie affichage **/
		void SetAffichageDetailJudokas(Phase phase)
		{
			// Clears names and flags first so a fighter missing from the new bout does not keep
			// the previous bout's text or flag.
			this.Nom1.Text = "";
			this.Nom2.Text = "";
			this.Flags1.Source = null;
			this.Flags2.Source = null;

			InitKinzas();

			// Judoka 1
			KernelImpl.Noyau.Participants.Judoka judoka1 = DialogControleur.DC.GestionCombat.Judoka1;
			if (judoka1 != null)
			{
				// The name is the family name plus the upper-cased first letter of the given name:
				// nom "NOM" and prenom "prenom" give "NOM P. ".
				this.Nom1.Text = judoka1.nom;
				if (!string.IsNullOrEmpty(judoka1.prenom))
					this.Nom1.Text += " " + OutilsTools.SubString(judoka1.prenom, 0, 1).ToUpper() + ". ";

				List<string> noms1 = new List<string>();
				// The phase's ecartement picks the affiliation shown after the name: club and
				// committee id, club and league short name, the three-letter country code, or only
				// the club for any other value. Missing entities are skipped, so the list may be
				// empty.
				if (phase != null)
				{
					switch (phase.ecartement)
					{
						case (int)EchelonEnum.COMITE:
							if (DialogControleur.DC.GestionCombat.Club1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Club1.nomCourt);
							if (DialogControleur.DC.GestionCombat.Comite1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Comite1.id);
							break;
						case (int)EchelonEnum.REGIONAL:
							if (DialogControleur.DC.GestionCombat.Club1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Club1.nomCourt);
							if (DialogControleur.DC.GestionCombat.Ligue1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Ligue1.nomCourt);
							break;
						case (int)EchelonEnum.LIGUE:
							if (DialogControleur.DC.GestionCombat.Club1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Club1.nomCourt);
							if (DialogControleur.DC.GestionCombat.Ligue1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Ligue1.nomCourt);
							break;
						case (int)EchelonEnum.PAYS:
							if (DialogControleur.DC.GestionCombat.Pays1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Pays1.abr3);
							break;
						default:
							if (DialogControleur.DC.GestionCombat.Club1 != null)
								noms1.Add(DialogControleur.DC.GestionCombat.Club1.nomCourt);
							break;
					}
				}

				// Affiliations are joined with " - " in brackets; with no phase or no known entity
				// the suffix is just " ()". Continuing the example, club "C" and league "L" give
				// "NOM P.  (C - L)".
				this.Nom1.Text += " (" + string.Join(" - ", noms1) + ")";

				if (phase != null)
					this.Flags1.Source = (phase.ecartement == 5) ? DialogControleur.DC.GestionCombat.Pays1?.GetFlag() : null;
				this.BorderFlags1.Visibility = (this.Flags1.Source == null) ? Visibility.Collapsed : Visibility.Visible;
			}

			// Judoka 2
			KernelImpl.Noyau.Participants.Judoka judoka2 = DialogControleur.DC.GestionCombat.Judoka2;
			// Same layout as fighter 1, built from the second fighter's club, committee, league
			// and country.
			if (judoka2 != null)
			{
				this.Nom2.Text = judoka2.nom;
				if (!string.IsNullOrEmpty(judoka2.prenom))
					this.Nom2.Text += " " + OutilsTools.SubString(judoka2.prenom, 0, 1).ToUpper() + ". ";

				List<string> noms2 = new List<string>();
				if (phase != null)
				{
					switch (phase.ecartement)
					{
						case (int)EchelonEnum.COMITE:
							if (DialogControleur.DC.GestionCombat.Club2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Club2.nomCourt);
							if (DialogControleur.DC.GestionCombat.Comite2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Comite2.id);
							break;
						case (int)EchelonEnum.REGIONAL:
							if (DialogControleur.DC.GestionCombat.Club2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Club2.nomCourt);
							if (DialogControleur.DC.GestionCombat.Ligue2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Ligue2.nomCourt);
							break;
						case (int)EchelonEnum.LIGUE:
							if (DialogControleur.DC.GestionCombat.Club2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Club2.nomCourt);
							if (DialogControleur.DC.GestionCombat.Ligue2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Ligue2.nomCourt);
							break;
						case (int)EchelonEnum.PAYS:
							if (DialogControleur.DC.GestionCombat.Pays2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Pays2.abr3);
							break;
						default:
							if (DialogControleur.DC.GestionCombat.Club2 != null)
								noms2.Add(DialogControleur.DC.GestionCombat.Club2.nomCourt);
							break;
					}
				}

				this.Nom2.Text += " (" + string.Join(" - ", noms2) + ")";

				if (phase != null)
					this.Flags2.Source = (phase.ecartement == 5) ? DialogControleur.DC.GestionCombat.Pays2?.GetFlag() : null;
				this.BorderFlags2.Visibility = (this.Flags2.Source == null) ? Visibility.Collapsed : Visibility.Visible;
			}
		}

		/// <summary>
		/// Resets the window for the current bout: the sonomama button is off until the clock runs,
		/// both shido add buttons are re-enabled, and both hold-down bars and their times are
		/// hidden. It then fills the names, the category line and the round label.
		/// </summary>
		public void InitMainWindow()
		{			
			DialogControleur dc = DialogControleur.DC;

			this.ButSonomama.IsEnabled = false;
			this.ShidoAdd1.IsEnabled = true;
			this.ShidoAdd2.IsEnabled = true;

			R1.Visibility = Visibility.Collapsed;
			TextBlockTime1.Visibility = Visibility.Collapsed;
			R2.Visibility = Visibility.Collapsed;
			TextBlockTime2.Visibility = Visibility.Collapsed;

			Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
			Phase phase = dc.ServerData.Deroulement.Phases.FirstOrDefault(o => o.id == (combat?.phase ?? 0));
			SetAffichageDetailJudokas(phase);						
			// The category line is the sex code from EpreuveSexeEnum.ToCode followed by the event
			// name, or empty when the bout's event is not found.
			Epreuve epreuve = dc.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == combat?.epreuve);				
			if( epreuve != null )
			{
				EpreuveSexeEnum sexeEnum = (EpreuveSexeEnum)(epreuve.sexe);
				TextBlockCategorie.Text = sexeEnum.ToCode() + " " + epreuve.nom;
			}					
			else
			{
				TextBlockCategorie.Text = "";
			}

			Feuille feuille = null;
			// The sheet lookup runs under a timed lock on the collection's SyncRoot, so it does
			// not read Feuilles while other code holding the same lock is changing it.
			using (TimedLock lk = TimedLock.Lock((dc.ServerData.Deroulement.Feuilles as System.Collections.ICollection).SyncRoot))
			{
				feuille = dc.ServerData.Deroulement.Feuilles.FirstOrDefault(o => o.combat == combat?.id);
			}

			if (feuille != null)
			{
				// For a bout on a bracket sheet, the round comes from 2^(niveau-1): niveau 1 gives
				// 1 (final), 2 gives 2 (semi-final), 3 gives 4 (quarter-final), 4 gives 8 ("8
				// ème"). For niveau 0 or below, Math.Pow returns a fraction that casts to 0, so
				// the label falls back to the reference: a first character 3, 5 or 7 gives
				// "Barrage" plus that character, "2.1.1" or "2.1.2" gives the bronze bout,
				// anything else repechage.
				int WTParallel = (int)Math.Pow((float)2, (float)(combat.niveau - 1));

				if (WTParallel == 1)
					TextBlockPhase.Text = "FINALE";
				else if (WTParallel == 2)
					TextBlockPhase.Text = "DEMI-FINALE";				
				else if (WTParallel == 4)
					TextBlockPhase.Text = "QUART DE FINALE";			
				else if( WTParallel > 0)
					TextBlockPhase.Text = WTParallel.ToString()+" ème";
				else if (combat.reference.StartsWith("3") || combat.reference.StartsWith("5") || combat.reference.StartsWith("7"))
					TextBlockPhase.Text = "Barrage " + OutilsTools.SubString(combat.reference, 0, 1);
				else if (combat.reference == "2.1.1" || combat.reference == "2.1.2")
					TextBlockPhase.Text = "Place de 3";
				else
					TextBlockPhase.Text = "Repêchage";
			}					
			else if (combat != null)
			{
				// Without a sheet, a hand-made bout is labelled as blank and any other bout as a
				// pool bout with its reference.
				if (combat.isNewCombat)
				{
					TextBlockPhase.Text = "Combat vierge";
				}
				else
				{
					TextBlockPhase.Text = "Poule " + combat.reference;
				}										
			}
			else
			{
				TextBlockPhase.Text = "";
			}

			// Appends " (GS)" using the same golden-score rule as the Hajime button: a hand-made
			// bout's own flag, otherwise GestionTemps.IsInGoldenScore.
			if (DialogControleur.DC.GestionCombat.CurrentCombat != null)
			{
				if (DialogControleur.DC.GestionCombat.CurrentCombat.isNewCombat)
				{
					if (DialogControleur.DC.GestionCombat.CurrentCombat.goldenScore)
					{
						TextBlockPhase.Text += " (GS)";
					}
				}
				else
				{
					if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
						TextBlockPhase.Text += " (GS)";
				}
			}
			else
			{
				if (DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore)
					TextBlockPhase.Text += " (GS)";
			}
		}

		/// <summary>
		/// An empty AddedItems means the selection was cleared, which also clears the current bout.
		/// </summary>
		void Combats_SelectionChanged_1(object sender, SelectionChangedEventArgs e)
		{
			if (e.AddedItems.Count == 0)
			{
				DialogControleur.DC.GestionCombat.CurrentCombat = null;
				return;
			}

			Combat currentCombat = e.AddedItems[0] as Combat;

			// Judo TV is sent the selection only when the bout id actually changes, so
			// re-selecting the same bout does not send it twice.
			if ( DialogControleur.DC.GestionCombat.CurrentCombat == null
				|| DialogControleur.DC.GestionCombat.CurrentCombat.id != currentCombat.id )
			{
				DialogControleur.DC.GestionCombat.CurrentCombat = currentCombat;
				DialogControleur.DC.GestionJudoTV.EnvoieCombatSelectionne();
			}
		}


		/// <summary>
		/// Copies the four score counters of both fighters into the text blocks; the boolean
		/// argument passed to GetIppon and GetWaza is false in both calls.
		/// </summary>
		public void SetScore()
		{
			DialogControleur dc = DialogControleur.DC;
			
			IpponText1.Text = dc.GestionCombat.GestionScore.Score.GetIppon(NumJudoka.Judoka_1, false).ToString();
			IpponText2.Text = dc.GestionCombat.GestionScore.Score.GetIppon(NumJudoka.Judoka_2, false).ToString();
			WazaAriText1.Text = dc.GestionCombat.GestionScore.Score.GetWaza(NumJudoka.Judoka_1, false).ToString();
			WazaAriText2.Text = dc.GestionCombat.GestionScore.Score.GetWaza(NumJudoka.Judoka_2, false).ToString();
			YukoText1.Text = dc.GestionCombat.GestionScore.Score.GetYuko(NumJudoka.Judoka_1).ToString();
			YukoText2.Text = dc.GestionCombat.GestionScore.Score.GetYuko(NumJudoka.Judoka_2).ToString();
			ShidoText1.Text = dc.GestionCombat.GestionScore.Score.GetShido(NumJudoka.Judoka_1).ToString();
			ShidoText2.Text = dc.GestionCombat.GestionScore.Score.GetShido(NumJudoka.Judoka_2).ToString();

			// A non-zero *_tmp value is a pending hold-down score: its storyboard is started and
			// that fighter's Valid and Remove buttons are enabled. When it is zero the storyboard
			// stops and opacity goes back to 1. Buttons are only enabled here, never disabled.
			Storyboard myStoryboard = this.Resources["StoryboardIppon1"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Ippon1_tmp != 0)
			{
				ButValidOsaekomi1.IsEnabled = true;
				ButRemoveOsaekomi1.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				IpponText1.Opacity = 1.0;
				myStoryboard.Stop();
			}

			myStoryboard = this.Resources["StoryboardIppon2"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Ippon2_tmp != 0)
			{
				ButValidOsaekomi2.IsEnabled = true;
				ButRemoveOsaekomi2.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				IpponText2.Opacity = 1.0;
				myStoryboard.Stop();
			}

			myStoryboard = this.Resources["StoryboardWaza1"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Waza1_tmp != 0)
			{
				ButValidOsaekomi1.IsEnabled = true;
				ButRemoveOsaekomi1.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				WazaAriText1.Opacity = 1.0;
				myStoryboard.Stop();
			}

			myStoryboard = this.Resources["StoryboardWaza2"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Waza2_tmp != 0)
			{
				ButValidOsaekomi2.IsEnabled = true;
				ButRemoveOsaekomi2.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				WazaAriText2.Opacity = 1.0;
				myStoryboard.Stop();
			}

			myStoryboard = this.Resources["StoryboardYuko1"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Yuko1_tmp != 0)
			{
				ButValidOsaekomi1.IsEnabled = true;
				ButRemoveOsaekomi1.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				YukoText1.Opacity = 1.0;
				myStoryboard.Stop();
			}

			myStoryboard = this.Resources["StoryboardYuko2"] as Storyboard;
			if (dc.GestionCombat.GestionScore.Score.Yuko2_tmp != 0)
			{
				ButValidOsaekomi2.IsEnabled = true;
				ButRemoveOsaekomi2.IsEnabled = true;
				myStoryboard.Begin();
			}
			else
			{
				YukoText2.Opacity = 1.0;
				myStoryboard.Stop();
			}
		}

		/// <summary>
		/// Decodes the action from the sender's Name, lower-cased: the digit picks the fighter, a
		/// keyword picks the element (ippon, wazaari, yuko, shido, kinza), and add or remove picks
		/// the direction. A name with no matching part keeps the defaults: fighter 0, Ippon, Add.
		/// Keyboard commands pass the matching button as sender so the same decoding applies.
		/// </summary>
		void AddPoints(object sender, RoutedEventArgs e)
		{
			if (DialogControleur.DC.GestionCombat.CurrentCombat == null)
				return;

			int judoka = 0;
			ScoreElementModifiedEnum type = ScoreElementModifiedEnum.Ippon;
			ScoreModifiedTypeEnum action = ScoreModifiedTypeEnum.Add;

			RadButton button = (RadButton)sender;

			// The fighter test checks "1" before "2", so a name containing both digits counts as
			// fighter 1.
			if (button.Name.ToLower().Contains("1"))
			{
				judoka = 1;
				// The shido text still shows the count before this click, so "2" means this add
				// gives the third shido and the add button is then disabled. Any other shido
				// click, including a remove, re-enables it.
				if (button.Name.ToLower().Contains("shidoadd") && this.ShidoText1.Text == "2")
				{
					this.ShidoAdd1.IsEnabled = false;
				}
				else if (button.Name.ToLower().Contains("shido"))
				{
					this.ShidoAdd1.IsEnabled = true;
				}
			}
			else if (button.Name.ToLower().Contains("2"))
			{
				judoka = 2;
				if (button.Name.ToLower().Contains("shidoadd") && this.ShidoText2.Text == "2")
				{
					this.ShidoAdd2.IsEnabled = false;
				}
				else if (button.Name.ToLower().Contains("shido"))
				{
					this.ShidoAdd2.IsEnabled = true;
				}
			}

			if (button.Name.ToLower().Contains("ippon"))
			{
				type = ScoreElementModifiedEnum.Ippon;
			}
			else if (button.Name.ToLower().Contains("wazaari"))
			{
				type = ScoreElementModifiedEnum.WazaAri;
			}
			else if (button.Name.ToLower().Contains("yuko"))
			{
				type = ScoreElementModifiedEnum.Yuko;
			}
			else if (button.Name.ToLower().Contains("shido"))
			{
				type = ScoreElementModifiedEnum.Shido;
            }
            else if (button.Name.ToLower().Contains("kinza"))
            {
                type = ScoreElementModifiedEnum.Kinza;
            }

            if (button.Name.ToLower().Contains("add"))
			{
				action = ScoreModifiedTypeEnum.Add;
			}
			else if (button.Name.ToLower().Contains("remove"))
			{
				action = ScoreModifiedTypeEnum.Substract;
			}
			// The score change is applied through GestionScore, which is expected to call back
			// SetScore or SetEtat to refresh the display.
			DialogControleur.DC.GestionCombat.GestionScore.SetScore(judoka, type, action, false);
		}

		/// <summary>
		/// Each checkbox's Name sets one fighter's state: checked gives that state, unchecked
		/// returns the fighter to PARTICIPANT. The other fighter keeps its stored state, and both
		/// states are sent every time.
		/// </summary>
		void Etat_Click(object sender, RoutedEventArgs e)
		{
			if (DialogControleur.DC.GestionCombat.CurrentCombat == null)
				return;

			EtatCombattantEnum etat1 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant1;
			EtatCombattantEnum etat2 = DialogControleur.DC.GestionCombat.GestionScore.Score.EtatCombattant2;


			CheckBox checkbox = (CheckBox)sender;

			switch (checkbox.Name)
			{
				case "Vainqueur1":
					if (this.Vainqueur1.IsChecked == true)
						etat1 = EtatCombattantEnum.VAINQUEUR;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "Vainqueur2":
					if (this.Vainqueur2.IsChecked == true)
						etat2 = EtatCombattantEnum.VAINQUEUR;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "A1":
					if (this.A1.IsChecked == true)
						etat1 = EtatCombattantEnum.ABANDON;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "A2":
					if (this.A2.IsChecked == true)
						etat2 = EtatCombattantEnum.ABANDON;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "M1":
					if (this.M1.IsChecked == true)
						etat1 = EtatCombattantEnum.MEDICAL;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "M2":
					if (this.M2.IsChecked == true)
						etat2 = EtatCombattantEnum.MEDICAL;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "F1":
					if (this.F1.IsChecked == true)
						etat1 = EtatCombattantEnum.FORFAIT;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "F2":
					if (this.F2.IsChecked == true)
						etat2 = EtatCombattantEnum.FORFAIT;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "H1":
					if (this.H1.IsChecked == true)
						etat1 = EtatCombattantEnum.HANSOKU;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "H2":
					if (this.H2.IsChecked == true)
						etat2 = EtatCombattantEnum.HANSOKU;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "X1":
					if (this.X1.IsChecked == true)
						etat1 = EtatCombattantEnum.EXPULSION;
					else
						etat1 = EtatCombattantEnum.PARTICIPANT;
					break;
				case "X2":
					if (this.X2.IsChecked == true)
						etat2 = EtatCombattantEnum.EXPULSION;
					else
						etat2 = EtatCombattantEnum.PARTICIPANT;
					break;
			}


			DialogControleur.DC.GestionCombat.GestionScore.SetEtat(etat1, NumJudoka.Judoka_1);
			DialogControleur.DC.GestionCombat.GestionScore.SetEtat(etat2, NumJudoka.Judoka_2);
		}

		/// <summary>
		/// Rebuilds every state checkbox from the stored states, so only the box matching each
		/// fighter's state stays checked, then refreshes the shido counts.
		/// </summary>
		public void SetEtat()
		{
			DialogControleur dc = DialogControleur.DC;
			
			EtatCombattantEnum etat1 = dc.GestionCombat.GestionScore.Score.EtatCombattant1;
			EtatCombattantEnum etat2 = dc.GestionCombat.GestionScore.Score.EtatCombattant2;
			Vainqueur1.IsChecked = (etat1 == EtatCombattantEnum.VAINQUEUR) ? true : false;
			Vainqueur2.IsChecked = (etat2 == EtatCombattantEnum.VAINQUEUR) ? true : false;
			A1.IsChecked = (etat1 == EtatCombattantEnum.ABANDON) ? true : false;
			A2.IsChecked = (etat2 == EtatCombattantEnum.ABANDON) ? true : false;
			M1.IsChecked = (etat1 == EtatCombattantEnum.MEDICAL) ? true : false;
			M2.IsChecked = (etat2 == EtatCombattantEnum.MEDICAL) ? true : false;
			F1.IsChecked = (etat1 == EtatCombattantEnum.FORFAIT) ? true : false;
			F2.IsChecked = (etat2 == EtatCombattantEnum.FORFAIT) ? true : false;
			H1.IsChecked = (etat1 == EtatCombattantEnum.HANSOKU) ? true : false;
			H2.IsChecked = (etat2 == EtatCombattantEnum.HANSOKU) ? true : false;
			X1.IsChecked = (etat1 == EtatCombattantEnum.EXPULSION) ? true : false;
			X2.IsChecked = (etat2 == EtatCombattantEnum.EXPULSION) ? true : false;

			ShidoText1.Text = dc.GestionCombat.GestionScore.Score.Shido1.ToString();
			ShidoText2.Text = dc.GestionCombat.GestionScore.Score.Shido2.ToString();

			// A special state replaces the fighter's shido text with a letter and shows "1" in the
			// opponent's ippon box.
			if (A1.IsChecked == true)
			{
				this.ShidoText1.Text = "A";
				this.IpponText2.Text = "1";
			}
			if (A2.IsChecked == true)
			{
				this.ShidoText2.Text = "A";
				this.IpponText1.Text = "1";
			}
			if (M1.IsChecked == true)
			{
				this.ShidoText1.Text = "M";
				this.IpponText2.Text = "1";
			}
			if (M2.IsChecked == true)
			{
				this.ShidoText2.Text = "M";
				this.IpponText1.Text = "1";
			}
			if (F1.IsChecked == true)
			{
				this.ShidoText1.Text = "F";
				this.IpponText2.Text = "1";
			}
			if (F2.IsChecked == true)
			{
				this.ShidoText2.Text = "F";
				this.IpponText1.Text = "1";
			}
			if (H1.IsChecked == true)
			{
				this.ShidoText1.Text = "H";
				this.IpponText2.Text = "1";
			}
			if (H2.IsChecked == true)
			{
				this.ShidoText2.Text = "H";
				this.IpponText1.Text = "1";
			}
			if (X1.IsChecked == true)
			{
				this.ShidoText1.Text = "X";
				this.IpponText2.Text = "1";
			}
			if (X2.IsChecked == true)
			{
				this.ShidoText2.Text = "X";
				this.IpponText1.Text = "1";
			}
			// Three shidos give the opponent "1" in the ippon box. This test reads the text after
			// the letter overwrites, so a fighter shown with a letter never triggers it.
			if (ShidoText2.Text == "3")
			{
				this.IpponText1.Text = "1";
			}
			if (ShidoText1.Text == "3")
			{
				this.IpponText2.Text = "1";
			}
		}

		/// <summary>
		/// Called on each timer tick. The bout clock uses minutes and seconds (95 s shows "1:35");
		/// hold-down clocks show only the seconds part with " s" (7 s shows "07 s"). A tick of one
		/// fighter's hold-down also sets the other fighter's score texts back to full opacity.
		/// </summary>
		public void SetTimer(int timer, TimeSpan time)
		{
			switch (timer)
			{
				case Temps.COMBAT:
					TextBlockTime.Text = time.ToString(@"m\:ss");
					break;
				case Temps.OSAEKOMI_JUDOKA_1:
					TextBlockTime1.Text = time.ToString("ss") + " s";
					this.IpponText2.Opacity = 1;
					this.WazaAriText2.Opacity = 1;
					this.YukoText2.Opacity = 1;
					break;
				case Temps.OSAEKOMI_JUDOKA_2:
					TextBlockTime2.Text = time.ToString("ss") + " s";
					this.IpponText1.Opacity = 1;
					this.WazaAriText1.Opacity = 1;
					this.YukoText1.Opacity = 1;
					break;
			}
		}

		/// <summary>
		/// For the bout clock: the text turns yellow in golden score and white otherwise, saving
		/// and bout selection are locked, and the hold-down, sonomama and Hajime buttons are
		/// enabled, the last relabelled Mate.
		/// </summary>
		public void StartTimer(int timer, double time, TimeSpan timemax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
		{
			switch (timer)
			{
				case Temps.COMBAT:
				{
					Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
					bool goldenScore;
					if (combat != null && combat.isNewCombat)
						goldenScore = combat.goldenScore;
					else
						goldenScore = DialogControleur.DC.GestionCombat.GestionTemps.IsInGoldenScore;

					TextBlockTime.Foreground = new SolidColorBrush(goldenScore ? Colors.Yellow : Colors.White);

					ButSaveCombat.IsEnabled = false;
					this.ListBoxCombats.IsEnabled = false;
					ButSonomama.IsEnabled = true;
					LabelHajime.Content = "Mate";
					ButOsaekomi1.IsEnabled = true;
					ButOsaekomi2.IsEnabled = true;
					ButHajime.IsEnabled = true;
					break;
				}
				// For a hold-down: a non-zero time with a hold-down running and an existing
				// storyboard resumes both bars, which is the Yoshi path. A zero time builds a new
				// bar for this fighter, and for the other fighter too if that bar is collapsed.
				// Any other combination only updates the label and visibility.
				case Temps.OSAEKOMI_JUDOKA_1:
				{
					LabelOsaekomi1.Content = "Toketa";
					TextBlockTime1.Visibility = Visibility.Visible;
					R1.Visibility = Visibility.Visible;

					bool osaekomiEnCours = DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1
						|| DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2;

					if (time != 0 && osaekomiEnCours && _storyboard1 != null)
					{
						_storyboard1.Resume();
						if (_storyboard2 != null)
							_storyboard2.Resume();
					}
					else if (time == 0)
					{
						construct_Storyboard(1, timemax, tI, tW, tY);
						if (R2.Visibility == Visibility.Collapsed)
							construct_Storyboard(2, timemax, tI, tW, tY);
					}
					break;
				}
				case Temps.OSAEKOMI_JUDOKA_2:
				{
					LabelOsaekomi2.Content = "Toketa";
					TextBlockTime2.Visibility = Visibility.Visible;
					R2.Visibility = Visibility.Visible;

					bool osaekomiEnCours = DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1
						|| DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2;

					if (time != 0 && osaekomiEnCours && _storyboard2 != null)
					{
						_storyboard2.Resume();
						if (_storyboard1 != null)
							_storyboard1.Resume();
					}
					else if (time == 0)
					{
						construct_Storyboard(2, timemax, tI, tW, tY);
						if (R1.Visibility == Visibility.Collapsed)
							construct_Storyboard(1, timemax, tI, tW, tY);
					}
					break;
				}
			}
		}

		/// <summary>
		/// Called back from GestionTemps when a clock stops; the UI is only updated here and no
		/// timer state is changed.
		/// </summary>
		public void StopTimer(int timer, bool IsSonomama)
		{
			GestionTemps gestionTemps = DialogControleur.DC.GestionCombat.GestionTemps;
			GestionScore gestionScore = DialogControleur.DC.GestionCombat.GestionScore;

			switch (timer)
			{
				// Stopping the bout clock paints it red and re-enables saving. A plain Mate
				// restores the Hajime label and turns sonomama off, and also disables the
				// hold-down buttons unless the bout is in golden score. A sonomama stop disables
				// hold-down and Hajime so only Yoshi can restart.
				case Temps.COMBAT:
					TextBlockTime.Foreground = new SolidColorBrush(Colors.Red);
					ButSaveCombat.IsEnabled = true;

					if (!IsSonomama)
					{
						LabelHajime.Content = "Hajime";
						ButSonomama.IsEnabled = false;

						Combat combat = DialogControleur.DC.GestionCombat.CurrentCombat;
						bool goldenScore;
						if (combat != null && combat.isNewCombat)
							goldenScore = combat.goldenScore;
						else
							goldenScore = gestionTemps.IsInGoldenScore;

						if (!goldenScore)
						{
							ButOsaekomi1.IsEnabled = false;
							ButOsaekomi2.IsEnabled = false;
						}
					}
					else
					{
						ButOsaekomi1.IsEnabled = false;
						ButOsaekomi2.IsEnabled = false;
						ButHajime.IsEnabled = false;
					}
					break;
				// A plain stop restores the Osaekomi label and hides this bar unless a pending
				// Ippon, Waza or Yuko is waiting for validation.
				case Temps.OSAEKOMI_JUDOKA_1:
					if (!IsSonomama)
					{
						LabelOsaekomi1.Content = "Osaekomi";
						if (gestionScore.Score != null
							&& gestionScore.Score.Ippon1_tmp == 0
							&& gestionScore.Score.Waza1_tmp == 0
							&& gestionScore.Score.Yuko1_tmp == 0)
						{
							CollapseOsaekomi(judoka: 1);
						}
					}

					// Both bars pause. This fighter's storyboard is dropped only on a plain stop
					// with no hold-down still flagged as running, so the next start with time 0
					// builds a fresh bar instead of resuming.
					if (_storyboard1 != null)
					{
						_storyboard1.Pause();
						if (!IsSonomama && !gestionTemps.StartOseakmi1 && !gestionTemps.StartOseakmi2)
							_storyboard1 = null;
					}
					if (_storyboard2 != null)
						_storyboard2.Pause();
					break;
				case Temps.OSAEKOMI_JUDOKA_2:
					if (!IsSonomama)
					{
						LabelOsaekomi2.Content = "Osaekomi";
						if (gestionScore.Score != null
							&& gestionScore.Score.Ippon2_tmp == 0
							&& gestionScore.Score.Waza2_tmp == 0
							&& gestionScore.Score.Yuko2_tmp == 0)
						{
							CollapseOsaekomi(judoka: 2);
						}
					}

					if (_storyboard2 != null)
					{
						_storyboard2.Pause();
						if (!IsSonomama && !gestionTemps.StartOseakmi1 && !gestionTemps.StartOseakmi2)
							_storyboard2 = null;
					}
					if (_storyboard1 != null)
						_storyboard1.Pause();
					break;
			}
		}

		public void CollapseOsaekomi(int judoka)
		{
			if (judoka == 1)
			{
				TextBlockTime1.Visibility = Visibility.Collapsed;
				R1.Visibility = Visibility.Collapsed;
			}
			if (judoka == 2)
			{
				TextBlockTime2.Visibility = Visibility.Collapsed;
				R2.Visibility = Visibility.Collapsed;
			}
		}

		/// <summary>
		/// Builds the hold-down bar for one fighter and starts it at once. Its width rises linearly
		/// to a sixth of RectSepatator's width at tY, half at tW and five sixths at timeMax: a 600
		/// px separator gives 100, 300 and 500 px.
		/// </summary>
		private void construct_Storyboard(int judoka, TimeSpan timeMax, TimeSpan tI, TimeSpan tW, TimeSpan tY)
		{
			Duration duration = new Duration(timeMax);

			// Create a storyboard to contain the animations.
			Storyboard storyboard = new Storyboard();
			storyboard.Duration = duration;

			// Animate the width of the progress bar.
			DoubleAnimationUsingKeyFrames barDoubleAnimation = new DoubleAnimationUsingKeyFrames();
			// Targets are resolved by name ("R1"/"R2" and "MyAnimatedBrush1"/"MyAnimatedBrush2"),
			// so those names must exist in the window's XAML name scope.
			Storyboard.SetTargetName(barDoubleAnimation, "R" + judoka.ToString());
			Storyboard.SetTargetProperty(barDoubleAnimation, new PropertyPath(Rectangle.WidthProperty));

			double width = RectSepatator.ActualWidth;
			barDoubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame()
			{
				Value = 0,
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))
			});
			barDoubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame()
			{
				Value = width / 6, // 2 points
				KeyTime = KeyTime.FromTimeSpan(tY)
			});
			barDoubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame()
			{
				Value = width / 3 + width / 6, // 1 waza
				KeyTime = KeyTime.FromTimeSpan(tW)
			});
			barDoubleAnimation.KeyFrames.Add(new LinearDoubleKeyFrame()
			{
				Value = width - width / 6, // Ippon
				KeyTime = KeyTime.FromTimeSpan(timeMax)
			});

			storyboard.Children.Add(barDoubleAnimation);

			ColorAnimationUsingKeyFrames barColorAnimation = new ColorAnimationUsingKeyFrames();
			Storyboard.SetTargetName(barColorAnimation, "MyAnimatedBrush" + judoka.ToString());
			Storyboard.SetTargetProperty(barColorAnimation, new PropertyPath(SolidColorBrush.ColorProperty));

			barColorAnimation.KeyFrames.Add(new LinearColorKeyFrame()
			{
				Value = Colors.Green,
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(0))
			});
			// The orange point uses the integer half of timeMax's Seconds component: 20 s gives 10
			// s, 15 s gives 7 s.
			barColorAnimation.KeyFrames.Add(new LinearColorKeyFrame()
			{
				Value = Colors.Orange,
				KeyTime = KeyTime.FromTimeSpan(TimeSpan.FromSeconds(timeMax.Seconds / 2))
			});
			barColorAnimation.KeyFrames.Add(new LinearColorKeyFrame()
			{
				Value = Colors.Red,
				KeyTime = KeyTime.FromTimeSpan(timeMax)
			});

			storyboard.Children.Add(barColorAnimation);

			// Save this stroyboard as a resource.
			if (this.Resources.Contains("R" + judoka.ToString() + "_story"))
			{
				this.Resources.Remove("R" + judoka.ToString() + "_story");
			}
			this.Resources.Add("R" + judoka.ToString() + "_story", storyboard);
			if (judoka == 1)
			{
				_storyboard1 = storyboard;
			}
			else
			{
				_storyboard2 = storyboard;
			}
			// Begin the storyboard.
			storyboard.Begin();
		}

		/// <summary>
		/// Adds the typed number of seconds to the bout clock: "5" adds 5000 ms. Text that is not
		/// an integer is ignored, and the box goes back to "1" in both cases.
		/// </summary>
		private void AddSecond_Click(object sender, RoutedEventArgs e)
		{
			int value = 0;
			if (Int32.TryParse(SecondText.Text, out value))
			{
				DialogControleur.DC.GestionCombat.GestionTemps.AddMillisecond(value * 1000);
			}
			SecondText.Text = "1";
		}

		/// <summary>
		/// Mirror of AddSecond_Click, taking the typed seconds off the bout clock and then
		/// resetting the box to "1".
		/// </summary>
		private void SubstractSecond_Click(object sender, RoutedEventArgs e)
		{
			int value = 0;
			if (Int32.TryParse(SecondText.Text, out value))
			{
				DialogControleur.DC.GestionCombat.GestionTemps.SubstractMillisecond(value * 1000);
			}
			SecondText.Text = "1";
		}

		/// <summary>
		/// The seconds box can take keyboard focus only while the mouse is over it; once the mouse
		/// leaves it is no longer focusable.
		/// </summary>
		private void SecondText_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
		{
			SecondText.Focusable = true;
		}

		private void SecondText_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
		{
			SecondText.Focusable = false;
		}

		/// <summary>
		/// Toggles fighter 1's hold-down: start when StartOseakmi1 is false, passing the current
		/// waza-ari count read from the screen, otherwise stop and reset the hold-down time.
		/// </summary>
		void ButOsaekomi1_Click(object sender, RoutedEventArgs e)
		{
			if (!DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi1)
				DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.OSAEKOMI_JUDOKA_1, waza: int.Parse(WazaAriText1.Text), isSonomama: false);
			else
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.OSAEKOMI_JUDOKA_1, IsSonomama: false, resetTimeOsaekomi: true);
		}

		/// <summary>
		/// Confirms (true) or discards (false) the pending hold-down score of fighter 1 through
		/// GestionScore.
		/// </summary>
		void ButValidOsaekomi1_Click(object sender, RoutedEventArgs e)
		{
			DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(judoka: 1, valid:true);
		}

		void ButRemoveOsaekomi1_Click(object sender, RoutedEventArgs e)
		{
			DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(judoka: 1, valid: false);
		}

		/// <summary>
		/// Same toggle as ButOsaekomi1_Click for fighter 2, using fighter 2's waza-ari text.
		/// </summary>
		void ButOsaekomi2_Click(object sender, RoutedEventArgs e)
		{
			if (!DialogControleur.DC.GestionCombat.GestionTemps.StartOseakmi2)
				DialogControleur.DC.GestionCombat.GestionTemps.StartTimer(timer: Temps.OSAEKOMI_JUDOKA_2, waza: int.Parse(WazaAriText2.Text), isSonomama: false);
			else
				DialogControleur.DC.GestionCombat.GestionTemps.StopTimer(timer: Temps.OSAEKOMI_JUDOKA_2, IsSonomama: false, resetTimeOsaekomi: true);
		}

		void ButValidOsaekomi2_Click(object sender, RoutedEventArgs e)
		{
			DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(judoka: 2, valid: true);
		}

		void ButRemoveOsaekomi2_Click(object sender, RoutedEventArgs e)
		{
			DialogControleur.DC.GestionCombat.GestionScore.ValidOsaekomi(judoka: 2, valid: false);
		}

		private void BoutonFindServer_Click_1(object sender, RoutedEventArgs e)
		{
			new RechercheServer().ShowDialog();
		}

		//############################### FILE ###############################//

		private void RunWorkerCompleted(object sender, System.ComponentModel.RunWorkerCompletedEventArgs args)
		{
			DialogControleur.DC.MI_In(IsBysy: false, info1:"Choix du fichier ...");
		}
		/// <summary>
		/// Runs on the BackgroundWorker thread; the open dialog is shown through Dispatcher.Invoke
		/// on the window's thread. Only the first "valeur" element in the file is used; without one
		/// the user is alerted and nothing is imported.
		/// </summary>
		private void Importer(object sender, System.ComponentModel.DoWorkEventArgs args)
		{
			System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
			DialogControleur.DC.MI_In(IsBysy:true, info1: "Choix du fichier ...");

			OpenFileDialog openFileDialog1 = new OpenFileDialog();
			openFileDialog1.DefaultExt = ".xml";
			openFileDialog1.Filter = "Fichier de sauvegarde |*.xml";
			if (Dispatcher.Invoke<bool?>(() => openFileDialog1.ShowDialog()) == true)
			{
				string url = openFileDialog1.FileName;
				using (System.IO.FileStream fs = new System.IO.FileStream(url, System.IO.FileMode.Open))
				{
					System.Xml.Linq.XDocument xdoc = System.Xml.Linq.XDocument.Load(fs);
					System.Xml.Linq.XElement elementValeur = xdoc.Descendants("valeur").FirstOrDefault();
					if (elementValeur == null)
					{
						string text = "Le format de fichier est incorect !";
						string header = "Imporation";
						LogTools.Alert(text, header, "OK");
						return;
					}

					DialogControleur.DC.Importer(elementValeur);
				}
			}
		}

		/// <summary>
		/// Starts the import on a new BackgroundWorker so the window's thread is not held during
		/// file reading and import.
		/// </summary>
		private void ButImport_Click_1(object sender, EventArgs e)
		{
			System.ComponentModel.BackgroundWorker MonBackground = new System.ComponentModel.BackgroundWorker();
			MonBackground.DoWork += new System.ComponentModel.DoWorkEventHandler(Importer);
			MonBackground.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RunWorkerCompleted);
			MonBackground.WorkerReportsProgress = false;
			MonBackground.WorkerSupportsCancellation = true;
			MonBackground.RunWorkerAsync();
		}

		/// <summary>
		/// Builds the document as serverjudo &gt; valeur, stamped with today's date as dd-MM-yyyy,
		/// from DialogControleur.DC.Exporter, before asking for a path; FileMode.Create overwrites
		/// an existing file.
		/// </summary>
		private void Exporter(object sender, System.ComponentModel.DoWorkEventArgs args)
		{
			System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;
			DialogControleur.DC.MI_In(true, "Choix du fichier ...");

			System.Xml.Linq.XDocument xdoc = new System.Xml.Linq.XDocument();
			System.Xml.Linq.XElement server = new System.Xml.Linq.XElement("serverjudo");
			xdoc.Add(server);
				System.Xml.Linq.XElement valeur = new System.Xml.Linq.XElement("valeur");
				server.Add(valeur);

					valeur.SetAttributeValue("date", System.DateTime.Today.ToString("dd-MM-yyyy"));
					foreach (System.Xml.Linq.XElement element in DialogControleur.DC.Exporter())
					{
						valeur.Add(element);
					}

			SaveFileDialog saveFileDialog1 = new SaveFileDialog();
			saveFileDialog1.DefaultExt = ".xml";
			saveFileDialog1.Filter = "Fichier de sauvegarde |*.xml";
			if (Dispatcher.Invoke<bool?>(() => saveFileDialog1.ShowDialog()) == true)
			{
				string url = saveFileDialog1.FileName;
				using (System.IO.FileStream fs = new System.IO.FileStream(url, System.IO.FileMode.Create))
				{
						xdoc.Save(fs);
				}
			}
		}

		private void ButExport_Click_1(object sender, RoutedEventArgs e)
		{
			System.ComponentModel.BackgroundWorker MonBackground = new System.ComponentModel.BackgroundWorker();
			MonBackground.DoWork += new System.ComponentModel.DoWorkEventHandler(Exporter);
			MonBackground.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(RunWorkerCompleted);
			MonBackground.WorkerReportsProgress = false;
			MonBackground.WorkerSupportsCancellation = true;
			MonBackground.RunWorkerAsync();
		}

		/// <summary>
		/// Reloads the leftover data that made ButLoadOld visible in the constructor.
		/// </summary>
		private void ButLoadOld_Click_1(object sender, RoutedEventArgs e)
		{
			FileTools.LoadOldData();
		}

		/// <summary>
		/// Saves the current bout: works out the winner, confirms special cases, sends the result,
		/// then selects the next bout. Each confirmation dialog answered Non returns before
		/// SaveCombat, but the bout list has already been re-enabled.
		/// </summary>
		void ButSaveCombat_Click_1(object sender, RoutedEventArgs e)
		{
			DialogControleur dc = DialogControleur.DC;
			Score score = dc.GestionCombat.GestionScore.Score;
			if (dc.GestionCombat.CurrentCombat == null)
				return;

			this.ListBoxCombats.IsEnabled = true;
			int? combatant = null;
			// A bout with golden score in the score, no winner ticked, a NORMAL bout state and
			// under three shidos on each side needs a draw confirmation; accepting passes
			// int.MinValue instead of a participant id.
			if (score.HasGoldenScore()
				&& Vainqueur1.IsChecked != true
				&& Vainqueur2.IsChecked != true
				&& score.EtatCombat == EtatCombatEnum.NORMAL
				&& score.Shido1 < 3
				&& score.Shido2 < 3)
			{
				DialogParameters parametres = new DialogParameters();
				parametres.OkButtonContent = "Oui";
				parametres.CancelButtonContent = "Non";
				parametres.Content = "Etes-vous sûr de vouloir mettre égalité ?";
				parametres.Header = "Egalité";

				ConfirmWindow fenetre = new ConfirmWindow(parametres);
				fenetre.ShowDialog();

				if (fenetre.DialogResult.HasValue && fenetre.DialogResult.Value)
				{
					combatant = int.MinValue;
				}
				else
					return;

			}

			// In a shiai competition an abandon or forfeit needs its own confirmation; accepting
			// also sets int.MinValue.
			if (DialogControleur.DC.IsCompetitionShiai())
			{


				if (score.EtatCombattant1 == EtatCombattantEnum.ABANDON || score.EtatCombattant2 == EtatCombattantEnum.ABANDON)
				{
					DialogParameters parametresA = new DialogParameters();
					parametresA.OkButtonContent = "Oui";
					parametresA.CancelButtonContent = "Non";
					parametresA.Content = "Voulez vous valider ce combat par A ? ";
					parametresA.Header = "Validation Abandon";

					ConfirmWindow fenetreA = new ConfirmWindow(parametresA);
					fenetreA.ShowDialog();

					if (fenetreA.DialogResult.HasValue && fenetreA.DialogResult.Value)
					{
						combatant = int.MinValue;
					}
					else
						return;
				}

				if (score.EtatCombattant2 == EtatCombattantEnum.FORFAIT || score.EtatCombattant1 == EtatCombattantEnum.FORFAIT)
				{
					DialogParameters parametresA = new DialogParameters();
					parametresA.OkButtonContent = "Oui";
					parametresA.CancelButtonContent = "Non";
					parametresA.Content = "Voulez vous valider ce combat par F ? ";
					parametresA.Header = "Validation Forfait";

					ConfirmWindow fenetreA = new ConfirmWindow(parametresA);
					fenetreA.ShowDialog();

					if (fenetreA.DialogResult.HasValue && fenetreA.DialogResult.Value)
					{
						combatant = int.MinValue;
					}
					else
						return;
				}
			}

			try
			{
				// A ticked winner box overrides any int.MinValue set above, so the winner's
				// participant id is what gets saved.
				if (Vainqueur1.IsChecked == true)
				{
					combatant = dc.GestionCombat.CurrentCombat.participant1;
				}
				else if (Vainqueur2.IsChecked == true)
				{
					combatant = dc.GestionCombat.CurrentCombat.participant2;
				}

				dc.GestionCombat.SaveCombat(vainqueur: combatant);
			}
			catch (Exception ex)
			{
				// A lost server connection gets a visible alert and the next bout is still
				// selected; other errors are logged and the current bout stays selected.
				if (ex is ConnexionException)
				{
					string text = "La connexion au serveur à été perdue.\n"
								+ "Veuillez-vous reconnecter afin de pouvoir envoyer les résultats des combats.\n";
					string header = "Connexion serveur perdu";
					LogTools.Alert(text, header, "OK");
				}
				else
				{
					LogTools.Log(ex, LogTools.Level.ERROR);
					return;
				}
			}


			SelectionneProchainCombat();
		}

		/// <summary>
		/// Returns the index of the first list item that is playable (or any item when onlyPlayable
		/// is false) and differs from combatEnCours, or -1 for an empty list or no match. Items A
		/// (not playable) then B (playable) give 1.
		/// </summary>
		public int RechercheProchainCombat(Combat combatEnCours, bool onlyPlayable = true)
		{
			if (this.ListBoxCombats.Items.Count == 0)
			{
				return -1;
			}

			int j = 0;
			bool combatVide = false;

			foreach (object item in this.ListBoxCombats.Items)
			{
				Combat combat = (Combat)item;

				if ((!onlyPlayable || combat.IsPlayable) && (combatEnCours == null || combat.id != combatEnCours.id))
				{
					combatVide = true;
					break;
				}
				j++;
			}
			if (combatVide)
			{
				return j;
			}
			else
			{
				return -1;
			}
		}

		/// <summary>
		/// Passes null as the current bout, so the first playable item is chosen even when it is
		/// the bout just saved. Setting SelectedIndex raises SelectionChanged, which updates
		/// CurrentCombat and Judo TV.
		/// </summary>
		private void SelectionneProchainCombat()
		{
			int index = this.RechercheProchainCombat(null, onlyPlayable: true);

			if (index == -1)
			{
                this.ListBoxCombats.SelectedItem = null;
			}
			else
			{
				this.ListBoxCombats.SelectedIndex = index;
			}
		}

		/// <summary>
		/// Only re-enables the bout list; the timers and score are left as they are.
		/// </summary>
		private void ButCancelCombat_Click_1(object sender, RoutedEventArgs e)
		{
			this.ListBoxCombats.IsEnabled = true;
		}

		private void ButUndoCombat_Click(object sender, RoutedEventArgs e)
		{
			UndoCombatWindow fenetre = new UndoCombatWindow();
			fenetre.ShowDialog();
		}


		private void ButAddCombat_Click(object sender, RoutedEventArgs e)
		{
			AddCombat fenetre = new AddCombat();
			fenetre.ShowDialog();
		}


		
		/* Méthode pour la gestion du site in the local */
		private void ButSite_Click_1(object sender, RoutedEventArgs e)
		{
			// ProcessStartInfo with UseShellExecute opens the address with the system's default
			// handler for it.
			DialogControleur dc = DialogControleur.DC;

			try
			{
				// The mini-site's address comes from the server. Any error here is swallowed and no
				// browser opens.
				string adr = ExportTools.GetURLSiteLocal(
					dc.Connection.AdresseSite,
					dc.Connection.PortSite,
					DialogControleur.DC.ServerData.competition.remoteId);

				System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(adr) { UseShellExecute = true });
			}
			catch
			{

			}
		}

		/** List des touched fonctions **/
		public void MainWindow_PreviewKeyDown(object sender, System.Windows.Input.KeyEventArgs e)
		{
			if (e.Key == Key.LeftAlt || e.Key == Key.RightAlt || e.Key == Key.System)
				if (e.SystemKey == Key.LeftAlt || e.SystemKey == Key.RightAlt || e.Key == Key.LeftAlt || e.Key == Key.RightAlt)
				{
					AppCommissaire.Tools.Command.SonomamaYoshi.Execute(null, this);
					e.Handled = true;
				}
		}

        /// <summary>
        /// Keyboard commands call the button handlers only when the matching button is enabled, so
        /// a shortcut can do nothing the screen would not allow.
        /// </summary>
        public void CommandBinding_SonomamaYoshi(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButSonomama.IsEnabled)
            {
                ButSonomama_Click_1(null, null);
            }
        }
        public void CommandBinding_StartStopCombat(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButHajime.IsEnabled)
            {
                ButHajime_Click_1(null, null);
            }
        }

        public void CommandBinding_StartStopOsaekomi1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButOsaekomi1.IsEnabled)
            {
                ButOsaekomi1_Click(null, null);
            }
        }

        public void CommandBinding_StartStopOsaekomi2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButOsaekomi2.IsEnabled)
            {
                ButOsaekomi2_Click(null, null);
            }
        }

        public void CommandBinding_ValidOsaekomi1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButValidOsaekomi1.IsEnabled)
            {
                ButValidOsaekomi1_Click(null, null);
            }
        }

        public void CommandBinding_ValidOsaekomi2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButValidOsaekomi2.IsEnabled)
            {
                ButValidOsaekomi2_Click(null, null);
            }
        }

        public void CommandBinding_RemoveOsaekomi1(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButRemoveOsaekomi1.IsEnabled)
            {
                ButRemoveOsaekomi1_Click(null, null);
            }
        }

        public void CommandBinding_RemoveOsaekomi2(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
        {
            if (ButRemoveOsaekomi2.IsEnabled)
            {
                ButRemoveOsaekomi2_Click(null, null);
            }
        }

        /// <summary>
        /// Score shortcuts pass the button itself as sender so AddPoints can decode fighter,
        /// element and direction from its Name; unlike the timer shortcuts they do not check
        /// IsEnabled.
        /// </summary>
        public void CommandBinding_Ippon1_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{			
			AddPoints(IpponAdd1, null);
		}

		public void CommandBinding_Ippon2_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(IpponAdd2, null);
		}

		public void CommandBinding_Ippon1_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(IpponRemove1, null);
		}

		public void CommandBinding_Ippon2_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(IpponRemove2, null);
		}

		public void CommandBinding_Wazari1_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(WazaAriAdd1, null);
		}

		public void CommandBinding_Wazari2_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(WazaAriAdd2, null);
		}

		public void CommandBinding_Wazari1_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(WazaAriRemove1, null);
		}

		public void CommandBinding_Wazari2_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(WazaAriRemove2, null);
		}

		public void CommandBinding_Yuko1_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(YukoAdd1, null);
		}

		public void CommandBinding_Yuko2_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(YukoAdd2, null);
		}

		public void CommandBinding_Yuko1_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(YukoRemove1, null);
		}

		public void CommandBinding_Yuko2_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(YukoRemove2, null);
		}

		public void CommandBinding_Shido1_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(ShidoAdd1, null);
		}

		public void CommandBinding_Shido2_Add(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(ShidoAdd2, null);
		}

		public void CommandBinding_Shido1_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(ShidoRemove1, null);
		}

		public void CommandBinding_Shido2_Remove(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			AddPoints(ShidoRemove2, null);
		}

		public void CommandBinding_Log(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			LogTools.EnregistreLog();
		}

		public void CommandBinding_Font(object sender, System.Windows.Input.ExecutedRoutedEventArgs e)
		{
			FontFamilyWindow fenetre = new FontFamilyWindow();
			fenetre.Show();
		}

		/// <summary>
		/// These properties give the ICommissaireWindow members access to this window's XAML
		/// controls, whose names carry the Individuelle_ prefix.
		/// </summary>
		public Window MainWindow { 
			get{
				return this;
			}
		}

		public ObservableCollection<Combat> Combats
		{
			get
			{
				return this._combats;
			}
		}

		public System.Collections.ObjectModel.ObservableCollection<Rencontre> Rencontres
		{
			get
			{
				return null;
			}
		}

		public RadBusyIndicator RadBusyIndicator1
		{
			get
			{
				return this.Individuelle_RadBusyIndicator1;
			}
		}

		public Grid GridCombat
		{
			get
			{
				return this.Individuelle_GridCombat;
			}
		}

		public TextBlock TextBlockTapis
		{
			get
			{
				return this.Individuelle_TextBlockTapis;
			}
		}

		public RadButton ButValidOsaekomi1
		{
			get
			{
				return this.Individuelle_ButValidOsaekomi1;
			}
		}

		public RadButton ButRemoveOsaekomi1
		{
			get
			{
				return this.Individuelle_ButRemoveOsaekomi1;
			}
		}

		public RadButton ButValidOsaekomi2
		{
			get
			{
				return this.Individuelle_ButValidOsaekomi2;
			}
		}

		public RadButton ButRemoveOsaekomi2
		{
			get
			{
				return this.Individuelle_ButRemoveOsaekomi2;
			}
		}

		public MediaElement MediaGong
		{
			get
			{
				return this.Individuelle_MediaGong;
			}
		}

		public ListBox ListBoxCombats
		{
			get
			{
				return this.Individuelle_ListBoxCombats;
			}
		}

		public ListBox ListBoxRencontres
		{
			get
			{
				return null;
			}
		}

		private void ButResultAleatoire_Click(object sender, RoutedEventArgs e)
		{
			Outils.test();
		}


		public void SetEpreuveTirage(Epreuve epreuve)
		{
		}


		public RadButton BtnAfficherCompo
		{
			get
			{
				return null;
			}
		}

		public RadButton BtnAfficherVainqueur
		{
			get
			{
				return null;
			}
		}

		public RadButton BtnCacherVainqueur
		{
			get
			{
				return null;
			}
		}
    }
}
