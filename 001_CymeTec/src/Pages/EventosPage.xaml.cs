using EvolutionAvanza.MAUI.Models.Jsons;
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class EventosPage : ContentPage
{
    EventosViewModel vm;
    public EventosPage()
	{
		InitializeComponent();

        // The page's Navigation is passed so the view model can push pages.
        BindingContext = vm = new EventosViewModel(Navigation);

        eventList.ItemsSource = vm.Eventos;
    }
}
