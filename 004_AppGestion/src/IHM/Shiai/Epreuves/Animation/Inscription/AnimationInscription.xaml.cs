/*
 * Shows the judokas entered in one event as a grid of name, club, series and flag cells. `Update`
 * rebuilds the master list `_les_participants` from the judokas of the event that can still take
 * part, pads the names and clubs, and sorts the list. It then brings the bound `_participants`
 * collection into the same order by inserting new entries and moving existing ones. The first
 * `Update` runs when the `UniformGrid` loads, and `Draw` does nothing until then, because sizing
 * needs both the panel and the animation window.
 */
using AppGestion.Controles;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using Tools.Enum;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace AppGestion.IHM.Shiai.Epreuves.Animation.Inscription
{
    /// <summary>
    /// Logique d'interaction pour AnimationInscription.xaml
    /// </summary>
    public partial class AnimationInscription : UserControl
    {
        /// <summary>
        /// Bound to `ListParticipant`; `Update` reorders it in place with `Insert` and `Move`
        /// instead of replacing it.
        /// </summary>
        private ObservableCollection<InscriptionStruct> _participants = new ObservableCollection<InscriptionStruct>();
        /// <summary>
        /// Master list kept across `Update` calls; entries are added but never removed, and a
        /// judoka who drops out stays with a strikethrough.
        /// </summary>
        private List<InscriptionStruct> _les_participants = new List<InscriptionStruct>();
        private vue_epreuve _epreuve = null;
        /// <summary>
        /// Null until `UniformGrid1_Loaded` stores the panel; `Draw` uses it to tell whether the
        /// grid exists yet.
        /// </summary>
        private System.Windows.Controls.Primitives.UniformGrid _item_panel = null;

        public AnimationInscription(vue_epreuve epreuve)
        {
            InitializeComponent();
            
            _epreuve = epreuve;
            ListParticipant.ItemsSource = _participants;
            Title.Text = "Liste des judokas :  " + _epreuve.nom;

            //on met la couleur de l'animation en fonction du sexe;
            Resources.Remove("J1Background");
            // `lib_sexe` "F" picks the female colour resource, anything else the male one; the key
            // is removed first because adding a key that already exists throws.
            Resources.Add("J1Background", Resources[epreuve.lib_sexe=="F"?"ColorFemmeBackground":"ColorHommeBackground"]);

        }

        #region private methode

        public void Draw()
        {
            if (_item_panel != null)
                Update();
        }

        public void Update()
        {
            // Only judokas of this event that pass `PeuxParticiter` are kept, so a judoka missing
            // from this list has left or can no longer compete.
            List<vue_judoka> judokas = DialogControleur.DC.vjudokas.Where(o => o.idepreuve == _epreuve.id && o.PeuxParticiter()).ToList();

            foreach (InscriptionStruct participant in _les_participants)
            {
                vue_judoka judoka = judokas.FirstOrDefault(o => o.id == participant.id);
                // A struck-through entry keeps the name, club and flag it had before.
                if (judoka == null || !judoka.PeuxParticiter())
                {
                    participant.decoration = "Strikethrough";
                }
                else
                {
                    participant.decoration = "";
                    participant.club = judoka.clubNomCourt;
                    // The first letter of `prenom` is taken, so `prenom` must be non-empty or
                    // `Substring` throws.
                    participant.nom = judoka.nom + " " + judoka.prenom.Substring(0, 1) + ".";
                    participant.serie = AnimationTools.GetTextSerie(judoka);
                    participant.isSerie = (judoka.serie > 0);
                    // With no `abr3` the previous flag image is kept.
                    if (judoka.Pays.abr3 != null)
                    {
                        participant.flag = new BitmapImage(new Uri(ConstantFile.MediaFlags_dir + judoka.Pays.abr3 + ".svg_800.png"));
                    }
                }
            }

            foreach (vue_judoka judoka in judokas)
            {
                // Matching is by `id`, so a judoka already in the master list is never added
                // twice.
                InscriptionStruct i = _les_participants.FirstOrDefault(o => o.id == judoka.id);
                if (i == null)
                {
                    _les_participants.Add(
                        new InscriptionStruct
                        {
                            nom = judoka.nom + " " + judoka.prenom.Substring(0, 1) + ".",
                            club = judoka.clubNomCourt,
                            id = judoka.id,
                            serie = AnimationTools.GetTextSerie(judoka),
                            isSerie = (judoka.serie > 0),
                            decoration = "",
                            flag = (judoka.Pays.abr3 != null) ? new BitmapImage(new Uri(ConstantFile.MediaFlags_dir + judoka.Pays.abr3 + ".svg_800.png")) : null,
                        }
                    );
                }
            }

            if (_les_participants.Count > 0)
            {
                //--on calcule les formatage des textes--

                //on prend le plus grande nom au 3/4...
                int nb = _les_participants.Count * 3 / 4;
                nb = (nb >= _les_participants.Count) ? _les_participants.Count - 1 : nb;
                int width_max_nom = _les_participants.Select(o => o.nom).OrderBy(o => o.Length).ElementAt(nb).Length;
                int width_max_club = _les_participants.Select(o => o.club).OrderBy(o => o.Length).ElementAt(nb).Length;

                foreach (var o in _les_participants)
                {
                    // `{0,-n}` left-aligns and pads with spaces to n characters; a longer text is
                    // left as it is.
                    o.nom = (o.nom.Length > width_max_nom) ? o.nom : string.Format("{0," + (-width_max_nom).ToString() + "}", o.nom);
                    o.club = (o.club.Length > width_max_club) ? o.club : string.Format("{0," + (-width_max_club).ToString() + "}", o.club);
                }
            }


            // `Sort` with no comparer relies on the ordering that `InscriptionStruct` defines.
            _les_participants.Sort();


            if (_item_panel != null)
                _item_panel.Rows = AnimationTools.GetNbColumns(_les_participants.Count);

            //pour savoir si scale est dispo, il faut que la window soit cree au moment de l'appel de cette function
            double height = AnimationTools.GetHeight(DialogControleur.windows_shiai.AnimationWin, _les_participants.Count);
            double width = AnimationTools.GetWidth(DialogControleur.windows_shiai.AnimationWin, _les_participants.Count);

            // `pos` is the target index; after the loop the bound list follows the sorted master
            // order.
            int pos = 0;
            foreach (InscriptionStruct i in _les_participants)
            {
                // -1 means the entry is not displayed yet.
                int old_pos = _participants.IndexOf(i);
                //reproduction du tableau cree dans EpreuveAnimationControleur

                if (old_pos == -1)
                {
                    i.width = width;
                    i.height = height;

                    // A new entry gets the shared cell size before it is inserted at its sorted
                    // position.
                    _participants.Insert(pos, i);
                }
                else
                {
                    _participants.ElementAt(old_pos).id = i.id;
                    _participants.ElementAt(old_pos).nom = i.nom;
                    _participants.ElementAt(old_pos).club = i.club;
                    _participants.ElementAt(old_pos).serie = i.serie;
                    _participants.ElementAt(old_pos).decoration = i.decoration;
                    _participants.ElementAt(old_pos).isSerie = i.isSerie;
                    _participants.ElementAt(old_pos).width = width;
                    _participants.ElementAt(old_pos).height = height;
                    _participants.ElementAt(old_pos).flag = i.flag;

                    // After its fields are refreshed, the entry moves to `pos`, and the view
                    // animates the change rather than rebuilding.
                    _participants.Move(old_pos, pos);
                }

                pos++;
            }



        }

        #endregion

        /// <summary>
        /// The first `Update` happens here, once the panel exists to receive its row count.
        /// </summary>
        private void UniformGrid1_Loaded(object sender, RoutedEventArgs e)
        {
            _item_panel = ((System.Windows.Controls.Primitives.UniformGrid)sender);

            Update();
        }

        private void Border_Loaded(object sender, RoutedEventArgs e)
        {

        }
    }
}
