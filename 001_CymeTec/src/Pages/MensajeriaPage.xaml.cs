/*
 * Binds MensajeriaViewModel to the page and an AUVViewModel to the auv view once; the chat view
 * gets a new, initialized ChatViewModel on each appearing.
 */
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class MensajeriaPage : ContentPage
{
    MensajeriaViewModel vm;
    ChatViewModel chatVm;

    public MensajeriaPage()
    {
        InitializeComponent();
        BindingContext = vm = new MensajeriaViewModel();
        auv.BindingContext = new AUVViewModel();
    }

    protected override void OnAppearing()
    {
        base.OnAppearing();
        // Cada aparición toma los mensajes actuales; los no leídos se marcan al mostrarse.
        chat.BindingContext = chatVm = new ChatViewModel();
        chatVm.InicializarCommand.Execute(null);
    }

    protected override void OnDisappearing()
    {
        // Finalized before the base call; the null check covers a disappearing with no earlier
        // appearing.
        chatVm?.FinalizarCommand.Execute(null);
        base.OnDisappearing();
    }
}
