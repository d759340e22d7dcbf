using System;
using System.Xml.Linq;

namespace AppGestion.noyau.model {


    /// <summary>
    /// Interface pour les implementations génériques des propriétés
    /// des différentes classes dérivées d'API.
    /// </summary>
    interface IPersonne
    {
        /// <summary>
        /// Affiliation chain from club up to country. Each level is exposed separately rather than
        /// derived from the others.
        /// </summary>
        Club Club { get; }
        Comite Comite { get; }
        Ligue Ligue { get; }
        Secteur Secteur { get; }
        Pays Pays { get; }
        /// <summary>
        /// Identifier on the remote side, distinct from the licence number.
        /// </summary>
        String RemoteID { get; }
        String Licence { get; }
        
        Boolean Present { get; }
        String Sexe { get; }
        String Nom { get; }
        String Prenom { get; }
        /// <summary>
        /// A non-nullable DateTime, so every person must carry a birth date.
        /// </summary>
        DateTime Date_Naissance { get; }
        String Grade { get; }

        /// <summary>
        /// Serialises this person as a single XML element.
        /// </summary>
        XElement ToXml();
    }
}
