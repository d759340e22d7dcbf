using System.ComponentModel;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Ligne de l'écran des temps : temps d'une catégorie d'âge pour un sexe ("F" ou "H"), combat et récupération
    /// en minutes et secondes. Chaque modification est signalée pour être enregistrée.
    /// </summary>
    public class ParamTemps : INotifyPropertyChanged
    {
        private int _tempsCombatMn, _tempsCombatS, _tempsRecuperationMn, _tempsRecuperationS, _tempsHippon, _tempsWazaAri, _tempsYuko;

        public event PropertyChangedEventHandler PropertyChanged;

        public CategorieAge cateAge { get; set; }
        public string sexe { get; set; }

        public int tempsCombatMn { get { return _tempsCombatMn; } set { _tempsCombatMn = value; Change("tempsCombatMn"); } }
        public int tempsCombatS { get { return _tempsCombatS; } set { _tempsCombatS = value; Change("tempsCombatS"); } }
        public int tempsRecuperationMn { get { return _tempsRecuperationMn; } set { _tempsRecuperationMn = value; Change("tempsRecuperationMn"); } }
        public int tempsRecuperationS { get { return _tempsRecuperationS; } set { _tempsRecuperationS = value; Change("tempsRecuperationS"); } }
        public int tempsHippon { get { return _tempsHippon; } set { _tempsHippon = value; Change("tempsHippon"); } }
        public int tempsWazaAri { get { return _tempsWazaAri; } set { _tempsWazaAri = value; Change("tempsWazaAri"); } }
        public int tempsYuko { get { return _tempsYuko; } set { _tempsYuko = value; Change("tempsYuko"); } }

        private void Change(string propriete)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriete));
        }
    }
}
