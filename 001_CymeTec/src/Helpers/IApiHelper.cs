/*
 * Contract for remote calls by url, method and token that return success, a typed T, a saved PDF
 * for a CTG, or file text.
 */
namespace CymeTec.Helpers
{
    public interface IApiHelper
    {
        Task<bool> ExecuteNonQuery(string url, string method, string param, string token);
        Task<T> ExecuteQueryType<T>(string url, string method, string param, string token, bool toast = false, bool sonido = false) where T : new();
        Task<bool> GetPDF(string url, string method, string ctg, string ruta, string token, bool wait = false);
        Task<string> GetFileDoc(string url, string method, string param, string token);
    }
}
