namespace CymeTec.Views;

/// <summary>
/// Velocidades por tramo de la ruta de una AUV.
/// </summary>
public partial class HdRView : ContentView
{
    public HdRView()
    {
        InitializeComponent();
    }
}
