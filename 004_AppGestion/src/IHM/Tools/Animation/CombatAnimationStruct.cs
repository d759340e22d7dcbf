/*
 * A bindable cell of the animated bracket. It holds four participant slots and two line
 * visibilities, and each setter raises PropertyChanged with its own property name so that bindings
 * refresh as the animation fills the cell in.
 */
using AppGestion.noyau.model;
using System.ComponentModel;
using System.Windows;

namespace AppGestion.IHM.Tools.Animation
{
    /// <summary>
    /// Un combat du tableau animé : deux participants (1 et 3) sous 64 places, quatre au-delà ;
    /// line1/line2 montrent le trait d'un côté encore vide.
    /// </summary>
    public class CombatAnimationStruct : INotifyPropertyChanged
    {
        private TirageParticipantStruct _participant1, _participant2, _participant3, _participant4;
        /// <summary>
        /// Both lines start visible, so each side shows its line until it is set otherwise.
        /// </summary>
        private Visibility _line1 = Visibility.Visible, _line2 = Visibility.Visible;

        public event PropertyChangedEventHandler PropertyChanged;

        public TirageParticipantStruct participant1 { get { return _participant1; } set { _participant1 = value; Notifie("participant1"); } }
        public TirageParticipantStruct participant2 { get { return _participant2; } set { _participant2 = value; Notifie("participant2"); } }
        public TirageParticipantStruct participant3 { get { return _participant3; } set { _participant3 = value; Notifie("participant3"); } }
        public TirageParticipantStruct participant4 { get { return _participant4; } set { _participant4 = value; Notifie("participant4"); } }
        public Visibility line1 { get { return _line1; } set { _line1 = value; Notifie("line1"); } }
        public Visibility line2 { get { return _line2; } set { _line2 = value; Notifie("line2"); } }

        private void Notifie(string propriete)
        {
            // The null-conditional call means nothing is raised while no binding has subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriete));
        }
    }
}
