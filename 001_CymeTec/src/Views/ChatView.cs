using CymeTec.Models;
using CymeTec.ViewModels;
using Microsoft.Maui.Controls;

namespace CymeTec.Views;

public partial class ChatView : ContentView
{
    public ChatView()
    {
        // Builds the chat in code (ChatView.xsg.cs); the list, the entry and the buttons bind to
        // ChatViewModel.
        InitializeComponent();
        
    }

    private void MessagesView_Scrolled(object? sender, ItemsViewScrolledEventArgs e)
    {
        // Lejos del último mensaje se mantiene la posición y se ofrece el botón para bajar.
        if (BindingContext is ChatViewModel vm && vm.Mensajes != null)
            vm.Scroll = e.LastVisibleItemIndex < vm.Mensajes.Count() - 1;
    }

    private void MessagesView_SizeChanged(object? sender, EventArgs e)
    {
        IrAlUltimo();
    }

    private void ScrollButton_Clicked(object? sender, EventArgs e)
    {
        IrAlUltimo();
        if (BindingContext is ChatViewModel vm)
            vm.Scroll = false;
    }

    private void IrAlUltimo()
    {
        var ultimo = (BindingContext as ChatViewModel)?.Mensajes?.LastOrDefault();
        if (ultimo != null)
            MessagesView.ScrollTo(ultimo, position: ScrollToPosition.End, animate: false);
    }
}
