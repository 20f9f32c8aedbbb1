/*
 * Keeps a chat message list in step with the DataStoreMensaje singleton, and drives sending,
 * resending and read marking from the UI. The constructor subscribes to the store's MessagesChange
 * event. Its handler adds, replaces, reloads or clears rows according to a type code. Inicializar
 * loads the first snapshot and Finalizar unsubscribes. Whenever the list changes while
 * MensajeriaPage is the current Shell page, unread incoming messages are passed to the store to be
 * marked read.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Services;
using CymeTec.Models;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Maui.Alerts;
using Microsoft.Maui.ApplicationModel;
using CymeTec.Pages;


namespace CymeTec.ViewModels
{
    public partial class ChatViewModel : ObservableObject
    {
        [ObservableProperty]
        private IEnumerable<Message> mensajes = new ObservableCollection<Message>();
        [ObservableProperty]
        private string texto = string.Empty;
        [ObservableProperty]
        private bool scroll;


        public ChatViewModel()
        {
            // The subscription keeps this instance attached to the singleton store until Finalizar
            // removes it.
            DataStoreMensaje.Instance.MessagesChange += DataStoreMensaje_MessagesChange;
        }
        /// <summary>
        /// The type code picks the action: "AM" upserts one message, "CC" replaces the list with
        /// the store's current messages and "C" empties it. Any other code, or null, changes
        /// nothing before the read-marking pass.
        /// </summary>
        private void DataStoreMensaje_MessagesChange(object sender, string? tipo = null, Message? message = null)
        {
            Message? msg ;
            switch (tipo)
            {             
                case "AM":
                    if (message == null) break;
                    // Rows are matched by ID_MENSAJE when the incoming message has DIRECCION "S",
                    // and by ID_MENSAJE_MOBILE when it has "E". With any other direction nothing
                    // matches and the message is appended.
                    msg = Mensajes.FirstOrDefault(x => (message.DIRECCION == "S" && x.ID_MENSAJE == message.ID_MENSAJE) || ( message.DIRECCION == "E" && x.ID_MENSAJE_MOBILE == message.ID_MENSAJE_MOBILE));
                    if (msg != null)
                    {
                        // The cast relies on Mensajes always being an ObservableCollection, as its
                        // initial value, Inicializar and the "CC" case set it; an item assignment then raises a
                        // replace notification for that row.
                        var index = ((ObservableCollection<Message>)Mensajes).IndexOf(msg);
                        Task.Delay(500);
                        ((ObservableCollection<Message>)Mensajes)[index] =  message;
                        break;
                    }
                    ((ObservableCollection<Message>)Mensajes).Add(message);
                    break;
                case "CC":
                    Mensajes = new ObservableCollection<Message>(DataStoreMensaje.Instance.Mensajes);
                    break;
                case "C":
                    ((ObservableCollection<Message>)Mensajes).Clear();
                    break;
                default:
                    break;
            }            
            // Raised even after in-place edits so that bindings on Mensajes read it again.
            OnPropertyChanged(nameof(Mensajes));            
            if (Mensajes is not null && Mensajes.Any() && Shell.Current.CurrentPage is MensajeriaPage)
            {
                if (Mensajes.Any())
                {
                    // A message with direction "S" whose FECHA_LECTURA formats as 010101 under
                    // yyMMdd is taken as unread.
                    var sinLeer = Mensajes.Where(x => x.DIRECCION == "S" && x.FECHA_LECTURA.ToString("yyMMdd") == "010101").ToList();
                    if (sinLeer.Count > 0 )
                    {
                        foreach (var item in sinLeer)
                        {
                            DataStoreMensaje.Instance.MarcarComoLeido(item);
                        }
                    }
                }
            }
        }
        partial void OnMensajesChanged(IEnumerable<Message> value)
        {
            // Runs when the generated setter stores a new collection, as in Inicializar and the
            // "CC" case. Nothing happens unless the list has items and MensajeriaPage is showing.
            if (value is null || value.Count() == 0 || Shell.Current.CurrentPage is not MensajeriaPage) return;
            if (value.Count() > 0)
            {
                var sinLeer = value.Where(x => x.DIRECCION == "S" && x.FECHA_LECTURA.ToString("yyMMdd") == "010101").ToList();
                if (sinLeer.Count > 0 )
                {
                    foreach (var msg in sinLeer)
                    {
                        DataStoreMensaje.Instance.MarcarComoLeido(msg);
                    }
                    // FinCargaMensajes is called only after at least one message was marked.
                    DataStoreMensaje.Instance.FinCargaMensajes();
                }
            }
        }
        partial void OnTextoChanged(string value)
        {
            var limite = Configuracion.LimiteTexto;
            var valor = value;
            // Each call removes only one trailing character, but assigning Texto re-enters this
            // hook, so it keeps trimming until the limit is met. For example, with limit 5,
            // "abcdefg" becomes "abcdef", then "abcde", and the unchanged value ends the chain.
            if (valor.Length > limite)
            {
               valor = valor.Remove(valor.Length -1);
            }
            Texto = valor;
        }
        [RelayCommand]
        private void Send()
        {
            if (!string.IsNullOrEmpty(Texto))
            { 
                DataStoreMensaje.Instance.Send(Texto);
                Texto = string.Empty;
            }

  
        }
        [RelayCommand]
        private static async Task Reenviar(Message msg)
        {
            // State 4 offers to resend the body as a new message; any other state copies the body
            // to the clipboard and shows a notice.
            if (msg.ESTADO == 4)
            {   
               var confirm = await Shell.Current.DisplayAlert("","¿Desea reenviar el mensaje?", "Si", "No");
               if (confirm == true)
               {
                    DataStoreMensaje.Instance.Send(msg.CUERPO);
               } 
            }
            else
            {
                await Clipboard.SetTextAsync(msg.CUERPO);
                await App.MostrarVentana("Mensaje copiado", Configuracion.Sonido);
            }
            
        }
        [RelayCommand]
        private async Task MarkAsRead(Message msg)
        {
            await DataStoreMensaje.Instance.MarcarComoLeido(msg);
        }
        [RelayCommand]
        private void Inicializar()
        {
            Mensajes = new ObservableCollection<Message>(DataStoreMensaje.Instance.Mensajes);
            OnPropertyChanged(nameof(Mensajes));
        }
        [RelayCommand]
        private void Finalizar()
        {
            try
            {
                DataStoreMensaje.Instance.MessagesChange -= DataStoreMensaje_MessagesChange;
            }
            catch (Exception)
            {
            }
        }
    }
}
