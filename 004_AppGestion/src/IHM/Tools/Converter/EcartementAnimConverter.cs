/*
 * Builds the label shown next to a participant. It picks the club, comite, secteur, ligue, country
 * or weight according to the echelon stored in the phase's ecartement. Convert expects the
 * participant at index 0 and the phase at index 1 of the bound values. In a team competition the
 * affiliation comes from the team record and the country from the first judoka of that team;
 * otherwise all of it comes from the judoka's own references.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class EcartementAnimConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Phase phase = value[1] as Phase;
            Participant pa = value[0] as Participant;

            string str = "";
            // A participant without a judoka id above zero, or a missing team or judoka further
            // down, yields an empty string.
            if (pa == null || !(pa.judoka > 0))
            {
                return str;
            }
            vue_judoka vj;
            Club c = null;
            Comite co = null;
            Ligue l = null;
            Secteur s = null;
            Pays p = null;

            vj = pa.Judoka1;
            if (DialogControleur.DC.competition.IsEquipe())
            {
                // The shared judoka collection is read under a timed lock on its SyncRoot; in team
                // mode pa.judoka is matched against each judoka's equipe.
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
                {
                    vj = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == pa.judoka);
                }
                Equipe eq = pa.Equipe1;
                if (eq == null)
                {
                    return str;
                }
                c = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == eq.club);
                // The comite is matched on both the team's ligue and comite id, and the secteur is
                // then reached through that comite.
                co = DialogControleur.DC.Comites.FirstOrDefault(o => o.ligue == eq.ligue && o.id == eq.comite);
                l = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == eq.ligue);
                s = co == null ? null : DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == co.secteur);
                p = vj == null ? null : vj.Pays;
            }
            else
            {

                if (vj == null)
                {
                    return str;
                }
                c = vj.Club;
                co = vj.Comite;
                l = vj.Ligue;
                s = vj.Secteur;
                p = vj.Pays;
            }

            // Without a phase the club short name is used, as in the default case.
            if (phase == null)
            {
                str = c==null?"":c.nomCourt;
                return str;
            }
            switch ((EchelonEnum)phase.ecartement)
            {
                case EchelonEnum.CLUB:
                    str = c==null?"":c.nomCourt;
                    break;
                case EchelonEnum.COMITE:
                    str = co==null?"":co.id;
                    break;
                case EchelonEnum.SECTEUR:
                    str = s==null?"":s.nomCourt;
                    break;
                case EchelonEnum.LIGUE:
                    str = l == null ? "" : l.nomCourt;
                    break;

                case EchelonEnum.PAYS:
                    str = p==null?"":p.AbrF;
                    break;
                case EchelonEnum.POIDS:
                    // Example: club "ABC" and poidsMesure 73.5 give "(ABC) 73.5 KG."; with the
                    // "#.##" format a weight of 0 prints nothing.
                    str = "(" + (c == null ? "" : c.nomCourt) + ") " + (vj == null ? "" : vj.poidsMesure.ToString("#.##")) + " KG.";
                    break;
                default:
                    str = c == null ? "" : c.nomCourt;
                    break;
            }
            return str;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
