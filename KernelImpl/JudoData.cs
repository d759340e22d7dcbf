using System.Collections;
using System.Collections.Generic;
using System.Linq;
using KernelImpl.Noyau.Organisation;

namespace KernelImpl
{
    /// <summary>
    /// Copie en mémoire, côté client, de la compétition envoyée par le serveur (messages XML
    /// serverjudo/valeur). Chaque sous-objet lit ses listes avec ses méthodes lecture_*.
    /// </summary>
    public class JudoData
    {
        public DonneesParticipants Participants { get; } = new DonneesParticipants();
        public DonneesDeroulement Deroulement { get; } = new DonneesDeroulement();
        public DonneesOrganisation Organisation { get; } = new DonneesOrganisation();
        public DonneesStructures Structures { get; } = new DonneesStructures();
        public DonneesCategories Categories { get; } = new DonneesCategories();
        public DonneesLogos Logos { get; } = new DonneesLogos();

        /// <summary>
        /// La compétition en cours (la première lue par lecture_competitions) ; vide avant le
        /// premier téléchargement
        /// </summary>
        public Competition competition { get; set; } = new Competition();

        /// <summary>
        /// Catégorie d'âge dont les années de naissance comprennent l'année donnée, 0 sinon
        /// </summary>
        public int GetCategorie(int annee)
        {
            return Categories.CAges.FirstOrDefault(o => o.anneeMin <= annee && annee <= o.anneeMax)?.id ?? 0;
        }
    }

    /// <summary>
    /// Liste partagée entre le fil réseau et l'interface : SyncRoot sert aux TimedLock
    /// </summary>
    public class Liste<T> : List<T>
    {
        public object SyncRoot
        {
            get { return ((ICollection)this).SyncRoot; }
        }
    }
}
