/*
 * Pins the matching rules of App.TienePermiso and the screen-capture block tied to permission 0.
 */
using CymeTec.Models;

namespace CymeTec.Tests;

/// <summary>The permission rule that the menu, the start-up routing and the jobs rest on.</summary>
[Collection("telefono")]
public class PermisosTests
{
    [Fact]
    public async Task TienePermisoBuscaCualquieraDeLaListaEntreLosDelUsuario()
    {
        await Telefono.Instalar();
        // The user list has a space after a comma. "3" and "7, 12" match because one listed
        // permission is enough. "2,4" matches none, "1 2" is not split on the space and finds no
        // match, and null, like an empty user list, gives false.
        Configuracion.Permisos = "1, 3,12";
        Assert.True(App.TienePermiso("3"));
        Assert.True(App.TienePermiso("7, 12"));
        Assert.False(App.TienePermiso("2,4"));
        Assert.False(App.TienePermiso("1 2"));
        Assert.False(App.TienePermiso(null));
        Configuracion.Permisos = "";
        Assert.False(App.TienePermiso("1"));
    }

    static bool Seguro() => (MainActivity.Instance.Window.Flags & Android.Views.WindowManagerFlags.Secure) != 0;

    [Fact]
    public async Task ElPermisoCeroBloqueaLasCapturasDePantalla()
    {
        var guid = await Telefono.InstalarConCuenta(permisos: "0,1");
        Assert.True(await Telefono.EnUi(Seguro));

        // Permission 0 is dropped from the server's parameters and the codigo order is posted; the
        // Secure flag must then clear.
        Telefono.Equipo(guid).Parametros["Permisos"] = "1";
        await Telefono.Operar("codigo", new { equipo = guid });
        await Telefono.Esperar(() => !Seguro(), 20, "las capturas permitidas");
    }
}
