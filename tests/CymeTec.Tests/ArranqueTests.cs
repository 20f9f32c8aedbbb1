using CymeTec.Models;

namespace CymeTec.Tests;

[Collection("telefono")]
public class ArranqueTests
{
    [Fact]
    public async Task UnTelefonoNuevoMuestraElRegistroYUnaCuentaConSesionElShell()
    {
        await Telefono.Instalar();
        await Telefono.Arrancar();
        await Telefono.EsperarPagina<Pages.RegisterPage>();

        await Telefono.InstalarConCuenta();
        await Telefono.Reiniciar();
        await Telefono.EsperarPagina<AppShell>();
    }
}
