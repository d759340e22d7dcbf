/*
 * Turns an epreuve id, bound as any value, into a short age-category label. The id is found in
 * DC.vepreuves, that epreuve's categorieAge is found in DC.cateAges, and the category name is cut
 * to three characters and upper-cased. An id that is missing, unparsable or unmatched at either
 * step yields an empty string, and converting back always gives an empty string.
 */
using AppGestion.Controles;
using AppGestion.noyau.model;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;
using static AppGestion.Controles.DialogControleur;

namespace AppGestion.IHM.Tools.Converter
{
    public class CateAgeGroupeConverter : IValueConverter
    {

        public object Convert(object value, System.Type targetType, object parameter, CultureInfo culture)
        {

            string retour = string.Empty;

            string epreuveid = value?.ToString();
            if (!string.IsNullOrEmpty(epreuveid))
            {
                int id = 0;
                // A value that does not parse leaves id at 0, so the lookup then only succeeds if
                // an epreuve has id 0.
                int.TryParse(epreuveid.ToString(), out id);
                vue_epreuve epreuve = DC.vepreuves.FirstOrDefault(o => o.id == id);
                if (epreuve != null)
                {
                    CategorieAge cate = DC.cateAges.FirstOrDefault(o => o.id == epreuve.categorieAge);
                    if (cate != null)
                    {
                        // A name of seven letters such as "Cadette" becomes "CAD"; a name shorter
                        // than three characters is upper-cased whole.
                        retour = cate.nom.Length >= 3 ? (cate.nom.Substring(0, 3)).ToUpper() : (cate.nom).ToUpper();
                    }
                }
            }
            return retour;
        }

        public object ConvertBack(object value, System.Type targetType, object parameter, CultureInfo culture)
        {
            return "";
        }
    }
}
