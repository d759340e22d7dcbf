namespace AppGestion.noyau.Export
{
    /// <summary>
    /// Énumération des colonnes presentées dans le tableaux des judokas externes
    /// </summary>
    public enum ColumnsOther
    {
        ID = 1,
        Licence = 2,
        Present = 3,
        Sexe = 4,
        Nom = 5,
        Prenom = 6,
        Date_Naissance = 7,
        Nom_Club = 8,
        Num_Comite = 9,
        Nom_Ligue = 10,
        Grade = 11

    }
}
