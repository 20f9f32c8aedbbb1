using System.Security.Cryptography;
using System.Text;

namespace CymeTec.Models
{
    /// <summary>
    /// Cifra los cuerpos que viajan por el hub con el código del equipo: AES con la clave SHA-256
    /// del código y un IV al azar antepuesto, todo en base64.
    /// </summary>
    public static class Cryptography
    {
        public static string? Encrypt(string? texto, string? clave)
        {
            if (texto == null || string.IsNullOrEmpty(clave))
                return null;
            using var aes = Aes.Create();
            aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(clave));
            aes.GenerateIV();
            var cifrado = aes.EncryptCbc(Encoding.UTF8.GetBytes(texto), aes.IV);
            return Convert.ToBase64String(aes.IV.Concat(cifrado).ToArray());
        }

        /// <summary>
        /// Devuelve null si el texto no está cifrado con esa clave.
        /// </summary>
        public static string? Decrypt(string? texto, string? clave)
        {
            try
            {
                var datos = Convert.FromBase64String(texto!);
                using var aes = Aes.Create();
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(clave!));
                return Encoding.UTF8.GetString(aes.DecryptCbc(datos[16..], datos[..16]));
            }
            catch (Exception)
            {
                return null;
            }
        }
    }
}
