/*
 * Represents a commissaire as an IPersonne: raw fields hold keys (club id, comite, ligue, pays
 * code) and cached getters resolve them to objects from the shared DialogControleur.DC lists. Each
 * getter queries again only when its cache is empty or its key no longer matches, so a change to a
 * raw field is picked up on the next read. Comite and Ligue are resolved through the loaded Club's
 * own comite and ligue values, and Secteur through the resolved comite. The plain IPersonne
 * getters expose fields, and ToXml writes a flat, attribute-only element.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AppGestion.Controles;

namespace AppGestion.noyau.model
{
    public class Commissaire : IPersonne
    {

        public string licence { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public System.DateTime naissance { get; set; }
        public bool sexe { get; set; }
        public int categorie { get; set; }
        public bool modification { get; set; }
        public string club { get; set; }
        public string comite { get; set; }
        public string ligue { get; set; }
        public int pays { get; set; }
        public string clubID { get; set; }
        public bool present { get; set; }
        public string remoteID { get; set; }
        public int id { get; set; }
        public bool estResponsable { get; set; }

        /// Cache
        private Club _club = null;
        /// <summary>
        /// Resolves the string club key against DC.Clubs; when no club has that id it returns null
        /// and queries again on every read.
        /// </summary>
        public Club Club
        {
            get
            {
                if (_club == null || _club.id != club)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == club);
                }
                return _club;
            }
        }

        private Comite _comite = null;
        /// <summary>
        /// The cache is tested against this object's comite field but filled from the club's comite
        /// and ligue, so it is kept between reads only while the club's comite equals the comite
        /// field.
        /// </summary>
        public Comite Comite
        {
            get
            {
                if (_comite == null || _comite.id != comite)
                {
                    // This goes through the Club property, not the comite field, and loads the
                    // club when needed.
                    Club clubCourant = Club;
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == clubCourant?.comite && o.ligue == clubCourant?.ligue);
                }
                return _comite;
            }
        }

        private Ligue _ligue = null;
        public Ligue Ligue
        {
            get
            {
                // Refreshes if either the comite or ligue cache is empty. The lookup also goes
                // through the Club property.
                if (!(_comite != null && _ligue != null) || _ligue.id != ligue)
                {
                    Club clubCourant = Club;
                    _ligue = DialogControleur.DC.Ligues.FirstOrDefault(o => o.id == clubCourant?.ligue);
                }
                return _ligue;
            }
        }

        private Secteur _secteur = null;
        public Secteur Secteur
        {
            get
            {
                // With no cached comite, the club and comite caches are reloaded straight from the
                // club key, without going through the Club or Comite getters.
                if (_comite == null)
                {
                    _club = DialogControleur.DC.Clubs.FirstOrDefault(o => o.id == club);
                    _comite = DialogControleur.DC.Comites.FirstOrDefault(o => o.id == _club?.comite && o.ligue == _club?.ligue);
                }

                // If no comite was found, the key is null, no secteur matches and the result is
                // null.
                if (_secteur == null || _secteur.id != _comite?.secteur)
                {
                    _secteur = DialogControleur.DC.Secteurs.FirstOrDefault(o => o.id == _comite?.secteur);
                }
                return _secteur;
            }
        }

        private Pays _pays = null;
        /// <summary>
        /// Pays is looked up by its numeric code, not by an id.
        /// </summary>
        public Pays Pays
        {
            get
            {
                if (_pays == null || _pays.code != pays)
                {
                    _pays = DialogControleur.DC.Pays.FirstOrDefault(o => o.code == pays);
                }
                return _pays;
            }
        }

        public string RemoteID
        {
            get
            {
                return remoteID;
            }
        }
        public string Licence
        {
            get
            {
                return licence;
            }
        }
        public bool Present
        {
            get
            {
                return present;
            }
        }

        /// <summary>
        /// Maps the boolean: true gives "F", false gives "M"; ToXml uses the same mapping.
        /// </summary>
        public string Sexe
        {
            get
            {
                return sexe ? "F" : "M";
            }
        }
        public string Nom
        {
            get
            {
                return nom;
            }
        }
        public string Prenom
        {
            get
            {
                return prenom;
            }
        }
        public System.DateTime Date_Naissance
        {
            get
            {
                return naissance;
            }
        }
        /// <summary>
        /// Always returns an empty string.
        /// </summary>
        public string Grade
        {
            get
            {
                return "";
            }
        }

        /// <summary>
        /// Only raw fields are written, not the cached objects. A null string such as licence or
        /// remoteID makes SetAttributeValue leave that attribute out, and booleans are written as
        /// "true" or "false".
        /// </summary>
        public XElement ToXml()
        {
            XElement elCommissaire = new XElement("commissaire");
            elCommissaire.SetAttributeValue("ID", id);
            elCommissaire.SetAttributeValue("licence", licence);
            elCommissaire.SetAttributeValue("nom", nom);
            elCommissaire.SetAttributeValue("prenom", prenom);
            // Birth date is written as day, month and four-digit year with no separators.
            elCommissaire.SetAttributeValue("naissance", naissance.ToString("ddMMyyyy"));
            elCommissaire.SetAttributeValue("sexe", sexe ? "F" : "M");
            elCommissaire.SetAttributeValue("modification", modification);
            elCommissaire.SetAttributeValue("remoteID", remoteID);
            elCommissaire.SetAttributeValue("club", club);
            elCommissaire.SetAttributeValue("responsable", estResponsable);
            elCommissaire.SetAttributeValue("present", present);

            return elCommissaire;
        }
    }
}
