/*
 * Popup that shows a document's images through an ImagenesViewModel built from it; the close
 * button dismisses it without a result.
 */
using CommunityToolkit.Maui.Views;
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Views;

public partial class ViewImagesPopup : Popup
{
    public ViewImagesPopup(Documento documento)
    {
        InitializeComponent();
        BindingContext = new ImagenesViewModel(documento);
    }

    private void Cerrar_Clicked(object? sender, EventArgs e)
    {
        Close();
    }
}
