/*
 * Covers the track-kilometre screen. CargarTraza posts five posts of division D1 on a diagonal,
 * with km 10 to 14, one Paso apart in both latitude and longitude. AbrirConTraza gives the device
 * short GPS parameters, opens the screen and waits for the track download that the screen asks
 * for. The tests then move the fake GPS between posts and check the km, direction and speed shown.
 * They also check which view each permission list shows, and the speed chart's limits from an AUV
 * message.
 */
using CymeTec.Models;
using CymeTec.ViewModels;
using OxyPlot.Series;

namespace CymeTec.Tests;

/// <summary>Job 6: km of track — survey download, km from GPS, speed chart.</summary>
[Collection("telefono")]
public class KmViaTests
{
    const double Lat0 = -34.0, Lon = -58.0, Paso = 0.0064;

    /// <summary>Posts of division D1 along a diagonal track, about 0.9 km apart, km 10 to 14.</summary>
    static async Task CargarTraza()
    {
        // The posts are loaded into the test server only once. Later calls find them there and
        // return.
        if (Telefono.Control.Traza.Count > 0)
            return;
        await Telefono.Operar("traza", Enumerable.Range(0, 5).Select(i =>
            new { ID = i + 1, LATITUD = Lat0 + i * Paso, LONGITUD = Lon + i * Paso, DIV = "D1", KM = 10.0 + i, DIRECCION = 1 }).ToList());
    }

    static async Task<KmViaViewModel> AbrirConTraza(string permisos = "1,7,12")
    {
        await CargarTraza();
        var guid = await Telefono.InstalarConCuenta(permisos: permisos);
        // The parameters are set on the server's device record. The "codigo" order with no code
        // makes the phone pick them up, which the wait on PositionTimeOut 300 confirms.
        Telefono.Equipo(guid).Parametros["DistanciaMedida"] = "0.05";
        Telefono.Equipo(guid).Parametros["PositionTimeOut"] = "300";
        await Telefono.Operar("codigo", new { equipo = guid });
        await Telefono.Esperar(() => Configuracion.PositionTimeOut == 300, 20, "los parámetros");
        // The queued answer accepts the alert asking to update the track. The screen then
        // downloads it, and the wait allows 30 seconds for the completion notification.
        Phone.Answer(true);
        var pagina = await Telefono.Menu<Pages.LocationPage>("Kilómetro de vía");
        await Telefono.EsperarPantalla("notificación: Descarga completada con éxito", 30);
        return await Telefono.EnUi(() => (KmViaViewModel)pagina.BindingContext);
    }

    [Fact]
    public async Task SinTrazaSePideActualizarYSeDescargaConSuNotificacion()
    {
        await AbrirConTraza();
        var pantalla = Phone.Screen;
        Assert.Contains(pantalla, l => l.StartsWith("alerta:") && l.Contains("Debe actualizar la traza"));
        Assert.Contains("notificación: Descargando traza [...]", pantalla);
        Assert.Contains("toast: Traza actualizada con éxito", pantalla);
        Assert.True(await Services.DataStoreKm.Instance.TrazaCargada());
        await Telefono.EsperarPantalla("notificación: #10002 quitada", 20);
    }

    [Fact]
    public async Task SinServidorLaDescargaTerminaFallida()
    {
        await Telefono.InstalarConCuenta(permisos: "1,12");
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            // The download is started straight from App while the server is offline, so it must
            // end with the failure notification and leave no track loaded.
            await Telefono.EnUi(() => App.CargarTraza());
            await Telefono.EsperarPantalla("notificación: Descarga fallida", 60);
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
        Assert.False(await Services.DataStoreKm.Instance.TrazaCargada());
    }

    /// <summary>The view that LocationPage shows under its bar.</summary>
    static Task<View> Vista() => Telefono.EnUi(() => ((Grid)((ContentPage)Telefono.Pagina).Content).Children.OfType<ContentView>().Single().Content);

    /// <summary>
    /// True only when there is exactly one row, for division D1, and the given check holds.
    /// </summary>
    static bool Muestra(KmViaViewModel vm, Func<km, bool> km) => vm.Kms.Count == 1 && vm.Kms[0].DIV == "D1" && km(vm.Kms[0]);

    [Fact]
    public async Task ElGpsDaElKmDeLaDivisionSobreUnPosteOEntrePostesConSuSentidoYVelocidad()
    {
        var vm = await AbrirConTraza("1,12");
        Assert.IsType<Views.KmViaView>(await Vista());

        // Lat0 + 2 * Paso lies on the third post, so the km is exactly 12.
        await Phone.SetPosition(Lat0 + 2 * Paso, Lon + 2 * Paso);
        await Telefono.Esperar(() => Muestra(vm, k => k.KM == 12), 20, "el km 12");

        // Halfway between posts 12 and 13 the km is 12.5. A speed of 10 m/s is shown as 36 km/h,
        // and the direction is 1 while moving up the km.
        await Phone.SetPosition(Lat0 + 2.5 * Paso, Lon + 2.5 * Paso, speedMetersPerSecond: 10);
        await Telefono.Esperar(() => Muestra(vm, k => Math.Abs(k.KM - 12.5) < 0.01 && k.VELOCIDAD == 36 && k.DIRECCION == 1), 20, "el km 12,5 a 36 km/h");

        // Moving back to halfway between 11 and 12 gives km 11.5 with direction -1.
        await Phone.SetPosition(Lat0 + 1.5 * Paso, Lon + 1.5 * Paso, speedMetersPerSecond: 10);
        await Telefono.Esperar(() => Muestra(vm, k => Math.Abs(k.KM - 11.5) < 0.01 && k.DIRECCION == -1), 20, "el km 11,5 en sentido contrario");

        // Lejos de la vía, sin proyección posible, la división no se lista.
        await Phone.SetPosition(Lat0 + 2.5 * Paso + 0.004, Lon + 2.5 * Paso - 0.004);
        await Telefono.Esperar(() => vm.Kms.Count == 1 && vm.Kms[0].DIV == "-", 20, "la lista vacía");
    }

