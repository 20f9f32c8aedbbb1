#pragma warning disable
namespace CymeTec;

public partial class AppShell : global::Microsoft.Maui.Controls.Shell
{
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	private global::CymeTec.AppShell MyShell;
	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	private global::Microsoft.Maui.Controls.DataTemplate miClose;

	[global::System.CodeDom.Compiler.GeneratedCode("Microsoft.Maui.Controls.SourceGen", "1.0.0.0")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("MyShell")]
	[global::System.Diagnostics.CodeAnalysis.MemberNotNull("miClose")]
	private void InitializeComponent()
	{
		var __nameScope = (global::Microsoft.Maui.Controls.Internals.INameScope?)global::Microsoft.Maui.Controls.Internals.NameScope.GetNameScope(this) ?? new global::Microsoft.Maui.Controls.Internals.NameScope();
		global::Microsoft.Maui.Controls.Internals.NameScope.SetNameScope(this, __nameScope);
		__nameScope.RegisterName("MyShell", this);
		if (this.StyleId is null)
			this.StyleId = "MyShell";
		var flyoutItemTemplate = new global::Microsoft.Maui.Controls.DataTemplate(LoadFlyoutItemTemplate);
		__nameScope.RegisterName("miClose", miClose = new global::Microsoft.Maui.Controls.DataTemplate(LoadMenuItemTemplate));
		MyShell = this;

		MyShell.SetDynamicResource(global::Microsoft.Maui.Controls.Shell.FlyoutBackgroundColorProperty, "PageBackgroundColor");
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.FlyoutHeaderBehaviorProperty, global::Microsoft.Maui.Controls.FlyoutHeaderBehavior.Fixed);
		MyShell.SetDynamicResource(global::Microsoft.Maui.Controls.Shell.BackgroundColorProperty, "NavigationBarColor");
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.NavBarHasShadowProperty, false);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.PresentationModeProperty, global::Microsoft.Maui.Controls.PresentationMode.NotAnimated);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.TabBarIsVisibleProperty, false);

		var tienePermiso = new global::CymeTec.Converters.PermisoConverter();
		var noTienePermiso = new global::CymeTec.Converters.NoPermisoConverter();
		MyShell.Resources.Add("tienePermiso", tienePermiso);
		MyShell.Resources.Add("noTienePermiso", noTienePermiso);

		var visualstate = new global::Microsoft.Maui.Controls.VisualState { Name = "Normal" };
		visualstate.Setters.Add(new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = global::Microsoft.Maui.Graphics.Colors.Transparent });
		visualstate.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badge", Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		visualstate.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badgeText", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });
		visualstate.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_titulo", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("PrimaryTextColor") });

		var visualstate2 = new global::Microsoft.Maui.Controls.VisualState { Name = "Selected" };
		visualstate2.Setters.Add(new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		visualstate2.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badge", Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });
		visualstate2.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badgeText", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		visualstate2.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_titulo", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });

		var stateTriggerGroup = new global::Microsoft.Maui.Controls.VisualStateGroup { Name = "CommonStates" };
		stateTriggerGroup.States.Add(visualstate);
		stateTriggerGroup.States.Add(visualstate2);
		var var_visualstategroups = new global::Microsoft.Maui.Controls.VisualStateGroupList();
		var_visualstategroups.Add(stateTriggerGroup);
		var setter = new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualStateManager.VisualStateGroupsProperty, Value = var_visualstategroups };
		var FloutItemStyle2 = new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid));
		FloutItemStyle2.Setters.Add(setter);
		MyShell.Resources.Add("FloutItemStyle", FloutItemStyle2);

		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.ItemTemplateProperty, flyoutItemTemplate);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.MenuItemTemplateProperty, miClose);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.FlyoutHeaderProperty, new global::CymeTec.Views.MenuHeader());

		var closeFly = new global::Microsoft.Maui.Controls.FlyoutItem();
		closeFly.SetValue(global::Microsoft.Maui.Controls.ShellGroupItem.FlyoutDisplayOptionsProperty, global::Microsoft.Maui.Controls.FlyoutDisplayOptions.AsMultipleItems);

		var sourceGen_logoutBadge = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge.Title = "Mensajería";
		sourceGen_logoutBadge.SetBinding(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, new global::Microsoft.Maui.Controls.Binding("MensajeriaBadge"));
		sourceGen_logoutBadge.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.MensajeriaPage));
		sourceGen_logoutBadge.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8AF");
		sourceGen_logoutBadge.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "1"));
		sourceGen_logoutBadge.Route = "mensajeria";
		closeFly.Items.Add(sourceGen_logoutBadge);

		var sourceGen_logoutBadge2 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge2.Title = "Kilómetro de vía";
		sourceGen_logoutBadge2.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge2.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.LocationPage));
		sourceGen_logoutBadge2.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE55B");
		sourceGen_logoutBadge2.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "7,12"));
		closeFly.Items.Add(sourceGen_logoutBadge2);

		var sourceGen_logoutBadge3 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge3.Title = "Cartas de porte";
		sourceGen_logoutBadge3.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge3.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.CartaDePortePage));
		sourceGen_logoutBadge3.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE862");
		sourceGen_logoutBadge3.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "19"));
		sourceGen_logoutBadge3.Route = "CartasDePorte";
		closeFly.Items.Add(sourceGen_logoutBadge3);

		var sourceGen_logoutBadge4 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge4.Title = "Lector QR";
		sourceGen_logoutBadge4.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge4.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.QRPage));
		sourceGen_logoutBadge4.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uF206");
		sourceGen_logoutBadge4.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "17"));
		closeFly.Items.Add(sourceGen_logoutBadge4);

		var sourceGen_logoutBadge5 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge5.Title = "Lista de disponibilidad";
		sourceGen_logoutBadge5.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge5.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge5.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE85D");
		sourceGen_logoutBadge5.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "2,8"));
		sourceGen_logoutBadge5.Route = "ldd";
		closeFly.Items.Add(sourceGen_logoutBadge5);

		var sourceGen_logoutBadge6 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge6.Title = "Solicitudes de días";
		sourceGen_logoutBadge6.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge6.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge6.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE916");
		sourceGen_logoutBadge6.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "4"));
		sourceGen_logoutBadge6.Route = "diasjefe";
		closeFly.Items.Add(sourceGen_logoutBadge6);

		var sourceGen_logoutBadge7 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge7.Title = "Días";
		sourceGen_logoutBadge7.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge7.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge7.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE878");
		sourceGen_logoutBadge7.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "3"));
		sourceGen_logoutBadge7.Route = "diascond";
		closeFly.Items.Add(sourceGen_logoutBadge7);

		var sourceGen_logoutBadge8 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge8.Title = "Elementos de trabajo";
		sourceGen_logoutBadge8.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge8.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge8.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8F9");
		sourceGen_logoutBadge8.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "5"));
		sourceGen_logoutBadge8.Route = "elementos";
		closeFly.Items.Add(sourceGen_logoutBadge8);

		var sourceGen_logoutBadge9 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge9.Title = "Anticipo viático";
		sourceGen_logoutBadge9.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge9.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge9.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE227");
		sourceGen_logoutBadge9.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "6"));
		sourceGen_logoutBadge9.Route = "anticipos";
		closeFly.Items.Add(sourceGen_logoutBadge9);

		var sourceGen_logoutBadge10 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge10.Title = "Mis documentos";
		sourceGen_logoutBadge10.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge10.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.DocumentosPage));
		sourceGen_logoutBadge10.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE06D");
		sourceGen_logoutBadge10.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "15"));
		closeFly.Items.Add(sourceGen_logoutBadge10);
		MyShell.Items.Add(closeFly);

		var FlyoutPage = new global::Microsoft.Maui.Controls.FlyoutItem();
		FlyoutPage.SetValue(global::Microsoft.Maui.Controls.ShellGroupItem.FlyoutDisplayOptionsProperty, global::Microsoft.Maui.Controls.FlyoutDisplayOptions.AsMultipleItems);

		var sourceGen_logoutBadge11 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge11.Title = "Notificaciones";
		sourceGen_logoutBadge11.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge11.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		sourceGen_logoutBadge11.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE308");
		sourceGen_logoutBadge11.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "10"));
		sourceGen_logoutBadge11.Route = "difusion";
		FlyoutPage.Items.Add(sourceGen_logoutBadge11);

		var sourceGen_logoutBadge12 = new global::CymeTec.Controls.ShellContentWithBadge();
		sourceGen_logoutBadge12.Title = "Configuración";
		sourceGen_logoutBadge12.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		sourceGen_logoutBadge12.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.AboutPage));
		sourceGen_logoutBadge12.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8B8");
		FlyoutPage.Items.Add(sourceGen_logoutBadge12);
		MyShell.Items.Add(FlyoutPage);

		var sourceGen_menuItem = new global::Microsoft.Maui.Controls.MenuItem();
		sourceGen_menuItem.SetBinding(global::Microsoft.Maui.Controls.MenuItem.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ChangeEnvCommand"));
		sourceGen_menuItem.SetBinding(global::Microsoft.Maui.Controls.Shell.FlyoutItemIsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "20"));
		sourceGen_menuItem.SetBinding(global::Microsoft.Maui.Controls.MenuItem.TextProperty, new global::Microsoft.Maui.Controls.Binding("CeText"));
		MyShell.Items.Add(sourceGen_menuItem);

		var sourceGen_menuItem2 = new global::Microsoft.Maui.Controls.MenuItem();
		sourceGen_menuItem2.SetBinding(global::Microsoft.Maui.Controls.MenuItem.CommandProperty, new global::Microsoft.Maui.Controls.Binding("CloseSesionCommand"));
		sourceGen_menuItem2.SetBinding(global::Microsoft.Maui.Controls.Shell.FlyoutItemIsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: noTienePermiso, converterParameter: "11"));
		sourceGen_menuItem2.SetValue(global::Microsoft.Maui.Controls.MenuItem.TextProperty, "Cerrar sesión");
		MyShell.Items.Add(sourceGen_menuItem2);
	}
}
