/*
 * Two converters test whether a comma-separated bound string shares any entry with a
 * comma-separated converter parameter. PermisoConverter returns that result and NoPermisoConverter
 * returns its negation.
 */
using System.Globalization;

namespace CymeTec.Converters
{
    class NoPermisoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valor = false;

            try
            {
                // Value entries are not trimmed but parameter entries are. With parameter "B, C",
                // value "A,B" matches, yet value "A, B" does not.
                var listaValue = ((string)value).Split(",");
                var perfiles = ((string)parameter).Split(",").Select(v => v.Trim());

                foreach (var perfil in perfiles)
                {
                    valor = listaValue.Contains(perfil.Trim());
                    if (valor) break;
                }
            }
            catch (Exception ex)
            {

            }

            // Any exception above, such as a null or non-string value or parameter, leaves valor
            // false. This converter then returns true.
            return !valor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }

    class PermisoConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var valor = false;

            try
            {
                var listaValue = ((string)value).Split(",");
                var perfiles = ((string)parameter).Split(",").Select(v => v.Trim());

                foreach (var perfil in perfiles)
                {
                    valor = listaValue.Contains(perfil.Trim());
                    if (valor) break;
                }
            }
            catch (Exception ex)
            {

            }

            // On any exception, this returns false.
            return valor;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return null;
        }
    }
}
