/*
 * Sends every request through Enviar, which puts the JSON text in the body, sends it to
 * Configuracion.ApiURL plus the relative url on one shared HttpClient, and adds the Bearer token
 * when one is given. The public methods differ in what they take from the response: a success
 * flag, a deserialized object, a file written to disk or the raw text. None of them lets an
 * exception out: failures become false, default or null, and two of them can also show an error
 * window through Avisar.
 */
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using CymeTec.Models;

namespace CymeTec.Helpers
{
    /// <summary>
    /// Llamadas a la API del servidor de control: JSON por POST bajo Configuracion.ApiURL, con el
    /// token web como Bearer.
    /// </summary>
    public class ApiHelper : IApiHelper
    {
        public static ApiHelper Instance { get; } = new ApiHelper();

        /// <summary>
        /// Shared by all calls; a request that runs over 30 seconds throws and ends as a failure in
        /// the caller's catch.
        /// </summary>
        private static readonly HttpClient client = new() { Timeout = TimeSpan.FromSeconds(30) };

        private static async Task<HttpResponseMessage> Enviar(string url, string method, string param, string? token)
        {
            var request = new HttpRequestMessage(new HttpMethod(method), Configuracion.ApiURL + url)
            {
                Content = new StringContent(param ?? string.Empty, Encoding.UTF8, "application/json")
            };
            // A null or empty token sends the request without an Authorization header.
            if (!string.IsNullOrEmpty(token))
                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
            return await client.SendAsync(request).ConfigureAwait(false);
        }

        private static async Task Avisar(bool toast, bool sonido)
        {
            // With toast false a failure stays silent; sonido is only passed on to the window.
            if (toast)
                await App.MostrarVentana("Error de conexión con el servidor.", sonido);
        }

        public async Task<bool> ExecuteNonQuery(string url, string method, string param, string? token = null)
        {
            try
            {
                using var response = await Enviar(url, method, param, token);
                // An error status such as 404 gives false without throwing.
                return response.IsSuccessStatusCode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public async Task<T> ExecuteQueryType<T>(string url, string method, string param, string token, bool toast = false, bool sonido = false) where T : new()
        {
            try
            {
                using var response = await Enviar(url, method, param, token);
                // Throws on a non-success status, so an error answer from the server takes the
                // same path as a lost connection.
                response.EnsureSuccessStatusCode();
                var json = await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                return JsonSerializer.Deserialize<T>(json)!;
            }
            catch (Exception)
            {
                await Avisar(toast, sonido);
                // For a reference type this is null, so callers must check the result.
                return default!;
            }
        }

        /// <summary>
        /// Descarga el PDF de una carta de porte en ruta; con wait avisa al usuario si falla.
        /// </summary>
        public async Task<bool> GetPDF(string url, string method, string ctg, string ruta, string token, bool wait = false)
        {
            try
            {
                // The body is always a JSON object with a single CTG field holding ctg.
                using var response = await Enviar(url, method, JsonSerializer.Serialize(new { CTG = ctg }), token);
                response.EnsureSuccessStatusCode();
                // The file is written only after the whole response has been read, and an existing
                // file at ruta is replaced.
                await File.WriteAllBytesAsync(ruta, await response.Content.ReadAsByteArrayAsync().ConfigureAwait(false)).ConfigureAwait(false);
                return true;
            }
            catch (Exception)
            {
                await Avisar(wait, Configuracion.Sonido);
                return false;
            }
        }

        public async Task<string> GetFileDoc(string url, string method, string param, string token)
        {
            try
            {
                using var response = await Enviar(url, method, param, token);
                response.EnsureSuccessStatusCode();
                return await response.Content.ReadAsStringAsync().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // Null on any failure, including a non-success status.
                return null!;
            }
        }
    }
}
