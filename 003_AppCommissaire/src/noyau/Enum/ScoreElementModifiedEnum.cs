namespace AppCommissaire.noyau.Enum
{
    /// <summary>
    /// Score element touched by a change; values start at 1, so a default of 0 stands for no
    /// element.
    /// </summary>
    public enum ScoreElementModifiedEnum
    {
        Ippon = 1,
        WazaAri = 2,
        Yuko = 3,
        Shido = 4,
        Kinza = 5
    }
}
