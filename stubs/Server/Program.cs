// Stand-in of the company's control server, the server that commands the phones (a SignalR hub,
// a JSON API and the web sections), written from the app's own calls. It keeps everything in
// memory. The phone side: the hub at /chathub, the API under /api/, the web sections under /web/.
// The control room's side, for the person or test playing the operator: plain HTTP under
// /control/ to send to a phone and to add data, and GET /control/estado to read what phones sent.
// Start: dotnet run --project stubs/Server [-- --urls "http://127.0.0.1:5180;http://127.0.0.1:5181"]
using ControlServer;

var app = Servidor.Crear(args);
app.Run();

namespace ControlServer
{
    public static class Servidor
    {
        public const string Urls = "http://127.0.0.1:5180;http://127.0.0.1:5181";

        public static WebApplication Crear(string[] args)
        {
            var builder = WebApplication.CreateBuilder(args);
            if (string.IsNullOrEmpty(builder.Configuration["urls"]))
                builder.WebHost.UseUrls(Urls);
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            // Names travel as the app's models spell them.
            builder.Services.ConfigureHttpJsonOptions(o => o.SerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSignalR().AddJsonProtocol(o => o.PayloadSerializerOptions.PropertyNamingPolicy = null);
            builder.Services.AddSingleton<Control>();
            var app = builder.Build();
            // A server taken down by the operator answers nothing to the phones.
            app.Use(async (context, next) =>
            {
                if (!context.RequestServices.GetRequiredService<Control>().EnLinea && !context.Request.Path.StartsWithSegments("/control"))
                    context.Response.StatusCode = StatusCodes.Status503ServiceUnavailable;
                else
                    await next();
            });
            app.MapHub<ControlHub>("/chathub");
            Api.Map(app);
            Operador.Map(app);
            return app;
        }
    }
}
