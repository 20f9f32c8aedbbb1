/*
 * Checks that, on an app installed with an account, each web menu entry opens the address built
 * from the configuration values and finishes loading with the entry's title as its title. It then
 * checks that a button tap reloads the notifications address once more, and that an outside link
 * goes to the browser while the portal stays shown.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 10: the web sections.</summary>
[Collection("telefono")]
public class WebTests
{
    [Fact]
    public async Task CadaSeccionCargaSuDireccionConLaCuentaYLosEnlacesAjenosSeAbrenAfuera()
    {
        var guid = await Telefono.InstalarConCuenta(permisos: "1,2,3,4,5,6,8,10");
        var (web, id, sigla, token) = await Telefono.EnUi(() => (Configuracion.WebURL, Configuracion.Id, Configuracion.Sigla, Configuracion.TokenWeb));
        // Only the notifications address uses the install guid, and it carries no token.
        var esperadas = new Dictionary<string, string>
        {
            ["Lista de disponibilidad"] = $"{web}ldd/2/{id}/1/{token}",
            ["Solicitudes de días"] = $"{web}diasjefe/2/{sigla}/{token}",
            ["Días"] = $"{web}dias/2/{id}/{token}",
            ["Elementos de trabajo"] = $"{web}elementos/2/{id}/{token}",
            ["Anticipo viático"] = $"{web}anticipos/2/{id}/{token}",
            ["Notificaciones"] = $"{web}difusion/2/{guid}"
        };
        foreach (var (titulo, url) in esperadas)
        {
            var pagina = await Telefono.Menu<Pages.WebBrowserPage>(titulo);
            await Telefono.EsperarPantalla("web: " + url);
            var vm = await Telefono.EnUi(() => (WebBrowserViewModel)pagina.BindingContext);
            await Telefono.Esperar(() => !vm.IsLoading, 20, "la página cargada");
            Assert.Equal(titulo, vm.Titulo);
        }
        // The screen line for the Días address must also contain the expected display name.
        Assert.Contains(Phone.Screen, l => l.StartsWith("web: " + esperadas["Días"]) && l.Contains("Pérez, Juan"));

        // Counting these lines before the tap lets the wait detect exactly one more load of the
        // notifications address.
        var antes = Phone.Screen.Count(l => l.StartsWith("web: " + esperadas["Notificaciones"]));
        await Telefono.Tocar(Telefono.Pagina, "Button_Clicked");
        await Telefono.Esperar(() => Phone.Screen.Count(l => l.StartsWith("web: " + esperadas["Notificaciones"])) == antes + 1, 20, "la recarga");

        // An outside link must open in the browser and never load inside the web view.
        await Phone.FollowLink("https://example.org/ayuda");
        await Telefono.EsperarPantalla("navegador: https://example.org/ayuda");
        Assert.DoesNotContain(Phone.Screen, l => l.StartsWith("web: https://example.org"));
        // The portal stays on screen, with no loading indicator.
        Assert.Equal((false, true), await Telefono.EnUi(() => (((WebBrowserViewModel)Telefono.Pagina.BindingContext).IsLoading, Telefono.Buscar<WebView>(Telefono.Pagina, "browser").IsVisible)));
    }
}
