/*
 * Lets the user choose which weight class of a combat between two teams is fought again as a
 * decisive bout. The constructor resolves both teams, and loadCombat then builds one grid row for
 * each existing bout of the combat: team 1's judoka in column 1, team 2's in column 3, and a
 * checkbox tagged with the class id in column 2. ButOk_Click takes the first checked row, finds
 * the combat's bout for that class and has CreateRencontre insert a new golden-score bout marked
 * decisive with the same judokas and timings. All data is read from and written to the shared
 * state behind DialogControleur.DC. CheckBox_Click, ChangeCompoEpreuve and UpdateAllJudoka keep a
 * team composition's selections and the bout's judokas in step when a judoka is ticked.
 */
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using AppCommissaire.Controles;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using AppCommissaire.noyau.Struct;
using Tools.Outils;
using Telerik.Windows.Controls;

namespace AppCommissaire.IHM.Commissaire
{
	/// <summary>
	/// Logique d'interaction pour ChoixCombatDecisifWindow.xaml
	/// </summary>
	public partial class ChoixCombatDecisifWindow : RadWindow
    {
		/// <summary>
		/// Every lookup of bouts and compositions is filtered by this combat's id. When it is null
		/// the window loads nothing and ButOk_Click returns at once.
		/// </summary>
		private Combat _combat = null;
		/// <summary>
		/// The teams whose ids match the combat's participant1 and participant2. Both must be found
		/// before the label and rows are built.
		/// </summary>
		private Equipe _equipe1, _equipe2;
		/// <summary>
		/// Distinct classes met while loadCombat walks the bouts. Each class is added once, even
		/// when several bouts share it.
		/// </summary>
		private List<Epreuve> _epreuves;

		/// <summary>
		/// Choix des combat décissif
		/// </summary>
		/// <param name="combat">combat à utilisé</param>
		public ChoixCombatDecisifWindow(Combat combat)
		{
            this.InitializeComponent();
            OutilsTools.ShowInTaskbar(this);
            // Insert code required on object creation below this point.
            this._combat = combat;
			if (this._combat == null)
				return;

            // Both teams are read under the same lock on the team collection, so the two lookups
            // see one state of it. A missing team gives null through FirstOrDefault rather than an
            // exception.
            using (TimedLock.Lock(DialogControleur.DC.ServerData.Participants.Equipes.SyncRoot))
            {
                this._equipe1 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == this._combat.participant1);
                this._equipe2 = DialogControleur.DC.ServerData.Participants.Equipes.FirstOrDefault(o => o.id == this._combat.participant2);
            }
			// Without both teams the label keeps its XAML content and loadCombat is not called. No
			// rows then exist, so OK finds no checkbox and returns.
			if (this._equipe1 == null || this._equipe2 == null) {
				return;
			}
			this.labelCombat.Content = this._equipe1.libelle + " - " + this._equipe2.libelle;
			this.loadCombat();
		}

