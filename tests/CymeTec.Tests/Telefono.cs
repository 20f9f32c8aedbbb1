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
        if (Application.Current != null)
            await Phone.OnUi(async () => await Services.DataStoreMensaje.Instance.Desconectar());
        var carpeta = Path.Combine(Path.GetTempPath(), "cymetec-tests", Guid.NewGuid().ToString("N"));
        Environment.SetEnvironmentVariable("PHONE_DATA", carpeta);
        Environment.SetEnvironmentVariable("PHONE_QUIET", "1");
        Phone.Boot();
        Phone.Reset();
        Olvidar();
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
        await Phone.OnUi(async () => await Services.DataStoreMensaje.Instance.Desconectar());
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
        while (!await Phone.OnUi(() => Task.FromResult(condicion())))
        {
            if (DateTime.Now > limite)
                throw new TimeoutException("No se vio " + que + ". Pantalla:\n" + string.Join("\n", Phone.Screen.TakeLast(15)));
            await Task.Delay(100);
        }
    }

    public static Task EsperarPantalla(string texto, int segundos = 20) =>
        Esperar(() => Phone.Screen.Any(l => l.Contains(texto)), segundos, $"\"{texto}\" en pantalla");

    public static Task EnUi(Action accion) => Phone.OnUi(accion);

    public static Task<T> EnUi<T>(Func<T> funcion) => Phone.OnUi(() => Task.FromResult(funcion()));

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

    /// <summary>
    /// The user registers on RegisterPage, the server's SMS confirms the code, and the server's
    /// parameters arrive: the app shows the shell. Returns the phone's GUID.
    /// </summary>
    public static async Task<string> InstalarConCuenta(string permisos = "1,3,7,12,15,17,19", string clave = "1234")
    {
        await Instalar();
        await Arrancar();
        var registro = await EsperarPagina<Pages.RegisterPage>();
        var celular = "11" + Random.Shared.Next(10000000, 99999999);
        await EnUi(() =>
        {
            var vm = (ViewModels.AboutViewModel)registro.BindingContext;
            vm.Nombre = "Juan";
            vm.Apellido = "Pérez";
            vm.Compania = 1;
            vm.Prefijo = celular[..2];
            vm.Numero = celular[2..];
            vm.RegistrarCommand.Execute(false);
        });
        await EsperarPagina<Pages.ConfirmationPage>();
        var equipo = Control.Equipos.Values.Single(e => e.Celular == celular);
        equipo.Parametros["Permisos"] = permisos;
        equipo.Parametros["Clave"] = clave;
        await Phone.DeliverSms(Control.SmsEnviados.Last(s => s.Celular == celular).Texto);
        await EsperarPagina<AppShell>(30);
        await Esperar(() => Configuracion.Permisos == permisos, 20, "los permisos del servidor");
        return equipo.GUID;
    }
}
