/*
 * Models one competitor: it loads from two XML layouts, writes itself back to XML, copies itself,
 * and reports missing names through IDataErrorInfo. Club, Comite, Ligue, Secteur and Pays are
 * looked up on demand in the shared DialogControleur.DC collections and cached, and are looked up
 * again when the stored key no longer matches the cache. LoadXmlExtranet builds a judoka from an
 * external export and normalises the grade, licence, weights and club. When a foreign judoka's
 * club is unknown, it substitutes or creates a country club while holding a lock on Clubs. LoadXml
 * reads the attribute names that ToXml writes, and ToXml also adds live values from the vjudokas
 * and vepreuves views.
 */
using AppGestion.Controles;
using AppGestion.noyau.LectureFile;
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Implements IDataErrorInfo so that bindings on NomValidation and PrenomValidation can show
    /// the messages built by the indexer below.
    /// </summary>
    public class Judoka : IDataErrorInfo
    {
        // Etat et observation d'une inscription (EpreuveJudoka) qui prend part à l'épreuve
        public const int ETAT_PARTICIPE = 4;
        public const int OBSERVATION_AUCUN = 0;
        public int id { set; get; }
        public string licence { set; get; }
        public string nom { set; get; }
        public string prenom { set; get; }
        public int ceinture { set; get; }
        public DateTime naissance { set; get; }
        /// <summary>
        /// True means female: "F" maps to true on import, and ToXml writes true back as "F".
        /// </summary>
        public bool sexe { set; get; }
        public int categorie { set; get; }
        /// <summary>
        /// Holds the imported weight multiplied by 1000 (see LoadXmlExtranet). LoadXml and ToXml
        /// pass this integer through unchanged.
        /// </summary>
        public int poids { set; get; }
        public bool modification { set; get; }
        /// <summary>
        /// Club id string matched against Clubs.id. A foreign judoka's id may be replaced by a
        /// country club id during LoadXmlExtranet.
        /// </summary>
        public string club { set; get; }
        /// <summary>
        /// Numeric country code, matched against Pays.code rather than an id. Zero disables the
        /// country-club substitution in LoadXmlExtranet.
        /// </summary>
        public int pays { set; get; }
        public int poidsMesure { set; get; }
        public DateTime datePesee { set; get; }
        public bool present { set; get; }
        public int etat { set; get; }
        public bool passeport { set; get; }
        public int modeControle { set; get; }
        public int modePesee { set; get; }
        /// <summary>
        /// ToXml writes this as empty when it splits into exactly seven underscore-separated parts.
        /// </summary>
        public string remoteID { set; get; }
        public bool ajoute { set; get; }
        public int equipe { set; get; }
        public int qualifieE0 { set; get; }
        public int qualifieE1 { set; get; }
        public string statutPaiement { set;get; }
        public bool autoriseCombattre { set; get; }
        /// <summary>
        /// Runs a fresh query on the given context on each call and returns the participant rows
        /// whose judoka equals this id as a materialised list.
        /// </summary>
        public ICollection<Participant> getParticipant(JudoEntities DC)
        {
            return DC.Participant.Where(o => o.judoka == this.id).ToList();
        }
        private Club _club = null;
        public Club Club
        {
            get
            {
                // Looks the club up again when nothing is cached or when the club key has changed.
                // If no club matches, _club stays null and every get queries again.
                if (_club == null || _club.id != this.club)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == this.club);
                }
                return _club;
            }
        }
        private Comite _comite = null;
        public Comite Comite
        {
            get
            {
                // Shares the _club cache with Club, so reading Comite also refreshes the club when
                // its key has changed.
                if (_club == null || _club.id != this.club)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == this.club);
                }
                if (_comite == null || _comite.id != _club?.comite)
                {
                    // A comite must match both the comite and the ligue of the club. When _club is
                    // null the comparison with null finds nothing and the result is null.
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
                if (_club == null || _club.id != this.club)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == this.club);
                }
                if (_ligue == null || _ligue.id != _club?.ligue)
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
                // Unlike Comite and Ligue, this reloads club and comite only when no comite is
                // cached, so it uses whatever _comite an earlier getter left.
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
                // The cache is keyed on the country code, matching the pays field.
                if (_pays == null || _pays.code != pays)
                {
                    _pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.code == this.pays);
                }
                return _pays;
            }
        }
        /// <summary>
        /// The setter rejects null or empty input with an ApplicationException for binding.
        /// Assigning nom directly skips this check.
        /// </summary>
        public string NomValidation
        {
            get { return nom; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("Le nom est obligatoire");
                nom = value;
            }
        }
        public string PrenomValidation
        {
            get { return prenom; }
            set
            {
                if (string.IsNullOrEmpty(value))
                    throw new ApplicationException("Le prénom est obligatoire");
                prenom = value;
            }
        }
        public string Error
        {
            // Passing null asks the indexer to validate every checked property at once.
            get { return this[null]; }
        }
        public string this[string propertyName]
        {
            get
            {
                string result = string.Empty;

                // An empty or null name selects validation of the whole object, so both the nom
                // check and the prenom check run.
                propertyName = propertyName ?? string.Empty;
                if (propertyName == string.Empty || propertyName == "NomValidation")
                {
                    if (string.IsNullOrEmpty(NomValidation))
                    {
                        result += "Le nom est obligatoire" + Environment.NewLine;
                    }
                }
                propertyName = propertyName ?? string.Empty;
                if (propertyName == string.Empty || propertyName == "PrenomValidation")
                {
                    if (string.IsNullOrEmpty(PrenomValidation))
                    {
                        result += "Le prénom est obligatoire" + Environment.NewLine;
                    }
                }
                // The empty array makes TrimEnd strip trailing whitespace, including the last
                // newline. With both names empty, the result is the two messages separated by one
                // newline. When valid, it returns an empty string, which means no error.
                return result.TrimEnd(Array.Empty<char>());
            }
        }
        
        /// <summary>
        /// The "naissance" attribute must be present in dd/MM/yyyy form, because its Value is read
        /// directly. id is left untouched.
        /// </summary>
        public void LoadXmlExtranet(XElement xjudoka, JudoEntities DC)
        {
            var datenaissance = XMLTools.LectureDate(xjudoka.Attribute("naissance").Value, "dd/MM/yyyy");
            // The category is derived only from the birth year.
            categorie = LectureXML.GetCategorie(datenaissance.Year);
            var value = XMLTools.LectureString(xjudoka.Attribute("grade"));
            // A blank or missing grade is read as "BL".
            ceinture = LectureXML.LectureGrade(string.IsNullOrWhiteSpace(value) ? "BL" : value);
            this.pays = LectureXML.LecturePays(xjudoka.Attribute("pays"));
            if (xjudoka.Attribute("club") != null)
            {
                club = xjudoka.Attribute("club").Value;
            }
            else
            {
                // A missing club attribute falls back to "ETR".
                club = "ETR";
            }
            // The licence is kept only when it matches RegexLicence. Otherwise it is stored as an
            // empty string.
            if (xjudoka.Attribute("licence") != null && OutilsTools.RegexLicence.IsMatch(xjudoka.Attribute("licence").Value))
            {
                licence = xjudoka.Attribute("licence").Value;
            }
            else
            {
                licence = "";
            }
            // Weighing and status fields start from a fresh state: the date is set to now and the
            // counters and flags are reset.
            datePesee = DateTime.Now;
            etat = 0;
            remoteID = XMLTools.LectureString(xjudoka.Attribute("ID"));
            modeControle = 0;
            modePesee = 0;
            modification = false;
            naissance = datenaissance;
            nom = XMLTools.LectureString(xjudoka.Attribute("nom")).Trim().ToUpper();
            prenom = OutilsTools.FormatPrenom(XMLTools.LectureString(xjudoka.Attribute("prenom")));
            passeport = false;
            // The same attribute fills both weights, so the declared and measured weights start
            // equal. For example, if LecturePoids returns 60, both become 60000.
            poids = XMLTools.LecturePoids(XMLTools.LectureString(xjudoka.Attribute("poids"))) * 1000;
            poidsMesure = XMLTools.LecturePoids(XMLTools.LectureString(xjudoka.Attribute("poids"))) * 1000;
            present = false;
            // Only "F" gives true; any other value gives false.
            sexe = XMLTools.LectureString(xjudoka.Attribute("sexe")) == "F" ? true : false;
            qualifieE0 = 0;
            qualifieE1 = 0;
            this.ajoute = false;
            equipe = XMLTools.LectureInt(xjudoka.Attribute("idEquipe"),0);
            statutPaiement = XMLTools.LectureString(xjudoka.Attribute("statutPaiement"));
            autoriseCombattre = XMLTools.LectureBool(xjudoka.Attribute("autoriseCombattre"));

            // Holds the Clubs lock so that the lookup, the possible creation and the reassignment
            // happen as one step for any other code that takes the same lock.
            using (TimedLock.Lock((DialogControleur.DC.Clubs as ICollection).SyncRoot))
            {
                var clubExists = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == club);
                // Runs only when the club id is unknown and a country code is set. It first tries
                // the club whose id equals the country's abr3, then creates one through
                // CreateClubPays. If the country is not found, the imported club id is kept.
                if (clubExists == null && this.pays != 0)
                {
                    Pays pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.code == this.pays);
                    clubExists = pays == null ? null : DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == pays.abr3);
                    if (pays != null && clubExists == null)
                    {
                        // Creation goes through the DC context passed in, while the lookups above
                        // read DialogControleur.DC.
                        clubExists = LectureXML.CreateClubPays(pays, club, DC);
                    }
                    if (clubExists != null)
                    {
                        club = clubExists.id;
                    }
                }
            }

        }

        /// <summary>
        /// Reads the layout written by ToXml. The "sexe" attribute must exist, and any value other
        /// than "M" gives true.
        /// </summary>
        public void LoadXml(XElement xinfo)
        {
            id = XMLTools.LectureInt(xinfo.Attribute("ID"), 0);
            remoteID = XMLTools.LectureString(xinfo.Attribute("remoteID"));
            licence = XMLTools.LectureString(xinfo.Attribute("licence"));
            nom = XMLTools.LectureString(xinfo.Attribute("nom"));
            prenom = XMLTools.LectureString(xinfo.Attribute("prenom"));
            sexe = xinfo.Attribute("sexe").Value == "M" ? false : true;
            // A missing birth date becomes DateTime.MinValue.
            naissance = XMLTools.LectureDate(xinfo.Attribute("naissance"), "ddMMyyyy",DateTime.MinValue);
            pays = XMLTools.LectureInt(xinfo.Attribute("pays"), 0);
            club = XMLTools.LectureString(xinfo.Attribute("club"));
            ceinture = XMLTools.LectureInt(xinfo.Attribute("grade"), 0);
            categorie = XMLTools.LectureInt(xinfo.Attribute("categorie"), 0);
            present = XMLTools.LectureBool(xinfo.Attribute("present"));
            etat = XMLTools.LectureInt(xinfo.Attribute("etat"), 0);
            // Rebuilds the weighing timestamp from ToXml's two attributes. The date defaults to
            // now, and the time of day is added to it.
            datePesee = XMLTools.LectureDate(xinfo.Attribute("date_datePesee"), "ddMMyyyy", DateTime.Now) + XMLTools.LectureTime(xinfo.Attribute("time_datePesee"), "HHmmss");
            poids = XMLTools.LectureInt(xinfo.Attribute("poids"), 0);
            poidsMesure = XMLTools.LectureInt(xinfo.Attribute("poidsM"), 0);
            modification = XMLTools.LectureBool(xinfo.Attribute("modification"));
            passeport = XMLTools.LectureBool(xinfo.Attribute("passeport"));
            ajoute = XMLTools.LectureBool(xinfo.Attribute("ajoute"));
            // qualifieE1 is written by ToXml as the name of its QualifieEnum member
            qualifieE1 = Enum.TryParse(XMLTools.LectureString(xinfo.Attribute("qualifieE1")), out global::Tools.Enum.QualifieEnum qualifie) ? (int)qualifie : 0;
            // Unlike qualifieE1, qualifieE0 is stored as a plain integer.
            qualifieE0 = XMLTools.LectureInt(xinfo.Attribute("qualifieE0"), 0);
            modePesee = XMLTools.LectureInt(xinfo.Attribute("modePesee"), 0);
            modeControle = XMLTools.LectureInt(xinfo.Attribute("modeControle"), 0);
            equipe = XMLTools.LectureInt(xinfo.Attribute("idEquipe"), 0);
            statutPaiement = XMLTools.LectureString(xinfo.Attribute("statutPaiement"));
            autoriseCombattre = XMLTools.LectureBool(xinfo.Attribute("autoriseCombattre"));
        }

        /// <summary>
        /// remoteID must not be null, because it is split before anything is written.
        /// </summary>
        public XElement ToXml()
        {
            var xjudoka = new XElement("judoka");
            string xremoteID = remoteID;
            // For example, "a_b_c_d_e_f_g" has seven parts and is written as "".
            var data = remoteID.Split('_');
            if (data.Count() == 7)
            {
                xremoteID = "";
            }

            xjudoka.SetAttributeValue("remoteID", xremoteID.ToString());
            xjudoka.SetAttributeValue("ID", id.ToString());
            xjudoka.SetAttributeValue("licence", licence);
            xjudoka.SetAttributeValue("nom", nom.ToUpper());
            xjudoka.SetAttributeValue("prenom", OutilsTools.FormatPrenom(prenom));
            xjudoka.SetAttributeValue("sexe", sexe ? "F" : "M");
            xjudoka.SetAttributeValue("naissance", naissance.ToString("ddMMyyyy"));
            xjudoka.SetAttributeValue("pays", pays);
            xjudoka.SetAttributeValue("club", club);
            xjudoka.SetAttributeValue("grade", ceinture);
            xjudoka.SetAttributeValue("categorie", categorie);
            // Writes the presence computed by the matching view entry's EstPresent, not the
            // present field. It writes false when the view has no entry.
            xjudoka.SetAttributeValue("present", DialogControleur.DC.vjudokas.FirstOrDefault(o => o.id == this.id)?.EstPresent() ?? false);
            xjudoka.SetAttributeValue("etat", etat.ToString());
            xjudoka.SetAttributeValue("poidsM", poidsMesure);
            xjudoka.SetAttributeValue("poids", poids);
            xjudoka.SetAttributeValue("modification", modification);
            // The timestamp is split into date and time attributes to match LoadXml. Precision
            // below one second is lost.
            xjudoka.SetAttributeValue("date_datePesee", datePesee.ToString("ddMMyyyy"));
            xjudoka.SetAttributeValue("time_datePesee", datePesee.ToString("HHmmss"));
            xjudoka.SetAttributeValue("passeport", passeport);
            xjudoka.SetAttributeValue("ajoute", ajoute);
            // The enum cast writes the QualifieEnum member name, which LoadXml parses back.
            xjudoka.SetAttributeValue("qualifieE1", (global::Tools.Enum.QualifieEnum)qualifieE1);
            xjudoka.SetAttributeValue("qualifieE0", (int)qualifieE0);
            xjudoka.SetAttributeValue("modePesee", modePesee);
            xjudoka.SetAttributeValue("modeControle", modeControle);
            xjudoka.SetAttributeValue("idEquipe", equipe);
            xjudoka.SetAttributeValue("statutPaiement", statutPaiement);
            xjudoka.SetAttributeValue("autoriseCombattre", autoriseCombattre);

            DialogControleur control = DialogControleur.DC;
            vue_judoka judoka = null;
            // Looks up the view entry under a lock on vjudokas.
            using (TimedLock.Lock((control.vjudokas as ICollection).SyncRoot))
            {
                judoka = control.vjudokas.FirstOrDefault(o => o.id == this.id);
            }

            // These extra attributes are written only when the view holds this judoka, and LoadXml
            // does not read them back.
            if (judoka != null)
            {
                xjudoka.SetAttributeValue("corg", judoka.points);
                xjudoka.SetAttributeValue("serie", judoka.serie);
                xjudoka.SetAttributeValue("serie2", judoka.serie2);
                xjudoka.SetAttributeValue("observation", judoka.observation);
                xjudoka.SetAttributeValue("nb_points_restant", judoka.nbpoints_restant);
                vue_epreuve epreuve = null;
                using (TimedLock.Lock((control.vepreuves as ICollection).SyncRoot))
                {
                    // Finds the judoka's event through idepreuve to add its remoteId_catepoids.
                    epreuve = control.vepreuves.FirstOrDefault(o => o.id == judoka.idepreuve);
                }
                if (epreuve != null)
                {
                    xjudoka.SetAttributeValue("remoteId_catepoids", epreuve.remoteId_catepoids);
                }
            }
            return xjudoka;
        }

        /// <summary>
        /// Copies every data field except id, which stays 0. The lookup caches start empty, so the
        /// copy resolves its own Club, Comite and the other references.
        /// </summary>
        public Judoka Copy()
        {
            Judoka c = new Judoka();
            c.licence = this.licence;
            c.nom = this.nom;
            c.prenom = this.prenom;
            c.ceinture = this.ceinture;
            c.naissance = this.naissance;
            c.sexe = this.sexe;
            c.categorie = this.categorie;
            c.poids = this.poids;
            c.modification = this.modification;
            c.club = this.club;
            c.pays = this.pays;
            c.poidsMesure = this.poidsMesure;
            c.datePesee = this.datePesee;
            c.present = this.present;
            c.etat = this.etat;
            c.passeport = this.passeport;
            c.modeControle = this.modeControle;
            c.modePesee = this.modePesee;
            c.remoteID = this.remoteID;
            c.ajoute = this.ajoute;
            c.equipe = this.equipe;
            c.qualifieE0 = this.qualifieE0;
            c.qualifieE1 = this.qualifieE1;
            c.statutPaiement = this.statutPaiement;
            c.autoriseCombattre = this.autoriseCombattre;
            return c;
        }

    }
}
