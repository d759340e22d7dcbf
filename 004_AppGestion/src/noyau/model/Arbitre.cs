/*
 * Holds a referee record that implements IPersonne. It keeps raw fields as loaded, cached
 * references to club, comite, ligue, secteur and country found in the controller's shared lists,
 * read-only accessors, and an export to an "arbitre" XML element. Each cached lookup is searched
 * again when the cache is empty or its key no longer equals the raw field it checks. No lookup is
 * run until its property is read.
 */
using AppGestion.Controles;
using System;
using System.Linq;
using System.Xml.Linq;
using Tools.Outils;

namespace AppGestion.noyau.model
{
    public class Arbitre : IPersonne
    {
        public string licence { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public DateTime naissance { get; set; }
        public bool sexe { get; set; }
        public bool modification { get; set; }
        public int clubId { get; set; }
        public string club { get; set; }
        public string comite { get; set; }
        public string ligue { get; set; }
        public int pays { get; set; }
        public int niveau { get; set; }
        public bool present { get; set; }
        public string remoteID { get; set; }
        public int id { get; set; }
        public bool estResponsable { get; set; }

        /// <summary>
        /// These caches stay null when the search finds nothing, so a missing entry is searched for
        /// again on every read.
        /// </summary>
        private Club _club = null;
        private Comite _comite = null;
        private Ligue _ligue = null;
        private Secteur _secteur = null;
        private Pays _pays = null;

        public Club Club
        {
            get
            {
                // The club id and the club field are both strings. An unchanged club code reuses
                // the cached object, and a changed code triggers a new search.
                if (_club == null || _club.id != club)
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == club);
                return _club;
            }
        }

        public Comite Comite
        {
            get
            {
                // The lookup uses the club's comite and ligue, not the comite field.
                if (_comite == null || _comite.id != comite)
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == Club?.comite && o.ligue == Club?.ligue);
                return _comite;
            }
        }

        public Ligue Ligue
        {
            get
            {
                // Also reads the club, and looks up again whenever no comite is cached.
                if (_comite == null || _ligue == null || _ligue.id != ligue)
                    _ligue = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == Club?.ligue);
                return _ligue;
            }
        }

        public Secteur Secteur
        {
            get
            {
                // When no comite is cached, this fills _club and _comite directly, without the id
                // checks made by the Club and Comite getters.
                if (_comite == null)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == club);
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == _club?.comite && o.ligue == _club?.ligue);

                }
                // The sector is matched on the comite's secteur. It is null when no comite was
                // found.
                if (_secteur == null || _secteur.id != _comite?.secteur)
                    _secteur = DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == _comite?.secteur);
                return _secteur;
            }
        }

        public Pays Pays
        {
            get
            {
                // Countries are matched on their numeric code rather than an id.
                if (_pays == null || _pays.code != pays)
                    _pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.code == pays);
                return _pays;
            }
        }

        public string RemoteID
        {
            get { return remoteID; }
        }

        public string Licence
        {
            get { return licence; }
        }

        public bool Present
        {
            get { return present; }
        }

        public string Sexe
        {
            // false maps to "M" and true to "F", the same mapping ToXml writes.
            get { return sexe == false ? "M" : "F"; }
        }

        public string Nom
        {
            get { return nom; }
        }

        public string Prenom
        {
            get { return prenom; }
        }

        public DateTime Date_Naissance
        {
            get { return naissance; }
        }

        public string Grade
        {
            // Referees carry no grade, so IPersonne callers always get an empty string.
            get { return ""; }
        }

        /// <summary>
        /// nom must be non-null because it is uppercased. The first name goes through FormatPrenom,
        /// and booleans are written as "true" or "false".
        /// </summary>
        public XElement ToXml()
        {
            XElement xe = new XElement("arbitre");
            xe.SetAttributeValue("ID", id);
            xe.SetAttributeValue("licence", licence);
            xe.SetAttributeValue("nom", nom.ToUpper());
            xe.SetAttributeValue("prenom", OutilsTools.FormatPrenom(prenom));
            // A birth date of 5 March 1990 is written as "05031990".
            xe.SetAttributeValue("naissance", naissance.ToString("ddMMyyyy"));
            xe.SetAttributeValue("sexe", sexe == false ? "M" : "F");
            xe.SetAttributeValue("modification", modification);
            // A null remoteID removes the attribute instead of writing an empty value.
            xe.SetAttributeValue("remoteID", remoteID);
            xe.SetAttributeValue("club", club);
            xe.SetAttributeValue("comite", comite);
            xe.SetAttributeValue("ligue", ligue);
            xe.SetAttributeValue("niveau", niveau);
            xe.SetAttributeValue("responsable", estResponsable);
            xe.SetAttributeValue("present", present);
            return xe;
        }
    }
}
