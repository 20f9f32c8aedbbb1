/*
 * View that only loads its markup and sets no binding context itself.
 */
namespace CymeTec.Views;

public partial class AUVView : ContentView
{
    public AUVView()
    {
        InitializeComponent();
    }
}
