using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.ViewModels;
using Microsoft.Extensions.DependencyInjection;

namespace CymeTec.Pages;

public partial class ConfirmationPage : ContentPage
{
    /// <summary>
    /// The page builds its own view model instance; it is used only to send the request for a new
    /// code.
    /// </summary>
    private AboutViewModel _vm = new AboutViewModel();

    /// <summary>
    /// Constructor de la clase
    /// </summary>
    public ConfirmationPage()
    {
        // Subscribed before InitializeComponent because the application handler may not exist yet
        // during construction; the SMS receiver is then started once a handler with IHashService
        // appears, and the handler unsubscribes itself only after that succeeds.
        Application.Current.HandlerChanged += Current_HandlerChanged;

        InitializeComponent();

        // Establecer la versión de la aplicación en el campo de texto
        txtVersion.Text = AppInfo.VersionString;

        // Establecer el número de celular en el campo correspondiente
        lblCelular.Text = Configuracion.Celular;
        // Hidden at construction. OnAppearing calls OcultarCartel, which hides it again and starts
        // the timer that later shows it.
        lblAgain.IsVisible = false;

        // Iniciar el servicio para recibir SMS de confirmación
        Application.Current.Handler?.MauiContext.Services.GetService<IHashService>()?.StartSMSRetrieverReceiver();

        // Suscribirse al evento de cambio en la configuración del código de registración
        Configuracion.CR_Change += Configuracion_CR_Change;

        // Manejar el evento de cambio en la propiedad IsEnabled del control `grdCode`.
        grdCode.PropertyChanged += GrdCode_PropertyChanged;
        // Set after the PropertyChanged subscription so that a change here also goes through
        // GrdCode_PropertyChanged and schedules the delayed focus.
        grdCode.IsEnabled = !string.IsNullOrEmpty(Configuracion.CodigoRegistracion);

        // Si el control está habilitado, establecer el enfoque en la primera entrada de código.
        if (grdCode.IsEnabled)
        {
            txtCode1.Focus();
        }
    }

    /// <summary>
    /// Maneja el evento cuando la propiedad <see cref="IsEnabled"/> del control `grdCode` cambia.
    /// Si el control se habilita, establece el enfoque en el primer campo de entrada de código después de un retraso de 5 segundos.
    /// </summary>
    /// <param name="sender">El objeto que origina el evento.</param>
    /// <param name="e">Los datos del evento que contiene información sobre el cambio en la propiedad.</param>
    private void GrdCode_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
    {
        // Verificar si el evento es para el cambio en la propiedad "IsEnabled"
        if (e.PropertyName == nameof(grdCode.IsEnabled))
        {
            // Si el control se habilita, establecer el enfoque en txtCode1 después de un retraso de 5 segundos.
            if (grdCode.IsEnabled)
            {
                // The continuation runs on a thread-pool thread, so the focus is posted to the UI
                // thread.
                Task.Delay(5000).ContinueWith((t) =>
                {
                    try
                    {
                        // Enfocar el primer campo de entrada de código
                        MainThread.BeginInvokeOnMainThread(() => txtCode1.Focus());
                    }
                    catch (Exception)
                    {
                        // Ignorar excepciones que puedan ocurrir durante el enfoque
                    }
                });
            }
        }
    }

    /// <summary>
    /// Maneja el evento cuando el manejador de la aplicación cambia.
    /// Desuscribe el evento y comienza el receptor de SMS para la verificación.
    /// </summary>
    /// <param name="sender">El objeto que origina el evento.</param>
    /// <param name="e">Los datos del evento.</param>
    private void Current_HandlerChanged(object sender, EventArgs e)
    {
        // Obtener el servicio IHashService a través del contenedor de servicios de la aplicación actual.
        IHashService iHashService = Application.Current.Handler?.MauiContext.Services.GetService<IHashService>();

        // Si el servicio IHashService está disponible, iniciar el receptor de SMS y desuscribirse del evento de cambio de manejador.
        if (iHashService != null)
        {
            // Iniciar el receptor de SMS para la verificación.
            iHashService.StartSMSRetrieverReceiver();

            // Desuscribirse del evento HandlerChanged para evitar más notificaciones innecesarias.
            Application.Current.HandlerChanged -= Current_HandlerChanged;
        }
    }

    /// <summary>
    /// Maneja el evento cuando cambia el código de registración en la configuración.
    /// Deshabilita el campo de código, actualiza la sesión y carga la página correspondiente.
    /// </summary>
    /// <param name="sender">El objeto que origina el evento.</param>
    /// <param name="e">Los datos del evento.</param>
    private void Configuracion_CR_Change(object sender, EventArgs e)
    {
        // Deshabilitar el campo de entrada de código mientras se procesa el cambio.
        grdCode.IsEnabled = false;

        // Verificar si el código de registración en la configuración coincide con el código ingresado.
        if (!string.IsNullOrEmpty(Configuracion.CodigoRegistracion) &&
            Configuracion.CodigoRegistracion == Configuracion.Codigo)
        {
            // Actualizar la fecha de la sesión con la fecha y hora actuales.
            Configuracion.FechaSesion = DateTime.Now;

            // Cargar la página principal de la aplicación.
            App.CargarPage();
        }
        else
        {
            // Si los códigos no coinciden, volver a habilitar el campo de entrada de código.
            grdCode.IsEnabled = true;
        }
    }

