/*
 * Fills the version and build labels from the running app's info, binds the page to a new view
 * model, and sets the shell title.
 */
using CymeTec.ViewModels;
using CymeTec.Views;

namespace CymeTec.Pages;

public partial class AboutPage : ContentPage
{
	AboutViewModel vm;
    public AboutPage()
    {
        InitializeComponent();
        lblVersion.Text = AppInfo.VersionString;
        lblBuild.Text = AppInfo.BuildString;

        // The same view model instance is kept in a field and serves as the binding source.
        BindingContext = vm = new AboutViewModel();
        Shell.Current.Title = "Configuración";
    }
}
