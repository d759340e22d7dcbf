using System.Windows;
using System.Windows.Controls;

namespace AppGestion.IHM.Individuel.Epreuves.Animation.Tirage.Tableau
{
    /// <summary>
    /// Un combat du tableau animé (DataContext : CombatAnimationStruct).
    /// </summary>
    public partial class AnimationCombat : UserControl
    {
        public AnimationCombat()
        {
            InitializeComponent();
        }

        /// <summary>
        /// nb = 2 : seules les lignes des participants 1 et 3 restent, en deux moitiés ; nb = 4 : les quatre.
        /// </summary>
        public void Init(int nb)
        {
            Visibility v = nb == 4 ? Visibility.Visible : Visibility.Collapsed;
            P2.Visibility = v;
            P4.Visibility = v;
            GridCombat.RowDefinitions[1].Height = nb == 4 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
            GridCombat.RowDefinitions[3].Height = nb == 4 ? new GridLength(1, GridUnitType.Star) : GridLength.Auto;
        }
    }
}
