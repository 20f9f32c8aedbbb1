/*
 * Converts a boxed int to true when it equals Configuracion.Id and false otherwise. Any other
 * value type makes the cast throw, and ConvertBack is unsupported.
 */
using System.Globalization;
using CymeTec.Models;

namespace CymeTec.Converters
{
    public class SolicitanteConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var esSolicitante = (int)value == Configuracion.Id;

            if (esSolicitante)
                return true;

            return esSolicitante;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
