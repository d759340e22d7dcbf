namespace Tools.Enum
{
    /// <summary>
    /// Type d'une compétition (competition.type). Le premier nom déclaré d'une valeur est celui que donne ToString().
    /// </summary>
    public enum CompetitionTypeEnum
    {
        Undefine = 0,
        Equipe = 1,
        EQUIPE = Equipe,
        TEAM = Equipe,
        e = Equipe,
        CompetitionIpponShobu = Equipe,
        /// <summary>Valeur de TypePhaseEnum.POULE (comparée à phase.typePhase)</summary>
        Poule = Equipe,
        Individuel = 2,
        INDIVIDUEL = Individuel,
        INDIVIDUELLE = Individuel,
        INDIVIDUAL = Individuel,
        i = Individuel,
        Shiai = 3,
        SHIAI = Shiai,
        ShiaiJudo = Shiai,
        s = Shiai,
        MIXTE = Shiai,
        IndiviEquipeNational = Shiai,
        /// <summary>Distinct d'Individuel et de Shiai : les deux sont des cas séparés des mêmes switch</summary>
        Kata = 4,
    }

    /// <summary>
    /// Valeurs entières de competition.type (comparées à des int)
    /// </summary>
    public static class Type_Competition
    {
        public const int Equipe = (int)CompetitionTypeEnum.Equipe;
        public const int Individuel = (int)CompetitionTypeEnum.Individuel;
        public const int Shiai = (int)CompetitionTypeEnum.Shiai;
    }

    /// <summary>
    /// Catégorie de compétition (competition.type2, 2 : officielle)
    /// </summary>
    public enum TypeCompetitionEnum
    {
        Animation = 1,
        ProLeague = 3,
    }

    /// <summary>
    /// Règlement des rencontres par équipes (competition.reglementEquipe)
    /// </summary>
    public enum ReglementEquipeEnum
    {
        FFJDA = 0,
        FIJ = 1,
    }

    /// <summary>
    /// Affichage des combats à venir (competition.afficheCSA) : table de marque, mini-site, les deux
    /// </summary>
    public enum TypeAfficheCSAEnum
    {
        Aucun = 0,
        CS = 1,
        CSA = 2,
        CSCSA = 3,
    }

    public enum EnumAfficheKinza
    {
        Aucun = TypeAfficheCSAEnum.Aucun,
        CS_ACS = TypeAfficheCSAEnum.CS,
        Minisite = TypeAfficheCSAEnum.CSA,
        Les_deux = TypeAfficheCSAEnum.CSCSA,
    }

    public enum FormuleEnum
    {
        PetitTableau = 0,
    }

    /// <summary>
    /// Couleur des combattants ; le nom est stocké dans competition.couleur1 / couleur2
    /// </summary>
    public enum ConstantCouleur
    {
        Blanc,
        BLANC = Blanc,
        Bleu,
        BLEU = Bleu,
        couleur02 = Bleu,
        Rouge,
        ROUGE = Rouge,
        VERT,
    }

    /// <summary>
    /// Echelon d'écartement du tirage (competition.niveau, phase.ecartement)
    /// </summary>
    public enum EchelonEnum
    {
        INTERVALLEPOULE = 0,
        /// <summary>Aucun écartement choisi</summary>
        A = 1,
        LISTE = A,
        CLUB = 2,
        Club = CLUB,
        COMITE = 3,
        Comite = COMITE,
        Comité = COMITE,
        LIGUE = 4,
        Ligue = LIGUE,
        PAYS = 5,
        Pays = PAYS,
        pays = PAYS,
        NATION = PAYS,
        /// <summary>Poules morphologiques (par le poids)</summary>
        POIDS = 7,
        H = POIDS,
        POULESINTER = POIDS,
        PoulesMorpho = POIDS,
        Ethique = POIDS,
        MorhologiqueEchelon = POIDS,
        /// <summary>Poules suivant le classement de la phase précédente</summary>
        POULEPLACECLASSEMENT = 8,
        SECTEUR = 9,
        Secteur = SECTEUR,
        secteur = SECTEUR,
        REGIONAL = SECTEUR,
    }

    public enum Ecartement
    {
        PROPAGATION = EchelonEnum.POULEPLACECLASSEMENT,
    }

    public enum TypePhaseRepartition
    {
        DoublePoule = EchelonEnum.POULEPLACECLASSEMENT,
    }

    public enum UneWithWinEntiereEnum
    {
        PoidsDefinition = EchelonEnum.POIDS,
    }

    public static class UneWithWinEntiereEnum_Extension
    {
        public static int ToValue(this UneWithWinEntiereEnum e)
        {
            return (int)e;
        }
    }

    /// <summary>
    /// Type d'une phase (phase.typePhase). Le premier nom déclaré d'une valeur est celui que donne ToString().
    /// </summary>
    public enum TypePhaseEnum
    {
        Undefined = 0,
        EMPTY = Undefined,
        POULE = 1,
        Poule = POULE,
        Poules = POULE,
        TABLEAU = 2,
        Tableau = TABLEAU,
        ELIMINATOIRE = TABLEAU,
        /// <summary>Libellés envoyés à JudoTV</summary>
        Elimination_Directe = 3,
        Repêchage = 4,
    }

    /// <summary>
    /// Type de phase des vues vue_combat / vue_groupe (phase_type, entier)
    /// </summary>
    public static class PhaseType
    {
        public const int poule = (int)TypePhaseEnum.POULE;
        public const int tableauDirect = (int)TypePhaseEnum.TABLEAU;
    }

    public enum TypePhase
    {
        POULE = TypePhaseEnum.POULE,
        ELIMINATION = TypePhaseEnum.TABLEAU,
    }

    public enum PhaseEnum
    {
        POULE = TypePhaseEnum.POULE,
        TABLEAU = TypePhaseEnum.TABLEAU,
    }

    public enum TypeTableauEnum
    {
        POULE = TypePhaseEnum.POULE,
        ELIMINATOIRE = TypePhaseEnum.TABLEAU,
    }

    /// <summary>
    /// Etat d'une phase (phase.etat) : 1 créée, 2 tirée, 3 commencée, 5 terminée (classement fait)
    /// </summary>
    public enum EtatPhase
    {
        EN_COURS = 2,
        COMMENCE = 3,
        ARRETE = 4,
        FINI = 5,
    }

    public enum EtatPhaseEnum
    {
        CREE = EtatPhase.EN_COURS,
        DEROULEMENT = EtatPhase.COMMENCE,
    }

    public enum EpreuveEtatEnum
    {
        TIRAGE_EFFECTUE = EtatPhase.EN_COURS,
        DEBUT_REALISE = EtatPhase.COMMENCE,
    }

    /// <summary>
    /// Etat des phases créées par l'édition d'une formule : 1 liée au tableau, 0 sinon
    /// </summary>
    public enum TypeEtatPhase
    {
        TERMINE = 0,
        COURS = 1,
    }

    public enum TypeStateEnum
    {
        None = 0,
        Classe = EtatPhase.FINI,
    }

    public enum PhaseStatutEnum
    {
        INSCRIPTION = 1,
        VALIDE = EtatPhase.FINI,
    }

    /// <summary>
    /// Etat de la pesée d'un judoka (judoka.etat)
    /// </summary>
    public enum EtatJudoka
    {
        ABSENT = 0,
        MODIFIE = 1,
        /// <summary>Hors des limites de poids de sa catégorie</summary>
        PESE_INADEQUAT = 5,
        Pese = PESE_INADEQUAT,
        HorsQuotas = PESE_INADEQUAT,
        /// <summary>Sexe, âge ou grade ne correspondent pas à l'épreuve</summary>
        CATEGORIE_INADEQUATE = 6,
    }

    /// <summary>
    /// Etat de l'inscription d'un judoka à une épreuve (epreuveJudoka.etat)
    /// </summary>
    public enum EtatEpreuveJudoka
    {
        INSCRIT = 2,
        ABSENT = 3,
        OK = 4,
        PESE_INADEQUAT = 5,
    }

    /// <summary>
    /// Couleur d'une ligne de judoka suivant son état (judoka.etat)
    /// </summary>
    public enum EtatJudokaEnum
    {
        HORSCOMPETITION = EtatEpreuveJudoka.OK,
        ABANDON = EtatEpreuveJudoka.PESE_INADEQUAT,
        FORFAIT = EtatJudoka.CATEGORIE_INADEQUATE,
    }

    public enum RaisonNonPresentEnum
    {
        PRESENT = 0,
    }

    /// <summary>
    /// Etat d'un judoka d'une équipe (judoka.etat)
    /// </summary>
    public enum JudokaEtatEnum
    {
        Equipe = 1,
    }

    /// <summary>
    /// Qualification d'un judoka (attribut qualifieE1 : nom du membre ; observation : valeur)
    /// </summary>
    public enum QualifieEnum
    {
        NonQualifie = 0,
        Qualifie = 1,
    }

    public enum Sexe
    {
        MASCULIN = EpreuveSexeEnum.HOMME,
        FEMININ = EpreuveSexeEnum.FEMME,
    }

    /// <summary>
    /// Onglet du tableau affiché (ButtonSelect)
    /// </summary>
    public static class HauteurTableauEnum
    {
        public const int TABLEAU_PETIT = 0;
        public const int TABLEAU_MOYEN = 1;
        public const int TABLEAU_GRAND = 2;
    }

    /// <summary>
    /// Ecran d'où vient l'export d'une épreuve (0 épreuves, 1 inscription, 2 tirage, 3 classement, 4 tapis)
    /// </summary>
    public static class EnumAffichageTirage
    {
        public const int TABLEAU = 2;
    }

    public enum ThemeEnum
    {
        INDIVIDUEL = EnumAffichageTirage.TABLEAU,
    }
}
