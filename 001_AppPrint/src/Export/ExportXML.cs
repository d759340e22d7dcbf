using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using KernelImpl;
using KernelImpl.Noyau.Deroulement;
using KernelImpl.Noyau.Organisation;
using KernelImpl.Noyau.Participants;
using Tools.Outils;

namespace AppPrint.Export
{
    /// <summary>
    /// Documents XML des exports, lus par les feuilles de style (ExportHTML), l'export Excel et JudoTV.
    /// Racine "export" : la compétition, puis selon le document l'épreuve, la phase, les judokas
    /// ("judoka" d'attribut ID), les participants, les combats, les clubs et les ceintures.
    /// </summary>
    public static class ExportXML
    {
        public static XmlDocument CreateDocumentJudokasEpreuve(i_vue_epreuve_interface epreuve, ICollection<vue_judoka> judokas, JudoData DC)
        {
            XElement racine = Racine(DC, null, epreuve);
            racine.Add(new XElement("judokas", judokas.Select(Judoka)));
            return Document(racine);
        }

        public static XmlDocument CreateDocumentPhase(i_vue_epreuve_interface epreuve, Phase phase, JudoData DC, bool landscape = false)
        {
            XElement racine = Racine(DC, null, epreuve);
            racine.Add(new XElement("phase", new XAttribute("id", phase.id), new XAttribute("libelle", phase.libelle ?? ""),
                new XAttribute("typePhase", phase.typePhase), new XAttribute("etat", phase.etat), new XAttribute("landscape", landscape)));
            racine.Add(new XElement("participants", DC.Deroulement.Participants.Where(o => o.phase == phase.id).OrderBy(o => o.poule).ThenBy(o => o.position).Select(o => Participant(o, DC))));
            AjouteCombats(racine, DC, DC.Deroulement.Combats.Where(o => o.phase == phase.id).OrderBy(o => o.niveau).ThenBy(o => o.numero));
            return Document(racine);
        }

        /// <summary>
        /// Les cases de repêchage du tableau, avec leurs combats
        /// </summary>
        public static XmlDocument CreateDocumentPhaseRepechage(i_vue_epreuve_interface epreuve, Phase phase, JudoData DC)
        {
            XElement racine = Racine(DC, null, epreuve);
            List<Feuille> feuilles = DC.Deroulement.Feuilles.Where(o => o.phase == phase.id && o.repechage).ToList();
            racine.Add(new XElement("feuilles", feuilles.Select(o => o.ToXml())));
            AjouteCombats(racine, DC, DC.Deroulement.Combats.Where(c => feuilles.Any(f => f.combat == c.id)));
            return Document(racine);
        }

        /// <summary>
        /// L'épreuve avec son classement final (participants de la dernière phase classés) et ses inscrits
        /// </summary>
        public static XmlDocument CreateDocumentEpreuve(JudoData DC, i_vue_epreuve_interface epreuve)
        {
            XElement racine = Racine(DC, null, epreuve);
            racine.Add(Classement(DC, epreuve.id));
            racine.Add(new XElement("judokas", DC.Participants.vjudokas_epreuve[epreuve.id].Where(o => o.PeuxParticiter()).OrderBy(o => o.nom).ThenBy(o => o.prenom).Select(Judoka)));
            return Document(racine);
        }

        /// <summary>
        /// Combats d'une phase, ou de toutes sans phase ; d'un tapis, ou de tous sans tapis ; dans l'ordre du programme
        /// </summary>
        public static XmlDocument CreateDocumentFeuilleCombat(JudoData DC, Phase phase, int? tapis)
        {
            XElement racine = Racine(DC, tapis, null);
            AjouteCombats(racine, DC, DC.Deroulement.Combats.Where(o => (phase == null || o.phase == phase.id) && (tapis == null || o.tapis == tapis)).OrderBy(o => o.tapis).ThenBy(o => o.programmation));
            return Document(racine);
        }

        public static void AddClubs(ref XmlDocument xml, JudoData DC)
        {
            XDocument doc = xml.ToXDocument();
            doc.Root.Add(new XElement("clubs", DC.Structures.Clubs.Select(o => o.ToXml())));
            xml = doc.ToXmlDocument();
        }

