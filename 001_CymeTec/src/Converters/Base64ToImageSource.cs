/*
 * Builds an image source from base64 text; null, a non-string or empty text gives null, so nothing
 * is shown.
 */
using System.Globalization;

namespace CymeTec.Converters
{
    /// <summary>
    /// Imagen de un documento a partir de su texto en base64.
    /// </summary>
    public class Base64ToImageSource : IValueConverter
    {
        public object? Convert(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            if (value is not string texto || string.IsNullOrEmpty(texto))
                return null;
            // Invalid base64 makes FromBase64String throw a FormatException, which is not caught
            // here.
            var bytes = System.Convert.FromBase64String(texto);
            // The bytes are decoded once, and each stream request gets a new MemoryStream over
            // them.
            return ImageSource.FromStream(() => new MemoryStream(bytes));
        }

        public object ConvertBack(object? value, Type targetType, object? parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
