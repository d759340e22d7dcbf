namespace Tools.Windows
{
    /// <summary>
    /// Page affichée dans la fenêtre principale
    /// </summary>
    public enum UISelect
    {
        Accueil,
        Epreuves,
        Decoupage,
    }
}
