using AppGestion.IHM.Individuel.Epreuves.Animation.Tirage.Poule;
using AppGestion.IHM.Individuel.Epreuves.Animation.Tirage.Tableau;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Tools.Enum;

namespace AppGestion.IHM.Individuel.Epreuves.Animation.Tirage
{
    /// <summary>
    /// Animation du tirage d'une phase sur l'écran de projection : les poules (ou les quarts de
    /// tableau) sont posées dans Canvas1, puis chaque participant tiré, dans l'ordre du tirage,
    /// rejoint sa place ; l'animation suivante part quand la précédente se termine.
    /// </summary>
    public partial class AnimationTirage : UserControl
    {
        /// <summary>
        /// Repères d'une animation de participant : apparition (t0 à t1), pause (t1 à t2), placement (t2 à t3).
        /// </summary>
        public static TimeSpan t0 = TimeSpan.Zero;
        public static TimeSpan t1 = TimeSpan.FromSeconds(1);
        public static TimeSpan t2 = TimeSpan.FromSeconds(2);
        public static TimeSpan t3 = TimeSpan.FromSeconds(3);

        private Phase _phase = null;
        private int _duree = -1;
        private List<IAnimationTirage> _anims = new List<IAnimationTirage>();
        private List<KeyValuePair<IAnimationTirage, TirageParticipantStruct>> _tirage = new List<KeyValuePair<IAnimationTirage, TirageParticipantStruct>>();
        private int _index = 0;
        private bool _isClose = false;

        /// <summary>
        /// duree : durée totale en secondes, partagée entre les participants ; 0 ou moins : 3 s par participant.
        /// </summary>
        public AnimationTirage(Phase phase, int duree)
        {
            InitializeComponent();
            _phase = phase;
            _duree = duree;
        }

        /// <summary>
        /// Construit les poules ou le tableau de la phase avec des places vides, et la liste des
        /// participants à placer dans l'ordre du tirage.
        /// </summary>
        public void Draw(JudoEntities DC)
        {
            Canvas1.Children.Clear();
            Canvas1.RowDefinitions.Clear();
            Canvas1.ColumnDefinitions.Clear();
            _anims.Clear();
            _tirage.Clear();

            List<Participant> participants = DC.Participant.Where(o => o.phase == _phase.id).ToList().OrderBy(o => o.ordreTirage).ToList();
            if (_phase.typePhase == (int)PhaseEnum.POULE)
            {
                DrawPoules(participants);
            }
            else
            {
                DrawTableau(participants);
            }

            double pas = (_duree > 0 && _tirage.Count > 0) ? (double)_duree / _tirage.Count : 3;
            t1 = TimeSpan.FromSeconds(pas / 3);
            t2 = TimeSpan.FromSeconds(2 * pas / 3);
            t3 = TimeSpan.FromSeconds(pas);
        }

        public void LanceAnimation()
        {
            _index = 0;
            Suivant();
        }

        public void UI_Closed()
        {
            _isClose = true;
            foreach (IAnimationTirage anim in _anims)
            {
                anim.Close();
            }
        }

        private void DrawPoules(List<Participant> participants)
        {
            List<int> poules = participants.Where(o => o.poule > 0).Select(o => o.poule).Distinct().OrderBy(o => o).ToList();
            if (poules.Count == 0)
            {
                return;
            }
            int max = poules.Max(p => participants.Count(o => o.poule == p));
            int nbcol = Math.Max(1, AnimationPoule.GetNbColonne(poules.Count, max));
            Grille(nbcol, (poules.Count + nbcol - 1) / nbcol);

            Dictionary<int, AnimationPoule> controles = new Dictionary<int, AnimationPoule>();
            for (int i = 0; i < poules.Count; i++)
            {
                int count = participants.Count(o => o.poule == poules[i]);
                AnimationPoule control = new AnimationPoule(poules[i], count, nbcol, max);
                for (int j = 0; j < count; j++)
                {
                    control.Participant.Add(new TirageParticipantStruct { id = 0, nom = "" });
                }
                Ajoute(control, i % nbcol, i / nbcol);
                controles.Add(poules[i], control);
            }

            foreach (Participant p in participants.Where(o => o.judoka > 0 && o.poule > 0))
            {
                _tirage.Add(new KeyValuePair<IAnimationTirage, TirageParticipantStruct>(controles[p.poule], Cree(p)));
            }
        }

        private void DrawTableau(List<Participant> participants)
        {
            int nb = participants.Count == 0 ? 0 : participants.Max(o => o.position);
            int total = 2;
            while (total < nb)
            {
                total *= 2;
            }
            // Un quart montre 8 combats : 2 participants chacun sous 64 places, 4 au-delà
            int parTab = total < 64 ? 16 : 32;
            int nbTab = (total + parTab - 1) / parTab;
            AnimationTableauQuart.positions_total = total;
            AnimationTableauQuart.nbcontrol_total = nbTab;
            int nbcol = nbTab > 1 ? 2 : 1;
            Grille(nbcol, (nbTab + 1) / 2);

            for (int tab = 1; tab <= nbTab; tab++)
            {
                AnimationTableauQuart control = new AnimationTableauQuart(tab);
                ObservableCollection<TirageParticipantStruct> places = new ObservableCollection<TirageParticipantStruct>();
                for (int pos = (tab - 1) * parTab + 1; pos <= Math.Min(tab * parTab, total); pos++)
                {
                    places.Add(new TirageParticipantStruct { id = 0, position = pos, nom = "" });
                }
                control.Participant = places;
                Ajoute(control, (tab - 1) % nbcol, (tab - 1) / nbcol);
            }

            foreach (Participant p in participants.Where(o => o.judoka > 0 && o.position > 0))
            {
                _tirage.Add(new KeyValuePair<IAnimationTirage, TirageParticipantStruct>(_anims[(p.position - 1) / parTab], Cree(p)));
            }
        }

        private void Grille(int nbcol, int nblignes)
        {
            for (int i = 0; i < nbcol; i++)
            {
                Canvas1.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < nblignes; i++)
            {
                Canvas1.RowDefinitions.Add(new RowDefinition());
            }
        }

        private void Ajoute(UserControl control, int colonne, int ligne)
        {
            Grid.SetColumn(control, colonne);
            Grid.SetRow(control, ligne);
            Canvas1.Children.Add(control);
            IAnimationTirage anim = control as IAnimationTirage;
            anim.OnEndToInit += (sender) => Suivant();
            _anims.Add(anim);
        }

        private TirageParticipantStruct Cree(Participant p)
        {
            vue_judoka j = p.Judoka1;
            TirageParticipantStruct res = new TirageParticipantStruct { id = p.judoka, position = p.position, nom = "", serie = AnimationTools.GetTextSerie(j), isSerie = j != null && j.serie > 0 };
            if (j != null)
            {
                res.nom = j.nom + " " + j.prenom;
                if (j.Pays != null && j.Pays.abr3 != null)
                {
                    res.flag = new BitmapImage(new Uri(ConstantFile.MediaFlags_dir + j.Pays.abr3 + ".svg_800.png"));
                }
            }
            return res;
        }

        /// <summary>
        /// Anime le participant suivant ; le dernier rend aux poules leur pleine opacité.
        /// </summary>
        private void Suivant()
        {
            if (_isClose || _index >= _tirage.Count)
            {
                return;
            }
            KeyValuePair<IAnimationTirage, TirageParticipantStruct> item = _tirage[_index++];
            item.Key.AnimeTableauToInit(Canvas1, _anims, item.Value, null, _index == _tirage.Count);
        }
    }
}
