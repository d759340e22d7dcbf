/*
 * Shows the registration list for one team event and keeps it in step with the shared data in
 * DialogControleur.DC. Update refreshes existing entries and adds any team that has at least one
 * eligible judoka in this event, then pads names and clubs, sorts the list and syncs it into the
 * observable collection bound to ListParticipant. Existing displayed items are updated and moved
 * rather than recreated. _les_participants is the working list and lasts across calls;
 * _participants is what the UI shows. The first Update runs when the UniformGrid loads, and Draw
 * refreshes only after that.
 */
namespace AppGestion.IHM.Equipes.Epreuves.Animation.Inscription
{
    public partial class AnimationInscription : System.Windows.Controls.UserControl
    {
        // Fields
        private System.Collections.ObjectModel.ObservableCollection<AppGestion.IHM.Tools.Animation.InscriptionStruct> _participants = new System.Collections.ObjectModel.ObservableCollection<AppGestion.IHM.Tools.Animation.InscriptionStruct>();
        /// <summary>
        /// Entries are never removed from this list; a team that no longer qualifies stays in it
        /// and is struck through.
        /// </summary>
        private System.Collections.Generic.List<AppGestion.IHM.Tools.Animation.InscriptionStruct> _les_participants = new System.Collections.Generic.List<AppGestion.IHM.Tools.Animation.InscriptionStruct>();
        private AppGestion.noyau.model.vue_epreuve_equipe _epreuve;
        /// <summary>
        /// Set by UniformGrid1_Loaded; it stays null until then, which is what Draw tests.
        /// </summary>
        private System.Windows.Controls.Primitives.UniformGrid _item_panel;

        // Constructor
        public AnimationInscription(AppGestion.noyau.model.vue_epreuve_equipe epreuve)
        {
            this.InitializeComponent();
            _epreuve = epreuve;
            this.ListParticipant.ItemsSource = _participants;
            this.Title.Text = "Liste des équipes :  " + _epreuve.nom;
            // The J1Background key is replaced. Its colour comes from lib_sexe: "F" picks the
            // women's colour and any other value the men's. The first vue_epreuve linked to this
            // event wins, and the event's own lib_sexe is used only when none is linked.
            this.Resources.Remove("J1Background");
            if (System.Linq.Enumerable.FirstOrDefault(AppGestion.Controles.DialogControleur.DC.vepreuves, (AppGestion.noyau.model.vue_epreuve o) => o.id_epreuve_equipe == this._epreuve.id) != null)
            {
                this.Resources.Add("J1Background", this.Resources[System.Linq.Enumerable.FirstOrDefault(AppGestion.Controles.DialogControleur.DC.vepreuves, (AppGestion.noyau.model.vue_epreuve o) => o.id_epreuve_equipe == this._epreuve.id).lib_sexe == "F" ? "ColorFemmeBackground" : "ColorHommeBackground"]);
            }
            else
            {
                this.Resources.Add("J1Background", this.Resources[_epreuve.lib_sexe == "F" ? "ColorFemmeBackground" : "ColorHommeBackground"]);
            }
        }

        // Methods
        public void Draw()
        {
            // Does nothing until the grid has loaded, since the first Update is run by
            // UniformGrid1_Loaded.
            if (_item_panel != null)
            {
                Update();
            }
        }

