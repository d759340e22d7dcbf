using System.Windows.Controls;

namespace AppGestion.IHM.Shiai.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Un combat du tableau animé : deux participants (DataContext : CombatAnimationStruct).
    /// </summary>
    public partial class AnimationCombat : UserControl
    {
        public AnimationCombat()
        {
            InitializeComponent();
        }
    }
}
