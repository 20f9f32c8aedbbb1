/*
 * Drives the login screen. With no stored password the user types one twice and it is saved;
 * otherwise the typed text must equal Configuracion.Password. Habilitado recomputes the button
 * state on every change to either field. Fingerprint login, when it is enabled in the settings and
 * available on the device, skips the typed check. Both paths end in IniciarSesion, which stamps
 * the session time and loads the main page.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using Plugin.Maui.Biometric;

namespace CymeTec.ViewModels
{
    public partial class LoginViewModel : ObservableObject
    {
        [ObservableProperty]
        private string txtPass = string.Empty;
        partial void OnTxtPassChanged(string value) => BotonHabilitado = Habilitado();

        [ObservableProperty]
        private string txtConf = string.Empty;
        partial void OnTxtConfChanged(string value) => BotonHabilitado = Habilitado();

        /// <summary>
        /// Sin contraseña guardada el usuario elige una y la confirma.
        /// </summary>
        [ObservableProperty]
        private bool checkPasswordVisible = string.IsNullOrEmpty(Configuracion.Password);

        /// <summary>
        /// Copied once, when the view model is built.
        /// </summary>
        [ObservableProperty]
        private string textoPassword = Configuracion.TextoPassword;

        [ObservableProperty]
        private bool botonHabilitado;

        /// <summary>
        /// False mientras se espera la huella.
        /// </summary>
        [ObservableProperty]
        private bool huellaNotVisible = true;

        [ObservableProperty]
        private bool puedeUsarHuella;

        /// <summary>
        /// On first use, TxtPass "a" with an empty TxtConf gives false; with a stored password,
        /// TxtPass alone is enough.
        /// </summary>
        private bool Habilitado() => !string.IsNullOrEmpty(TxtPass) && (!CheckPasswordVisible || !string.IsNullOrEmpty(TxtConf));

        [RelayCommand]
        private async Task Controlar()
        {
            // Checked again here so the command does nothing with missing fields, however it is
            // invoked.
            if (!Habilitado())
                return;
            if (CheckPasswordVisible)
            {
                if (TxtPass != TxtConf)
                {
                    // Only the confirmation is cleared, so the first entry stays.
                    TxtConf = string.Empty;
                    await App.MostrarVentana("Las contraseñas no coinciden.", Configuracion.Sonido);
                    return;
                }
                Configuracion.Password = TxtPass;
            }
            else if (TxtPass != Configuracion.Password)
            {
                // A wrong entry is cleared before the error window is awaited.
                TxtPass = string.Empty;
                await App.MostrarVentana("Contraseña incorrecta.", Configuracion.Sonido);
                return;
            }
            await IniciarSesion();
        }

        [RelayCommand]
        private async Task MostarHuella(string? origen = null)
        {
            var estado = await BiometricAuthenticationService.Default.GetAuthenticationStatusAsync(AuthenticatorStrength.Weak);
            // False on first use, so a fingerprint never replaces choosing a password.
            PuedeUsarHuella = Configuracion.UsarHuella && !CheckPasswordVisible && estado == BiometricHwStatus.Success;
            if (!PuedeUsarHuella)
                return;
            // Hidden while the prompt is up; the finally block shows it again even when
            // authentication throws.
            HuellaNotVisible = false;
            try
            {
                var respuesta = await BiometricAuthenticationService.Default.AuthenticateAsync(new AuthenticationRequest
                {
                    Title = "Ingresar con huella digital",
                    NegativeText = "Cancelar",
                    AuthStrength = AuthenticatorStrength.Weak
                }, CancellationToken.None);
                // Cancelling or failing shows the service's message, or a fixed one when it has
                // none.
                if (respuesta.Status == BiometricResponseStatus.Success)
                    await IniciarSesion();
                else
                    await App.MostrarVentana(respuesta.ErrorMsg ?? "No se reconoció la huella.", Configuracion.Sonido);
            }
            finally
            {
                HuellaNotVisible = true;
            }
        }

        private static async Task IniciarSesion()
        {
            Configuracion.FechaSesion = DateTime.Now;
            await App.CargarPage();
        }
    }
}
