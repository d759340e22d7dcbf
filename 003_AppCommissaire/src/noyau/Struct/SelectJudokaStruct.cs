/*
 * Bindable selection entry for one judoka id. It raises PropertyChanged so bound views update when
 * the judoka, its selected state or its active state changes.
 */
using System.ComponentModel;

namespace AppCommissaire.noyau.Struct
{
    public class SelectJudokaStruct : INotifyPropertyChanged
    {
        private int _judoka;
        private bool _estSelect;
        private bool _estActif;

        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public int judoka
        {
            get => _judoka;
            set
            {
                // Raises the event only on an actual change, so assigning the same id stays
                // silent.
                if (_judoka != value)
                {
                    _judoka = value;
                    OnPropertyChanged("judoka");
                }
            }
        }

        public bool estSelect
        {
            get => _estSelect;
            set
            {
                if (_estSelect != value)
                {
                    _estSelect = value;
                    OnPropertyChanged("estSelect");
                }
            }
        }

        public bool estActif
        {
            get => _estActif;
            // Unlike the other two properties, estActif raises PropertyChanged on every
            // assignment, even when the value is unchanged.
            set
            {
                _estActif = value;
                OnPropertyChanged("estActif");
            }
        }
    }
}
