/*
 * Code-behind for a ContentView whose content is built from its XAML markup.
 */
using CymeTec.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace CymeTec.Views;

public partial class MenuHeader : ContentView
{
    public MenuHeader()
    {
        InitializeComponent();
    }
}