        public void Update()
        {
            // list keeps only this event's judokas that pass PeuxParticiter, while list2 holds
            // every team, so a team qualifies only through its members in list.
            System.Collections.Generic.List<AppGestion.noyau.model.vue_judoka> list = System.Linq.Enumerable.ToList(System.Linq.Enumerable.Where(AppGestion.Controles.DialogControleur.DC.vjudokas, (AppGestion.noyau.model.vue_judoka o) => o.idepreuve_equipe == _epreuve.id && o.PeuxParticiter()));
            System.Collections.Generic.List<AppGestion.noyau.model.Equipe> list2 = System.Linq.Enumerable.ToList(AppGestion.Controles.DialogControleur.DC.equipes);
            foreach (AppGestion.IHM.Tools.Animation.InscriptionStruct item in _les_participants)
            {
                AppGestion.noyau.model.Equipe equipe = System.Linq.Enumerable.FirstOrDefault(list2, (AppGestion.noyau.model.Equipe o) => o.id == item.id);
                AppGestion.noyau.model.vue_judoka vue_judoka = equipe == null ? null : System.Linq.Enumerable.FirstOrDefault(list, (AppGestion.noyau.model.vue_judoka o) => o.equipe == equipe.id);
                // Since list is already filtered by PeuxParticiter, a zero count means that no
                // member of the team is in list. A team that is gone from DC.equipes, or whose
                // members all became ineligible, keeps its old name and club and is struck
                // through.
                if (equipe == null || System.Linq.Enumerable.Count(list, (AppGestion.noyau.model.vue_judoka o) => o.equipe == equipe.id && o.PeuxParticiter()) == 0)
                {
                    item.decoration = "Strikethrough";
                }
                else
                {
                    item.decoration = "";
                    // vue_judoka cannot be null here because the count above was non-zero.
                    item.club = System.Linq.Enumerable.FirstOrDefault(AppGestion.Controles.DialogControleur.DC.Clubs, (AppGestion.noyau.model.Club o) => o.id == equipe.club).nomCourt;
                    item.nom = equipe.libelle;
                    item.serie = AppGestion.IHM.Tools.Animation.AnimationTools.GetTextSerie(System.Linq.Enumerable.FirstOrDefault(list, (AppGestion.noyau.model.vue_judoka o) => o.equipe == equipe.id));
                    item.isSerie = vue_judoka.serie > 0;
                    // The flag is left as it was when there is no country or no three-letter code.
                    if (vue_judoka.Pays != null && vue_judoka.Pays.abr3 != null)
                    {
                        item.flag = new System.Windows.Media.Imaging.BitmapImage(new System.Uri(global::Tools.Enum.ConstantFile.MediaFlags_dir + vue_judoka.Pays.abr3 + ".svg_800.png"));
                    }
                }
            }
            foreach (AppGestion.noyau.model.Equipe item2 in list2)
            {
                // Teams already in the working list are skipped here because the first loop has
                // already refreshed them.
                if (System.Linq.Enumerable.Count(list, (AppGestion.noyau.model.vue_judoka o) => o.equipe == item2.id && o.PeuxParticiter()) != 0)
                {
                    AppGestion.IHM.Tools.Animation.InscriptionStruct inscriptionStruct = System.Linq.Enumerable.FirstOrDefault(_les_participants, (AppGestion.IHM.Tools.Animation.InscriptionStruct o) => o.id == item2.id);
                    if (inscriptionStruct == null)
                    {
                        AppGestion.noyau.model.vue_judoka judoka = System.Linq.Enumerable.FirstOrDefault(list, (AppGestion.noyau.model.vue_judoka o) => o.equipe == item2.id);
                        _les_participants.Add(new AppGestion.IHM.Tools.Animation.InscriptionStruct
                        {
                            nom = item2.libelle,
                            club = System.Linq.Enumerable.FirstOrDefault(AppGestion.Controles.DialogControleur.DC.Clubs, (AppGestion.noyau.model.Club o) => o.id == item2.club).nomCourt,
                            id = item2.id,
                            serie = AppGestion.IHM.Tools.Animation.AnimationTools.GetTextSerie(judoka),
                            isSerie = judoka.serie > 0,
                            decoration = "",
                            flag = (item2.Pays == null || item2.Pays.abr3 == null) ? null : new System.Windows.Media.Imaging.BitmapImage(new System.Uri(global::Tools.Enum.ConstantFile.MediaFlags_dir + item2.Pays.abr3 + ".svg_800.png"))
                        });
                    }
                }
            }
            if (_les_participants.Count > 0)
            {
                // The display width is the length at the three-quarter point of the sorted
                // lengths. For 10 entries, index = 10*3/4 = 7, so the 8th shortest name sets the
                // width. Shorter values are left-aligned and padded with spaces by "{0,-w}", and
                // longer ones are kept whole. Padding stays on the entries, so later calls measure
                // strings that were already padded.
                int index = _les_participants.Count * 3 / 4;
                index = ((index >= _les_participants.Count) ? (_les_participants.Count - 1) : index);
                int max_name = System.Linq.Enumerable.ElementAt(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Select(_les_participants, (AppGestion.IHM.Tools.Animation.InscriptionStruct o) => o.nom), (string o) => o.Length), index).Length;
                int max_club = System.Linq.Enumerable.ElementAt(System.Linq.Enumerable.OrderBy(System.Linq.Enumerable.Select(_les_participants, (AppGestion.IHM.Tools.Animation.InscriptionStruct o) => o.club), (string o) => o.Length), index).Length;
                foreach (AppGestion.IHM.Tools.Animation.InscriptionStruct les_participant in _les_participants)
                {
                    les_participant.nom = ((les_participant.nom.Length > max_name) ? les_participant.nom : string.Format("{0," + (-max_name).ToString() + "}", les_participant.nom));
                    les_participant.club = ((les_participant.club.Length > max_club) ? les_participant.club : string.Format("{0," + (-max_club).ToString() + "}", les_participant.club));
                }
            }
            // Uses the default comparer of InscriptionStruct; this order becomes the display
            // order.
            _les_participants.Sort();
            if (_item_panel != null)
            {
                _item_panel.Rows = AppGestion.IHM.Tools.Animation.AnimationTools.GetNbColumns(_les_participants.Count);
            }
            // The same size, worked out from the animation window and the entry count, is applied
            // to every entry shown, whether new or already there.
            double height = AppGestion.IHM.Tools.Animation.AnimationTools.GetHeight(AppGestion.Controles.DialogControleur.windows_equipe.AnimationWin, _les_participants.Count);
            double width = AppGestion.IHM.Tools.Animation.AnimationTools.GetWidth(AppGestion.Controles.DialogControleur.windows_equipe.AnimationWin, _les_participants.Count);
            int pos = 0;
            foreach (AppGestion.IHM.Tools.Animation.InscriptionStruct les_participant2 in _les_participants)
            {
                // An entry that is not shown yet is inserted at pos; one that is already shown
                // gets the new values and moves to pos. The bound collection then ends in sorted
                // order without being cleared. For example, shown [B,A] sorted as [A,B] moves A
                // from 1 to 0, and B is then already at 1.
                int old_pos = _participants.IndexOf(les_participant2);
                if (old_pos == -1)
                {
                    les_participant2.width = width;
                    les_participant2.height = height;
                    _participants.Insert(pos, les_participant2);
                }
                else
                {
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).id = les_participant2.id;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).nom = les_participant2.nom;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).club = les_participant2.club;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).serie = les_participant2.serie;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).decoration = les_participant2.decoration;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).isSerie = les_participant2.isSerie;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).width = width;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).height = height;
                    System.Linq.Enumerable.ElementAt(_participants, old_pos).flag = les_participant2.flag;
                    _participants.Move(old_pos, pos);
                }
                pos++;
            }
        }

        private void UniformGrid1_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
            // If the sender is not a UniformGrid, this is null; Update still runs but skips
            // setting Rows.
            _item_panel = (sender as System.Windows.Controls.Primitives.UniformGrid);
            this.Update();
        }

        private void Border_Loaded(object sender, System.Windows.RoutedEventArgs e)
        {
        }
    }
}