		/// <summary>
		/// composition d'une épreuve
		/// </summary>
		/// <param name="compo_eq">composition des epreuves</param>
		/// <param name="ep">epreuve</param>
		/// <param name="epreuves"></param>
		/// <param name="equipe">l'igv eqquipe</param>
		/// <param name="num">numéro de la composition</param>
		/// <returns>structure de composition de l'épreuve</returns>
		private CompositionEquipeStruct GetCompositionEpreuve(CompositionCombatStruct compo_eq, Epreuve ep, List<Epreuve> epreuves, Equipe equipe, int num)
		{
            // Builds the candidate list for class ep in team equipe in two groups. The first group
            // is the team's judokas registered in ep. The second is those registered in a class
            // whose poidsMax equals ep.poidsMin; for example, with ep.poidsMin 66 it takes judokas
            // from a class whose poidsMax is 66. Each candidate is active and keeps the estSelect
            // it had on side num (1 or 2) of compo_eq for this class. It falls back to false when
            // compo_eq, that side or its entry for the class is missing, or when the judoka is not
            // in that entry.
            ObservableCollection<SelectJudokaStruct> compo = new ObservableCollection<SelectJudokaStruct>();
            List<Judoka> lsJ;

            using (TimedLock.Lock(DialogControleur.DC.ServerData.Participants.Judokas.SyncRoot))
            {
                // Only this team's judokas with etat equal to 4 are kept, sorted by nom, so
                // candidates appear in name order within each group. The list is copied under the
                // lock and then walked without it.
                lsJ = DialogControleur.DC.ServerData.Participants.Judokas.Where(o => o.equipe == equipe.id && o.etat == 4).OrderBy(o => o.nom).ToList();
            }

			foreach (Judoka j in lsJ)
			{
				// A judoka's class is taken from the first EpreuveJudoka carrying its id. A judoka
				// with none is skipped, as is one whose class is not ep or is absent from
				// epreuves.
				EpreuveJudoka ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == j.id);
				if (ej == null || ej.epreuve != ep.id || epreuves.FirstOrDefault(o => o.id == ej.epreuve) == null)
					continue;

				bool estSelect = false;

				// When any level of the previous composition is missing there is nothing to
				// inherit, so the judoka is added unselected.
				if (
					compo_eq == null
					|| (num == 1 && compo_eq.equipe1 == null)
					|| (num == 2 && compo_eq.equipe2 == null)
					|| (num == 1 && compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) == null)
					|| (num == 2 && compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id) == null)
				)
				{
					compo.Add(new SelectJudokaStruct()
					{
						judoka = j.id
						,
						estSelect = estSelect
						,
						estActif = true
					});
					continue;
				}

				// num chooses equipe1 or equipe2. The entry found here exists, because the
				// condition above has already ruled out a missing one.
				CompositionEquipeStruct comp_eq = num == 1 ? compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) : compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id);
				SelectJudokaStruct selectJ = comp_eq.composition.FirstOrDefault(o => o.judoka == j.id);

				if (selectJ != null)
				{
					estSelect = selectJ.estSelect;
				}

				compo.Add(new SelectJudokaStruct()
				{
					judoka = j.id
					,
					estSelect = estSelect
					,
					estActif = true
				});
			}
			foreach (Judoka j in lsJ) //poids rajoutés à la compo
			{
				EpreuveJudoka ej = DialogControleur.DC.ServerData.Participants.EJS.FirstOrDefault(o => o.judoka == j.id);
				if (ej == null || epreuves.FirstOrDefault(o => o.id == ej.epreuve) == null)
					continue;

				// A zero poidsMin adds nobody in this second pass. Otherwise only judokas whose
				// class's poidsMax equals ep's poidsMin are added.
				if (!(ep.poidsMin != 0 && epreuves.FirstOrDefault(o => o.id == ej.epreuve).poidsMax == ep.poidsMin))
					continue;

				bool estSelect = false;

				if (
					compo_eq == null
					|| (num == 1 && compo_eq.equipe1 == null)
					|| (num == 2 && compo_eq.equipe2 == null)
					|| (num == 1 && compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) == null)
					|| (num == 2 && compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id) == null)
				)
				{
					compo.Add(new SelectJudokaStruct()
					{
						judoka = j.id
						,
						estSelect = estSelect
						,
						estActif = true
					});
					continue;
				}

				CompositionEquipeStruct comp_eq = num == 1 ? compo_eq.equipe1.FirstOrDefault(o => o.epreuve == ep.id) : compo_eq.equipe2.FirstOrDefault(o => o.epreuve == ep.id);

				SelectJudokaStruct selectJ = comp_eq.composition.FirstOrDefault(o => o.judoka == j.id);

				if (selectJ != null)
				{
					estSelect = selectJ.estSelect;
				}

				compo.Add(new SelectJudokaStruct()
				{
					judoka = j.id
					,
					estSelect = estSelect
					,
					estActif = true
				});
			}
			CompositionEquipeStruct comp_equipe = new CompositionEquipeStruct() { epreuve = ep.id, composition = compo };

			return comp_equipe;
		}


		/// <summary>
		/// chargement du combat
		/// </summary>
		private void loadCombat()
		{
			if (this._combat == null)
				return;
            //récup composition
            ObservableCollection<CompositionEquipeStruct> compo_equipe1 = new ObservableCollection<CompositionEquipeStruct>();
            // The two lists grow in step, one entry per kept bout, so index i of each describes
            // the same bout and later becomes grid row i.
            ObservableCollection<CompositionEquipeStruct> compo_equipe2 = new ObservableCollection<CompositionEquipeStruct>();

            // Bouts whose vainqueur equals int.MinValue sort first and the rest second, each group
            // by fin ascending. A null vainqueur gives 0 from GetValueOrDefault and so falls in
            // the second group.
            List<Rencontre> rencontres = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == this._combat.id).ToList();
            ////order rencontres by 'Actif' puis par date de fin
            rencontres = rencontres.OrderBy(r => (r.vainqueur.GetValueOrDefault() == int.MinValue) ? 0 : 1).ThenBy(r => r.fin).ToList();

            this._epreuves = new List<Epreuve>();
            foreach (Rencontre rencontre in rencontres)
			{
				// The bout's CatePoids is matched against class ids. A bout whose class, or either
				// of whose judokas, cannot be found gets no row.
				Epreuve epreuve = DialogControleur.DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == rencontre.CatePoids);
				if (epreuve != null)
				{
					Judoka j1_equipe1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka1);
					Judoka j2_equipe2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontre.judoka2);

					if (j1_equipe1 != null && j2_equipe2 != null)
					{
						// Each side holds only the judoka who fought this bout, already selected
						// and active.
						ObservableCollection<SelectJudokaStruct> equipe1 = new ObservableCollection<SelectJudokaStruct>();
						equipe1.Add(new SelectJudokaStruct()
						{
							judoka = j1_equipe1.id,
							estSelect = true,
							estActif = true
						});
						ObservableCollection<SelectJudokaStruct> equipe2 = new ObservableCollection<SelectJudokaStruct>();
						equipe2.Add(new SelectJudokaStruct()
						{
							judoka = j2_equipe2.id,
							estSelect = true,
							estActif = true
						});

						CompositionEquipeStruct c_equipe1 = new CompositionEquipeStruct() { epreuve = epreuve.id, composition = equipe1 };
						CompositionEquipeStruct c_equipe2 = new CompositionEquipeStruct() { epreuve = epreuve.id, composition = equipe2 };

						// Several bouts of the same class give several rows but only one entry
						// here.
						if (this._epreuves.FirstOrDefault(o => o.id == epreuve.id) == null)
							this._epreuves.Add(epreuve);

						compo_equipe1.Add(c_equipe1);
						compo_equipe2.Add(c_equipe2);
					}
				}
			}

            //Pour chaque épreuve -> une ligne

            for (int i = 0; i < Math.Max(compo_equipe1.Count, compo_equipe2.Count); i++)
            {
                // Row i carries team 1's template in column 1, team 2's in column 3 and the
                // checkbox in column 2. Auto height lets the row size itself to its templates.
                this.GR_CompositionEquipe.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                int epreuveID = 0;

                if (compo_equipe1.Count > i)
                {
                    var comp_eq = compo_equipe1.ElementAt(i);
                    epreuveID = comp_eq.epreuve;
                    //Ajout epreuve en col 1//template
                    CompositionCombatDecisifTemplate templateEquipe1 = new CompositionCombatDecisifTemplate(this._combat.id, 1, comp_eq);
                    this.GR_CompositionEquipe.Children.Add(templateEquipe1);
                    Grid.SetColumn(templateEquipe1, 1);
                    Grid.SetRow(templateEquipe1, i);
                }
                if (compo_equipe2.Count > i)
                {
                    var comp_eq = compo_equipe2.ElementAt(i);
                    // Both sides come from the same bout, so this class id equals the one read
                    // from team 1.
                    epreuveID = comp_eq.epreuve;
                    //Ajout epreuve en col 3//template
                    CompositionCombatDecisifTemplate templateEquipe2 = new CompositionCombatDecisifTemplate(this._combat.id, 2, comp_eq);
                    this.GR_CompositionEquipe.Children.Add(templateEquipe2);
                    Grid.SetColumn(templateEquipe2, 3);
                    Grid.SetRow(templateEquipe2, i);
                }

                //Ajout Element clickable en col2
                Grid clickableGrid = new Grid();
                CheckBox checkBox = new CheckBox();
                checkBox.Name = "checkbox_" + epreuveID.ToString();
                // ButOk_Click reads the class id back from Tag with as int?, which unboxes the
                // boxed int. Name only prefixes the id for identification.
                checkBox.Tag = epreuveID;
                checkBox.Checked += Checkbox_Checked;
                checkBox.Unchecked += Checkbox_Checked;
                checkBox.HorizontalAlignment = HorizontalAlignment.Center;
                checkBox.VerticalAlignment = VerticalAlignment.Center;
                clickableGrid.Children.Add(checkBox);
                GR_CompositionEquipe.Children.Add(clickableGrid);
                Grid.SetColumn(clickableGrid, 2);
                Grid.SetRow(clickableGrid, i);
            }
		}

        private void Checkbox_Checked(object sender, RoutedEventArgs e)
        {
            CheckBox c = sender as CheckBox;
        }

        /// <summary>
        /// Met à jour statut actif en fonction du select d'un seul élément
        /// </summary>
        /// <param name="compo_combat"></param>
        /// <param name="epreuve"></param>
        /// <param name="judoka"></param>
        /// <param name="statusJudoka"></param>
        /// <param name="num"></param>
        private void UpdateAllJudoka(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, bool statusJudoka, int num)
        {
            // num picks the team side, and the entry is the one for the given class.
            CompositionEquipeStruct compo_epreuve = num == 1 ? compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id) : compo_combat.equipe2.FirstOrDefault(o => o.epreuve == epreuve.id);

            // Ticking a judoka (statusJudoka true) clears estSelect on every other judoka of that
            // class for the team, so at most one stays selected. Unticking leaves the others
            // unchanged.
            if (statusJudoka)
            {
                foreach (SelectJudokaStruct sjs in compo_epreuve.composition)
                {
                    if (sjs.judoka != judoka)
                    {
                        sjs.estSelect = false;
                    }
                }
            }

            //mise à jour des actifs
            List<CompositionEquipeStruct> autresEpreuves = num == 1 ? compo_combat.equipe1.Where(o => o.epreuve != epreuve.id).ToList() : compo_combat.equipe2.Where(o => o.epreuve != epreuve.id).ToList();
            // In each of the team's other classes, the judoka's entries become inactive while
            // selected and active again once unticked. For example, ticking judoka 12 in class 3
            // sets estActif false for judoka 12 in classes 5 and 7.
            foreach (CompositionEquipeStruct autresEpreuve in autresEpreuves)
            {
                foreach (SelectJudokaStruct sjs in autresEpreuve.composition)
                {
                    if (sjs.judoka == judoka)
                    {
                        sjs.estActif = !statusJudoka;
                    }
                }
            }
        }


        /// <summary>
        /// evénemen lorqsue l'on modifie une épreuve
        /// </summary>
        /// <param name="compo_combat"></param>
        /// <param name="epreuve"></param>
        /// <param name="judoka"></param>
        /// <param name="newvalue"></param>
        /// <param name="num"></param>
        private void ChangeCompoEpreuve(CompositionCombatStruct compo_combat, Epreuve epreuve, int? judoka, bool newvalue, int num)
        {
            DialogControleur DC = DialogControleur.DC;

            ////récup rencontre / on ne modifie celle ci que si la cate-poids correspond
            Rencontre rencontre = DC.ServerData.Deroulement.Rencontres.FirstOrDefault(o => o.combat == compo_combat.Combat && o.CatePoids == epreuve.id);

            // A tick puts the judoka on side num of the bout and an untick empties that side. The
            // four branches cover every pairing of newvalue with num 1 or 2.
            if (newvalue && num == 1)
            {
                rencontre.judoka1 = judoka;
            }
            else if(!newvalue && num == 1)
            {
                rencontre.judoka1 = null;
            }
            else if(newvalue && num == 2)
            {
                rencontre.judoka2 = judoka;
            }
            else if(!newvalue && num == 2)
            {
                rencontre.judoka2 = null;
            }


            //on les rend inactif pour les autres
            //selectionne N° pour les autres epreuves
            UpdateAllJudoka(compo_combat, epreuve, judoka, newvalue, num);
        }

		#region Events

		private void CheckBox_Click(object sender, RoutedEventArgs e)
		{
			CheckBox box = (CheckBox)sender;
			// The clicked box sits inside an ItemsControl whose Tag holds the class id. The box's
			// own Tag holds the judoka id, which is read into num.
			ItemsControl listEpreuve = box.ParentOfType<ItemsControl>();
			DialogControleur DC = DialogControleur.DC;
			// The combat's composition comes from the shared list kept by DialogControleur, keyed
			// by combat id.
			CompositionCombatStruct compo_combat = DC.CompositionCombat.FirstOrDefault(o => o.Combat == this._combat.id);
			Epreuve epreuve = DC.ServerData.Organisation.Epreuves.FirstOrDefault(o => o.id == (int)listEpreuve.Tag);

			int num = (int)box.Tag;
			// The click goes to the team whose composition of the class holds the judoka.
			bool changement = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Any(o => o.judoka == num);

			if (changement)
			{
				this.ChangeCompoEpreuve(compo_combat, epreuve, num, box.IsChecked.Value, 1);
				// The list turns green when at least one judoka in team 1's entry for the class is
				// selected, and red otherwise.
				listEpreuve.Background = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Where(o => o.estSelect == true).Count() > 0 ?
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
			}
			// changement2 is the plain negation, so exactly one of the two branches runs on each
			// click.
			bool changement2 = !changement;
			if (changement2)
			{
				this.ChangeCompoEpreuve(compo_combat, epreuve, num, box.IsChecked.Value, 2);
				listEpreuve.Background = compo_combat.equipe1.FirstOrDefault(o => o.epreuve == epreuve.id).composition.Where(o => o.estSelect == true).Count() > 0 ?
					new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Green) : new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Red);
			}
		}

        //Choix du combat comme décisif
        private void ButOk_Click(object sender, RoutedEventArgs e)
        {
            if (this._combat == null) return;

            int? selectedEpreuve = default(int?);

            // Children are walked in the order loadCombat added them. The first checked box in row
            // order therefore wins, and any other ticked rows are ignored.
            foreach (var item in GR_CompositionEquipe.Children)
            {
                if(item is Grid)
                {
                    foreach (var item2 in (item as Grid).Children)
                    {
                        if (item2 is CheckBox && (item2 as CheckBox).IsChecked == true)
                        {
                            selectedEpreuve = (item2 as CheckBox).Tag as int?;
                            break;
                        }
                    }
                    // Stops the outer walk once a checked box has been found inside an inner grid.
                    if (selectedEpreuve != null)
                    {
                        break;
                    }
                }
            }



            // With no ticked row, or no bout of that class, the window stays open and DialogResult
            // is left unset.
            if (selectedEpreuve == null) return;

            List<Rencontre> rencontres = DialogControleur.DC.ServerData.Deroulement.Rencontres.Where(o => o.combat == this._combat.id).ToList();
            // If several bouts share the class, the first one in collection order serves as the
            // base for the new bout.
            var rencontreBase = rencontres.FirstOrDefault(o => o.CatePoids == selectedEpreuve);

            if (rencontreBase == null) return;

            this.CreateRencontre(rencontreBase);

            // DialogResult is set only after the bout has been created, so the caller sees true
            // only when a class was chosen and a base bout was found.
            DialogResult = true;
            Close();
        }

        /// <summary>
        /// Génération de la rencontre décissive
        /// </summary>
        private void CreateRencontre(Rencontre rencontreBase)
        {
            DialogControleur dc = DialogControleur.DC;

            // The three timing values are copied from the base bout so that the decisive bout runs
            // with the same limits.
            int tempsHippon = rencontreBase.tempsHippon;
            int tempsWazaAri = rencontreBase.tempsWazaAri;
            int tempsYuko = rencontreBase.tempsYuko;

            // The new bout comes from the manager. Its scores, penalties, referees and time
            // counters are then reset to zero, and all three timestamps are set to the current
            // time.
            Rencontre item = DialogControleur.Manager.ManagerDeroulement.CreateRencontre();
            item.combat = this._combat.id;
            item.CatePoids = rencontreBase.CatePoids;
            item.score1 = 0;
            item.penalite1 = 0;
            item.score2 = 0;
            item.penalite2 = 0;
            item.programmation = DateTime.Now;
            item.fin = DateTime.Now;
            item.debut = DateTime.Now;
            item.temps = 0;
            item.etat = 0;
            item.arbitre1 = 0;
            item.arbitre2 = 0;
            item.arbitre3 = 0;
            item.vainqueur = null;
            item.tempsRecuperation = 0;
            item.tempsCombat = 0;
            item.tempsHippon = tempsHippon;
            item.tempsWazaAri = tempsWazaAri;
            item.tempsYuko = tempsYuko;
            // These flags mark the bout as golden score, new and decisive, and it takes the same
            // judokas as the base bout.
            item.goldenScore = true;
            item.isNewRencontre = true;
            item.estDecisif = true;

            item.judoka1 = rencontreBase.judoka1;
            item.judoka2 = rencontreBase.judoka2;
            // Null details become an empty string; any other value is copied as is.
            item.details = rencontreBase.details != null ? rencontreBase.details : string.Empty;

            DialogControleur.CS.SetCouleurs();
            DialogControleur.CS.InitKinzas();
            DialogControleur.SPECT.SetCouleurs();

            Judoka j1, j2;
            using (TimedLock.Lock(DialogControleur.DC.ServerData.Participants.Judokas.SyncRoot))
            {
                j1 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontreBase.judoka1);
                j2 = DialogControleur.DC.ServerData.Participants.Judokas.FirstOrDefault(o => o.id == rencontreBase.judoka2);
            }
            // The bout is inserted at index 0 of the shared list only when both judokas still
            // exist. Otherwise it is built but never added, and no composition changes.
            if (j1 != null && j2 != null)
            {
                DialogControleur.DC.ServerData.Deroulement.Rencontres.Insert(0,item);

                ObservableCollection<SelectJudokaStruct> equipe1 = new ObservableCollection<SelectJudokaStruct>();
                equipe1.Add(new SelectJudokaStruct()
                {
                    judoka = j1.id,
                    estSelect = true,
                    estActif = true
                });
                ObservableCollection<SelectJudokaStruct> equipe2 = new ObservableCollection<SelectJudokaStruct>();
                equipe2.Add(new SelectJudokaStruct()
                {
                    judoka = j2.id,
                    estSelect = true,
                    estActif = true
                });

                // These entries are keyed by the combat's own epreuve, not by the bout's
                // CatePoids.
                CompositionEquipeStruct c_equipe1 = new CompositionEquipeStruct() { epreuve = this._combat.epreuve, composition = equipe1 };
                CompositionEquipeStruct c_equipe2 = new CompositionEquipeStruct() { epreuve = this._combat.epreuve, composition = equipe2 };

                CompositionCombatStruct compo_combat = dc.CompositionCombat.FirstOrDefault(o => o.Combat == this._combat.id);

                // A combat with no composition yet gets a new entry holding just these two sides.
                // Otherwise the two entries are appended to its existing sides.
                if (compo_combat == null)
                    dc.CompositionCombat.Add(new CompositionCombatStruct() { Combat = this._combat.id, equipe1 = new ObservableCollection<CompositionEquipeStruct>() { c_equipe1 }, equipe2 = new ObservableCollection<CompositionEquipeStruct>() { c_equipe2 } });
                else
                {
                    compo_combat.equipe1.Add(c_equipe1);
                    compo_combat.equipe2.Add(c_equipe2);
                }
            }
		}

		private void ButLancerTirage_Click(object sender, RoutedEventArgs e)
		{
            List<Epreuve> selectedEpreuves = new List<Epreuve>();

            int? selectedEpreuve = default(int?);
            foreach (var item in GR_CompositionEquipe.Children)
            {
                if (item is Grid)
                {
                    foreach (var item2 in (item as Grid).Children)
                    {
                        if (item2 is CheckBox && (item2 as CheckBox).IsChecked == true)
                        {
                            selectedEpreuve = (item2 as CheckBox).Tag as int?;
                            Epreuve epreuve = this._epreuves.FirstOrDefault(o => o.id == selectedEpreuve);
                            if (epreuve != null)
                            {
                                selectedEpreuves.Add(epreuve);
                            }
                        }
                    }
                }
            }
		}

		#endregion Events

	}
}
