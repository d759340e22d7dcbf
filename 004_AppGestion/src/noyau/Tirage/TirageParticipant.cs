/*
 * Builds a draw entry for one participant from the entity model and orders such entries for a
 * draw. The constructor reads the participant's club, committee, sector, league and country, or
 * its previous pool, and turns them into string grouping keys and seed values. It then copies two
 * of those keys into Ecartement1 and Ecartement2, as chosen by the echelon argument. CompareTo
 * sorts by these seeds and falls back on the random value. Callers set the random value, draw
 * order and position through properties after construction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.noyau.Tirage
{
    /// <summary>
    /// Participants are equal when they have the same judoka value; CompareTo puts seeded entries
    /// first.
    /// </summary>
    public class TirageParticipant : IEquatable<TirageParticipant>, IComparable<TirageParticipant>
    {
        private int _judoka;
        private string _ecartement1;
        private string _ecartement2;
        private string _club;
        private string _comite;
        private string _secteur;
        private string _ligue;
        private string _pays;
        private int _serie;
        private int _serie2;
        private int _classementAvant;
        private int _ordreTirage;
        private int _position;
        private int _random;

        /// <summary>
        /// For teams, p.judoka holds the team id, which is why it is matched against
        /// vue_judoka.equipe below. When p.judoka is 0, none of the filling branches runs, and
        /// every key, Ecartement1 included, stays null.
        /// </summary>
        public TirageParticipant(model.Participant p, model.Phase phase, JudoEntities DC, EchelonEnum? ecartement_choisi)
        {

            DialogControleur dc = DialogControleur.DC;
            Club club = null;
            Comite comite = null;
            Ligue ligue = null;
            Pays pays = null;
             vue_judoka judoka=null;
            // Negative judoka values get neutral "0" keys and no seed, with the id taken from the
            // participant: p.id 17 gives judoka -17.
            if (p.judoka < 0)
            {
                this._judoka = 0 -p.id;
                this._club = "0";
                this._comite = "0";
                this._secteur = "0";
                this._ligue = "0";
                this._pays = "0";
                this._serie = 0;
                this._serie2 = 0;
                this._classementAvant = p.classementAvant;
            }
            else if (phase is PhaseIndividuelle)
            {
                judoka = p.Judoka1;
                club = judoka.Club;
                comite = judoka.Comite;
                ligue = judoka.Ligue;
                pays = judoka.Pays;
            }
            else if (phase is PhaseEquipe)
            {
                Equipe equipe = p.Equipe1;
                club = equipe.Club;
                comite = equipe.Comite;
                ligue = equipe.Ligue;
                pays = equipe.Pays;
                // Searches the shared vjudokas collection only while holding its SyncRoot, so
                // other code using the same lock cannot change it during the lookup.
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                    judoka = dc.vjudokas.FirstOrDefault(o => o.equipe == p.judoka);
            }
            // Only a phase with no previous phase uses the real club and region keys and the
            // registered seeds.
            if (p.judoka > 0 && phase.precedent == 0)
            {
                // The team branch can leave judoka null when no vue_judoka matches the team; the
                // team is then unseeded.
                int serie = judoka == null ? 0 : judoka.serie;
                int serie2 = judoka == null ? 0 : judoka.serie2;

                this._judoka = p.judoka;
                this._club = club == null ? "0" : club.id;
                this._comite = comite == null ? "0" : comite.id;
                this._secteur = comite == null ? "0" : comite.secteur;
                this._ligue = ligue == null ? "0" : ligue.id;
                this._pays = pays == null ? "0" : pays.abr3;
                this._serie = serie;
                this._serie2 = serie2;
                this._classementAvant = p.classementAvant;
            }
            else if (p.judoka > 0)
            {
                // In a later phase, the previous phase's row for the same judoka supplies the pool
                // the participant came from.
                var pre = DC.Participant.FirstOrDefault(o => o.phase == phase.precedent && o.judoka == p.judoka);
                this._judoka = p.judoka;
                // Every key becomes the previous pool label, so whichever echelon is chosen, the
                // spread in this draw is by pool of origin.
                this._club = "poule " + pre.poule;
                this._comite = "poule " + pre.poule;
                this._secteur = "poule " + pre.poule;
                this._ligue = "poule " + pre.poule;
                this._pays = "poule " + pre.poule;
                // Only pool winners keep their serie. serie2 takes the previous ranking, so a
                // runner-up gets serie2 2 and sorts after winners but before unranked entries.
                this._serie = (p.classementAvant == 1 && judoka != null) ?  judoka.serie :0;
                this._serie2 = p.classementAvant;
                this._classementAvant = p.classementAvant;
            }
            // The default branch covers a null echelon and any value not listed, and uses the club
            // for both keys.
            switch (ecartement_choisi)
            {

                case EchelonEnum.pays:
                    this._ecartement1 = this._pays;
                    this._ecartement2 = this._club;
                    break;
                case EchelonEnum.Ligue:
                    this._ecartement1 = this._ligue;
                    this._ecartement2 = this._club;
                    break;
                case EchelonEnum.secteur:
                    this._ecartement1 = this._secteur;
                    this._ecartement2 = this._club;
                    break;
                case EchelonEnum.Comite:
                    this._ecartement1 = this._comite;
                    this._ecartement2 = this._club;
                    break;
                default:
                    this._ecartement1 = this._club;
                    this._ecartement2 = this._club;
                    break;
            }
        }


       

        /// <summary>
        /// Seeds count only when positive. For example, serie 1 sorts before serie 3, and serie 2
        /// sorts before serie 0. When neither entry has a positive serie, serie2 is used the same
        /// way. Equal seeds, or no seeds at all, fall back on random, so random must be filled for
        /// ties to be broken.
        /// </summary>
        public int CompareTo(TirageParticipant other)
        {
            if (this.serie > 0 && other.serie > 0)
            {
                if (this.serie != other.serie)
                {
                    return this.serie.CompareTo(other.serie);
                }
                else return this.random.CompareTo(other.random);
            }
            else if (this.serie > 0 && other.serie == 0)
            {
                return -1;
            }
            else if (this.serie == 0 && other.serie > 0)
            {
                return 1;
            }
            else if (this.serie2 > 0 && other.serie2 > 0)
            {
                if (this.serie2 != other.serie2)
                {
                    return this.serie2.CompareTo(other.serie2);
                }
                else return this.random.CompareTo(other.random);
            }
            else if (this.serie2 > 0 && other.serie2 == 0)
            {
                return -1;
            }
            else if (this.serie2 == 0 && other.serie2 > 0)
            {
                return 1;
            }

            else return this.random.CompareTo(other.random);    
        }

        /// <summary>
        /// Compares only the judoka ids, so a team id or a negated participant id counts as
        /// identity.
        /// </summary>
        public bool Equals(TirageParticipant other)
        {
            return this.judoka == other.judoka;
        }


        public int judoka
        { get { return _judoka; } set { this._judoka = value; } }
        public string Ecartement1 { get { return _ecartement1; } set { this._ecartement1 = value; } }
        public string Ecartement2 { get { return _ecartement2; } set { this._ecartement2 = value; } }
        public string club { get { return _club; } set { this._club = value; } }
        public string comite { get { return _comite; } set { this._comite = value; } }
        public string secteur { get { return _secteur; } set { this._secteur = value; } }
        public string ligue { get { return _ligue; } set { this._ligue = value; } }
        public string pays { get { return _pays; } set { this._pays = value; } }

        public int serie { get { return _serie; } set { this._serie = value; } }
        public int serie2 { get { return _serie2; } set { this._serie2 = value; } }

        public int ClassementAvant { get { return _classementAvant; } set { this._classementAvant = value; } }
        /// <summary>
        /// Not set by the constructor; it stays 0 until the caller assigns it.
        /// </summary>
        public int ordreTirage { get { return _ordreTirage; } set { this._ordreTirage = value; } }
        public int position { get { return _position; } set { this._position = value; } }

        /// <summary>
        /// Tie-breaker for CompareTo. The constructor leaves it at 0, so entries whose random was
        /// never set compare as equal.
        /// </summary>
        public int random { get { return _random; } set { this._random = value; } }


    }
}
