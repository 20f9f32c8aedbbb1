/*
 * View whose binding context is the GraficoVelocidadViewModel passed in by its creator.
 */
using CymeTec.ViewModels;

namespace CymeTec.Views;

public partial class GraficoVelocidadView : ContentView
{
    public GraficoVelocidadView(GraficoVelocidadViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
