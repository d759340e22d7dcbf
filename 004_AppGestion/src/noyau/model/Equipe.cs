/*
 * Represents a team and links it to judokas, club, comité, ligue, secteur and country held by the
 * shared DialogControleur.DC instance. Each lookup property keeps the found object in a private
 * field and searches again when the cached key no longer matches. Comite and Ligue build their
 * search keys from the cached _club, so they rely on Club or Secteur having filled _club first.
 * LoadXml has two forms: one reads the team's own attributes, the other takes the keys from a
 * Club. CreateJudoka adds placeholder judokas to a JudoEntities context.
 */
namespace AppGestion.noyau.model
{
    using AppGestion.Controles;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Linq;
    using System.Xml.Linq;
    using global::Tools.Outils;

    public class Equipe
    {
        public int id { get; set; }
        public String libelle { get; set; }
        public String club { get; set; }
        public String comite { get; set; }
        public String ligue { get; set; }
        public int pays { get; set; }
        public String remoteId { set; get; }
        /// <summary>
        /// Builds a new list on each get by filtering vjudokas on equipe == id. The filter runs
        /// under a TimedLock on the collection's SyncRoot, so it cannot run at the same time as
        /// other code that locks the same root.
        /// </summary>
        public List<vue_judoka> Judoka
        {
            get
            {
                using (TimedLock tl = TimedLock.Lock((DialogControleur.DC.vjudokas as ICollection).SyncRoot))
                {
                    return DialogControleur.DC.vjudokas.Where(o => o.equipe == this.id).ToList();
                }
                
            }
        }

