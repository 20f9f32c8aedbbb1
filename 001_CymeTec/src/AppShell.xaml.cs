/*
 * Builds the app shell and attaches a `ShellViewModel`, resolved from the service container, as
 * its binding context. The shell's `Appearing` and `Disappearing` events are forwarded to that
 * view model's commands. Two code-built templates define the flyout rows. Flyout items show an
 * icon, a title and a count badge, which is hidden when the count is "0" or a single space. Menu
 * items show a fixed icon that is swapped for another glyph on the "Cerrar sesión" entry. In both
 * templates the icon's colour follows the title's colour.
 */
using System.Net.Http.Json;
using Microsoft.Maui.Controls.Shapes;
using CymeTec.Controls;
using CymeTec.Models;

using CymeTec.Pages;

using CymeTec.Services;
using Microsoft.AspNetCore.SignalR.Client;

using System.Collections.ObjectModel;

namespace CymeTec;

public partial class AppShell : Shell
{


	public AppShell ()
	{
		InitializeComponent ();

		// Rutas importantes fuera de la flyout
		RegisterForShellNavigation();
	}

	/// <summary>
	/// This only delegates to the base class, so no navigation is cancelled or redirected here.
	/// </summary>
	protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);
    }

	// Plantilla de cada elemento del menú: icono, título y contador
	private DataTemplate CreateMenuItemTemplate()
	{
		return new DataTemplate(() =>
		{
			var grid = new Grid
			{
				Padding = new Thickness(20, 10, 0, 10),
				ColumnDefinitions =
				{
					new ColumnDefinition(new GridLength(20)),
					new ColumnDefinition(GridLength.Star),
					new ColumnDefinition(new GridLength(40))
				},
				ColumnSpacing = 20
			};

			// The shell's own resources are checked before the application's. `== true` makes a
			// null `Application.Current` count as not found.
			if (Resources.TryGetValue("FloutItemStyle", out var style)
				|| Application.Current?.Resources.TryGetValue("FloutItemStyle", out style) == true)
			{
				// If the resource exists but is not a `Style`, `as` yields null and the grid keeps
				// its default style.
				grid.Style = style as Style;
			}

			var titulo = new Label
			{
				FontSize = 16,
				VerticalOptions = LayoutOptions.Center
			};
			titulo.SetBinding(Label.TextProperty, "Title");
			titulo.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

			var icono = new Label
			{
				FontFamily = "MaterialIcons",
				FontSize = 18,
				VerticalOptions = LayoutOptions.Center
			};
			icono.SetBinding(Label.TextProperty, "IconGlyph");
			// The icon colour is bound to the title's `TextColor`, so it follows the dynamic
			// `PrimaryTextColor` resource as the theme changes.
			icono.SetBinding(Label.TextColorProperty, new Binding(nameof(Label.TextColor), source: titulo));

			grid.Children.Add(icono);

			Grid.SetColumn(titulo, 1);
			grid.Children.Add(titulo);

			var badge = new Border
			{
				Padding = new Thickness(2),
				HorizontalOptions = LayoutOptions.CenterAndExpand,
				IsVisible = true,
				StrokeShape = new RoundRectangle { CornerRadius = new CornerRadius(10) },
				VerticalOptions = LayoutOptions.CenterAndExpand
			};
			Grid.SetColumn(badge, 2);
			badge.SetDynamicResource(VisualElement.BackgroundColorProperty, "NavigationBarColor");

			// The trigger compares against the literal string "0". A badge value of "3" matches
			// neither trigger, so the border stays visible and shows 3.
			var sinContador = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Badge"),
				Value = "0"
			};
			sinContador.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			badge.Triggers.Add(sinContador);

			// Only an exact single-space value matches this second hiding rule.
			var contadorVacio = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Badge"),
				Value = " "
			};
			contadorVacio.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			badge.Triggers.Add(contadorVacio);

			var badgeText = new Label
			{
				Padding = new Thickness(4),
				FontSize = 12,
				HorizontalOptions = LayoutOptions.Center,
				VerticalOptions = LayoutOptions.Center
			};
			badgeText.SetBinding(Label.TextProperty, "Badge");
			badgeText.SetDynamicResource(Label.TextColorProperty, "NavigationBarTextColor");

			badge.Content = badgeText;
			grid.Children.Add(badge);

			return grid;
		});
	}

	// Rutas importantes fuera de la flyout: el menú se enlaza al ShellViewModel del contenedor,
	// que sigue la aparición del shell, y la ruta CartasDePorte la usa el lector QR.
	private void RegisterForShellNavigation()
	{
		// `GetRequiredService` throws if `ShellViewModel` is not registered, and `!` assumes the
		// platform application is already set.
		var vm = IPlatformApplication.Current!.Services.GetRequiredService<ViewModels.ShellViewModel>();
		BindingContext = vm;
		// The handlers capture `vm` directly, so the commands still reach this instance even if
		// `BindingContext` is replaced later.
		Appearing += (s, e) => vm.AppearingCommand.Execute(null);
		Disappearing += (s, e) => vm.DisappearingCommand.Execute(null);
	}

	/// <summary>
	/// Each call produces a fresh view tree from the template.
	/// </summary>
	private object LoadFlyoutItemTemplate() => CreateMenuItemTemplate().CreateContent();

	private object LoadMenuItemTemplate() => CreaPlantillaMenuItem().CreateContent();

    // Plantilla de cada opción del menú: icono y título; la opción de cierre de sesión muestra su propio icono
    private static DataTemplate CreaPlantillaMenuItem()
    {
        return new DataTemplate(() =>
        {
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

            // The icon has no text binding, so every menu item shows this default glyph unless the
            // trigger below swaps it.
            var icono = new Label
            {
                FontFamily = "MaterialIcons",
                FontSize = 18,
                Text = "\uE8D4",
                VerticalOptions = LayoutOptions.Center
            };
            icono.SetBinding(Label.TextColorProperty, new Binding("TextColor", source: titulo2));

            // The binding reads `Text` from the item's binding context, not from the label. The
            // match is exact, so any other spelling keeps the default glyph.
            var cierreSesion = new DataTrigger(typeof(Label))
            {
                Binding = new Binding("Text"),
                Value = "Cerrar sesión"
            };
            cierreSesion.Setters.Add(new Setter { Property = Label.TextProperty, Value = "\uE879" });
            icono.Triggers.Add(cierreSesion);

            grid.Children.Add(icono);
            // The icon stays in column 0 by default and the title was placed in column 1, so the
            // third column is left empty.
            grid.Children.Add(titulo2);
            return grid;
        });
    }
}
