/*
 * Represents a delegate contact as an IPersonne with only name, contact and comment data. The
 * organisation getters return private fields that this class never assigns, so they stay null, and
 * the remaining IPersonne members return fixed values. ToXml exports the contact data.
 */
using System;
using System.Xml.Linq;

namespace AppGestion.noyau.model
{
    public class Delegue : IPersonne
    {
        public int id { get; set; }
        public string nom { get; set; }
        public string prenom { get; set; }
        public string telephone { get; set; }
        public string mail { get; set; }
        public string fonction { get; set; }
        public string commentaires { get; set; }

        private Club _club = null;
        public Club Club
        {
            get
            {
                return _club;
            }
        }

        private Comite _comite = null;
        public Comite Comite
        {
            get
            {
                return _comite;
            }
        }

        private Ligue _ligue = null;
        public Ligue Ligue
        {
            get
            {
                return _ligue;
            }
        }

        private Secteur _secteur = null;
        public Secteur Secteur
        {
            get
            {
                return _secteur;
            }
        }

        private Pays _pays = null;
        public Pays Pays
        {
            get
            {
                return _pays;
            }
        }

        /// <summary>
        /// No remote id, licence or sex is kept for a delegate, so these return empty strings.
        /// </summary>
        public string RemoteID
        {
            get { return ""; }
        }
        public string Licence
        {
            get { return ""; }
        }
        /// <summary>
        /// Present is always true for a delegate.
        /// </summary>
        public bool Present
        {
            get { return true; }
        }
        public string Sexe
        {
            get { return ""; }
        }
        public string Nom
        {
            get { return nom; }
        }
        public string Prenom
        {
            get { return prenom; }
        }
        /// <summary>
        /// Always returns DateTime.MinValue; no birth date is stored.
        /// </summary>
        public DateTime Date_Naissance
        {
            get { return DateTime.MinValue; }
        }
        /// <summary>
        /// Grade is always empty.
        /// </summary>
        public string Grade
        {
            get { return ""; }
        }
        /// <summary>
        /// nom and prenom must not be null because ToString and ToUpper are called on them; a null
        /// commentaires is exported as empty. Contact fields become attributes, and names and the comment become child elements.
        /// </summary>
        public XElement ToXml()
        {
            XElement elDelegue = new XElement("delegue");
            // Attributes given a null value (mail, telephone, fonction) are left out of the
            // element.
            elDelegue.SetAttributeValue("id", id);
            elDelegue.SetAttributeValue("mail", mail);
            elDelegue.SetAttributeValue("telephone", telephone);
            elDelegue.SetAttributeValue("fonction", fonction);
            elDelegue.Add(new XElement("commentaire", commentaires ?? ""));
            // The last name is upper-cased with current-culture rules; the first name is written
            // as stored.
            elDelegue.Add(new XElement("nom", nom.ToUpper().ToString()));
            elDelegue.Add(new XElement("prenom", prenom.ToString()));

            return elDelegue;
        }
    }
} 
