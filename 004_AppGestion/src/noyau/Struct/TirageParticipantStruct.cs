using System.ComponentModel;
using System.Windows.Media;

namespace AppGestion.noyau.model
{
    /// <summary>
    /// Participant affiché par les animations du tirage (poule et tableau). id 0 marque la place en cours de tirage.
    /// </summary>
    public class TirageParticipantStruct : INotifyPropertyChanged
    {
        private string _nom;
        private bool _current;

        public event PropertyChangedEventHandler PropertyChanged;

        public int id { get; set; }
        public int position { get; set; }
        public string serie { get; set; }
        public bool isSerie { get; set; }
        public ImageSource flag { get; set; }

        public string nom
        {
            get { return _nom; }
            set { _nom = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("nom")); }
        }

        public bool current
        {
            get { return _current; }
            set { _current = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("current")); }
        }
    }
}
