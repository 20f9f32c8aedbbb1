using System.Net.Http.Json;
using Microsoft.Maui.Controls.Shapes;
using CymeTec.Controls;
using CymeTec.Models;
using CymeTec.Resources.Strings;

using CymeTec.Pages;
using CymeTec.Pages.Algorithms.PageAlgorithms;
using CymeTec.Pages.Algorithms.PageAlgorithms.Carrier.Process.Master;
using CymeTec.Pages.Algorithms.PageAlgorithms.Carrier.Process.Operation;
using CymeTec.Pages.Algorithms.PageAlgorithms.CommDetails;
using CymeTec.Pages.Algorithms.PageAlgorithms.HistoricCarrierStatus.CarrierStatus;

using CymeTec.Pages.Algorithms.PageAlgorithms.WorkCenter.WorkCenterMaster;
using CymeTec.Pages.Algorithms.PageAlgorithms.WorkCenter.WorkCenterOperationQuery;
using CymeTec.Pages.Catalogs;
using CymeTec.Pages.Master.Image;
using CymeTec.Pages.Master.ManualChangeReasonMaster;
using CymeTec.Pages.Master.Users;
using CymeTec.Pages.Master.WorkCenter;
using CymeTec.Pages.Query.CalibrationByEquipmentID;
using CymeTec.Pages.Query.CalibrationByEquipmentID.CalibrationStatusConfigQuery;
using CymeTec.Pages.Query.CalibrationByEquipmentID.FixStandardConfigurationQuery;
using CymeTec.Pages.Query.EquipmentDetailQuery;
using CymeTec.Pages.Query.RunCarrier.CarrierQuery;
using CymeTec.Pages.Query.RunCarrier.ProcessFixStandartQuery;
using CymeTec.Pages.Query.WorkCenter;
using CymeTec.Pages.Query.WorkCenter.FixStandartConfig;
using CymeTec.PageMaster.Carrier;
using CymeTec.Services;
using CymeTec.Filters;
using Microsoft.AspNetCore.SignalR.Client;

using System.Collections.ObjectModel;

namespace CymeTec;

public partial class AppShell : Shell
{


	public AppShell ()
	{
		InitializeComponent ();

		// Lets bindings on the shell resolve against its own members, such as MenuGroups.
		BindingContext = this; // <--- muy importante: contexto del ElementTemplate

		// Registrar rutas para navegación con parámetros
		Routing.RegisterRoute("CommunicationDetailsPage", typeof(CommunicationDetailsPage));


		Routing.RegisterRoute("MasterUsers", typeof(PageUserMaster));
		Routing.RegisterRoute("MasterWorkCenter", typeof(MasterWorkCenterPage));
		Routing.RegisterRoute("MasterImagePage", typeof(MasterImagePage));
		Routing.RegisterRoute("MasterManualChangeReasonPage", typeof(MasterManualChangeReasonPage));



		Routing.RegisterRoute("Routing_CarrierProcessMaster", typeof(CarrierProcessMasterPage));
		Routing.RegisterRoute("Routing_EquipmentDetailsQueryPage", typeof(EquipmentDetailsQueryPage));
		Routing.RegisterRoute("Routing_PageAlgoritm", typeof(PageAlgoritm));

		Routing.RegisterRoute("Routing_CarrierQueryPage", typeof(CarrierQueryPage));
		Routing.RegisterRoute("Routing_ProcessConfiguracionEstandarPageViewModel", typeof(ProcessConfiguracionEstandarPage));
		Routing.RegisterRoute("Routing_ProcessConfiguracionEstandarPageViewModelV2", typeof(ProcessConfiguracionEstandarV2PageViewModel));


		Routing.RegisterRoute("Routing_CarrierProcessOperationPageViewModel", typeof(CarrierProcessOperationPage));
		Routing.RegisterRoute("Routing_CarrierProcessOperationPageViewModelV2", typeof(CarrierProcessOperationPageV2));
		// Route names taken from nameof change when the class is renamed, and every navigation
		// string must change with them.
		Routing.RegisterRoute(nameof(PageHistoryFormatStatus), typeof(PageHistoryFormatStatus));
		Routing.RegisterRoute(nameof(EquipmentMaster), typeof(EquipmentMaster));

		Routing.RegisterRoute(nameof(WorkCenterOperationQueryPage), typeof(WorkCenterOperationQueryPage));
		Routing.RegisterRoute(nameof(WorkCenterFixConfigPage), typeof(WorkCenterFixConfigPage));


		// Second route to CommunicationDetailsPage. Callers navigate by this exact spelling, so it
		// must stay as written.
		Routing.RegisterRoute("Routing_CummunicationDetails", typeof(CommunicationDetailsPage));
		Routing.RegisterRoute("Routing_CalibrationByEquipmentIDPage", typeof(CalibrationByEquipmentIDPage));
		Routing.RegisterRoute(nameof(CalibrationStatusConfigQueryPage), typeof(CalibrationStatusConfigQueryPage));
		Routing.RegisterRoute(nameof(FixStandardConfigurationQueryPage), typeof(FixStandardConfigurationQueryPage));

	}

	/// <summary>
	/// Get-only: fill or clear this collection in place rather than replacing it.
	/// </summary>
	public ObservableCollection<ShellMenuItemGroup> MenuGroups { get; } = new ObservableCollection<ShellMenuItemGroup>();

	protected override void OnNavigating(ShellNavigatingEventArgs args)
    {
        base.OnNavigating(args);
    }

	// Plantilla de cada elemento del menú: icono, título y contador
	private DataTemplate CreateMenuItemTemplate()
	{
		// The factory runs once per menu item, so each row gets its own controls and triggers.
		return new DataTemplate(() =>
		{
			// The columns hold the icon (20), the title (remaining width) and the badge (40).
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

			// Page resources are checked first, then application resources. If the found value is
			// not a Style, the grid keeps its default look.
			if (Resources.TryGetValue("FloutItemStyle", out var style)
				|| Application.Current?.Resources.TryGetValue("FloutItemStyle", out style) == true)
			{
				grid.Style = style as Style;
			}

			var titulo = new Label
			{
				FontSize = 16,
				VerticalOptions = LayoutOptions.Center
			};
			// The "Title", "IconGlyph" and "Badge" bindings resolve against each menu item's
			// context, not the shell.
			titulo.SetBinding(Label.TextProperty, "Title");
			titulo.SetDynamicResource(Label.TextColorProperty, "PrimaryTextColor");

			var icono = new Label
			{
				FontFamily = "MaterialIcons",
				FontSize = 18,
				VerticalOptions = LayoutOptions.Center
			};
			icono.SetBinding(Label.TextProperty, "IconGlyph");
			// Follows the title's resolved color, so the icon changes with the "PrimaryTextColor"
			// theme resource without its own lookup.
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

			// Matches Badge against the string "0" and hides the badge. Any other text, such as
			// "00", leaves it shown.
			var sinContador = new DataTrigger(typeof(Border))
			{
				Binding = new Binding("Badge"),
				Value = "0"
			};
			sinContador.Setters.Add(new Setter { Property = VisualElement.IsVisibleProperty, Value = false });
			badge.Triggers.Add(sinContador);

			// Blank here means exactly one space. Only that value hides the badge; other
			// whitespace does not.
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
}
