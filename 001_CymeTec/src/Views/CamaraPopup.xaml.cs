using CommunityToolkit.Maui.Views;
using ZXing.Net.Maui;

namespace CymeTec.Views;

/// <summary>
/// Cámara para leer un código QR; se cierra con el texto leído, o con null si se cancela.
/// </summary>
public partial class CamaraPopup : Popup
{
    public CamaraPopup()
    {
        InitializeComponent();
        camara.Options = new BarcodeReaderOptions
        {
            Formats = BarcodeFormat.QrCode,
            AutoRotate = true,
            Multiple = false
        };
    }

    private void Camara_BarcodesDetected(object? sender, BarcodeDetectionEventArgs e)
    {
        var texto = e.Results.FirstOrDefault()?.Value;
        if (texto == null)
            return;
        // Se deja de leer para cerrar una sola vez con el primer código.
        camara.IsDetecting = false;
        MainThread.BeginInvokeOnMainThread(() => Close(texto));
    }

    private void Cancelar_Clicked(object? sender, EventArgs e)
    {
        Close(null);
    }
}
