/*
 * Maps a phase status to a checkbox icon: checked for VALIDE, unchecked for any other status at or
 * above INSCRIPTION, and no image otherwise.
 */
using System;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Tools;
using Tools.Enum;

namespace AppGestion.IHM.Tools.Converter
{
    public class PhaseValidConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null or non-int value makes both comparisons false, so it gets no image.
            int? p = value as int?;

            BitmapImage _image = new BitmapImage();
            _image.BeginInit();
            // VALIDE is tested first, so it gets the checked icon whatever its place relative to
            // INSCRIPTION.
            if (p == (int)PhaseStatutEnum.VALIDE)
                _image.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/white/checked_checkbox-32.png");
            else if (p >= (int)PhaseStatutEnum.INSCRIPTION)
                _image.UriSource = new Uri("pack://application:,,,/Tools;component/data/images/icons/white/unchecked_checkbox-32.png");
            else
            {
                return null;
            }
            // EndInit is what loads the image from UriSource.
            _image.EndInit();
            return _image;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return "";
        }
    }
}
