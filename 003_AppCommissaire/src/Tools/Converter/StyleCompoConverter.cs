/*
 * Colours an element green when at least one SelectJudokaStruct in the bound collection is
 * selected and red otherwise, returning a new SolidColorBrush on each call; ConvertBack just
 * returns an empty string.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using Telerik.Windows.Controls;
using Environment = System.Environment;
using Binding = System.Windows.Data.Binding;
using log4net;
using AppCommissaire.Controles;
using AppCommissaire.noyau;
using KernelImpl.Noyau.Organisation;
using AppCommissaire.noyau.Struct;
using Tools.Outils;

namespace AppCommissaire.Tools.Converter
{
    public class StyleCompoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // The value must be an ObservableCollection of SelectJudokaStruct; anything else, or
            // null, leaves lsJudoka null and the Count below throws.
            ObservableCollection<SelectJudokaStruct> lsJudoka = value as ObservableCollection<SelectJudokaStruct>;
            // An empty collection, or one with no estSelect set, falls through to the red brush.
            if (lsJudoka.Count(o => o.estSelect) > 0) {
                // Channels are parsed from hex text: "FE" is 254 and "00" is 0, so this brush is
                // RGB(0, 254, 0).
                byte red = byte.Parse("00", System.Globalization.NumberStyles.HexNumber);
                byte green = byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
                byte blue = byte.Parse("00", System.Globalization.NumberStyles.HexNumber);
                SolidColorBrush bl = new SolidColorBrush();
                bl.Color = Color.FromRgb(red, green, blue);
                return bl;
            } else {
                byte red = byte.Parse("FE", System.Globalization.NumberStyles.HexNumber);
                byte green = byte.Parse("00", System.Globalization.NumberStyles.HexNumber);
                byte blue = byte.Parse("00", System.Globalization.NumberStyles.HexNumber);
                SolidColorBrush bl = new SolidColorBrush();
                bl.Color = Color.FromRgb(red, green, blue);
                return bl;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            return "";
        }

    }
}
