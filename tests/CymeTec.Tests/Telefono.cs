// Test helper: the phone (stand-in) with this app installed, the control server (stand-in) on
// loopback, and the operator's side of the server. Tests run one at a time on one phone; a new
// install starts from a fresh data folder and forgets the app's process-wide singletons.
using System.Net.Http.Json;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;
using System.Text.Json;
using ControlServer;
using CymeTec;
using CymeTec.Models;

namespace CymeTec.Tests;

[CollectionDefinition("telefono", DisableParallelization = true)]
public class ColeccionTelefono : ICollectionFixture<Telefono>
{
}

public class Telefono : IAsyncLifetime
{
    static WebApplication servidor;
    public static Control Control => servidor.Services.GetRequiredService<Control>();
    static readonly HttpClient operador = new() { BaseAddress = new Uri("http://127.0.0.1:5180/control/") };

    public async Task InitializeAsync()
    {
        if (servidor == null)
        {
            servidor = Servidor.Crear(new[] { "--urls", Servidor.Urls });
            await servidor.StartAsync();
        }
    }

    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>A new install on a fresh data folder: nothing of an earlier app survives.</summary>
    public static async Task Instalar()
    {
        await Cerrar();
        var carpeta = Path.Combine(Path.GetTempPath(), "cymetec-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PHONE_DATA", carpeta);
        Environment.SetEnvironmentVariable("PHONE_QUIET", "1");
        Phone.Boot();
        Olvidar();
    }

