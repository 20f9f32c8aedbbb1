/*
 * Page that creates its own DocumentosViewModel as binding context and calls its OnAppearing and
 * OnDisappearing after the base handlers.
 */
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class DocumentosPage : ContentPage
{
    DocumentosViewModel vm;

    public DocumentosPage()
    {
        InitializeComponent();
        BindingContext = vm = new DocumentosViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        vm.OnAppearing();
    }

    protected override void OnDisappearing()
    {
        base.OnDisappearing();
        vm.OnDisappearing();
    }
}
