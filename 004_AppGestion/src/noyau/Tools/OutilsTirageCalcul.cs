using System;
using System.Collections.Generic;
using System.Linq;
using AppGestion.noyau.nf;
namespace AppGestion.noyau.Tools
{
    public static class OutilsTirageCalcul
    {
        #region Tableau Direct
        public static int CalculeNiveau(int nbjudoka)
        {
            if (nbjudoka == 1) return 1;
            // Number of rounds needed: floor(log2(n-1))+1, e.g. 5 judokas give 3 and 8 give 3, 9
            // give 4. Zero or fewer judokas is not handled.
            return (int) Math.Floor(Math.Log(nbjudoka - 1) / Math.Log(2)) + 1;
        }

        public static int CalculeJmax(int nbjudoka)
        {
            if (nbjudoka == 1) return 1;
            // Size of the bracket as a power of two, e.g. 5 judokas give 8.
            return (int)Math.Pow(2, CalculeNiveau(nbjudoka));
        }

        /// <summary>
        /// Calcule le nombre de combat pour un tableau direct donné
        /// </summary>
        /// <param name="nbjudoka">le nb de judoka</param>
        /// <returns></returns>
        public static int CalculeNbCombatsTableauDirect(int nbjudoka)
        {
            int niveau = OutilsTirageCalcul.CalculeNiveau(nbjudoka);
            if (niveau == 1) return 1;
            //cas des 3
            if (niveau == 2)
            {
                if (nbjudoka == 3) return 2;
                else return 3;
            }
            // le calcul du nb combat peut s'exprimer par une formule Sum(Pow(2,i))*2 + (nb Joueur en trop au premier niveau)
            //avec i à 0 et N
            int nbcbt = (2 * nbjudoka - OutilsTirageCalcul.CalculeJmax(nbjudoka)) / 2;
            // Adds the bouts of the full tree above the first round, e.g. 5 judokas: (10-8)/2 = 1
            // first-round bout plus 2^2-1 = 3, so 4 bouts.
            nbcbt += (int)(Math.Pow(2, niveau-1)- 1);
            return nbcbt;
        }

        /// <summary>
        /// calcul le nombre de combat max par repechage
        /// </summary>
        /// <param name="nivRepeche">le niveau des repechés</param>
        /// <param name="nivRepechant">le niveau de diff des répechants</param>
        /// <returns></returns>
        public static int CalculeNbCombatMaxRepechage (int nivRepeche, int nivRepechant)
        {
            // le premier palier
            var premier = (int)(Math.Pow(2,nivRepechant-1)-1) * 3;
            // les autres
            var autres = (int)(Math.Pow(2,nivRepechant-1)) * (nivRepeche-nivRepechant - 2);
            // e.g. nivRepeche 4, nivRepechant 1: premier 0, autres 1, so (0+0+1)*2 = 2 bouts.
            return (premier + autres + 1) * 2;
        }
        #endregion

        #region Poules
        /// <summary>
        /// Calcule le nombre maxi de combat d'une poule à deux judoka
        /// </summary>
        /// <param name="nbjudoka">nb de judoka dans la poule</param>
        /// <returns></returns>
        public static int CalculeNbCombatsPoule(int nbjudoka)
        {
            // Round robin n(n-1)/2, e.g. 4 judokas give 6 bouts.
            return (nbjudoka * nbjudoka - nbjudoka) / 2;
        }

        /// <summary>
        /// calcule le nb de combats pour n poules dont on connait globalement le nb de judoka
        /// </summary>
        /// <param name="nbjudoka">le nb de judoka des poules</param>
        /// <param name="nbpoules">le nb de poule</param>
        /// <returns></returns>
        public static int CalculeNbCombatsPoules(int nbjudoka, int nbpoules)
        {
            //la taille des pools
            var f = new FormatPoules();
            // FormatPoules splits the judokas into complete and incomplete pools; the bouts of
            // both kinds are summed.
            f.CalculeTaillePoules(nbjudoka,nbpoules);
            // le nb de combat
            return CalculeNbCombatsPoule(f.tailleComplet) * f.nbpouComplet
                + CalculeNbCombatsPoule(f.taillenIncomplet) * f.nbpouIncomplet;
        }

