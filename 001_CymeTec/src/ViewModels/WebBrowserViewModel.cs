/*
 * Drives a page that shows web content in a WebView by choosing a URL from a route key. The
 * Actualizar command maps each route to a page title and a URL built from Configuracion values and
 * App helpers, then records the route. Asking again for the route already loaded raises
 * RefreshEvent instead of rebuilding the source. Clear drops the source and the remembered route,
 * so the next request always reloads. The generated WebSource change hook resets IsLoading when
 * the source becomes null.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using Microsoft.Maui.Controls;
using System.Diagnostics.CodeAnalysis;

namespace CymeTec.ViewModels
{
    public partial class WebBrowserViewModel : ObservableObject
    {
        [ObservableProperty]
        [NotNull]
        string? titulo = "Novedades";

        [ObservableProperty]
        bool isLoading = true;

        [ObservableProperty]
        UrlWebViewSource webSource;

        public event EventHandler? RefreshEvent;

        /// <summary>
        /// Exposed as the generated ActualizarCommand, whose parameter is passed in as the route.
        /// </summary>
        [RelayCommand]
        private void Actualizar(string route = null)
        {
            // Only a non-empty route that differs from the stored one rebuilds the source; for
            // example, with Route "ldd", "ldd" falls through to a refresh while "anticipos" loads
            // a new page.
            if (!string.IsNullOrEmpty(route) && Route != route)
            {
                IsLoading = true;
                OnPropertyChanged(nameof(IsLoading));
                switch (route)
                {
                    case "ldd":
                        Titulo = "Lista de disponibilidad";
                        // The path segment is 1 or 0 depending on App.TienePermiso("8").
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}ldd/{App.ModoActual()}/{Configuracion.Id}/{(App.TienePermiso("8") ? 1 : 0)}/{Configuracion.TokenWeb}" };
                        break;
                    case "diasjefe":
                        Titulo = "Solicitudes de días";
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}diasjefe/{App.ModoActual()}/{Configuracion.Sigla}/{Configuracion.TokenWeb}" };
                        break;
                    case "diascond":
                        Titulo = "Días";
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}dias/{App.ModoActual()}/{Configuracion.Id}/{Configuracion.TokenWeb}" };
                        break;
                    case "elementos":
                        Titulo = "Elementos de trabajo";
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}elementos/{App.ModoActual()}/{Configuracion.Id}/{Configuracion.TokenWeb}" };
                        break;
                    case "anticipos":
                        Titulo = "Anticipo viático";
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}anticipos/{App.ModoActual()}/{Configuracion.Id}/{Configuracion.TokenWeb}" };
                        break;
                    default:
                        Titulo = "Notificaciones";
                        // Any unmatched route lands here, and this URL carries Configuracion.GUID
                        // and no TokenWeb.
                        WebSource = new UrlWebViewSource { Url = $"{Configuracion.WebURL}difusion/{App.ModoActual()}/{Configuracion.GUID}" };
                        break;
                }

                OnPropertyChanged(nameof(Titulo));
                OnPropertyChanged(nameof(WebSource));
                // Route is stored only after a new source is set, so repeats of this route become
                // refreshes.
                Route = route;

                return;
            }

            // A null route does nothing, while an empty or repeated route raises RefreshEvent with
            // a null sender.
            if (route != null) RefreshEvent?.Invoke(null, new EventArgs());
        }

        [RelayCommand]
        public void Clear()
        {
            WebSource = null;
            // Emptying Route means the next non-empty route differs from it and reloads.
            Route = String.Empty;
        }

        private string Route { get; set; } = String.Empty;

        partial void OnWebSourceChanged(UrlWebViewSource value)
        {
            // A cleared source puts the view back into the loading state.
            if (value == null) IsLoading = true;

            OnPropertyChanged(nameof(WebSource));
        }
    }
}
