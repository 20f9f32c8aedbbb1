/*
 * Returns true when the value's text length is at least Minimo. With Minimo 3, "abc" passes but
 * "ab" does not.
 */
using System.Globalization;

namespace CymeTec.Converters
{
    public class TextGreatThan : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value.ToString().Length >= Minimo;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Minimo defaults to 0, which lets every text pass.
        /// </summary>
        public int Minimo { get; set; }
    }
}
