// Stand-in for ZXing.Net.Maui (the camera barcode reader, a device). The stand-in camera reports
// the code that the person holding the phone shows it (Stubs.Phone.ShowToCamera).
using ZXing.Net.Maui;

[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/zxing", "ZXing.Net.Maui")]
[assembly: XmlnsDefinition("http://schemas.microsoft.com/dotnet/2022/maui/zxing", "ZXing.Net.Maui.Controls")]

namespace ZXing.Net.Maui
{
    [Flags]
    public enum BarcodeFormat
    {
        None = 0, QrCode = 1, Code128 = 2, Code39 = 4, Ean13 = 8, Pdf417 = 16, DataMatrix = 32
    }

    public static class BarcodeFormats
    {
        public const BarcodeFormat TwoDimensional = BarcodeFormat.QrCode | BarcodeFormat.Pdf417 | BarcodeFormat.DataMatrix;
        public const BarcodeFormat OneDimensional = BarcodeFormat.Code128 | BarcodeFormat.Code39 | BarcodeFormat.Ean13;
        public const BarcodeFormat All = TwoDimensional | OneDimensional;
    }

    public class BarcodeReaderOptions
    {
        public BarcodeFormat Formats { get; set; } = BarcodeFormats.All;
        public bool AutoRotate { get; set; }
        public bool Multiple { get; set; }
        public bool TryHarder { get; set; }
    }

    public class BarcodeResult
    {
        public BarcodeResult(string value, BarcodeFormat format)
        {
            Value = value;
            Format = format;
        }

        public string Value { get; }
        public BarcodeFormat Format { get; }
    }

    public class BarcodeDetectionEventArgs : EventArgs
    {
        public BarcodeDetectionEventArgs(BarcodeResult[] results) => Results = results;
        public BarcodeResult[] Results { get; }
    }
}

namespace ZXing.Net.Maui.Controls
{
    public static class CameraViewExtensions
    {
        /// <summary>
        /// Returns the builder unchanged in this stub, unlike ZXing.Net.Maui, which registers the
        /// camera view's handlers on it.
        /// </summary>
        public static MauiAppBuilder UseBarcodeReader(this MauiAppBuilder builder) => builder;
    }

    public class CameraBarcodeReaderView : View
    {
        public static readonly BindableProperty IsDetectingProperty =
            BindableProperty.Create(nameof(IsDetecting), typeof(bool), typeof(CameraBarcodeReaderView), true);

        public BarcodeReaderOptions Options { get; set; } = new();

        public bool IsDetecting
        {
            get => (bool)GetValue(IsDetectingProperty);
            set => SetValue(IsDetectingProperty, value);
        }

        public event EventHandler<BarcodeDetectionEventArgs> BarcodesDetected;

        public CameraBarcodeReaderView()
        {
            Stubs.Phone.Camera = this;
        }

        /// <summary>The camera sees a code: reported while detecting and when the options read its format.</summary>
        public bool See(string code, BarcodeFormat format = BarcodeFormat.QrCode)
        {
            if (!IsDetecting || (Options.Formats & format) == 0)
                return false;
            BarcodesDetected?.Invoke(this, new BarcodeDetectionEventArgs(new[] { new BarcodeResult(code, format) }));
            return true;
        }
    }
}
