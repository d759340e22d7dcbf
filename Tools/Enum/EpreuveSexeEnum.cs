namespace Tools.Enum
{
    /// <summary>
    /// Sexe d'une épreuve (valeur stockée dans epreuve.sexe : 0 homme, 1 femme, 2 mixte)
    /// </summary>
    public enum EpreuveSexeEnum
    {
        HOMME = 0,
        Masculin = HOMME,
        FEMME = 1,
        Feminin = FEMME,
        MIXTE = 2,
    }

    public static class EpreuveSexeEnum_Extension
    {
        /// <summary>
        /// Sexe correspondant au code "M", "F" ou "X" (homme si le code est inconnu)
        /// </summary>
        public static EpreuveSexeEnum ByCode(string code)
        {
            switch (code?.Trim().ToUpper())
            {
                case "F":
                    return EpreuveSexeEnum.FEMME;
                case "X":
                    return EpreuveSexeEnum.MIXTE;
                default:
                    return EpreuveSexeEnum.HOMME;
            }
        }

        public static string ToCode(this EpreuveSexeEnum sexe)
        {
            return sexe == EpreuveSexeEnum.FEMME ? "F" : sexe == EpreuveSexeEnum.MIXTE ? "X" : "M";
        }

        public static string ToString(EpreuveSexeEnum sexe)
        {
            return sexe == EpreuveSexeEnum.FEMME ? "Féminin" : sexe == EpreuveSexeEnum.MIXTE ? "Mixte" : "Masculin";
        }
    }
}
