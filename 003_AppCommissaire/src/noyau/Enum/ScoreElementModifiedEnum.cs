/*
 * Judo score elements, then ju-jitsu ones prefixed Jujitsu_, numbered explicitly from 1 to 18.
 */
namespace AppCommissaire.noyau.Enum
{
    public enum ScoreElementModifiedEnum
    {
        /// <summary>
        /// No member is 0, so a default value names no element.
        /// </summary>
        Ippon = 1,
        WazaAri = 2,
        Yuko = 3,
        Shido = 4,
        Kinza = 5,
        Chui = 6,
        Jujitsu_ippon1_1 = 7,
        Jujitsu_ippon1_2 = 8,
        Jujitsu_ippon2_1 = 9,
        Jujitsu_ippon2_2 = 10,
        Jujitsu_ippon3_1 = 11,
        Jujitsu_ippon3_2 = 12,
        Jujitsu_avantages = 13,
        Jujitsu_points2 = 14,
        Jujitsu_points3 = 15,
        Jujitsu_points4 = 16,
        Jujitsu_ippon = 17,
        Jujitsu_penalites = 18
    }
}
