/*
 * Checks which shell entries the user sees for a given permission list and what the flyout header
 * shows.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 14: the menu by permissions and its header.</summary>
[Collection("telefono")]
public class MenuTests
{
    /// <summary>
    /// Visible titles are gathered in two steps: first the shell contents with IsVisible, then the
    /// entries that are not FlyoutItems, whose MenuItem is read by reflection and filtered by
    /// FlyoutItemIsVisible; the array keeps this order.
    /// </summary>
    static Task<string[]> Visibles() => Telefono.EnUi(() =>
        ((Shell)Telefono.Principal).Items.SelectMany(i => i.Items).SelectMany(s => s.Items).Where(c => c.IsVisible).Select(c => c.Title)
        .Concat(((Shell)Telefono.Principal).Items.Where(i => i is not FlyoutItem).Select(i => (MenuItem)i.GetType().GetProperty("MenuItem").GetValue(i))
            .Where(Shell.GetFlyoutItemIsVisible).Select(m => m.Text)).ToArray());

    [Fact]
    public async Task ElMenuMuestraLoQueLosPermisosHabilitan()
    {
        await Telefono.InstalarConCuenta(permisos: "1,15");
        Assert.Equal(new[] { "Mensajería", "Mis documentos", "Configuración", "Cerrar sesión" }, await Visibles());

        // The second permission list is checked after a restart, on a shell built from the new
        // parameters.
        await Telefono.InstalarConCuenta(permisos: "7,11,19,20,2");
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
        Assert.Equal(new[] { "Kilómetro de vía", "Cartas de porte", "Lista de disponibilidad", "Configuración", "Cambiar entorno a test" }, await Visibles());
    }

    [Fact]
    public async Task LaCabeceraMuestraChoferVersionYEntornoDeTest()
    {
        await Telefono.InstalarConCuenta();
        var cabecera = await Telefono.EnUi(() => (MenuHeaderViewModel)((View)((Shell)Telefono.Principal).FlyoutHeader).BindingContext);
        Assert.Equal(("Pérez, Juan", "Versión 1.0.1", false), (cabecera.NombreAMostrar, cabecera.VersionApp, cabecera.Test));
        // With Servidor set to 0, a header view model created afterwards must report Test as true.
        await Telefono.EnUi(() => Configuracion.Servidor = 0);
        Assert.True(new MenuHeaderViewModel().Test);
    }
}