        public static void AddCeintures(ref XmlDocument xml, JudoData DC)
        {
            XDocument doc = xml.ToXDocument();
            doc.Root.Add(new XElement("ceintures", DC.Categories.Grades.Select(o => new XElement("ceinture", new XAttribute("ID", o.id), new XAttribute("nom", o.nom ?? "")))));
            xml = doc.ToXmlDocument();
        }

        /// <summary>
        /// La compétition entière : ses épreuves avec leurs inscrits (judoka et inscription) et leur classement
        /// (forme que lit ExportXLS et que reçoit l'extranet) ; en compétition par équipes, les épreuves par équipes,
        /// avec les inscrits de leurs épreuves de poids et le classement de leurs phases (les équipes)
        /// </summary>
        public static XmlDocument ExportCompetition(JudoData DC, Competition competition)
        {
            XElement xcompetition = Competition(competition ?? DC.competition);
            XElement xepreuves = new XElement("epreuves");
            bool equipe = DC.competition.IsEquipe();
            foreach (var ep in equipe ? DC.Organisation.EpreuveEquipes.Select(o => new { o.id, nom = o.libelle, o.categorieAge })
                : DC.Organisation.Epreuves.Select(o => new { o.id, o.nom, o.categorieAge }))
            {
                List<EpreuveJudoka> ejs = DC.Participants.EJS.Where(o => equipe ? DC.Organisation.Epreuves.Any(e => e.id == o.epreuve && e.epreuve_equipe == ep.id) : o.epreuve == ep.id).ToList();
                xepreuves.Add(new XElement("epreuve", new XAttribute("ID", ep.id), new XAttribute("nom", ep.nom ?? ""),
                    new XAttribute("nom_cateage", DC.Categories.CAges.FirstOrDefault(o => o.id == ep.categorieAge)?.nom ?? ""),
                    new XElement("inscrits", DC.Participants.Judokas.Where(j => ejs.Any(o => o.judoka == j.id)).Select(j => j.ToXml(DC)), ejs.Select(o => o.ToXml())),
                    Classement(DC, ep.id)));
            }
            xcompetition.Add(xepreuves);
            return Document(new XElement("export", xcompetition));
        }

        /// <summary>
        /// Compétition, épreuves, judokas, phases et combats pour JudoTV
        /// </summary>
        public static XmlDocument ExportCompetitionJudoTV(JudoData DC)
        {
            XElement racine = Racine(DC, null, null);
            racine.Add(new XElement("epreuves", DC.Organisation.Epreuves.Select(o => new XElement("epreuve", new XAttribute("ID", o.id), new XAttribute("nom", o.nom ?? "")))));
            racine.Add(new XElement("phases", DC.Deroulement.Phases.Select(o => new XElement("phase", new XAttribute("id", o.id), new XAttribute("epreuve", o.epreuve), new XAttribute("libelle", o.libelle ?? "")))));
            AjouteCombats(racine, DC, DC.Deroulement.Combats.OrderBy(o => o.programmation));
            return Document(racine);
        }

        private static XElement Racine(JudoData DC, int? tapis, i_vue_epreuve_interface epreuve)
        {
            XElement racine = new XElement("export", Competition(DC.competition));
            if (tapis != null)
            {
                racine.SetAttributeValue("tapis", tapis);
            }
            if (epreuve != null)
            {
                racine.Add(new XElement("epreuve", new XAttribute("ID", epreuve.id), new XAttribute("nom", epreuve.nom ?? "")));
            }
            return racine;
        }

        private static XElement Competition(Competition c)
        {
            return new XElement("competition", new XAttribute("ID", c?.id ?? 0), new XAttribute("date", c?.date.ToString("dd/MM/yyyy") ?? ""),
                new XElement("titre", c?.nom ?? ""), new XElement("lieu", c?.lieu ?? ""));
        }

