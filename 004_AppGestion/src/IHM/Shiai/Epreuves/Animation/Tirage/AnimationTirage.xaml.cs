using AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.Poule;
using AppGestion.IHM.Tools.Animation;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using Tools.Enum;

namespace AppGestion.IHM.Shiai.Epreuves.Animation.Tirage
{
    /// <summary>
    /// Animation du tirage d'une phase shiai sur l'écran de projection : le shiai ne tire que des
    /// poules (TirageControl), posées dans Canvas1 ; chaque judoka, dans l'ordre du tirage, rejoint
    /// sa place et l'arrivée suivante part quand la précédente se termine.
    /// </summary>
    public partial class AnimationTirage : UserControl
    {
        /// <summary>
        /// Repères d'une arrivée : apparition (t0 à t1), pause (t1 à t2), placement (t2 à t3).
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

        /// <summary>
        /// duree : durée totale en secondes, partagée entre les judokas ; 0 ou moins : 3 s par judoka.
        /// </summary>
        public AnimationTirage(Phase phase, int duree)
        {
            InitializeComponent();
            _phase = phase;
            _duree = duree;
        }

        public void Draw(JudoEntities DC)
        {
            List<Participant> participants = DC.Participant.Where(o => o.phase == _phase.id && o.judoka > 0 && o.poule > 0).ToList().OrderBy(o => o.ordreTirage).ToList();
            List<int> poules = participants.Select(o => o.poule).Distinct().OrderBy(o => o).ToList();
            int nbcol = AnimationPoule.GetNbColonne(poules.Count);
            int nbligne = (poules.Count + nbcol - 1) / nbcol;
            for (int i = 0; i < nbcol; i++)
            {
                Canvas1.ColumnDefinitions.Add(new ColumnDefinition());
            }
            for (int i = 0; i < nbligne; i++)
            {
                Canvas1.RowDefinitions.Add(new RowDefinition());
            }

            Dictionary<int, AnimationPoule> controles = new Dictionary<int, AnimationPoule>();
            for (int i = 0; i < poules.Count; i++)
            {
                AnimationPoule control = new AnimationPoule(poules[i], nbcol, nbligne);
                // Une place vide (id 0) par judoka de la poule, remplie à son arrivée
                foreach (Participant p in participants.Where(o => o.poule == poules[i]))
                {
                    control.Participant.Add(new TirageParticipantStruct { id = 0, nom = "" });
                }
                Grid.SetColumn(control, i % nbcol);
                Grid.SetRow(control, i / nbcol);
                Canvas1.Children.Add(control);
                control.OnEndToInit += (sender) => Suivant();
                _anims.Add(control);
                controles.Add(poules[i], control);
            }

            foreach (Participant p in participants)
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
                _tirage.Add(new KeyValuePair<IAnimationTirage, TirageParticipantStruct>(controles[p.poule], res));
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

        /// <summary>
        /// Fenêtre fermée : les poules ignorent les arrivées suivantes.
        /// </summary>
        public void UI_Closed()
        {
            foreach (IAnimationTirage anim in _anims)
            {
                anim.Close();
            }
        }

        /// <summary>
        /// Anime le judoka suivant ; le dernier rend aux poules leur pleine opacité.
        /// </summary>
        private void Suivant()
        {
            if (_index >= _tirage.Count)
            {
                return;
            }
            KeyValuePair<IAnimationTirage, TirageParticipantStruct> item = _tirage[_index++];
            item.Key.AnimeTableauToInit(Canvas1, _anims, item.Value, null, _index == _tirage.Count);
        }
    }
}
