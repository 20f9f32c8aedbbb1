/*
 * A MAUI content view that loads its XAML layout and exposes a string bindable property, Titulo,
 * which starts empty.
 */
using CymeTec.ViewModels;
using Microsoft.Maui.Controls;

namespace CymeTec.Views;

public partial class TitleView : ContentView
{
    public static readonly BindableProperty TituloProperty = BindableProperty.Create(
        nameof(Titulo), typeof(string), typeof(TitleView), string.Empty);

    public string Titulo
    {
        get => (string)GetValue(TituloProperty);
        // The setter is private, so outside code can't assign through this wrapper; writes go
        // through SetValue so bindings see the change.
        private set => SetValue(TituloProperty, value);
    }


    public TitleView()
    {
        InitializeComponent();
    }
}
