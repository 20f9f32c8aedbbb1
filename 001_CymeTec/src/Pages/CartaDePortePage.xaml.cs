/*
 * Shell navigation passes the "Resumen" query value into the view model's refresh command, and the
 * page relays its appearing and disappearing events to that view model.
 */
using CymeTec.ViewModels;

namespace CymeTec.Pages;

[QueryProperty(nameof(Resumen), "Resumen")]
public partial class CartaDePortePage : ContentPage
{
    CartaDePorteViewModel vm;

    /// <summary>
    /// Setter only, and it relies on the constructor having already created vm.
    /// </summary>
    public string Resumen { set => vm.RefreshCommand.Execute(value); }

    public CartaDePortePage()
    {
        InitializeComponent();
        BindingContext = vm = new();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        vm.OnDisappearing();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        vm.OnAppearing();
    }
}
