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

		var normal = new global::Microsoft.Maui.Controls.VisualState { Name = "Normal" };
		normal.Setters.Add(new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = global::Microsoft.Maui.Graphics.Colors.Transparent });
		normal.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badge", Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		normal.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badgeText", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });
		normal.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_titulo", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("PrimaryTextColor") });

		var seleccionado = new global::Microsoft.Maui.Controls.VisualState { Name = "Selected" };
		seleccionado.Setters.Add(new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		seleccionado.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badge", Property = global::Microsoft.Maui.Controls.VisualElement.BackgroundColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });
		seleccionado.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_badgeText", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarColor") });
		seleccionado.Setters.Add(new global::Microsoft.Maui.Controls.Setter { TargetName = "_titulo", Property = global::Microsoft.Maui.Controls.Label.TextColorProperty, Value = new global::Microsoft.Maui.Controls.Internals.DynamicResource("NavigationBarTextColor") });

		var commonStates = new global::Microsoft.Maui.Controls.VisualStateGroup { Name = "CommonStates" };
		commonStates.States.Add(normal);
		commonStates.States.Add(seleccionado);
		var visualStateGroups = new global::Microsoft.Maui.Controls.VisualStateGroupList();
		visualStateGroups.Add(commonStates);
		var setter = new global::Microsoft.Maui.Controls.Setter { Property = global::Microsoft.Maui.Controls.VisualStateManager.VisualStateGroupsProperty, Value = visualStateGroups };
		var flyoutItemStyle = new global::Microsoft.Maui.Controls.Style(typeof(global::Microsoft.Maui.Controls.Grid));
		flyoutItemStyle.Setters.Add(setter);
		MyShell.Resources.Add("FloutItemStyle", flyoutItemStyle);

		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.ItemTemplateProperty, flyoutItemTemplate);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.MenuItemTemplateProperty, miClose);
		MyShell.SetValue(global::Microsoft.Maui.Controls.Shell.FlyoutHeaderProperty, new global::CymeTec.Views.MenuHeader());

		var menuSecciones = new global::Microsoft.Maui.Controls.FlyoutItem();
		menuSecciones.SetValue(global::Microsoft.Maui.Controls.ShellGroupItem.FlyoutDisplayOptionsProperty, global::Microsoft.Maui.Controls.FlyoutDisplayOptions.AsMultipleItems);

		var mensajeria = new global::CymeTec.Controls.ShellContentWithBadge();
		mensajeria.Title = "Mensajería";
		mensajeria.SetBinding(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, new global::Microsoft.Maui.Controls.Binding("MensajeriaBadge"));
		mensajeria.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.MensajeriaPage));
		mensajeria.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8AF");
		mensajeria.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "1"));
		mensajeria.Route = "mensajeria";
		menuSecciones.Items.Add(mensajeria);

		var kmVia = new global::CymeTec.Controls.ShellContentWithBadge();
		kmVia.Title = "Kilómetro de vía";
		kmVia.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		kmVia.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.LocationPage));
		kmVia.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE55B");
		kmVia.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "7,12"));
		menuSecciones.Items.Add(kmVia);

		var cartasDePorte = new global::CymeTec.Controls.ShellContentWithBadge();
		cartasDePorte.Title = "Cartas de porte";
		cartasDePorte.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		cartasDePorte.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.CartaDePortePage));
		cartasDePorte.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE862");
		cartasDePorte.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "19"));
		cartasDePorte.Route = "CartasDePorte";
		menuSecciones.Items.Add(cartasDePorte);

		var lectorQR = new global::CymeTec.Controls.ShellContentWithBadge();
		lectorQR.Title = "Lector QR";
		lectorQR.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		lectorQR.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.QRPage));
		lectorQR.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uF206");
		lectorQR.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "17"));
		menuSecciones.Items.Add(lectorQR);

		var listaDisponibilidad = new global::CymeTec.Controls.ShellContentWithBadge();
		listaDisponibilidad.Title = "Lista de disponibilidad";
		listaDisponibilidad.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		listaDisponibilidad.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		listaDisponibilidad.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE85D");
		listaDisponibilidad.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "2,8"));
		listaDisponibilidad.Route = "ldd";
		menuSecciones.Items.Add(listaDisponibilidad);

		var solicitudesDias = new global::CymeTec.Controls.ShellContentWithBadge();
		solicitudesDias.Title = "Solicitudes de días";
		solicitudesDias.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		solicitudesDias.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		solicitudesDias.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE916");
		solicitudesDias.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "4"));
		solicitudesDias.Route = "diasjefe";
		menuSecciones.Items.Add(solicitudesDias);

		var dias = new global::CymeTec.Controls.ShellContentWithBadge();
		dias.Title = "Días";
		dias.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		dias.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		dias.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE878");
		dias.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "3"));
		dias.Route = "diascond";
		menuSecciones.Items.Add(dias);

		var elementos = new global::CymeTec.Controls.ShellContentWithBadge();
		elementos.Title = "Elementos de trabajo";
		elementos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		elementos.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		elementos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8F9");
		elementos.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "5"));
		elementos.Route = "elementos";
		menuSecciones.Items.Add(elementos);

		var anticipos = new global::CymeTec.Controls.ShellContentWithBadge();
		anticipos.Title = "Anticipo viático";
		anticipos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		anticipos.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		anticipos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE227");
		anticipos.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "6"));
		anticipos.Route = "anticipos";
		menuSecciones.Items.Add(anticipos);

		var documentos = new global::CymeTec.Controls.ShellContentWithBadge();
		documentos.Title = "Mis documentos";
		documentos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		documentos.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.DocumentosPage));
		documentos.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE06D");
		documentos.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "15"));
		menuSecciones.Items.Add(documentos);
		MyShell.Items.Add(menuSecciones);

		var menuGeneral = new global::Microsoft.Maui.Controls.FlyoutItem();
		menuGeneral.SetValue(global::Microsoft.Maui.Controls.ShellGroupItem.FlyoutDisplayOptionsProperty, global::Microsoft.Maui.Controls.FlyoutDisplayOptions.AsMultipleItems);

		var notificaciones = new global::CymeTec.Controls.ShellContentWithBadge();
		notificaciones.Title = "Notificaciones";
		notificaciones.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		notificaciones.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.WebBrowserPage));
		notificaciones.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE308");
		notificaciones.SetBinding(global::Microsoft.Maui.Controls.BaseShellItem.IsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "10"));
		notificaciones.Route = "difusion";
		menuGeneral.Items.Add(notificaciones);

		var configuracion = new global::CymeTec.Controls.ShellContentWithBadge();
		configuracion.Title = "Configuración";
		configuracion.SetValue(global::CymeTec.Controls.ShellContentWithBadge.BadgeProperty, "0");
		configuracion.ContentTemplate = new global::Microsoft.Maui.Controls.DataTemplate(typeof(global::CymeTec.Pages.AboutPage));
		configuracion.SetValue(global::CymeTec.Controls.ShellContentWithBadge.IconGlyphProperty, "\uE8B8");
		menuGeneral.Items.Add(configuracion);
		MyShell.Items.Add(menuGeneral);

		var cambiarEntorno = new global::Microsoft.Maui.Controls.MenuItem();
		cambiarEntorno.SetBinding(global::Microsoft.Maui.Controls.MenuItem.CommandProperty, new global::Microsoft.Maui.Controls.Binding("ChangeEnvCommand"));
		cambiarEntorno.SetBinding(global::Microsoft.Maui.Controls.Shell.FlyoutItemIsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: tienePermiso, converterParameter: "20"));
		cambiarEntorno.SetBinding(global::Microsoft.Maui.Controls.MenuItem.TextProperty, new global::Microsoft.Maui.Controls.Binding("CeText"));
		MyShell.Items.Add(cambiarEntorno);

		var cerrarSesion = new global::Microsoft.Maui.Controls.MenuItem();
		cerrarSesion.SetBinding(global::Microsoft.Maui.Controls.MenuItem.CommandProperty, new global::Microsoft.Maui.Controls.Binding("CloseSesionCommand"));
		cerrarSesion.SetBinding(global::Microsoft.Maui.Controls.Shell.FlyoutItemIsVisibleProperty, new global::Microsoft.Maui.Controls.Binding("Permisos", converter: noTienePermiso, converterParameter: "11"));
		cerrarSesion.SetValue(global::Microsoft.Maui.Controls.MenuItem.TextProperty, "Cerrar sesión");
		MyShell.Items.Add(cerrarSesion);
	}
}