    /// <summary>
    /// The app's process ends: its connection to the hub goes with it, even one still starting, a
    /// pending reconnect connects nothing and what it queued for the UI runs before the next install.
    /// </summary>
    static async Task Cerrar()
    {
        typeof(Models.ChatClient).GetField("Corriendo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, true);
        var campo = typeof(Models.ChatClient).GetField("hubConnection", BindingFlags.Static | BindingFlags.NonPublic);
        if (campo.GetValue(null) is Microsoft.AspNetCore.SignalR.Client.HubConnection conexion)
        {
            campo.SetValue(null, null);
            await conexion.DisposeAsync();
            await EnUi(() => { });
        }
        await Task.Delay(200);
    }

    /// <summary>The app's process-wide state goes with the process on a phone: singletons, static events, the hub connection.</summary>
    static void Olvidar()
    {
        foreach (var tipo in typeof(App).Assembly.GetTypes())
            foreach (var campo in tipo.GetFields(BindingFlags.Static | BindingFlags.NonPublic | BindingFlags.Public))
                if (!campo.IsInitOnly && !campo.IsLiteral && (typeof(Delegate).IsAssignableFrom(campo.FieldType)
                    || campo.Name.Contains("instance", StringComparison.OrdinalIgnoreCase) || campo.Name == "hubConnection"))
                    campo.SetValue(null, null);
        typeof(Models.ChatClient).GetField("Corriendo", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, false);
        App.StartIn = string.Empty;
    }

    /// <summary>Android starts the app: the application is created and the main activity launched.</summary>
    public static Task Arrancar() => Phone.OnUi(() =>
    {
        Phone.Reset();
        var aplicacion = new MainApplication();
        aplicacion.OnCreate();
        var actividad = new MainActivity();
        actividad.Create();
        actividad.Start();
        actividad.Resume();
    });

    /// <summary>The app is closed and started again on the same data.</summary>
    public static async Task Reiniciar()
    {
        await Cerrar();
        Olvidar();
        await Arrancar();
    }

    public static Page Pagina => Phone.CurrentPage;

    public static Page Principal => Application.Current?.Windows.FirstOrDefault()?.Page;

    public static async Task<T> EsperarPagina<T>(int segundos = 20) where T : Page
    {
        await Esperar(() => Phone.CurrentPage is T || Principal is T, segundos, $"la página {typeof(T).Name}");
        return await EnUi(() => Phone.CurrentPage as T ?? (T)Principal);
    }

    public static async Task Esperar(Func<bool> condicion, int segundos = 20, string que = "la condición")
    {
        var limite = DateTime.Now.AddSeconds(segundos);
        // A UI thread that does not answer counts as the condition not seen.
        while (!await Phone.OnUi(() => Task.FromResult(condicion())).WaitAsync(TimeSpan.FromSeconds(segundos)))
        {
            if (DateTime.Now > limite)
                throw new TimeoutException("No se vio " + que + ". Pantalla:\n" + string.Join("\n", Phone.Screen.TakeLast(15))
                    + $"\nhub conectado: {await EnUi(() => Models.ChatClient.IsConnected)}, GUID {await EnUi(() => Configuracion.GUID)}; servidor: "
                    + string.Join(", ", Control.Equipos.Values.Where(e => e.ConnectionId != null).Select(e => e.GUID)));
            await Task.Delay(100);
        }
    }

    public static Task EsperarPantalla(string texto, int segundos = 20) =>
        Esperar(() => Phone.Screen.Any(l => l.Contains(texto)), segundos, $"\"{texto}\" en pantalla");

    static readonly TimeSpan limiteUi = TimeSpan.FromSeconds(60);

    public static Task EnUi(Action accion) => Phone.OnUi(accion).WaitAsync(limiteUi);

    public static Task<T> EnUi<T>(Func<T> funcion) => Phone.OnUi(() => Task.FromResult(funcion())).WaitAsync(limiteUi);

    public static T Buscar<T>(Element raiz, string nombre) where T : Element => (T)raiz.FindByName(nombre);

    // ---- the operator

    public static async Task<JsonElement> Operar(string orden, object datos)
    {
        var respuesta = await operador.PostAsJsonAsync(orden, datos);
        respuesta.EnsureSuccessStatusCode();
        var texto = await respuesta.Content.ReadAsStringAsync();
        return string.IsNullOrEmpty(texto) ? default : JsonDocument.Parse(texto).RootElement;
    }

    public static Equipo Equipo(string guid) => Control.Equipos[guid];

    /// <summary>The user fills RegisterPage and taps "Registrar".</summary>
    public static async Task<ViewModels.AboutViewModel> LlenarRegistro(string nombre, string apellido, string prefijo, string numero)
    {
        var registro = await EsperarPagina<Pages.RegisterPage>();
        return await EnUi(() =>
        {
            var vm = (ViewModels.AboutViewModel)registro.BindingContext;
            vm.Nombre = nombre;
            vm.Apellido = apellido;
            vm.Compania = 1;
            vm.Prefijo = prefijo;
            vm.Numero = numero;
            vm.RegistrarCommand.Execute(null);
            return vm;
        });
    }

    /// <summary>A fresh install registered with the server, waiting for the code: returns the server's record.</summary>
    public static async Task<Equipo> Registrar(string permisos, string clave)
    {
        await Instalar();
        await Arrancar();
        var celular = "11" + Random.Shared.Next(10000000, 99999999);
        await LlenarRegistro("Juan", "Pérez", celular[..2], celular[2..]);
        await EsperarPagina<Pages.ConfirmationPage>();
        var equipo = Control.Equipos.Values.Single(e => e.Celular == celular);
        equipo.Parametros["Permisos"] = permisos;
        equipo.Parametros["Clave"] = clave;
        await Esperar(() => equipo.ConnectionId != null, 20, "la conexión al hub");
        await Operar("codigo", new { equipo = equipo.GUID });
        return equipo;
    }

    /// <summary>
    /// The user registers, the server's SMS confirms the code and the server's parameters arrive:
    /// the app shows the shell. Returns the phone's GUID.
    /// </summary>
    public static async Task<string> InstalarConCuenta(string permisos = "1,3,7,12,15,17,19", string clave = "1234")
    {
        var equipo = await Registrar(permisos, clave);
        await Phone.DeliverSms(Control.SmsEnviados.Last(s => s.Celular == equipo.Celular).Texto);
        await EsperarPagina<AppShell>(30);
        await Esperar(() => Configuracion.Permisos == permisos, 20, "los permisos del servidor");
        return equipo.GUID;
    }

    /// <summary>The user taps a button.</summary>
    public static Task Tocar(Button boton) => EnUi(() => boton.SendClicked());

    /// <summary>A page's handler of a tap or click, as the view calls it.</summary>
    public static Task Tocar(object pagina, string manejador) => EnUi(() =>
        pagina.GetType().GetMethod(manejador, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public)!.Invoke(pagina, new object[] { null, EventArgs.Empty }));

    /// <summary>The user opens a menu entry of the shell.</summary>
    public static async Task<T> IrA<T>(string ruta) where T : Page
    {
        await Phone.OnUi(() => Shell.Current.GoToAsync("//" + ruta));
        return await EsperarPagina<T>();
    }

    /// <summary>The user taps a menu entry of the shell by its title.</summary>
    public static async Task<T> Menu<T>(string titulo) where T : Page
    {
        var ruta = await EnUi(() => Routing.GetRoute(((Shell)Principal).Items.SelectMany(i => i.Items).SelectMany(s => s.Items).First(c => c.Title == titulo)));
        return await IrA<T>(ruta);
    }

    public static Task Escribir(Entry entrada, string texto) => EnUi(() => entrada.Text = texto);
}
