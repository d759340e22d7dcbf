namespace AppCommissaire.noyau
{
    /// <summary>
    /// Scores de ju-jitsu d'un combat tels qu'ils sont enregistrés en JSON (Combat.scoresJujitsu) :
    /// valeurs validées de ScoreJujitsu et temps médicaux (s) des deux combattants
    /// </summary>
    public class ScoresJujitsu
    {
        public int avantages1, avantages2;
        public int points2_1, points3_1, points4_1;
        public int points2_2, points3_2, points4_2;
        public int ippon1, ippon2;
        public int penalites1, penalites2;
        public int ippon1_1_1, ippon1_1_2, ippon1_2_1, ippon1_2_2, ippon1_3_1, ippon1_3_2;
        public int ippon2_1_1, ippon2_1_2, ippon2_2_1, ippon2_2_2, ippon2_3_1, ippon2_3_2;
        public int waza1, waza2;
        public int shido1, shido2;
        public int chui1, chui2;
        public int tempsMedical1, tempsMedical2;
    }
}
