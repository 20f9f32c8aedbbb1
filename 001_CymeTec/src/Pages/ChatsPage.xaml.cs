using CymeTec.ViewModels;

namespace CymeTec.Pages;

[QueryProperty(nameof(ChatUserId), nameof(ChatUserId))]
public partial class ChatsPage : ContentPage
{
    /// <summary>
    /// Setting the query parameter starts loading without awaiting it; faults are not observed
    /// here.
    /// </summary>
    public int ChatUserId { set { _ = vm.InitAsync(value); } }
    ChatsViewModel vm;
    public ChatsPage()
	{
        InitializeComponent();
        BindingContext = vm = new ChatsViewModel();
        mensajeList.ItemsSource = vm.Mensajes;
        // Every collection change scrolls to the last message; on clear, index is -1.
        vm.Mensajes.CollectionChanged += (s, e) => mensajeList.ScrollTo(vm.Mensajes.Count - 1);
    }
}
