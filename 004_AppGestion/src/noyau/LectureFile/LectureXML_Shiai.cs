using AppGestion.noyau.model;

namespace AppGestion.noyau.LectureFile
{
    public static class LectureXML_Shiai
    {
        /// <summary>
        /// Après l'import d'un shiai, les épreuves ne sont plus bornées par grade : les bornes de ceinture lues
        /// dans le fichier sont remises à 0 (sans limite), les poids restent.
        /// </summary>
        public static void DeverouilleEpreuves(JudoEntities DC)
        {
            foreach (Epreuve epreuve in DC.Epreuve)
            {
                epreuve.ceintureMin = 0;
                epreuve.ceintureMax = 0;
            }
            DC.SaveChanges();
        }
    }
}
