/*
 * Registration page that shows the app version and build, moves focus to the name entry when the
 * view model reports EntryEnabled changed, and switches its header between a compact horizontal
 * layout when the page height shrinks and a full vertical one when it grows.
 */
namespace CymeTec.Pages;

public partial class RegisterPage
{
    /// <summary>
    /// -1 means no size seen yet, so the first allocation only records the height.
    /// </summary>
    private double _height = -1;
    private ViewModels.AboutViewModel vm;

    public RegisterPage()
    {
        InitializeComponent();
        lblVersion.Text = ("\n Versión " + AppInfo.VersionString);
        lblBuild.Text = "." + AppInfo.BuildString;

        this.BindingContext = vm = new ViewModels.AboutViewModel();

        try
        {
            // Removing first keeps the handler from being attached twice.
            vm.PropertyChanged -= Vm_PropertyChanged;
        }
        catch (Exception) { }

        vm.PropertyChanged += Vm_PropertyChanged;
    }

    private void Vm_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        if(e.PropertyName== "EntryEnabled")
            txtNombre.Focus();
    }

    protected override void OnSizeAllocated(double width, double height)
    {
        // For example, a height going from 800 to 500 gives the compact header, and 500 back to
        // 800 restores it; an equal height changes nothing.
        if (_height > height)
        {
            lblTitulo.IsVisible = false;
            imgLogo.HeightRequest = 25;
            imgLogo.Margin = new Thickness(0);
            slHeader.Orientation = StackOrientation.Horizontal;
        }
        if (_height > -1 && _height < height)
        {
            lblTitulo.IsVisible = true;
            imgLogo.HeightRequest = 55;
            imgLogo.Margin = new Thickness(0, 20, 0, 20);
            slHeader.Orientation = StackOrientation.Vertical;
        }

        _height = height;
    }

    protected override void OnAppearing()
    {
        lblVersion.Text = "\n Versión " + AppInfo.VersionString;
        lblBuild.Text = "." + AppInfo.BuildString;

        base.OnAppearing();
        // Set after base.OnAppearing so that any change notification reaches Vm_PropertyChanged
        // and focuses the entry.
        vm.EntryEnabled = true;
    }
}
