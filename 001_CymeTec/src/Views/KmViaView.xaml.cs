/*
 * View bound to the KmViaViewModel given by its creator.
 */
using CymeTec.ViewModels;

namespace CymeTec.Views;

public partial class KmViaView : ContentView
{
    public KmViaView(KmViaViewModel vm)
    {
        InitializeComponent();
        BindingContext = vm;
    }
}
