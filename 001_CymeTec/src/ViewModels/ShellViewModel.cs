/*
 * Holds the shell's bindable state: the permission string, the message badge count and the
 * environment switch. Permisos follows Configuracion through its change event. The badge is
 * refreshed by handlers attached in Appearing and detached in Disappearing. Sign-out and
 * environment change both ask for confirmation and reset FechaSesion.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Views;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Maui.Views;
using Microsoft.Maui.Controls;

namespace CymeTec.ViewModels
{
    public partial class ShellViewModel : ObservableObject
    {

        [ObservableProperty]
        private string permisos = Configuracion.Permisos;

        [ObservableProperty]
        private string mensajeriaBadge = "0";

        [ObservableProperty]
        private string ceText = "Cambiar entorno a test";

        [ObservableProperty]
        private bool entornoProd = true;

        public ShellViewModel()
        {
            // Servidor 0 is the test environment, so the button text offers a switch to
            // production; any other value counts as production.
            EntornoProd = Configuracion.Servidor != 0;
            if (!EntornoProd)
            {
                CeText = "Cambiar entorno a producción";
            }
            Configuracion.Permisos_Change += Configuracion_Permisos_Change;
        }

        private void Configuracion_Permisos_Change(object sender, EventArgs e)
        {
            Permisos = Configuracion.Permisos;
        }

        [RelayCommand]
        private async Task CloseSesion()
        {
            if (await Shell.Current.DisplayAlert("", "¿Está seguro que desea cerrar sesión y salir?", "Si", "No"))
            {
                LoadingPopup loadingPopup = new("Cerrando...");
                Shell.Current.ShowPopup(loadingPopup);
                // Setting FechaSesion to DateTime.MinValue drops the stored session before the app
                // closes.
                Configuracion.FechaSesion = DateTime.MinValue;
                // The loading popup stays visible for five seconds before ExitApp is called.
                await Task.Delay(5000);
                App.ExitApp();
            }
        }

        [RelayCommand]
        private async Task ChangeEnv()
        {
            if (await Shell.Current.DisplayAlert("", "¿Está seguro que desea cambiar de entorno y salir?", "Si", "No"))
            {
                Configuracion.FechaSesion = DateTime.MinValue;
                // Flips between 0 and 1; any other stored value also becomes 0.
                Configuracion.Servidor = Configuracion.Servidor == 0 ? 1 : 0;
            }
        }

        [RelayCommand]
        private void Disappearing()
        {
            // Detaching here matches the attaching in Appearing, so that repeated appearances do
            // not leave the handler attached more than once.
            DataStoreMensaje.Instance.MessagesChange -= DataStoreMensaje_MessagesChange;
            DataStoreMensaje.Instance.AuvsChange -= DataStoreMensaje_MessagesChange;
        }

        [RelayCommand]
        private void Appearing()
        {
            DataStoreMensaje.Instance.MessagesChange += DataStoreMensaje_MessagesChange;
            DataStoreMensaje.Instance.AuvsChange += DataStoreMensaje_MessagesChange;
            DataStoreMensaje.Instance.Vincular_Procedimientos();
        }

        private void DataStoreMensaje_MessagesChange(object sender, string tipo, Message message = null)
        {
            _ = Task.Delay(10);
            // The badge counts unread messages plus AUVs waiting for acceptance, so 3 and 2 show
            // "5".
            MensajeriaBadge = (DataStoreMensaje.Instance.MensajesSinLeer + DataStoreMensaje.Instance.AuvsAAceptar).ToString();
            OnPropertyChanged("MensajeriaBadge");
        }
    }
}
