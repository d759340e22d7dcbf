using AppGestion.Controles;
using AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Poule;
using AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Tableau;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Tools.Enum;

namespace AppGestion.IHM.Equipes.Epreuves.Animation.Tirage
{
    /// <summary>
    /// Animation du tirage d'une phase : une poule (ou un quart de tableau) par panneau, les équipes
    /// y arrivent une à une dans l'ordre du tirage
    /// </summary>
    public partial class AnimationTirage : UserControl
    {
        // Instants d'une arrivée : grossit de t0 à t1, reste affichée jusqu'à t2, rejoint sa place à t3
        public static TimeSpan t0 = TimeSpan.Zero;
        public static TimeSpan t1;
        public static TimeSpan t2;
        public static TimeSpan t3;

        private Phase _phase = null;
        private IList<IAnimationTirage> _anims = new List<IAnimationTirage>();
        private List<KeyValuePair<IAnimationTirage, TirageParticipantStruct>> _sequence = new List<KeyValuePair<IAnimationTirage, TirageParticipantStruct>>();
        private int _index = 0;

        private int _duree = -1;

        /// <summary>
        /// duree : durée totale en secondes, partagée entre les équipes ; 0 ou moins : 3 s par équipe
        /// </summary>
        public AnimationTirage(Phase phase, int duree)
        {
            InitializeComponent();
            _phase = phase;
            _duree = duree;
        }

        public void Draw(JudoEntities DC)
        {
            List<Participant> participants = DC.Participant.Where(o => o.phase == _phase.id && o.position != 0).OrderBy(o => o.ordreTirage).ToList();
            if (participants.Count == 0)
                return;

            IDictionary<int, IAnimationTirage> panneaux = new Dictionary<int, IAnimationTirage>();
            int quart = 1;
            if (_phase.typePhase == (int)TypeTableauEnum.POULE)
            {
                List<int> poules = participants.Select(o => o.poule).Distinct().OrderBy(o => o).ToList();
                int max = poules.Max(p => participants.Count(o => o.poule == p));
                int nbcol = Math.Max(1, AnimationPoule.GetNbColonne(poules.Count, max));
                int nbligne = (poules.Count + nbcol - 1) / nbcol;
                for (int i = 0; i < poules.Count; i++)
                {
                    AnimationPoule anim = new AnimationPoule(poules[i], max, nbcol, nbligne);
                    // Une place vide (id 0) par équipe de la poule, remplie à son arrivée
                    foreach (Participant p in participants.Where(o => o.poule == poules[i]))
                        anim.Participant.Add(new TirageParticipantStruct { id = 0, nom = "" });
                    Place(anim, i / nbcol, i % nbcol);
                    panneaux[poules[i]] = anim;
                }
            }
            else
            {
                int total = 2;
                while (total < participants.Max(o => o.position))
                    total *= 2;
                // Un quart montre 8 combats : 2 équipes chacun sous 64 places, 4 au-delà
                quart = total < 64 ? 16 : 32;
                int nbtab = (total + quart - 1) / quart;
                AnimationTableauQuart.positions_total = total;
                AnimationTableauQuart.nbcontrol_total = nbtab;
                for (int tab = 1; tab <= nbtab; tab++)
                {
                    AnimationTableauQuart anim = new AnimationTableauQuart(tab);
                    anim.Participant = new System.Collections.ObjectModel.ObservableCollection<TirageParticipantStruct>(
                        Enumerable.Range((tab - 1) * quart + 1, Math.Min(quart, total)).Select(pos => new TirageParticipantStruct { id = 0, position = pos, nom = "" }));
                    // Tableaux impairs à gauche, pairs à droite
                    Place(anim, (tab - 1) / 2, (tab - 1) % 2);
                    panneaux[tab] = anim;
                }
            }

            foreach (Participant p in participants)
            {
                Equipe equipe = DialogControleur.DC.equipes.FirstOrDefault(o => o.id == p.judoka);
                vue_judoka judoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == p.judoka);
                TirageParticipantStruct s = new TirageParticipantStruct
                {
                    id = p.judoka,
                    position = p.position,
                    nom = equipe != null ? equipe.libelle : "",
                    serie = AnimationTools.GetTextSerie(judoka),
                    isSerie = judoka != null && judoka.serie > 0,
                    flag = (equipe != null && equipe.Pays != null && equipe.Pays.abr3 != null) ? new BitmapImage(new Uri(ConstantFile.MediaFlags_dir + equipe.Pays.abr3 + ".svg_800.png")) : null
                };
                int cle = _phase.typePhase == (int)TypeTableauEnum.POULE ? p.poule : (p.position - 1) / quart + 1;
                _sequence.Add(new KeyValuePair<IAnimationTirage, TirageParticipantStruct>(panneaux[cle], s));
            }

            double pas = _duree > 0 ? (double)_duree / _sequence.Count : 3;
            t1 = TimeSpan.FromSeconds(pas / 3);
            t2 = TimeSpan.FromSeconds(2 * pas / 3);
            t3 = TimeSpan.FromSeconds(pas);
        }

        private void Place(UserControl anim, int ligne, int colonne)
        {
            while (Canvas1.RowDefinitions.Count <= ligne)
                Canvas1.RowDefinitions.Add(new RowDefinition());
            while (Canvas1.ColumnDefinitions.Count <= colonne)
                Canvas1.ColumnDefinitions.Add(new ColumnDefinition());
            Grid.SetRow(anim, ligne);
            Grid.SetColumn(anim, colonne);
            Canvas1.Children.Add(anim);
            _anims.Add((IAnimationTirage)anim);
            // Chaque arrivée terminée lance la suivante
            ((IAnimationTirage)anim).OnEndToInit += (sender) => Suivant();
        }

        public void LanceAnimation()
        {
            _index = 0;
            Suivant();
        }

        private void Suivant()
        {
            if (_index >= _sequence.Count)
                return;
            KeyValuePair<IAnimationTirage, TirageParticipantStruct> s = _sequence[_index++];
            using (JudoEntities DC = new JudoEntities(DialogControleur.DC.ChaineConnexion))
            {
                s.Key.AnimeTableauToInit(Canvas1, _anims, s.Value, DC, _index == _sequence.Count);
            }
        }

        /// <summary>
        /// Fenêtre fermée : les panneaux ignorent les arrivées suivantes
        /// </summary>
        public void UI_Closed()
        {
            foreach (IAnimationTirage anim in _anims)
                anim.Close();
        }
    }
}
