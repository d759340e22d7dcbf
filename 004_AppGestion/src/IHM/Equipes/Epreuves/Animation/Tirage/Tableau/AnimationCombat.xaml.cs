using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Equipes.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Un combat du quart de tableau animé ; DataContext : CombatAnimationStruct
    /// </summary>
    public partial class AnimationCombat : UserControl
    {
        public AnimationCombat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// nb = 2 : seuls participant1 et participant3 sont remplis
        /// </summary>
        public void Init(int nb)
        {
            P2.Visibility = nb == 4 ? Visibility.Visible : Visibility.Collapsed;
            P4.Visibility = P2.Visibility;
        }
    }
}