        /// <summary>
        /// calcule le numero des poules. On suppose que l'on part de la premiere poule equilibré
        /// pour le tirage en serpentin inversé
        /// ex avec 4 poules 
        ///  1 8 5  1...
        ///  2 7 6  2...
        ///  3 6 5  3...
        ///  4 5 4  4...
        /// </summary>
        /// <param name="position">position,</param>
        /// <param name="nbpoules">nb de poules</param>
        /// <returns></returns>
        public static int CalculeNumeroPoule(int position, int nbpoules)
        {
            // Positions are 1-based; numtour is the 1-based round of the snake, e.g. position 6
            // with 4 pools gives round 2.
            int numtour = (int)Math.Floor((position*1d - 1) / nbpoules) +1;
            if (numtour % 2 == 1)
                return (position - 1) % (nbpoules) + 1;
            // Even rounds run backwards: position 6 with 4 pools gives 4*2-6+1 = 3.
            return nbpoules * numtour - position + 1;
        }

        /// <summary>
        /// Inverse of CalculeNumeroPoule with a 0-based index in the pool and a 1-based pool
        /// number, e.g. pool 3, index 1, 4 pools gives position 6.
        /// </summary>
        public static int CalculePosition (int poule, int index, int nbpoules)
        {
            int numtour = index+1;
            if (index % 2 == 1)
                return (numtour * nbpoules) - poule + 1;
            return index * nbpoules + poule;
        }

        #endregion

        #region Repechage
        /// <summary>
        /// réordonne une liste pour décaler les numeros
        ///  1 4 3 2 => 1 2 4 3
        /// </summary>
        /// <param name="liste">la liste</param>
        /// <returns>la liste ordonnée</returns>
        public static List<int> Decale (List<int> liste)
        {
            var nouvelle = new List<int>();
            // This is the caller's list, not a copy, so the caller's list is emptied; it must hold
            // at least two items or the removals throw.
            var travail = liste;
            nouvelle.Add(travail[0]);
            travail.RemoveAt(0);
            nouvelle.Add(travail[travail.Count - 1]);
            travail.RemoveAt(travail.Count - 1);
            while (travail.Count > 0)
            {
                nouvelle.Add(travail[0]);
                travail.RemoveAt(0);
            }
            return nouvelle;
        }

        /// <summary>
        /// calcul le nouveaux numero de case a partir du niveau
        /// ex auquel le judoka intervient
        /// </summary>
        /// <param name="niveau"></param>
        /// <param name="num"></param>
        /// <param name="repechage">vrai pour repechage</param>
        /// <returns></returns>
        public static string CalculeRef(int niveau, int num, bool repechage)
        {
            //cas du joeur sur le niveau 0
            string s = "";
            if (repechage)
                s = "1";
            else
                s = "0";
            if (niveau > 1)
            {
                // le calcul débute au niveau 1
                // la conversion de num en binaire place une deux en plus
                string s2 = Convert.ToString(num, 2).PadLeft(niveau-1, '0');
                s += s2;
            }
            // remplacement
            s = s.Replace("1", "2.");
            // Ones are replaced first so that the "1." written for zeros is not turned into "2.".
            s = s.Replace("0", "1.");
            //suppression du point final
            s = s.Substring(0, s.Length - 1);
            return s;

                
        }

        public static string CalculeValNiveau(string refe, int niveau)
        {
            // eclate la ref en points
            string[] val = refe.Split('.');
            // renvoi la bonne valeur
            return val[niveau];
        }
        /// <summary>
        /// renvoi la ref père au niveau precedent
        /// </summary>
        /// <param name="refe"></param>
        /// <param name="niveau"></param>
        /// <returns></returns>
        public static string CalculeRefPere(string refe, int niveau)
        {
            //purge de la ref de ses points
            string valmax = refe.Replace(".", "");
            // determine les niveaux concernés
            valmax = valmax.Substring(0, niveau + 1);
            // re effectue le split avec les points
            return string.Join<char>(".", valmax.ToCharArray());
        }

