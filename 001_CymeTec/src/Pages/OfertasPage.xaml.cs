using EvolutionAvanza.MAUI.Models.Jsons;
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class OfertasPage : ContentPage
{
    OfertasViewModel vm;
    public OfertasPage()
	{
		InitializeComponent();

        // The list reads vm.Ofertas directly, so that collection must not be replaced.
        BindingContext = vm = new OfertasViewModel();

        oferList.ItemsSource = vm.Ofertas;
    }
}
