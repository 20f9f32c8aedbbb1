/*
 * Covers the driver's documents. Documents and images are posted to the test server, and the
 * server's request log is used to count how often each image is fetched. The test checks that an
 * image is fetched again only when its version changes. It also checks that documents and images
 * go to the local store and are shown from there after an offline restart.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Tests;

/// <summary>Job 9: the driver's documents.</summary>
[Collection("telefono")]
public class DocumentosTests
{
    /// <summary>
    /// Document and image ids come from this counter, starting above 500, so each run of the test
    /// uses new ids.
    /// </summary>
    static int ids = 500;

    /// <summary>
    /// Each image is a short base64 payload whose last two bytes are the image id and version cast
    /// to byte. Content from different versions therefore differs and can be compared.
    /// </summary>
    static object Documento(int conductor, int id, int version, params int[] imagenes) => new
    {
        ID = id, CONDUCTOR = conductor, NOMBRE = "Licencia", TIPO = "Carnet", VENCIMIENTO = new DateTime(2027, 5, 1),
        ICONO = "badge", IMAGENES = imagenes.Select((img, i) => new { ID = img, ORDEN = i, VERSION = version, EXTENSION = "jpg", IMAGEN = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, (byte)img, (byte)version }) }).ToList()
    };

    /// <summary>
    /// Counts requests to ObtenerImagen whose body contains the image id as text.
    /// </summary>
    static int Pedidas(int imagen) => Telefono.Control.Peticiones.Count(p => p.Ruta == "/api/Documentos/ObtenerImagen" && p.Cuerpo.Contains(imagen.ToString()));

    /// <summary>The user taps the document and its images popup opens.</summary>
    static async Task<ImagenesViewModel> VerImagenes(DocumentosViewModel vm, int id)
    {
        await Telefono.EnUi(() => vm.OpenImageCommand.Execute(vm.Documentos.Single(d => d.ID == id)));
        await Telefono.EsperarPantalla("popup: ViewImagesPopup");
        return await Telefono.EnUi(() => (ImagenesViewModel)Phone.Popups.OfType<Views.ViewImagesPopup>().Single().BindingContext);
    }

    [Fact]
    public async Task LosDocumentosSeTraenConSusImagenesSoloSiCambianYSeGuardan()
    {
        await Telefono.InstalarConCuenta(permisos: "1,15");
        var conductor = Configuracion.Id;
        int doc = Interlocked.Increment(ref ids), img1 = Interlocked.Increment(ref ids), img2 = Interlocked.Increment(ref ids);
        await Telefono.Operar("documento", Documento(conductor, doc, 1, img1, img2));
        int sinVencimiento = Interlocked.Increment(ref ids);
        // A second document has no VENCIMIENTO and no images. It must be stored with a null
        // expiry.
        await Telefono.Operar("documento", new { ID = sinVencimiento, CONDUCTOR = conductor, NOMBRE = "Credencial", TIPO = "Tarjeta", ICONO = "badge", IMAGENES = new object[0] });

        var pagina = await Telefono.Menu<Pages.DocumentosPage>("Mis documentos");
        var vm = await Telefono.EnUi(() => (DocumentosViewModel)pagina.BindingContext);
        await Telefono.Esperar(() => vm.Documentos.Count == 2 && !vm.IsBusy, 20, "los documentos");
        Assert.Equal(Convert.ToBase64String(new byte[] { 0xFF, 0xD8, (byte)img1, 1 }), vm.Documentos.Single(d => d.ID == doc).IMAGENES[0].IMAGEN);
        // On the first load each image is fetched exactly once.
        Assert.Equal((1, 1), (Pedidas(img1), Pedidas(img2)));
        var guardados = await Services.SQLiteDocumentsStore.Instance.GetDocumentosAsync();
        Assert.Equal(new[] { img1, img2 }, guardados.Single(d => d.ID == doc).IMAGENES.Select(i => i.ID));
        Assert.Null(guardados.Single(d => d.ID == sinVencimiento).VENCIMIENTO);

        // The second image comes in a new version.
        await Telefono.Operar("documento", new
        {
            ID = doc, CONDUCTOR = conductor, NOMBRE = "Licencia", TIPO = "Carnet", ICONO = "badge", VENCIMIENTO = new DateTime(2027, 5, 1),
            IMAGENES = new object[]
            {
                new { ID = img1, ORDEN = 0, VERSION = 1, IMAGEN = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, (byte)img1, 1 }) },
                new { ID = img2, ORDEN = 1, VERSION = 2, IMAGEN = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, (byte)img2, 2 }) }
            }
        });
        // The server now has version 2 of img2 and the same version 1 of img1. After reloading,
        // img2 has been fetched twice in total, img1 still only once, and the list shows version
        // 2.
        await Telefono.EnUi(() => vm.LoadItemsCommand.Execute(null));
        await Telefono.Esperar(() => Pedidas(img2) == 2 && !vm.IsBusy && vm.Documentos.Count == 2, 20, "la imagen nueva");
        Assert.Equal(1, Pedidas(img1));
        Assert.Equal(2, vm.Documentos.Single(d => d.ID == doc).IMAGENES.Single(i => i.ID == img2).VERSION);

        var imagenes = await VerImagenes(vm, doc);
        // The popup takes the document's name as its title and shows both images.
        Assert.Equal(("Licencia", 2), (imagenes.Titulo, imagenes.Imagenes.Count));

        // The new version is stored, and shown after a restart with the server down.
        var nueva = Convert.ToBase64String(new byte[] { 0xFF, 0xD8, (byte)img2, 2 });
        var guardada = (await Services.SQLiteDocumentsStore.Instance.GetDocumentosAsync()).Single(d => d.ID == doc).IMAGENES.Single(i => i.ID == img2);
        Assert.Equal((2, nueva), (guardada.VERSION, guardada.IMAGEN));
        // With the server offline after the restart, the popup can only show img2's version 2
        // content if the store kept it. The finally block puts the server back online.
        await Telefono.Operar("enlinea/false", new { });
        try
        {
            await Telefono.Reiniciar();
            await Telefono.EsperarPagina<AppShell>();
            pagina = await Telefono.Menu<Pages.DocumentosPage>("Mis documentos");
            vm = await Telefono.EnUi(() => (DocumentosViewModel)pagina.BindingContext);
            await Telefono.Esperar(() => vm.Documentos.Count == 2 && !vm.IsBusy, 20, "los documentos guardados");
            imagenes = await VerImagenes(vm, doc);
            Assert.Equal(nueva, imagenes.Imagenes.Single(i => i.ID == img2).IMAGEN);
        }
        finally
        {
            await Telefono.Operar("enlinea/true", new { });
        }
    }
}
