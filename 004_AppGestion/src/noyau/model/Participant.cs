/*
 * Holds one participant row of a phase and resolves it to display data kept in the shared
 * DialogControleur.DC lists. The judoka field holds either a judoka id or a team id. Judoka1 and
 * Equipe1 look that value up while holding a TimedLock on the list's SyncRoot. Judoka1 tries the
 * team reading first and falls back to the judoka reading. ToXml writes each scalar field as an
 * attribute and adds the qualification of the matching vue_judoka, matched as a team or as an
 * individual depending on the current competition.
 */
using AppGestion.Controles;
using System;
using System.Collections.Generic;
using System.Linq;
using Tools;
using Tools.Outils;
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    public partial class Participant
    {
        public int id { get; set; }
        public int judoka { get; set; }
        public int phase { get; set; }
        public int ranking { get; set; }
        public int classementAvant { get; set; }
        public int classementFinal { get; set; }
        public bool qualifie { get; set; }
        public int position { get; set; }
        public int ordreTirage { get; set; }
        public int poule { get; set; }
        public int positionOriginal { get; set; }
        public int nbVictoires { get; set; }
        public int nbVictoiresInd { get; set; }
        public int cumulPoints { get; set; }
        public Nullable<DateTime> dernierCombat { get; set; }
        public int cumulPointsGRCH { get; set; }

        public vue_judoka Judoka1
        {
            get
            {
                vue_judoka judoka;
                using (TimedLock.Lock((DialogControleur.DC.vjudokas as System.Collections.ICollection).SyncRoot))
                {
                    // Equipe1 is read inside this block, so the equipes lock is taken while the
                    // vjudokas lock is still held. When a team matches, the result is the first
                    // vue_judoka of that team.
                    if (Equipe1 != null)
                        judoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.equipe == Equipe1.id);
                    else
                        judoka = DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == this.judoka);
                }
                return judoka;
            }
            set
            {
                // Stores only the id, and a null value throws NullReferenceException. Setting
                // Equipe1 writes the same field, so the last setter called decides what judoka
                // refers to.
                this.judoka = value.id;
            }
        }

        public Equipe Equipe1
        {
            get
            {
                using (TimedLock.Lock((DialogControleur.DC.equipes as System.Collections.ICollection).SyncRoot))
                {
                    return DialogControleur.DC.equipes.FirstOrDefault(o => o.id == this.judoka);
                }
            }
            set
            {
                this.judoka = value.id;
            }
        }

        public XElement ToXml()
        {
            XElement elt = new XElement("participant");
            elt.SetAttributeValue("ID", id.ToString());
            elt.SetAttributeValue("judoka", this.judoka);
            elt.SetAttributeValue("phase", this.phase);
            elt.SetAttributeValue("ranking", this.ranking);
            elt.SetAttributeValue("classementAvant", this.classementAvant);
            elt.SetAttributeValue("classementFinal", this.classementFinal);
            // XAttribute writes a bool as lowercase "true" or "false".
            elt.SetAttributeValue("qualifie", this.qualifie);
            elt.SetAttributeValue("position", this.position);
            elt.SetAttributeValue("ordreTirage", this.ordreTirage);
            elt.SetAttributeValue("nbVictoires", nbVictoires);
            elt.SetAttributeValue("nbVictoiresInd", nbVictoiresInd);
            elt.SetAttributeValue("cumulPoints", cumulPoints);
            elt.SetAttributeValue("cumulPointsGRCH", cumulPointsGRCH);
            elt.SetAttributeValue("poule", poule);
            elt.SetAttributeValue("positionOriginal", positionOriginal);
            // A null value removes the attribute, so it is left out of the element. A set value is
            // written as day/month/year with a 24-hour time and no seconds.
            elt.SetAttributeValue("dernierCombat", dernierCombat == null ? null : ((DateTime)dernierCombat).ToString("dd/MM/yyyy HH:mm"));
            DialogControleur dc = DialogControleur.DC;
            // The value stays 0 when no vue_judoka matches or when its qualifie1 is null.
            int qualifieE = 0;
            if (dc.competition.IsEquipe())
            {
                // In team mode judoka is compared to the team id directly, without going through
                // Equipe1.
                vue_judoka j = dc.vjudokas.FirstOrDefault(o => o.equipe == judoka);
                qualifieE = j?.qualifie1 ?? 0;
            }
            else
            {
                vue_judoka j = dc.vjudokas.FirstOrDefault(o => o.id == judoka);
                qualifieE = j?.qualifie1 ?? 0;
            }
            // The enum cast makes the attribute hold the member name, or the bare number when no
            // member has that value.
            elt.SetAttributeValue("qualifieE1", (global::Tools.Enum.QualifieEnum)qualifieE);
            return elt;
        }
    }
}
