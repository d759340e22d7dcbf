/*
 * Three kinds of score change, numbered 1 to 3; a default of 0 matches none.
 */
namespace AppCommissaire.noyau.Enum
{
    public enum ScoreModifiedTypeEnum
    {
        Add = 1,
        Substract = 2,
        Zero = 3
    }
}