        /// <summary>
        /// detrmine si une ref peut-être placée en repechage en fonction de son n
        /// niveau de repechage
        /// 1.1.
        /// </summary>
        /// <param name="refe"></param>
        /// <param name="niveaurepechage"></param>
        /// <returns></returns>
        public static bool estValideRepechage(string refe, int niveaurepechage)
        {
            // purge de la ref de ses points
            string valmax = refe.Replace(".", "");
            // retire les n premieres valeurs
            valmax = valmax.Substring(niveaurepechage+1);
            // on recupere le niveau different affecté
            string val = CalculeValNiveau(refe, niveaurepechage);
            // on retire les valeurs utiles dont les niveaux sont inferieurs
            valmax = valmax.Replace(val, "").Trim();
            // si il ne reste pas d'element on est bon
            return valmax.Length == 0;
        }

        public static string InverseRef(string refe)
        {
            var l = refe.Length;
            if (l < 2)
                return refe;
            // Keeps the first digit and its dot, and swaps 1 and 2 in the rest, using 0 as a
            // temporary, e.g. "1.2.1" gives "1.1.2".
            var rf1 = refe.Substring(2);
            var rf2 = refe.Substring(0, 2);
            rf1 =rf1.Replace("1", "0");
            rf1 = rf1.Replace("2", "1");
            rf1 = rf1.Replace("0", "2");
            return rf2+rf1;
        }

        #endregion

        #region spécifiques

        public static int numMatch (int position)
        {
            if (position % 2 == 0)
                return position / 2;
            // Two consecutive positions share a bout, e.g. positions 5 and 6 give bout 3.
            return (position + 1) / 2;
        }
        public static int CaluleNbMaxCombatPoulesFinaliste (int nbjudoka, int nbpoules)
        {
            var f = new FormatPoules();
            f.CalculeTaillePoules(nbjudoka,nbpoules);
            // In a round robin each judoka meets every other judoka of the largest pool once.
            return f.tailleComplet - 1;
        }

        public static int CaluleNbMaxCombatTableauFinaliste (int nbjudoka,
            int nivRepechants, int nivRepeches)
        {
            int presents = CalculeNiveau(nbjudoka);
            // Rounds seen by a finalist coming through repechage; the larger of the two paths is
            // kept.
            int repechess = nivRepeches-2+(nivRepechants-1);
            return Math.Max(presents, repechess);
            
        }

        #region CLassement Général
        public static int CalculeNumAComparer(int place)
        {
            if (place == 1)
                return 0;
            // For a place, the mirrored position within its bracket size, e.g. place 3: 4+1-3 = 2.
            return CalculeJmax(place)+1 - place;
        }

        public static int CalculeTailleEspace (int place, int tailletableau)
        { 
            if (place == 1)
                return tailletableau;
            // Width of the bracket segment sharing a place, e.g. place 3 in a table of 16 gives
            // 16/4 = 4.
            return tailletableau / CalculeJmax(place);
        }

        public static int CalculeBornesMin(int position, int tailleespace)
        {
            if (position == 1)
                return 1;
            // First position of the segment holding this position, e.g. position 6 with segment 4
            // gives 5.
            return (int)(Math.Floor((position - 1) / (tailleespace * 1d)) * tailleespace) + 1;
        }
        

        #endregion
        #endregion

        /// <summary>
        /// Calcul une valeur de tirage aléatoire entre 0 et max à hauteur de 1000 fois
        /// de travail
        /// </summary>
        /// <param name="max"></param>
        /// <returns></returns>
        public static int GetRandom(int max, int min = 0)
        {
            // Next(1,1000) returns 1 to 999, so the value lies in 0..max-1 and is slightly uneven
            // when max does not divide 999; max 0 throws.
            int x = _random.Next(1, 1000) % max;
            return x + min;
        }
        /// <summary>
        /// A single shared instance avoids repeated seeds from quickly created Random objects; it
        /// is not thread-safe.
        /// </summary>
        static private Random _random = new Random();

    }
}
