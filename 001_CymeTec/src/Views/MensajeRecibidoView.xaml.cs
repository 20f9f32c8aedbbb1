namespace CymeTec.Views;

/// <summary>
/// Burbuja de un mensaje recibido; toma el mensaje como contexto.
/// </summary>
public partial class MensajeRecibidoView : ContentView
{
    public MensajeRecibidoView()
    {
        InitializeComponent();
    }
}
