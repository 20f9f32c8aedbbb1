/*
 * Drives a screen that switches between a kilometre list and a speed chart, both fed by the shared
 * DataStoreKm singleton. The constructor subscribes to that store's DivisionesChanged event and
 * picks the starting mode from two permission checks. OnAppearing starts the store, loading the
 * trace first if needed, and OnDisappearing stops it. Each DivisionesChanged event refills Kms,
 * and each change of Opcion rebuilds the hosted Pagina view.
 */
using CymeTec.Models;
using CymeTec.Services;
using Microsoft.Maui.Controls;
using System.Collections.ObjectModel;
using System.Runtime.CompilerServices;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace CymeTec.ViewModels
{
    public partial class KmViaViewModel : ObservableObject
    {
        private GraficoVelocidadViewModel gvvm;

        [ObservableProperty]
        private ContentView pagina;

        [ObservableProperty]
        private bool refreshing = false;

        [ObservableProperty]
        private string errorGPS = string.Empty;

        [ObservableProperty]
        private string division; 
         
        public ObservableCollection<km> Kms { get; } = new ObservableCollection<km>();
        public ObservableCollection<string> Divisiones { get; set; } = new ObservableCollection<string>();
        [ObservableProperty]
        private double velocidad;
        [ObservableProperty]
        private bool isVisible;
        [ObservableProperty]
        private double kmActual = -9999;
        /// <summary>
        /// Opcion starts at 2, so the constructor's assignment of 0 or 1 is always a change, which
        /// makes OnOpcionChanged build Pagina.
        /// </summary>
        [ObservableProperty]
        private int opcion = 2;
        [ObservableProperty]
        private bool viewBar = true;
        private IDataStoreKms dskm = DataStoreKm.Instance;
        
        public KmViaViewModel() 
        {
            dskm.DivisionesChanged += DsKm_DivisionesChanged;
            bool kms = App.TienePermiso("12");
            bool velocidad = App.TienePermiso("7");
            // Setting ViewBar to false runs OnViewBarChanged, which sets Opcion to 1 before the
            // line below can override it. For example, with only permission "7", Opcion moves from
            // 2 to 1 to 0, building a KmViaView and then the chart.
            ViewBar = kms && velocidad;
            if (!kms || !velocidad)
            { 
                Opcion = kms ? 1 : 0;
                return;
            }
            if (kms && velocidad)
                Opcion = 1;
            
        }

        public async Task OnAppearing()
        {
            try
            {
                if (Application.Current?.MainPage is AppShell)
                {
                    await App.AskGPSPermission(true);
                    // The prompt appears only when no trace is loaded and no load is already
                    // running. If the user cancels, the store is not started.
                    if (!await dskm.TrazaCargada() && !Refreshing)
                    {
                        if (await Application.Current.MainPage.DisplayAlert("", "Debe actualizar la traza para que se puedan cargar los datos correctamente.", "Actualizar", "Cancelar"))
                        {
                            // Refreshing stays true for the length of the load, so an OnAppearing
                            // call during the load skips the prompt and goes straight to starting
                            // the store. The catch below clears Refreshing if loading or starting
                            // throws.
                            Refreshing = true;
                            await App.CargarTraza();
                            dskm.Start();
                            Refreshing = false;
                        }
                    }
                    else
                        dskm.Start();
                }
            }
            //primero es necesario conceder los permisos
            catch (Exception) { Refreshing = false; }
        }

        public async void OnDisappearing()
        {
            try
            {
                // Counterpart of the Start calls in OnAppearing.
                dskm.Stop();
            }  
            catch (Exception) { }
        }

        private void DsKm_DivisionesChanged(object sender, Services.EventsArgs.IDivisionesEventArgs e)
        {
            try
            {
                ErrorGPS = e.Divisiones.Error;
                // A non-empty list replaces Kms completely; the collection is cleared first so it
                // matches the latest event.
                if (e.Divisiones.kms != null && e.Divisiones.kms.Count > 0)
                {
                    Kms.Clear();
                    foreach (km km in e.Divisiones.kms)
                    {
                        Kms.Add(km);
                    }
                }
                else
                {
                    // With no rows, Kms is reset to a single placeholder row (DIV "-", KM 0)
                    // unless it already starts with that row. For example, an empty event after
                    // real rows gives the placeholder, and a repeated empty event leaves it
                    // unchanged.
                    if (e.Divisiones.kms == null || (e.Divisiones.kms.Count == 0 && Kms.Count == 0) || (Kms.First().DIV != "-" || Kms.First().KM != 0))
                    {
                        Kms.Clear();
                        Kms.Add(new km() { DIV = "-", KM = 0 });
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        [RelayCommand]
        private async Task ActualizarTraza()
        {
            await App.CargarTraza();
        }

        [RelayCommand]
        private void Actualizar()
        {
            dskm.Refresh();
        }

        [RelayCommand]
        private void Reset()
        {
            // Reset applies only in chart mode, and only once the chart view model exists; the
            // request is passed to that model's own ResetCommand.
            if (Opcion == 0 && gvvm != null)
            {
                gvvm.ResetCommand.Execute(null);
            }
        }

        partial void OnOpcionChanged(int value)
        {
            switch (value)
            {
                case 0:
                    // The chart view model is created on first use and then kept, so returning to
                    // the chart reuses the same instance, while the km view is rebuilt on every
                    // switch.
                    if (gvvm == null)
                        gvvm = new GraficoVelocidadViewModel(dskm);
                    Pagina = new Views.GraficoVelocidadView(gvvm);
                    break;
                case 1:
                    Pagina = new Views.KmViaView(this);
                    break;
                default:
                    // Any value other than 0 or 1 shows an empty view.
                    Pagina = new Microsoft.Maui.Controls.ContentView();
                    break;
            }
        }

        partial void OnViewBarChanged(bool value)
        {
            // Hiding the bar forces the km list mode.
            if (!value)
                Opcion = 1;
        }
    }
}
