/*
 * Turns an AUV into HTML text for display; null, any other type, or an AUV with no list all give
 * an empty string.
 */
using System.Globalization;
using CymeTec.Models;

namespace CymeTec.Converters
{
    /// <summary>
    /// Texto de una AUV: sus puntos habilitados, uno por renglón.
    /// </summary>
    public class AUV2Html : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not AUV auv || auv.listado == null)
                return string.Empty;
            // Disabled points are skipped: A on, B off, C on gives "A<br/>C", and a list with no
            // enabled points gives an empty string.
            return string.Join("<br/>", auv.listado.Where(x => x.habilitado).Select(x => x.texto));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
