/*
 * Structure levels numbered National = 1 through Club = 4; no member has value 0.
 */
namespace AppGestion.noyau.LectureFile
{
    public enum TypeStructureEnum
    {
        National = 1,
        Ligue,
        Comite,
        Club
    }
}
