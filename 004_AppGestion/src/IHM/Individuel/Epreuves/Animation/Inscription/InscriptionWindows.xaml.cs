/*
 * Displays the judokas entered in one event as a grid of cards. Update takes the entries from
 * DialogControleur.DC.vjudokas whose idepreuve matches the event and that pass PeuxParticiter,
 * then refreshes the working list _les_participants. Known entries that have left the selection
 * are struck through, the rest are refreshed, and new ones are appended. Names and clubs are
 * padded to a shared width and the list is sorted, then the bound collection is put in the same
 * order by inserts and moves. Draw does nothing until the UniformGrid's Loaded event has stored
 * the panel.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Epreuves.Animation.Inscription
{
    /// <summary>
    /// Logique d'interaction pour AnimationInscription.xaml
    /// </summary>
    public partial class AnimationInscription : UserControl
    {
        #region Variable

        /// <summary>
        /// _participants is bound to ListParticipant, while _les_participants is the working list;
        /// that list is padded and sorted before its order is copied into _participants.
        /// </summary>
        private System.Collections.ObjectModel.ObservableCollection<InscriptionStruct> _participants = new System.Collections.ObjectModel.ObservableCollection<InscriptionStruct>();
        private List<InscriptionStruct> _les_participants = new List<InscriptionStruct>();
        private vue_epreuve _epreuve = null;
        /// <summary>
        /// Set by UniformGrid1_Loaded; it is null until the grid has loaded.
        /// </summary>
        private UniformGrid _item_panel = null;

        #endregion Variable

        #region Construteur

        public AnimationInscription(vue_epreuve epreuve)
        {
            InitializeComponent();
            _epreuve = epreuve;
            this.ListParticipant.ItemsSource = _participants;
            this.Title.Text = "Liste des judokas :  " + _epreuve.nom_catepoids + " Kg";

            // Overrides J1Background in this control's own resources with the value of
            // ColorNeutreBackground, so lookups from inside the control resolve to it.
            this.Resources.Remove("J1Background");
            this.Resources.Add("J1Background", this.Resources["ColorNeutreBackground"]);
        }
        #endregion Construteur

        #region Method public


        public void Draw()
        {
            if (this._item_panel != null) Update();
        }

        public void Update()
        {
            List<vue_judoka> judokaEpr = AppGestion.Controles.DialogControleur.DC.vjudokas.Where(o => o.idepreuve == _epreuve.id && o.PeuxParticiter()).ToList();

            // Entries are never removed: a judoka that is no longer in the filtered list keeps its
            // place and is only struck through.
            foreach (InscriptionStruct participant in this._les_participants)
            {
                vue_judoka judoka_recherche = judokaEpr.FirstOrDefault(o => o.id == participant.id);
                if (judoka_recherche == null || !judoka_recherche.PeuxParticiter())
                {
                    participant.decoration = "Strikethrough";
                    continue;
                }
                participant.decoration = "";
                participant.club = judoka_recherche.clubNomCourt;
                // Shown as the surname plus the first initial of prenom, which must have at least
                // one character.
                participant.nom = judoka_recherche.nom + " " + judoka_recherche.prenom.Substring(0, 1) + ".";
                

                participant.serie = AnimationTools.GetTextSerie(judoka_recherche);
                participant.isSerie = judoka_recherche.serie > 0;
                // When abr3 is null, the previous flag is kept rather than cleared.
                if(judoka_recherche.Pays.abr3 != null) participant.flag = new System.Windows.Media.Imaging.BitmapImage(new Uri(ConstantFile.MediaFlags_dir + judoka_recherche.Pays.abr3 + ".svg_800.png"));
            }
            foreach (vue_judoka participant in judokaEpr)
            {
                InscriptionStruct exist = this._les_participants.FirstOrDefault(o => o.id == participant.id);
                if (exist == null)
                {
                    this._les_participants.Add(new InscriptionStruct
                    {
                        nom = participant.nom + " " + participant.prenom.Substring(0, 1) + ".",
                        club = participant.clubNomCourt,
                        id = participant.id,
                        serie = AnimationTools.GetTextSerie(participant),
                        isSerie = participant.serie > 0,
                        decoration = "",
                        flag = (participant.Pays.abr3 != null) ? new System.Windows.Media.Imaging.BitmapImage(new Uri(ConstantFile.MediaFlags_dir + participant.Pays.abr3 + ".svg_800.png")) : null
                    });
                }
            }
            if (_les_participants.Count > 0)
            {
                // The padding width is the length at the 75th percentile rather than the maximum,
                // so a few long names don't widen every entry. For example, with 8 entries the
                // index is 6, the seventh-shortest length. Longer strings are left as they are;
                // shorter ones are right-padded with spaces by the negative alignment, so a width
                // of 10 turns "Nom P." into "Nom P.    ".
                int index = _les_participants.Count * 3 / 4;
                index = (index >= _les_participants.Count) ? _les_participants.Count - 1 : index;
                int max_name = _les_participants.Select(o => o.nom).OrderBy(o => o.Length).ElementAt(index).Length;
                int max_club = _les_participants.Select(o => o.club).OrderBy(o => o.Length).ElementAt(index).Length;

                foreach (InscriptionStruct item in _les_participants)
                {
                    item.nom = (item.nom.Length > max_name) ? item.nom : String.Format("{0," + (-max_name).ToString() + "}", item.nom);
                    item.club = (item.club.Length > max_club) ? item.club : String.Format("{0," + (-max_club).ToString() + "}", item.club);
                }
            }

            // Uses the ordering that InscriptionStruct defines; the loop below rearranges the
            // bound collection to match it.
            _les_participants.Sort();


            // The grid rows and the card size depend on the participant count and the animation
            // window, and are recomputed on each update.
            if (this._item_panel != null) this._item_panel.Rows = AnimationTools.GetNbColumns(_les_participants.Count);

            double height = AnimationTools.GetHeight(Controles.DialogControleur.windows_individuel.AnimationWin, _les_participants.Count);
            double width = AnimationTools.GetWidth(Controles.DialogControleur.windows_individuel.AnimationWin, _les_participants.Count);

            int count = 0;
            // count is the next target position. Items not yet in the bound collection are
            // inserted there with the current size. Existing items get their fields copied and are
            // moved there, so the view keeps its elements rather than rebuilding them.
            foreach (InscriptionStruct item in this._les_participants)
            {
                int i = this._participants.IndexOf(item);
                if (i == -1)
                {
                    item.width = width;
                    item.height = height;
                    this._participants.Insert(count, item);
                    count++;
                    continue;
                }
                this._participants.ElementAt(i).id = item.id;
                this._participants.ElementAt(i).nom = item.nom;
                this._participants.ElementAt(i).club = item.club;
                this._participants.ElementAt(i).serie = item.serie;
                this._participants.ElementAt(i).decoration = item.decoration;
                this._participants.ElementAt(i).isSerie = item.isSerie;
                this._participants.ElementAt(i).width = width;
                this._participants.ElementAt(i).height = height;
                this._participants.ElementAt(i).flag = item.flag;
                this._participants.Move(i, count);
                count++;
            }
        }

        private void UniformGrid1_Loaded(object sender, RoutedEventArgs e)
        {
            // Stores the panel so later Draw calls take effect, then runs the first Update.
            this._item_panel = (UniformGrid)sender;
            this.Update();
        }





        #endregion Method public

        #region Method private

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {
        }

        #endregion Method private

    }
}
