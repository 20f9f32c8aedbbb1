/*
 * Hosts a WebView whose page is picked from the current Shell route. On arrival and on button
 * press, the route with every slash removed goes to ActualizarCommand, and the browser stays
 * hidden until a navigation completes. Links outside Configuracion.WebURL are cancelled and opened
 * in the external browser. RefreshEvent reloads the page, and leaving clears the source.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class WebBrowserPage : ContentPage
{
    // ViewModel enlazado
    private WebBrowserViewModel vm;
    public WebBrowserPage()
	{
		InitializeComponent();
        BindingContext = vm = new WebBrowserViewModel();
        // This runs after the Navigating handler wired in XAML, so every navigation that goes ahead
        // hides the browser until browser_Navigated shows it again.
        browser.Navigating += Browser_Navigating;

        // The loading state starts on and is turned off by browser_Navigated or by an
        // external-link cancel.
        vm.IsLoading = true;

        vm.RefreshEvent += Vm_RefreshEvent;
    }

    private void Vm_RefreshEvent(object sender, EventArgs e)
    {
        browser.Reload();
    }

    private void Browser_Navigating(object sender, WebNavigatingEventArgs e)
    {        
        if (!e.Cancel)
            browser.IsVisible = false;
    }

    protected override void OnDisappearing()
    {
        vm.WebSource = null;
        vm.Clear();
        base.OnDisappearing();
    }

    protected override void OnNavigatedTo(NavigatedToEventArgs args)
    {
        browser.IsVisible = false;
        // For example, a location of "/help" yields "help"; an empty result skips the command.
        var uri = Shell.Current.CurrentState.Location.OriginalString.Replace("/", "");

        if (!string.IsNullOrEmpty(uri))
            vm.ActualizarCommand.Execute(uri);
                
        base.OnNavigatedTo(args);
    }

    private void browser_Navigated(object sender, WebNavigatedEventArgs e)
    {
        vm.IsLoading = false;
        browser.IsVisible = true;
    }

    private void browser_Navigating(object sender, WebNavigatingEventArgs e)
    {
        if (!e.Url.StartsWith(Configuracion.WebURL))
        {
            // Since this navigation is cancelled, loading stops and the browser is shown here
            // instead of in browser_Navigated.
            vm.IsLoading = false;
            browser.IsVisible = true;
            try
            {
                // Any exception from the launch is swallowed, so the in-app navigation is still
                // cancelled.
                Browser.OpenAsync(new Uri(e.Url), BrowserLaunchMode.External);
            }
            catch (Exception)
            {
                 
            }
            e.Cancel = true;   
            
        }
    }

    private void Button_Clicked(object sender, EventArgs e)
    {
        browser.IsVisible = false;
        vm.WebSource = null;
        var uri = Shell.Current.CurrentState.Location.OriginalString.Replace("/", "");

        if (!string.IsNullOrEmpty(uri))
            vm.ActualizarCommand.Execute(uri);
    }
}
