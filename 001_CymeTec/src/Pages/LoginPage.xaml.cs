/*
 * Code-behind for a login screen: it shows the configured name, binds a LoginViewModel and sends
 * clicks and Enter presses to its ControlarCommand, then refocuses the password box; a clear
 * button resets the stored password and session date.
 */
using CymeTec.Models;
using CymeTec.ViewModels;

namespace CymeTec.Pages;

public partial class LoginPage : ContentPage
{
    LoginViewModel viewModel;
    public LoginPage()
	{
		InitializeComponent();
        txtNombre.Text = Configuracion.Apellido + ", " + Configuracion.Nombre;

        BindingContext = viewModel = new LoginViewModel();

        // Enter moves focus along the fields: password, then confirmation, then the submit button.
        tbPassword.ReturnCommand = new Command(() => tbCheckPassword.Focus());
        tbCheckPassword.ReturnCommand = new Command(() => btnIngresar.Focus());


    }
    private void Button_Clicked(object sender, EventArgs e)
    {
        this.viewModel.ControlarCommand.Execute(null);
        tbPassword.Focus();
    }
    private void btnClear_Clicked(object sender, EventArgs e)
    {
        Configuracion.Password = null;
        // DateTime.MinValue is the empty session date.
        Configuracion.FechaSesion = DateTime.MinValue;
    }

    private void tbPassword_Completed(object sender, EventArgs e)
    {
        // Runs the check directly only when no confirmation field is shown; otherwise Enter just
        // moves focus onward.
        if (viewModel.CheckPasswordVisible == false)
        {
            viewModel.ControlarCommand.Execute(null);
            tbPassword.Focus();
        }
    }
    private void tbCheckPassword_Completed(object sender, EventArgs e)
    {
        viewModel.ControlarCommand.Execute(null);
        tbPassword.Focus();
    }
}
