namespace Tools.Windows
{
    /// <summary>
    /// Page affichée dans la fenêtre principale
    /// </summary>
    public enum UISelect
    {
        Accueil = 1,
        Epreuves,
        Decoupage,
    }
}
