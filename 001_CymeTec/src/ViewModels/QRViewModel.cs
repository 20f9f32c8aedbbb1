/*
 * Scans a QR code through a camera popup and turns its content into a coloured status message or a
 * page navigation. ButtonClicked checks camera permission and gets the scanned text, then
 * VerificarQR sorts it: text that deserializes to MensajeQR is checked against the comma-separated
 * permission list and posted to the QR/EjecutarQR endpoint, and anything that throws is read as a
 * pipe-separated record instead. CambiarEstado switches Ready and Loading around the work, and
 * OnRespuestaChanged keeps ConDatos following whether Respuesta has text.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Helpers;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Views;
using System.Text.Json;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.Input;

namespace CymeTec.ViewModels
{
    public partial class QRViewModel : ObservableObject
    {

        [ObservableProperty]
        private bool loading;

        [ObservableProperty]
        private bool ready = true;

        [ObservableProperty]
        private bool conDatos;

        [ObservableProperty]
        private string respuesta = string.Empty;

        [ObservableProperty]
        private Color color = Colors.Transparent;

        public QRViewModel()
        {
            ConDatos = false;
            Respuesta = string.Empty;
            Color = Colors.Transparent;
        }

        /// <summary>
        /// Hook that the toolkit's generated Respuesta setter calls, so the message area shows
        /// whenever a message exists and hides when it is cleared.
        /// </summary>
        partial void OnRespuestaChanged(string oldValue, string newValue)
        {
            ConDatos = !string.IsNullOrEmpty(newValue);
        }

        [RelayCommand]
        public async Task ButtonClicked()
        {
            // Clearing first also sets ConDatos to false through OnRespuestaChanged, so an earlier
            // result is hidden while the new scan runs.
            Respuesta = string.Empty;
            if (await App.AskCameraPermission())
            {
                string codigo = (string)await Shell.Current.ShowPopupAsync(new CamaraPopup());
                // A null result is treated as a closed popup with no code read, and the view just
                // goes back to the ready state.
                if (codigo != null)
                {
                    await VerificarQR(codigo);
                }
                else
                {
                    CambiarEstado(0);
                }
            }
            else
            {
                Respuesta = "No tiene permisos acceder a la cámara.";
                Color = Color.FromArgb("#f44336");
                CambiarEstado(0);
            }
        }

        /// <summary>
        /// 0 means ready and 1 means loading; any other value would leave both flags false.
        /// </summary>
        private void CambiarEstado(int estado)
        {
            Ready = estado == 0;
            Loading = estado == 1;
            ConDatos = !string.IsNullOrEmpty(Respuesta);
        }

        private async Task VerificarQR(string texto)
        {
            CambiarEstado(1);
            Respuesta = "";
            Color = Colors.Transparent;
            // Verifica si el texto leído es Json y es el que necesitamos
            string toReturn = string.Empty;
            Color color = Colors.White;

            try
            {
                // Any exception in this try block, not only a failed parse, sends control to the
                // pipe-separated branch below.
                var mqr = JsonSerializer.Deserialize<MensajeQR>(texto);

                // A code is allowed only if its OPCION, as text, is one of the listed entries:
                // with Permisos "3,19", OPCION 3 passes and OPCION 5 gets the no-permission
                // message.
                var permisosQR = Configuracion.Permisos.Split(",").ToList();

                if (mqr != null && permisosQR.Contains(mqr.OPCION.ToString()))
                {
                    string response = string.Empty;
                    string col = "#FFF";
                    var respuesta = await ApiHelper.Instance.ExecuteQueryType<RespuestaQR>("QR/EjecutarQR", "POST", texto, Configuracion.TokenWeb, false, false);

                    try
                    {
                        // A null reply throws here and is shown as a connection error in the error
                        // colour.
                        response = respuesta!.RESPUESTA;
                        col = respuesta.COLOR;
                    }
                    catch (Exception)
                    {
                        response = "Error de conexión con servidor.";
                        col = "#f44336";
                    }

                    // The server text may hold the placeholder @@codigo@@, which is swapped for
                    // the code's CodigoSalida.
                    toReturn = response.Replace("@@codigo@@", mqr.CodigoSalida.ToString());

                    // A reply without a colour falls back to "#FFF".
                    if (col != null)
                        color = Color.FromArgb(col);
                    else
                        color = Color.FromArgb("#FFF");
                }
                else
                {
                    toReturn = "No tiene permisos para la operación.";
                    color = Color.FromArgb("#f44336");
                }

            }
            catch (Exception)
            {
                string[] partes = texto.Split("|");

                // Example: with permission "19", the text "RES|ABC|1" becomes "Salir|ABC"; only
                // the second field is kept, and a third field must exist.
                if (App.TienePermiso("19") && partes.Length >= 3 && partes[0] == "RES")
                {
                    toReturn = "Salir|" + partes[1];
                }
                else
                {
                    if (!App.TienePermiso("19"))
                    {
                        toReturn = "No tiene permisos para la operación.";
                    }
                    else
                    {
                        toReturn = "QR no compatible.";
                    }
                    color = Color.FromArgb("#f44336");
                }
            }
            // A reply starting with "Salir" navigates away instead of being displayed, so no text
            // or colour is set; the summary it read goes along as Resumen.
            if (toReturn.StartsWith("Salir"))
            {
                await Shell.Current.GoToAsync("//CartasDePorte?Resumen=" + Uri.EscapeDataString(toReturn.Split("|")[1]));
                CambiarEstado(0);
            }
            else
            {
                Respuesta = toReturn;
                Color = color;
                CambiarEstado(0);
            }
        }
    }
}
