/*
 * A bindable entry of the registration animation for one judoka or team. Each setter for name,
 * club, series, decoration, flag and size raises PropertyChanged with its own property name. id is
 * a plain auto-property and raises nothing. CompareTo lets a list of these be sorted by name and
 * then by club.
 */
using System;
using System.ComponentModel;
using System.Windows.Media;

namespace AppGestion.IHM.Tools.Animation
{
    /// <summary>
    /// Une case de l'animation des inscrits (judoka ou équipe) ; les écrans la modifient en place,
    /// d'où les notifications. Triée par nom puis club.
    /// </summary>
    public class InscriptionStruct : INotifyPropertyChanged, IComparable<InscriptionStruct>
    {
        private string _nom, _club, _serie, _decoration;
        private bool _isSerie;
        private ImageSource _flag;
        private double _width, _height;

        public event PropertyChangedEventHandler PropertyChanged;

        public int id { get; set; }
        public string nom { get { return _nom; } set { _nom = value; Notifie("nom"); } }
        public string club { get { return _club; } set { _club = value; Notifie("club"); } }
        public string serie { get { return _serie; } set { _serie = value; Notifie("serie"); } }
        public bool isSerie { get { return _isSerie; } set { _isSerie = value; Notifie("isSerie"); } }
        /// <summary>"Strikethrough" pour un inscrit qui ne peut plus combattre, "" sinon</summary>
        public string decoration { get { return _decoration; } set { _decoration = value; Notifie("decoration"); } }
        public ImageSource flag { get { return _flag; } set { _flag = value; Notifie("flag"); } }
        public double width { get { return _width; } set { _width = value; Notifie("width"); } }
        public double height { get { return _height; } set { _height = value; Notifie("height"); } }

        /// <summary>
        /// Compares names and then clubs, ignoring case under the current culture. For example,
        /// "dupont"/"Lyon" sorts before "Dupont"/"Paris": the names tie and the clubs decide. A
        /// null nom sorts before any non-null name, and a null other throws NullReferenceException.
        /// </summary>
        public int CompareTo(InscriptionStruct other)
        {
            int res = String.Compare(nom, other.nom, StringComparison.CurrentCultureIgnoreCase);
            return res != 0 ? res : String.Compare(club, other.club, StringComparison.CurrentCultureIgnoreCase);
        }

        private void Notifie(string propriete)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propriete));
        }
    }
}