        public void LoadXml(XElement xequipe)
        {
            id = XMLTools.LectureInt(xequipe.Attribute("id"),0);
            libelle = XMLTools.LectureString(xequipe.Attribute("nom"));
            club = XMLTools.LectureString(xequipe.Attribute("club"));
            comite = XMLTools.LectureString(xequipe.Attribute("comite"));
            ligue = XMLTools.LectureString(xequipe.Attribute("ligue"));
            pays = XMLTools.LectureInt(xequipe.Attribute("pays"),0);
            // The remoteIds attribute matches the name that ToXml writes.
            remoteId = XMLTools.LectureString(xequipe.Attribute("remoteIds"));
        }
        private Club _club = null;
        public Club Club
        {
            get
            {
                // Searches again when nothing is cached or when club has changed. If no club has
                // that id, FirstOrDefault leaves null, so the next get searches again.
                if (_club == null || _club.id != this.club)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault( o => o.id == this.club);
                }
                return _club;
            }
        }
        private Comite _comite = null;
        public Comite Comite
        {
            get
            {
                if (_comite == null || _comite.id != this.comite)
                {
                    // The match uses _club's comite and ligue, not this.comite. If _club is still
                    // null, both sides give null and no entry with a non-null id can match.
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == _club?.comite && o.ligue == _club?.ligue);
                }
                return _comite;
            }
        }
        private Ligue _ligue = null;
        public Ligue Ligue
        {
            get
            {
                // While _comite is null, this searches on every get. The key comes from _club, so
                // Club must have been read first.
                if (_comite == null || _ligue == null || _ligue.id != this.ligue)
                {
                    _ligue = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == _club?.ligue);
                }
                return _ligue;
            }
        }
        private Secteur _secteur = null;
        public Secteur Secteur
        {
            get
            {
                // Fills _club and _comite itself when no comité is cached, so Secteur works
                // without an earlier read of Club or Comite.
                if (_comite == null)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == this.club);
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == _club?.comite && o.ligue == _club?.ligue);
                }
                if (_secteur == null || _secteur.id != _comite?.secteur)
                {
                    _secteur = DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == _comite?.secteur);
                }
                return _secteur;
            }
        }
        private Pays _pays = null;
        public Pays Pays
        {
            get
            {
                if (_pays == null || _pays.code != this.pays)
                {
                    _pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.code == this.pays);

                }
                return _pays;
            }
        }
        /// <summary>
        /// Copies the club's id, comite and ligue, so club must not be null.
        /// </summary>
        public void LoadXml(XElement xequipe, Club club)
        {
            id = XMLTools.LectureInt(xequipe.Attribute("id"), 0);
            libelle = XMLTools.LectureString(xequipe.Attribute("nom"));
            this.club = club.id;
            comite = club.comite;
            ligue = club.ligue;
            // The country is the entry whose abr2 is "FR". If there is none, FirstOrDefault
            // returns null and reading .code throws.
            pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.abr2 == "FR").code;
            // remoteId is taken from the id attribute, the same attribute that id reads.
            remoteId = XMLTools.LectureString(xequipe.Attribute("id"));
        }

        public XElement ToXml()
        {
            XElement xequipe = new XElement("equipe");
            // Each value goes through ToString(), so a null libelle, club, comite, ligue or
            // remoteId throws here.
            xequipe.SetAttributeValue("nom", libelle.ToString());
            xequipe.SetAttributeValue("id", id.ToString());
            xequipe.SetAttributeValue("club", club.ToString());
            xequipe.SetAttributeValue("comite", comite.ToString());
            xequipe.SetAttributeValue("ligue", ligue.ToString());
            xequipe.SetAttributeValue("pays", pays.ToString());
            xequipe.SetAttributeValue("remoteIds", remoteId.ToString());
            return xequipe;
        }

        /// <summary>
        /// For each epreuve linked to ve_eq, this tops the team up to two judokas on that epreuve
        /// and returns only the judokas it created. For example, if one judoka of the team is
        /// already on the epreuve, i=1 is skipped because 1 &gt;= 1, and i=2 creates "Judoka 2".
        /// </summary>
        public ICollection<Judoka> CreateJudoka(vue_epreuve_equipe ve_eq, JudoEntities DC)
        {
            ICollection<Judoka> list = new List<Judoka>();
            // Loaded once, before the loop, and not refreshed afterwards; each i compares its own
            // count against this snapshot.
            ICollection<vue_judoka> existers = DC.vue_judoka.Where(o=>o.equipe == this.id).ToList();
            foreach (vue_epreuve eprv in DC.vue_epreuve.Where(o => o.id_epreuve_equipe == ve_eq.id).ToList<vue_epreuve>())
            {
                for (int i = 1; i <= 2; i++)
                {
                    if (existers.Count(o => o.idepreuve == eprv.id) >= i) continue;
                    Judoka judo = new Judoka();
                    judo.club = this.club;
                    judo.nom = "Judoka " + i.ToString();
                    judo.prenom = "(" + eprv.nom + ")";
                    judo.sexe = (eprv.sexe == 1)?true:false;
                    judo.equipe = this.id;
                    // The birth date is set to January 1 of the event's anneeMin.
                    judo.naissance = new DateTime(ve_eq.anneeMin, 1, 1);
                    judo.passeport = false;
                    judo.pays = pays;
                    judo.poids = 0;
                    judo.poidsMesure = 0;
                    judo.remoteID = "";
                    judo.qualifieE0 = 0;
                    judo.qualifieE1 = 0;
                    judo.ajoute = true;
                    judo.licence= "";
                    judo.modePesee = 1;
                    judo.modification = false;
                    judo.datePesee = DateTime.Now;
                    judo.categorie = eprv.categorieAge;
                    judo.ceinture = eprv.ceintureMin;
                    judo.etat = 1;
                    judo.present = false;
                    DC.Judoka.Add(judo);
                    // Saved first so that judo.id holds the stored key before the EpreuveJudoka
                    // row refers to it.
                    DC.SaveChanges();

                    EpreuveJudoka epj = new EpreuveJudoka();
                    epj.classement = 0;
                    epj.epreuve = eprv.id;
                    epj.etat = 0;
                    epj.judoka = judo.id;
                    epj.observation = 0;
                    DC.EpreuveJudoka.Add(epj);
                    DC.SaveChanges();
                    list.Add(judo);
                }
            }
            return list;
        }


    }
}
