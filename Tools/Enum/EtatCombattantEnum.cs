namespace Tools.Enum
{
    /// <summary>
    /// Etat d'un combattant dans un combat (etatJ1 / etatJ2, envoyé par la table de marque au serveur) :
    /// 1 normal, 2 à 6 les états notés A, F, M, H, X sur les feuilles, 7 vainqueur.
    /// Plus de 32 noms : ToString() cherche la valeur par dichotomie, l'ordre des noms de chaque valeur
    /// est choisi pour que le nom trouvé commence par la lettre de l'état (A, F, M, H, V).
    /// </summary>
    public enum EtatCombattantEnum
    {
        Normal = 1,
        E1Normal = Normal,
        Combat = Normal,
        Encours = Normal,
        JOUE = Normal,
        PARTICIPANT = Normal,
        NonDefini = Normal,
        Present = Normal,
        LIBRE = Normal,
        POSITION_DEBOUT = Normal,
        SHIDO = Normal,
        Seiryu = Normal,
        WazaAri = Normal,

        /// <summary>A : abandon / absent</summary>
        Abandon = 2,
        ABANDON = Abandon,
        Abstention = Abandon,
        Abstenu = Abandon,
        Absent = Abandon,
        ABSENT = Abandon,
        Avertissement = Abandon,

        /// <summary>F : forfait</summary>
        Forfait = 3,
        FORFAIT = Forfait,
        nonpresent = Forfait,
        ForfaitMateriel = Forfait,
        Hansokumake_ND = Forfait,

        /// <summary>M : médical</summary>
        Medical = 4,
        MEDICAL = Medical,
        Malade = Medical,
        Matte = Medical,
        BLESSE = Medical,
        Blesse = Medical,
        Blessure = Medical,
        Nonpresent = Medical,

        /// <summary>H : hors combat</summary>
        HC = 5,
        Hors_Combat = HC,
        Hors_Tapis = HC,
        HANSOKU = HC,
        Hanzoku = HC,
        Abandon_Blessure = HC,
        NonPresente = HC,
        DISQUALIFIE = HC,
        Disqualification = HC,
        Handicap = HC,

        /// <summary>X : exclusion (hansoku-make)</summary>
        Hansokumake = 6,
        Exclusion = Hansokumake,
        ExclusionMedical = Hansokumake,
        Exclu = Hansokumake,
        EXPULSION = Hansokumake,
        HorsCategorie = Hansokumake,
        DEFAITE = Hansokumake,

        Vainqueur = 7,
        Gagnant = Vainqueur,
        E7Disqualifiee = Vainqueur,
        // Score (003) le compare comme GestionCombat compare E7Disqualifiee : pas d'ippon à l'adversaire
        Disqualifie = Vainqueur,
        VAINQUEUR = Vainqueur,
        FICTIF = Vainqueur,
        EnAttente = Vainqueur,
        Ippon = Vainqueur,
    }

    /// <summary>
    /// Etat d'un combattant vu par le classement (mêmes valeurs que EtatCombattantEnum)
    /// </summary>
    public enum EtatCombat
    {
        DefaiteIppon = (int)EtatCombattantEnum.Normal,
        Absent = (int)EtatCombattantEnum.Absent,
        VictoireIppon = (int)EtatCombattantEnum.Vainqueur,
    }

    /// <summary>
    /// Etat d'un combat sur la table de marque
    /// </summary>
    public enum EtatCombatEnum
    {
        PREPARATION,
        NORMAL,
        GoldenScore = NORMAL,
        // seul état du Score de 003 : l'égalité en golden score y est proposée
        Absent = NORMAL,
    }
}
