/*
 * Lists structure levels with fixed values 1 to 4, from National to Club.
 */
namespace AppPrint.Tools.LectureFile
{
    public enum TypeStructureEnum
    {
        National = 1, 
        Ligue = 2,
        Comite = 3,
        Club = 4,
    }
}