        private static XElement Classement(JudoData DC, int epreuve)
        {
            List<int> phases = DC.Deroulement.Phases.Where(o => o.epreuve == epreuve && o.suivant == 0).Select(o => o.id).ToList();
            return new XElement("classement", DC.Deroulement.Participants.Where(o => phases.Contains(o.phase) && o.classementFinal > 0).OrderBy(o => o.classementFinal).Select(o => Participant(o, DC)));
        }

        private static XElement Participant(Participant p, JudoData DC)
        {
            XElement x = new XElement("participant", new XAttribute("judoka", p.judoka), new XAttribute("poule", p.poule), new XAttribute("position", p.position),
                new XAttribute("classementFinal", p.classementFinal), new XAttribute("nbVictoires", p.nbVictoires), new XAttribute("cumulPoints", p.cumulPoints), new XAttribute("qualifie", p.qualifie));
            Equipe e = DC.competition.IsEquipe() ? DC.Participants.Equipes.FirstOrDefault(o => o.id == p.judoka) : null;
            Judoka j = p.Judoka1(DC);
            if (e != null)
            {
                // Participant d'une phase par équipes : l'équipe, avec ses judokas
                x.SetAttributeValue("nom", e.libelle);
                x.SetAttributeValue("club", e.club);
                x.Add(JudokasEquipe(e, DC));
            }
            else if (j != null)
            {
                x.SetAttributeValue("nom", j.nom);
                x.SetAttributeValue("prenom", j.prenom);
                x.SetAttributeValue("club", j.club);
            }
            return x;
        }

        /// <summary>
        /// Les combats, puis les judokas qu'ils opposent (noms lus par l'ID) ; en compétition par équipes,
        /// les équipes qu'ils opposent, écrites comme des judokas, chacune avec ses judokas
        /// </summary>
        private static void AjouteCombats(XElement racine, JudoData DC, IEnumerable<Combat> combats)
        {
            List<Combat> liste = combats.ToList();
            racine.Add(new XElement("combats", liste.Select(o => o.ToXml(DC))));
            List<int?> ids = liste.Select(o => o.participant1).Concat(liste.Select(o => o.participant2)).Distinct().ToList();
            racine.Add(new XElement("judokas", DC.competition.IsEquipe()
                ? DC.Participants.Equipes.Where(o => ids.Contains(o.id)).Select(o => new XElement("judoka", new XAttribute("ID", o.id), new XAttribute("nom", o.libelle ?? ""),
                    new XAttribute("club", o.club ?? ""), new XAttribute("clubNomCourt", DC.Structures.Clubs.FirstOrDefault(c => c.id == o.club)?.nomCourt ?? ""), JudokasEquipe(o, DC)))
                : DC.Participants.vjudokas.Where(o => ids.Contains(o.id)).GroupBy(o => o.id).Select(g => Judoka(g.First()))));
        }

        private static IEnumerable<XElement> JudokasEquipe(Equipe e, JudoData DC)
        {
            return DC.Participants.vjudokas.Where(o => o.equipe == e.id).GroupBy(o => o.id).Select(g => Judoka(g.First()));
        }

        private static XElement Judoka(vue_judoka j)
        {
            return new XElement("judoka", new XAttribute("ID", j.id), new XAttribute("licence", j.licence ?? ""), new XAttribute("nom", j.nom ?? ""),
                new XAttribute("prenom", j.prenom ?? ""), new XAttribute("sexe", j.sexe ? "F" : "M"), new XAttribute("naissance", j.naissance.ToString("dd/MM/yyyy")),
                new XAttribute("club", j.club ?? ""), new XAttribute("clubNomCourt", j.clubNomCourt ?? ""), new XAttribute("ligue", j.ligueNomCourt ?? ""),
                new XAttribute("grade", j.ceinture), new XAttribute("poids", j.poidsKg), new XAttribute("present", j.present),
                new XAttribute("equipe", j.lib_equipe ?? ""), new XAttribute("serie", j.serie), new XAttribute("qualifie", j.qualifie1));
        }

        private static XmlDocument Document(XElement racine)
        {
            return new XDocument(racine).ToXmlDocument();
        }
    }
}
