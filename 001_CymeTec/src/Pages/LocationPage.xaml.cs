/*
 * Page bound to a KmViaViewModel whose Opcion is chosen with two radio buttons: the constructor
 * checks the one that matches the stored option, and each new check writes it back.
 */
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class LocationPage : ContentPage
{
    KmViaViewModel vm;

    public LocationPage()
    {
        InitializeComponent();
        BindingContext = vm = new KmViaViewModel();
        // 0 es el gráfico de velocidad y 1 la lista de kilómetros.
        rbGrafico.IsChecked = vm.Opcion == 0;
        rbKms.IsChecked = vm.Opcion == 1;
    }

    private void Opcion_CheckedChanged(object sender, CheckedChangedEventArgs e)
    {
        // Unchecking also raises this event; only the newly checked button sets Opcion.
        if (e.Value)
            vm.Opcion = sender == rbGrafico ? 0 : 1;
    }

    protected override async void OnAppearing()
    {
        base.OnAppearing();
        // Awaited after the base call.
        await vm.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        vm.OnDisappearing();
    }
}
