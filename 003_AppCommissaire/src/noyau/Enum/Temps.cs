namespace AppCommissaire.noyau.Enum
{
    /// <summary>
    /// Numéros des chronomètres de GestionTemps : 0 le combat, 1 et 2 l'osaekomi de chaque combattant
    /// </summary>
    public static class Temps
    {
        public const int COMBAT = 0;
        public const int OSAEKOMI_JUDOKA_1 = 1;
        public const int OSAEKOMI_JUDOKA_2 = 2;
    }

    /// <summary>
    /// Numéros des combattants (1 et 2) dans Score et GestionScore
    /// </summary>
    public static class NumJudoka
    {
        public const int Judoka_1 = 1;
        public const int Judoka_2 = 2;
    }
}