    [Fact]
    public async Task ConSoloElGraficoSeMuestraElGraficoYSinPosicionSeAvisaQueNoHayDatosDelGps()
    {
        var vm = await AbrirConTraza("1,7");
        // With list "1,7" the chart view is shown, while "1,12" in the test above shows KmViaView.
        Assert.IsType<Views.GraficoVelocidadView>(await Vista());
        await Telefono.Esperar(() => vm.ErrorGPS == "No se obtuvieron datos del GPS.", 20, "el aviso del GPS");
    }

    [Fact]
    public async Task ElGraficoMuestraLosLimitesDeLasAUVYLaPosicionActual()
    {
        var vm = await AbrirConTraza("1,7,12");
        // Finds the device GUID for this install: the connected device with list "1,7,12" and the
        // phone's current token.
        var guid = Telefono.Control.Equipos.Values.Single(e => e.ConnectionId != null && e.Parametros["Permisos"] == "1,7,12" && e.Token == Configuracion.Token).GUID;
        // As the asserted points show, tramos "10@12@40@14@60" becomes limit 40 from km 10 to 12
        // and limit 60 from km 12 to 14.
        await Telefono.Operar("auv", new { equipo = guid, texto = AUVTests.Texto(901, division: "D1", tramos: "10@12@40@14@60") });
        await Telefono.Esperar(() => Services.DataStoreMensaje.Instance.Auvs.Count == 1, 20, "la AUV");

        // Opcion 0 switches the screen to the chart, whose view model is taken from vm.Pagina.
        await Telefono.EnUi(() => vm.Opcion = 0);
        var grafico = await Telefono.EnUi(() => (GraficoVelocidadViewModel)vm.Pagina.BindingContext);
        // The limit line is the chart's only LineSeries, with speed on X and km on Y.
        List<OxyPlot.DataPoint> Limites() => (List<OxyPlot.DataPoint>)grafico.ChartModel.Series.OfType<LineSeries>().Single().ItemsSource;

        // With no GPS fix the chart shows the limits on their own km.
        await Telefono.Esperar(() => grafico.Division == "D1", 20, "la división sin posición");
        // With no position yet, the limits are placed on the AUV's own km: 10, 12, 12, 14.
        Assert.Equal(new[] { 10.0, 12.0, 12.0, 14.0 }, await Telefono.EnUi(() => Limites().Select(p => p.Y).ToArray()));

        await Phone.SetPosition(Lat0 + 2.5 * Paso, Lon + 2.5 * Paso, speedMetersPerSecond: 10);
        await Telefono.Esperar(() => grafico.Division == "D1" && Math.Abs(grafico.KmActual - 12.5) < 0.01, 30, "la posición en el gráfico");

        await Telefono.EnUi(() =>
        {
            Assert.Equal(36, grafico.Velocidad);
            Assert.Equal(new[] { (40.0, 10.0), (40.0, 12.0), (60.0, 12.0), (60.0, 14.0) }, Limites().Select(p => (p.X, p.Y)));
            var punto = ((List<ScatterPoint>)grafico.ChartModel.Series.OfType<ScatterSeries>().Single().ItemsSource).Single();
            // The current-position point is speed 36 on X and km 12.5 on Y, rounded to two places
            // for the compare.
            Assert.Equal((36.0, 12.5), (punto.X, Math.Round(punto.Y, 2)));
        });

        // The train turns back: the km axis follows it to the negative side, with all its limits.
        await Phone.SetPosition(Lat0 + 1.5 * Paso, Lon + 1.5 * Paso, speedMetersPerSecond: 10);
        await Telefono.Esperar(() => grafico.Division == "D1" && Math.Abs(grafico.KmActual - 11.5) < 0.01, 30, "el tren en sentido contrario");
        await Telefono.EnUi(() =>
        {
            // Once the direction is -1 the km values turn negative, and the axis minimum must
            // reach at least -14 so all limits stay in view.
            Assert.Equal(new[] { -10.0, -12.0, -12.0, -14.0 }, Limites().Select(p => p.Y));
            Assert.InRange(grafico.ChartModel.Axes[0].AbsoluteMinimum, double.MinValue, -14);
        });

        // After a reset the chart must pick up division D1 again from the live position.
        await Telefono.EnUi(() => vm.ResetCommand.Execute(null));
        await Telefono.Esperar(() => grafico.Division == "D1", 20, "el gráfico siguiendo al tren");
    }
}
