/*
 * Builds the affiliation label for a participant (first value) in a phase (second value). It
 * gathers club, comite, secteur, ligue and country, taking them from the team and the shared
 * lookup lists in a team competition or from the judoka otherwise. It then prints the level named
 * by the phase's ecartement, or every known level when the phase's etat is 2.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Data;
using AppGestion.Controles;
using AppGestion.noyau.model;
using Tools;
using Tools.Enum;
using Tools.Outils;

namespace AppGestion.IHM.Tools.Converter
{
    public class EcartementConverter : IMultiValueConverter
    {
        public object Convert(object[] value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Phase p = value[1] as Phase;
            Participant participant = value[0] as Participant;
            string _result = "";
            // No participant, or a judoka value of zero or below, yields an empty label.
            if (participant == null || participant.judoka <= 0)
            {
                return _result;
            }
            Club _c = null;
            Comite _cl = null;
            Ligue _l = null;
            Secteur _s = null;
            Pays _pays = null;
            vue_judoka _j = participant.Judoka1;
            // In team mode participant.judoka is matched against each judoka's equipe, and the
            // first member found is used only for the country and the weight.
            if (DialogControleur.DC.competition.IsEquipe())
            {
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    _j = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == participant.judoka);
                }
                Equipe equ = participant.Equipe1;
                if (equ == null)
                {
                    return _result;
                }
                // The comite must match both the team's ligue and comite, and the secteur is
                // reached only through the comite found.
                _c = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == equ.club);
                _cl = DialogControleur.DC.Comites.FirstOrDefault(o => o.ligue == equ.ligue && o.id == equ.comite);
                _l = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == equ.ligue);
                _s = _cl == null ? null : DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == _cl.secteur);
                _pays = _j == null ? null : _j.Pays;
            }
            else
            {
                if (_j == null)
                {
                    return _result;
                }
                _c = _j.Club;
                _cl = _j.Comite;
                _l = _j.Ligue;
                _s = _j.Secteur;
                _pays = _j.Pays;
            }            
            // Without a phase only the club short name is shown.
            if (p == null)
            {
                return _c == null ? "" : _c.nomCourt;
            }

            //convert ecartement club -> comite -> secteur -> ligue -> pays
            switch ((EchelonEnum)p.ecartement)
            {
                // Each case prints an empty string when its own level is missing, even if the club
                // is known.
                case EchelonEnum.CLUB:
                    _result = _c == null ? "" : _c.nomCourt;
                    break;

                case EchelonEnum.COMITE:
                    // The conditional covers the whole concatenation, so comite 75 and club ABC
                    // give "75 ABC".
                    _result = _cl == null ? "" : _cl.id + " " + (_c == null ? "" : _c.nomCourt);                    
                    break;

                case EchelonEnum.SECTEUR:
                    _result = _s == null ? "" : _s.nomCourt + " " + (_c == null ? "" : _c.nomCourt);
                    break;

                case EchelonEnum.LIGUE:
                    _result = _l == null ? "" : _l.nomCourt + " " + (_c == null ? "" : _c.nomCourt);
                    break;

                case EchelonEnum.NATION:
                    _result = _pays == null ? "" : _pays.abr3;
                    break;

                case EchelonEnum.POIDS:
                    // The "#.##" format drops trailing zeros, so a weight of 72.50 reads "(ABC)
                    // 72.5 KG.".
                    _result = "(" + (_c == null ? "" : _c.nomCourt) + ") " + (_j == null ? "" : _j.poidsMesure.ToString("#.##")) + " KG.";
                    break;

                default:
                    _result = _c == null ? "" : _c.nomCourt;
                    break;
            }
            // With etat 2 the label above is replaced by every known level, club first and country
            // last, joined by spaces.
            if (p.etat == 2)
            {
                List<string> l = new List<string>();
                if (_c != null)
                {
                    l.Add(_c.nomCourt);
                }
                if (_cl != null)
                {
                    l.Add(_cl.id);
                }
                if (_s != null)
                {
                    l.Add(_s.nomCourt);
                }
                if (_l != null)
                {
                    l.Add(_l.nomCourt);
                }
                if (_pays != null)
                {
                    l.Add(_pays.abr3);
                }
                // The weight is added only in POIDS mode, and only when both the club and the
                // judoka were found.
                if (p.ecartement == (int)EchelonEnum.POIDS && _c != null && _j != null)
                {
                    l.Add(_j.poidsMesure.ToString("#.##") + " KG.");
                }
                _result = string.Join(" ", l);
            }
            return _result;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