    /// <summary>
    /// Método que se llama cuando la página se está mostrando.
    /// </summary>
    protected override void OnAppearing()
    {
        base.OnAppearing();

        // Actualiza la versión en el campo de texto
        txtVersion.Text = AppInfo.VersionString;

        // Actualiza el número de celular en el campo correspondiente
        lblCelular.Text = Configuracion.Celular;

        // Intentar establecer el enfoque en el campo de código 1.
        try
        {
            // Focus may fail if the page is not yet attached; any exception is ignored so the page
            // still appears.
            txtCode1.Focus();
        }
        catch (Exception)
        {
            // Ignorar cualquier excepción que pueda ocurrir al establecer el enfoque.
        }

        // Oculta la cartelan la que se solicita un nuevo codigo
        OcultarCartel();
    }

    /// <summary>
    /// Maneja el evento cuando cambia el texto en una entrada de texto.
    /// </summary>
    /// <param name="sender">El objeto que origina el evento.</param>
    /// <param name="e">Los datos del evento.</param>
    private void Entry_TextChanged(object sender, TextChangedEventArgs e)
    {
        // txtCode2 se habilita si txtCode1 contiene texto, de lo contrario se deshabilita y se borra su contenido.
        txtCode2.IsEnabled = !string.IsNullOrEmpty(txtCode1.Text);

        // The three enable/clear steps run in order 2, 3, 4, so emptying an earlier box empties
        // every later one in the same pass. Each Text assignment raises TextChanged again, so this
        // method is re-entrant.
        if (!txtCode2.IsEnabled)
        {
            txtCode2.Text = string.Empty;
        }

        // txtCode3 se habilita si txtCode2 contiene texto, de lo contrario se deshabilita y se borra su contenido.
        txtCode3.IsEnabled = !string.IsNullOrEmpty(txtCode2.Text);

        if (!txtCode3.IsEnabled)
        {
            txtCode3.Text = string.Empty;
        }

        // txtCode4 se habilita si txtCode3 contiene texto, de lo contrario se deshabilita y se borra su contenido.
        txtCode4.IsEnabled = !string.IsNullOrEmpty(txtCode3.Text);

        if (!txtCode4.IsEnabled)
        {
            txtCode4.Text = string.Empty;
        }

        // Verificar si todos los campos de código contienen texto.
        if (!string.IsNullOrEmpty(txtCode1.Text) &&
            !string.IsNullOrEmpty(txtCode2.Text) &&
            !string.IsNullOrEmpty(txtCode3.Text) &&
            !string.IsNullOrEmpty(txtCode4.Text))
        {
            // Deshabilitar el campo de código mientras se procesa el cambio.
            grdCode.IsEnabled = false;

            // Actualizar la configuración del código con los valores ingresados.
            Configuracion.Codigo =
                $"{txtCode1.Text}" +
                $"{txtCode2.Text}" +
                $"{txtCode3.Text}" +
                $"{txtCode4.Text}";

            // Verificar si el código de registración en la configuración coincide con el código ingresado.
            if (!string.IsNullOrEmpty(Configuracion.CodigoRegistracion) &&
                Configuracion.CodigoRegistracion == Configuracion.Codigo)
            {
                // The session date is refreshed only when permission "11" is absent; with it, the
                // page loads without touching FechaSesion.
                if (!App.TienePermiso("11"))
                {
                    // Actualizar la fecha de la sesión.
                    Configuracion.FechaSesion = DateTime.Now;
                }

                // Cargar la página principal de la aplicación.
                App.CargarPage();
            }
            else
            {
                // Restablecer los campos y mostrar un mensaje de error si los códigos no coinciden.
                grdCode.IsEnabled = true;
                // Clearing the first digit re-enters Entry_TextChanged, which disables and clears
                // boxes 2 to 4 in turn (each clear re-entering again) and ends by focusing
                // txtCode1. lblError stays visible because the empty-first-box branch never hides
                // it.
                txtCode1.Text = string.Empty;
                lblError.IsVisible = true;
            }
        }
        else
        {
            // Si no todos los campos tienen texto, ocultar el mensaje de error y establecer el enfoque en el campo apropiado.
            if (!string.IsNullOrEmpty(txtCode1.Text))
            {
                // The error label is hidden once a first digit is typed, so a failed attempt stays
                // flagged until the user starts retyping.
                lblError.IsVisible = false;

                if (!string.IsNullOrEmpty(txtCode2.Text))
                {
                    if (!string.IsNullOrEmpty(txtCode3.Text))
                    {
                        txtCode4.Focus();
                    }
                    else
                    {
                        txtCode3.Focus();
                    }
                }
                else
                {
                    txtCode2.Focus();
                }
            }
            else
            {
                txtCode1.Focus();
            }
        }
    }

    private void Clear_Clicked(object sender, EventArgs e)
    {
        // Clearing the stored configuration is how "start over" is carried out; the page itself
        // keeps no state to reset.
        App.BorrarConfiguracion(false, false);
    }

    private void Again_Clicked(object sender, EventArgs e)
    {
        // A tap is acted on only while the link is shown, so a new code can be requested at most
        // once per minute-long wait.
        if (lblAgain.IsVisible)
        {
            // Asks the view model to register again. OcultarCartel then hides the link and
            // restarts the minute wait.
            _vm.RegistrarCommand.Execute(true);
            OcultarCartel();
        }
    }

    private void OcultarCartel()
    {
        lblAgain.IsVisible = false;

        // Each call starts an independent 60 000 ms timer that is never cancelled. After two
        // calls, the link can reappear 60 s after the first one, not the last.
        _ = Task.Run(async () =>
        {
            await Task.Delay(60000);
            // The timer runs off the UI thread, so the visibility change is marshalled back to the
            // main thread.
            MainThread.BeginInvokeOnMainThread(() => lblAgain.IsVisible = true);
        }).ConfigureAwait(false);
    }
}
