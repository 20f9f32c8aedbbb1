/*
 * Exposes title-bar indicators: chat connection state, send-data state, the active server and
 * whether permission "1" is held. Each value is read at construction, and three static events keep
 * Server, SendData and PermisoChat current. Test is read only once, since no event updates it.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Models;

namespace CymeTec.ViewModels
{

    public partial class TitleViewModel : ObservableObject
    {
        [ObservableProperty]
        private int server = ChatClient.IsConnected ? 0 : 1;

        [ObservableProperty]
        private int sendData = Configuracion.SendData;

        [ObservableProperty]
        private int test = Configuracion.Servidor;

        [ObservableProperty]
        private bool permisoChat = App.TienePermiso("1");

        public TitleViewModel()
        {
            Server = ChatClient.IsConnected ? 0 : 1;
            SendData = Configuracion.SendData;
            Test = Configuracion.Servidor;
            PermisoChat = App.TienePermiso("1");
            Configuracion.Permisos_Change += Configuracion_Permisos_Change;
            Configuracion.SendDataChangeState += Configuracion_SendDataChangeState;
            ChatClient.ConnectionChanged += ChatClient_ConnectionChanged;
        }

        private void ChatClient_ConnectionChanged(object sender, bool successful, string message)
        {
            // Uses the same mapping as the initial value: success gives 0, failure gives 1.
            Server = successful ? 0 : 1;
        }

        private void Configuracion_Permisos_Change(object sender, EventArgs e)
        {
            PermisoChat = App.TienePermiso("1");
        }

        private void Configuracion_SendDataChangeState(int state)
        {
            SendData = state;
        }
    }
}
