using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Services;
using CymeTec.MAUI.Models;
using CymeTec.MAUI.Cryptography;

using CMauiApplication = Microsoft.Maui.Controls.Application;
using System;
using Microsoft.Maui;
using Microsoft.Maui.Controls;
using CymeTec.MAUI.Data.DataConTrans;

namespace CymeTec;

public partial class AppShell : Shell
{

    public AppShell()
    {
        InitializeComponent();

        // Rutas importantes fuera de la flyout
        RegisterForShellNavigation();
    }
    /// <summary>
    /// This is async void, so callers cannot await it. BindingContext changes only when the local
    /// query finishes, and a null result leaves the shell bound to null.
    /// </summary>
    public async void RefrescaAspectoUsuario()
    {
        AsignacionesData? conjunto = await App.Current.BaseDatosLocal.GetTablaINFOUSUAsync();
        BindingContext = conjunto;
    }
    /// <summary>
    /// This is async void, so callers cannot await completion.
    /// </summary>
    public async void ActualizaEstadoUsuario()
    {
        await App.Current.BaseDatosLocal.ActualizaUsuarioInicial();
    }

    // Plantilla de cada opción del menú: icono y título; la opción de cierre de sesión muestra su propio icono
    private static DataTemplate CreaPlantillaMenuItem()
    {
        return new DataTemplate(() =>
        {
            // Columns are a 20-unit icon, the title, and a trailing 20-unit space. The icon stays
            // in column 0 by default.
            var grid = new Grid
            {
                Padding = new Thickness(20, 10, 0, 10),
                ColumnDefinitions =
                {
                    new ColumnDefinition(new GridLength(20)),
                    new ColumnDefinition(GridLength.Star),
                    new ColumnDefinition(new GridLength(20))
                },
                ColumnSpacing = 20
            };

            var titulo2 = new Label
            {
                StyleId = "_titulo2",
                FontSize = 16,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(titulo2, 1);
            titulo2.SetBinding(Label.TextProperty, "Text");
            titulo2.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

            var icono = new Label
            {
                FontFamily = "MaterialIcons",
                FontSize = 18,
                Text = "\uE8D4",
                VerticalOptions = LayoutOptions.Center
            };
            // The icon's colour follows the title's, which comes from the PrimaryTextColor dynamic
            // resource, so theme changes reach both.
            icono.SetBinding(Label.TextColorProperty, new Binding("TextColor", source: titulo2));

            // "Text" binds to the menu item's title, not the label's own text. Only an exact
            // "Cerrar sesión" swaps in the sign-out glyph, so renaming that item loses it.
            var cierreSesion = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Text"),
                Value = "Cerrar sesión"
            };
            cierreSesion.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uE879" });
            icono.Triggers.Add(cierreSesion);

            grid.Children.Add(icono);
            grid.Children.Add(titulo2);
            return grid;
        });
    }
}
