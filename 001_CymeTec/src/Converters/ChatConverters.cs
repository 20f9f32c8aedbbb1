using System.Globalization;

namespace CymeTec.Converters
{
    /// <summary>
    /// Icono del estado de un mensaje enviado: 1 pendiente, 2 enviado, 3 leído, 4 fallido.
    /// </summary>
    public class Estado2String : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value switch
            {
                1 => "\uE8B5",
                2 => "\uE5CA",
                3 => "\uE877",
                4 => "\uE000",
                _ => string.Empty
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// True cuando el mensaje tiene fecha de lectura, para pintarlo como leído.
    /// </summary>
    public class Estado2Color : FechaIsVisible
    {
    }

    /// <summary>
    /// Fecha corta de un mensaje: sólo la hora si es de hoy, si no día, mes y hora.
    /// </summary>
    public class Fecha2String : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is not DateTime fecha || fecha == DateTime.MinValue)
                return string.Empty;
            return fecha.Date == DateTime.Today ? fecha.ToString("HH:mm") : fecha.ToString("dd/MM HH:mm");
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// Una fecha se muestra sólo si tiene valor.
    /// </summary>
    public class FechaIsVisible : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DateTime fecha && fecha != DateTime.MinValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
