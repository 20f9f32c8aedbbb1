/*
 * Shows the carta de porte records held by the DataStoreCartasDePorte singleton as Operativos,
 * grouped by parameter, operativo number and destination, each holding its Cpe entries sorted by
 * wagon. The store's CPChanged event drives the rebuild of the list, while Refresh and the
 * camera-driven Add ask the store to reload, and Remove rebuilds the list from what the store
 * returns. IsBusy marks a rebuild or a scan, and the private ocupado flag marks a single-file
 * download. Most commands return early while either flag is set, and the rebuild and Refresh poll
 * every two seconds until the flags clear.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Views;

namespace CymeTec.ViewModels
{
    public partial class CartaDePorteViewModel : ObservableObject
    {
        public ObservableCollection<Operativo> Operativos { get; } = new ObservableCollection<Operativo>();

		[ObservableProperty]
		private bool isBusy;

        /// <summary>
        /// Plain field, not observable, set only by Download around the file fetch, so the UI is
        /// never notified of it.
        /// </summary>
        private bool ocupado;

        [ObservableProperty]
        private bool sinDatos;

        [ObservableProperty] 
        private bool conDatos;

        [ObservableProperty]
        private string filtro = string.Empty;


		public CartaDePorteViewModel()
        {
            // Both flags start true until the first rebuild sets SinDatos from the real count.
            ConDatos = true;
            SinDatos = true;

			// Subscribing here makes every store change rebuild Operativos through Ds_CPChanged.
			DataStoreCartasDePorte.Instance.CPChanged += Ds_CPChanged;

		}



        async void Ds_CPChanged(object sender, EventArgs e)
        {
            // Waits, without blocking the thread, until a single-file download finishes, so the
            // list is not rebuilt while a Cpe is being updated.
            while (ocupado) 
            {
                await Task.Delay(2000);
            }
            // ConDatos stays false while the collection is emptied and refilled, and is set back
            // to true at the end.
            ConDatos = false;

			IsBusy = true;
            // The list is cleared before reading, so if GetOperativos returns null the list stays
            // empty and SinDatos becomes true.
            Operativos.Clear();
            var lstCP = DataStoreCartasDePorte.Instance.GetOperativos();
            if (lstCP != null)
            {
                var resultado = from table in lstCP.AsEnumerable()
                                group table by new { table.PARAMETRO, table.NROOPERATIVO, table.DESTINO } into groupby
                                select new
                                {
                                    // TONEL is the group's total TBRUTAS in thousands, rounded to
                                    // an int: rows of 28000 and 30500 sum to 58500, giving 58.5,
                                    // which Convert.ToInt32 rounds to the even value 58.
                                    groupby.Key.PARAMETRO,
                                    groupby.Key.NROOPERATIVO,
                                    groupby.Key.DESTINO,
                                    TONEL = Convert.ToInt32(groupby.Sum(x => x.TBRUTAS) / 1000m),
                                    VAGONES = groupby.Count(),
                                    CPES = groupby.ToList().OrderBy(x => x.VAGON)
                                };
                foreach (var op in resultado)
                {
                    List<Cpe> lstCPes = new List<Cpe>();
                    foreach (DtoOperativo op2 in op.CPES)
                    {
                        // Orden is read before the Add, so it is the 1-based position in the
                        // wagon-sorted list. TBrutas is shown in thousands with one decimal, so
                        // 28460 becomes 28.5. Download tells whether the store already holds the
                        // file for that CTG.
                        lstCPes.Add(new Cpe
                        {
                            CTG = op2.CTG,
                            Vagon = op2.VAGON,
                            TBrutas = Math.Round(Convert.ToDouble(op2.TBRUTAS) / 1000, 1),
                            Orden = lstCPes.Count + 1,
                            Download = DataStoreCartasDePorte.Instance.Existe(op2.CTG.ToString())
                        });
                    }

                    // Passing Filtro lets each new group start with the page's current filter
                    // text.
                    Operativos.Add(new Operativo(op.PARAMETRO, op.NROOPERATIVO, op.DESTINO, op.TONEL, op.VAGONES, lstCPes, Filtro));
                }
            }
            SinDatos = Operativos.Count == 0;
            ConDatos = true;
            IsBusy = false;
        }

        [RelayCommand]
        public async Task Refresh(string resumen = null)
        {
            // Waits, without blocking the thread, for any rebuild or download to end before asking
            // the store to refresh, which in turn raises CPChanged.
            while (IsBusy || ocupado)
            {
                await Task.Delay(2000);
            }
            // ConDatos stays false until the rebuild that follows the store's refresh sets it back
            // to true.
            ConDatos = false;


            var ds = DataStoreCartasDePorte.Instance;
            if (!await ds.Refresh(resumen).ConfigureAwait(false))
            {
                await App.MostrarVentana("No pudo descargar datos del resumen", Configuracion.Sonido);
            }
        }


        [RelayCommand]
        public async Task Remove(Operativo oper)
        {
            if (IsBusy || ocupado)
                return;
            // On confirmation, the list is rebuilt from the records the store returns after
            // removing this Operativo's Resumen, grouped the same way as in Ds_CPChanged. The
            // closing flag updates run whether or not the user confirmed.
            if (await Shell.Current.DisplayAlert("", "¿Desea eliminar el operativo " + oper.NroOperativo.ToString() + " ?", "Si", "No"))
            {
                IsBusy = true;
                ConDatos = false;
                Operativos.Clear();
                var listCP = await DataStoreCartasDePorte.Instance.Remove(oper.Resumen);
                if (listCP != null)
                {
                    var resultado = from table in listCP.AsEnumerable()
                                    group table by new { table.PARAMETRO, table.NROOPERATIVO, table.DESTINO } into groupby
                                    select new
                                    {
                                        groupby.Key.PARAMETRO,
                                        groupby.Key.NROOPERATIVO,
                                        groupby.Key.DESTINO,
                                        TONEL = Convert.ToInt32(groupby.Sum(x => x.TBRUTAS) / 1000m),
                                        VAGONES = groupby.Count(),
                                        CPES = groupby.ToList().OrderBy(x => x.VAGON)
                                    };

                    foreach (var op in resultado)
                    {
                        List<Cpe> lstCPes = new List<Cpe>();
                        foreach (DtoOperativo op2 in op.CPES)
                        {
                            lstCPes.Add(new Cpe
                            {
                                CTG = op2.CTG,
                                Vagon = op2.VAGON,
                                TBrutas = Math.Round(Convert.ToDouble(op2.TBRUTAS) / 1000, 1),
                                Orden = lstCPes.Count + 1,
                                Download = DataStoreCartasDePorte.Instance.Existe(op2.CTG.ToString())
                            });
                        }

                        Operativos.Add(new Operativo(op.PARAMETRO, op.NROOPERATIVO, op.DESTINO, op.TONEL, op.VAGONES, lstCPes, Filtro));
                    }
                }
            }
            SinDatos = Operativos.Count == 0;
            ConDatos = true;
            IsBusy = false;          
		}

        [RelayCommand]
        public void Expand(Operativo item)
        {
			// Toggling the expansion is ignored while a rebuild or download is running.
			if (IsBusy || ocupado)
				return;
			item.Expanded = !item.Expanded;
		}

        [RelayCommand]
        public async Task Download(Cpe item)
        {
			// Unlike the other commands, a blocked download tells the user instead of returning
			// silently.
			if (IsBusy || ocupado)
            {
                await App.MostrarVentana("No pudo descargar la carta de porte", Configuracion.Sonido);
                return;
            }

			// Setting ocupado makes Ds_CPChanged, Refresh and the other commands wait or skip
			// until the file fetch ends.
			ocupado = true;
			var ds = DataStoreCartasDePorte.Instance;
			bool res = await ds.GetArchivo(item.CTG.ToString(), true);
            // The Cpe and the Operativos property are updated only when the download state
            // actually changed.
            if (res != item.Download)
            {
				item.Download = res;
				OnPropertyChanged("Operativos");
			}
			ocupado = false;
		}


        [RelayCommand]
        public async Task DownloadAll(Operativo item)
        {
            if (IsBusy || ocupado)
                return;
            if (await Shell.Current.DisplayAlert("", "¿Desea descargar los PDF del operativo " + item.NroOperativo.ToString() + " ?", "Si", "No"))
            {
                // The Operativo's Filtro is set to null while the archivos service handles it,
                // then set back to the page's filter.
                item.Filtro = null;

                // If the handler or the IArchivosService registration is absent, nothing is
                // downloaded and no message is shown.
                var service = Application.Current.Handler?.MauiContext.Services.GetService<IArchivosService>();
                service?.DescargarArchivos(item);

                item.Filtro = Filtro;
            }
        }


        [RelayCommand]
        public async Task Add()
        {
			if (IsBusy || ocupado)
				return;
			// IsBusy stays set through the whole camera flow, so the other commands are skipped
			// while scanning.
			IsBusy = true;
			ConDatos = false;
			if (await App.AskCameraPermission())
            {
                // The popup result is split on "|" and needs at least three parts with "RES"
                // first. For example, "RES|123|x" refreshes the store with resumen "123". Any
                // other result is ignored without a message.
                string ticket = (string)await Application.Current.MainPage.ShowPopupAsync(new CamaraPopup());
                if (ticket != null)
                {
                    string[] param = ticket.Split("|");
                    if (param.Length >= 3)
                    {
                        if (param[0] == "RES")
                        {
                            var ds = DataStoreCartasDePorte.Instance;
                            if (!await ds.Refresh(param[1]))
                            {
                                await App.MostrarVentana("No pudo descargar datos del resumen", Configuracion.Sonido);
                            }

                        }
                    }
                }
            }
            else
            {
                await Shell.Current.DisplayAlert("", "No tiene permisos acceder a la cámara.", "OK");
            }
            IsBusy = false;
            ConDatos = true;
        }

        /// <summary>
        /// Runs after Filtro changes and pushes the new text to every Operativo already in the
        /// list.
        /// </summary>
        partial void OnFiltroChanged(string oldValue, string newValue)
        {
            foreach (Operativo op in Operativos)
            {
                op.Filtro = newValue;
            }
        }

        public async Task OnAppearing()
        {
            if (IsBusy || ocupado)
                return;
            // A null resumen is passed to the store's Refresh, and the call is skipped entirely
            // while busy.
            await Refresh(null).ConfigureAwait(false);
        }

        public async Task OnDisappearing()
        {
            if (IsBusy || ocupado)
                return;
            // The list is emptied, and the store is then cleared on a thread-pool thread. Any
            // exception from this is caught and ignored.
            try
            {
                Operativos.Clear();
                Operativos.Clear();
                await Task.Run(() => {
                    DataStoreCartasDePorte.Instance.Clear();
                }).ConfigureAwait(false);
            }
            catch (Exception)
            {
                
            }
        }
    }
}
