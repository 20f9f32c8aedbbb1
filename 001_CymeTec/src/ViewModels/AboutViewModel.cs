/*
 * A registration and settings screen whose form fields, toggles and commands are bound to
 * observable properties. Each form field change reruns Habilitado to enable or disable the
 * register button. Registrar builds a RegisterDetails from the form, or from the values stored in
 * Configuracion when registering again, and sends it through DataStoreMensaje. On success it saves
 * the sent values to Configuracion and calls App.CargarPage. The constructor copies the stored
 * settings into the properties and, while no GUID is stored, resolves the hash service either at
 * once or later through HandlerChanged.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using CymeTec.Services;
using Plugin.Maui.Biometric;
using System.Runtime.CompilerServices;

namespace CymeTec.ViewModels
{
    public partial class AboutViewModel : ObservableObject
    {
        [ObservableProperty]
        public bool registering;

        [ObservableProperty]
        public bool usarHuella;

        [ObservableProperty]
        public string nombre;
        /// <summary>
        /// Each form field change recomputes ButtonEnabled, so the button tracks whether the whole
        /// form is currently valid.
        /// </summary>
        partial void OnNombreChanged(string value) => ButtonEnabled = Habilitado();

        [ObservableProperty]
        public string apellido;
        partial void OnApellidoChanged(string value) => ButtonEnabled = Habilitado();

        [ObservableProperty]
        public string prefijo;
        /// <summary>
        /// NumMaxLength depends on Prefijo, so a longer prefix can cut the number already typed:
        /// with Prefijo "351" the limit is 7, and Numero "12345678" becomes "1234567".
        /// </summary>
        partial void OnPrefijoChanged(string value)
        {
            if (Numero != null && Numero.Length > NumMaxLength)
                Numero = Numero.Substring(0, NumMaxLength);

            ButtonEnabled = Habilitado();
        }

        [ObservableProperty]
        public string numero;
        partial void OnNumeroChanged(string value)
        {
            // Assigning the truncated value raises this handler once more; that second pass finds
            // the length within the limit, so the recursion ends there.
            if (Numero!=null && Numero.Length > NumMaxLength)
                Numero = Numero.Substring(0, NumMaxLength);

            ButtonEnabled = Habilitado();
        }

        [ObservableProperty]
        private int? compania;
        partial void OnCompaniaChanged(int? value) => ButtonEnabled = Habilitado();

        [ObservableProperty]
        public bool entryEnabled;

        /// <summary>
        /// The constructor sets this to false, so the form starts disabled until Habilitado passes.
        /// </summary>
        [ObservableProperty]
        public bool buttonEnabled = true;

        [ObservableProperty]
        public bool conError;

        [ObservableProperty]
        public bool sonidos;

        [ObservableProperty]
        public bool test;

        [ObservableProperty]
        public bool puedeUsarHuella = true;

        [RelayCommand]
        public static void BorrarCuenta() => App.BorrarConfiguracion(true, false);

        [RelayCommand]
        public async Task limpiarDatabase()
        {
            // The in-memory history is cleared before the SQLite store is deleted, and only if the
            // store exists and the user confirms.
            if (DataStoreMensaje.Instance != null)
            {
                if (await Shell.Current.DisplayAlert("", "¿Está seguro que desea borrar el historial de mensajes?\nEsta operación no se puede deshacer.", "Si", "No"))
                {
                    DataStoreMensaje.Instance.BorrarHistorial();
                    await SQLiteMensajeStore.Instance.DeleteDatabase(true);
                }
            }
        }

        [RelayCommand]
        public void Sonido()
        {
            // The stored setting is flipped first and then copied into Sonidos, so the bound view
            // shows the saved value.
            Configuracion.Sonido = !Configuracion.Sonido;
            Sonidos = Configuracion.Sonido;
        }

        [RelayCommand]
        public void ChangeUH()
        {
            UsarHuella = !UsarHuella;
            Configuracion.UsarHuella = UsarHuella;
        }

        [RelayCommand]
        public async Task Registrar(bool? again = false)
        {
            // Registering again reuses the saved values, so the empty form does not stop it.
            if (!(again ?? false) && !Habilitado())
                return;
            // A name and surname of "test" with phone "1111555555" skip the server and store fixed
            // values, including Id -1, and then load the page.
            if (EsGoogle(again))
            {
                Configuracion.GUID = Guid.NewGuid().ToString("N");
                Configuracion.CompaniaCelular = 0;
                Configuracion.FechaRegistracion = DateTime.Now.ToUniversalTime().Ticks.ToString();
                Configuracion.Id = -1;
                Configuracion.CodigoRegistracion = "1111";
                Configuracion.Codigo = "1111";
                Configuracion.Apellido = "Play store";
                Configuracion.Nombre = "";
                Configuracion.Celular = "1111555555";
                await App.CargarPage();
                return;
            }
            // The form is locked and the busy flag raised while the request runs. Compania.Value
            // is read only after Habilitado has passed or when again is set, so it is not null
            // here.
            ButtonEnabled = false;
            ConError = false;
            EntryEnabled = false;
            Registering = true;
            // With again set, the values saved in Configuracion are reused instead of the form
            // entries, so the same registration can be sent once more.
            // An existing GUID is kept so a repeated registration keeps the same identity; a new
            // one is used only when none is stored.
            RegisterDetails datos = new() { GUID = Configuracion.GUID ?? Guid.NewGuid().ToString("N"), NOMBRE = ((again ?? false) ? Configuracion.Nombre : Nombre).Trim(), APELLIDO = ((again ?? false) ? Configuracion.Apellido : Apellido).Trim(),
                COMPANIA = (again ?? false) ? Configuracion.CompaniaCelular : Compania.Value, CELULAR = ((again ?? false) ? Configuracion.Celular : Prefijo + Numero).Trim()
                ,APPHK = hashService != null ? hashService.GenerateHashkey() : null
            };
            // The sent values are saved only on success. The date is stored as UTC ticks in text,
            // which Fecha parses back.
            if (await DataStoreMensaje.Instance.Register(datos))
            {
                Configuracion.GUID=datos.GUID;
                Configuracion.CompaniaCelular=datos.COMPANIA;
                Configuracion.FechaRegistracion = DateTime.Now.ToUniversalTime().Ticks.ToString();
                Configuracion.Apellido = datos.APELLIDO;
                Configuracion.Nombre = datos.NOMBRE;
                Configuracion.Celular = datos.CELULAR;
                await App.CargarPage();
            }
            else
                ConError = true;
            Registering = false;
            EntryEnabled = true;
            // This recomputes ButtonEnabled instead of setting it to true, so the button comes
            // back only if the form is still valid.
            ButtonEnabled = Habilitado();
            PermisoChat = App.TienePermiso("1");
            // Removing the handler before adding it means repeated registrations leave only one
            // subscription.
            Configuracion.Permisos_Change -= Configuracion_Permisos_Change;
            Configuracion.Permisos_Change += Configuracion_Permisos_Change;
        }

        [RelayCommand]
        private async Task ControlarHuella()
        {
            var statusHuella = await BiometricAuthenticationService.Default.GetAuthenticationStatusAsync(AuthenticatorStrength.Weak);
            // Fingerprint use is offered only when permission "11" is absent and the biometric
            // status at Weak strength is Success.
            PuedeUsarHuella = !App.TienePermiso("11") && statusHuella == BiometricHwStatus.Success;
        }

        private void Configuracion_Permisos_Change(object sender, EventArgs e) => PermisoChat= App.TienePermiso("1");

        /// <summary>
        /// If this is never resolved, APPHK is sent as null.
        /// </summary>
        IHashService hashService=null;

        public AboutViewModel()
        {
            ButtonEnabled = false;
            Sonidos=Configuracion.Sonido;
            UsarHuella=Configuracion.UsarHuella;
            Test = Configuracion.Servidor == 0;
            PermisoChat = App.TienePermiso("1");
            Modo = Configuracion.ModoNocturno;
            Configuracion.ModoChangeState += Configuracion_ModoChangeState;
            // Only an unregistered app needs the hash service. If the handler is not ready yet, a
            // later HandlerChanged retries, and errors from the early lookup are ignored.
            if (Configuracion.GUID == null)
            {
                Application.Current.HandlerChanged += Current_HandlerChanged;
                try
                {
                    hashService = Application.Current?.Handler?.MauiContext.Services.GetService<IHashService>();
                }
                catch (Exception) { }
            }
        }

        private void Current_HandlerChanged(object sender, EventArgs e)
        {
            // The handler removes itself once the service is found, so it stops retrying.
            if ((Configuracion.GUID == null )&& hashService == null)
            {
                hashService = Application.Current?.Handler?.MauiContext.Services.GetService<IHashService>();
                if (hashService != null)
                    Application.Current.HandlerChanged -= Current_HandlerChanged;
            }
        }

        private void Configuracion_ModoChangeState(int modo)
        {
            // Assigning only on a real change keeps this in step with OnModoChanged, which writes
            // back to Configuracion only when the value differs, so the two never loop.
            if (modo!= Modo)
                Modo = modo;
        }

        /// <summary>
        /// The comparisons trim the values and ignore case, and each call also stores its result in
        /// Configuracion.EsGoogle.
        /// </summary>
        private bool EsGoogle(bool? again)=> Configuracion.EsGoogle = ((again??false) ? Configuracion.Nombre :Nombre).ToLower().Trim() == "test" && ((again ?? false) ? Configuracion.Apellido : Apellido).ToLower().Trim() == "test" && ((again ?? false) ? Configuracion.Celular : Prefijo + Numero).Trim() == "1111555555";
        
        /// <summary>
        /// With Apellido "X" and Nombre "Y" this gives "X, Y". With an empty Apellido it gives just
        /// "Y".
        /// </summary>
        public string Chofer => string.IsNullOrEmpty(Configuracion.Apellido)? Configuracion.Nombre:Configuracion.Apellido+", "+ Configuracion.Nombre;
        /// <summary>
        /// The stored UTC ticks are turned into local time in day/month/year form.
        /// </summary>
        public string Fecha => new DateTime(Convert.ToInt64(Configuracion.FechaRegistracion), DateTimeKind.Utc).ToLocalTime().ToString("dd/MM/yyyy HH:mm");
        public string Codigo => Configuracion.Codigo;
        /// <summary>
        /// The prefix and number together are capped at 10 characters, so prefix "11" leaves 8 for
        /// the number.
        /// </summary>
        public int NumMaxLength => Prefijo == null ? 10 : 10 - Prefijo.Length;

        private bool Habilitado()
        {
            // Every field must be non-null and non-blank, and the trimmed number plus prefix must
            // reach 10 characters. For example, "351" with "1234567" passes, and "351" with
            // "123456" fails.
            if (Nombre != null && Apellido != null && Numero != null && Prefijo != null && Compania != null && !string.IsNullOrEmpty(Apellido.Trim()) && !string.IsNullOrEmpty(Nombre.Trim()) && !string.IsNullOrEmpty(Numero.Trim()) && !string.IsNullOrEmpty(Prefijo.Trim()) && Compania!=null && (Numero.Trim()+Prefijo.Trim()).Length>=10)
                return true;
            else
                return false;
        }

        [ObservableProperty]
        private int modo = Configuracion.ModoNocturno;
        /// <summary>
        /// The value is written to Configuracion only when it differs, which prevents repeated
        /// updates with the ModoChangeState event.
        /// </summary>
        partial void OnModoChanged(int value)
        {
            if (Configuracion.ModoNocturno != value)
                Configuracion.ModoNocturno = value;
        }

        [ObservableProperty]
        private bool permisoChat = App.TienePermiso("1");
    }
}
