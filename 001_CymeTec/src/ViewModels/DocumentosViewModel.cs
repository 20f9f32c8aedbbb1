/*
 * Mirrors the documents held by the DataStoreDocumentos singleton in an observable collection for
 * display. LoadItems asks the store to refresh, and the store's DocumentosChanged event then runs
 * the handler that rebuilds Documentos from GetDocumentos. OnAppearing starts a load, and
 * OnDisappearing empties both the store and the local list. OpenImage shows one document's images
 * in a popup.
 */
using System.Collections.ObjectModel;
using CommunityToolkit.Maui.Views;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using CymeTec.Services;
using CymeTec.Views;
using static System.Math;

namespace CymeTec.ViewModels
{
    public partial class DocumentosViewModel :ObservableObject
    {
        [ObservableProperty]
        public bool isBusy;

        [ObservableProperty]
        public bool viendoImagenes;
        [ObservableProperty]
        private ObservableCollection<Documento> documentos;

        public DocumentosViewModel()
        {
            DataStoreDocumentos.Instance.DocumentosChanged  += DsD_DocumentosChanged;
            Documentos = new ObservableCollection<Documento>();
        }

        private void DsD_DocumentosChanged(object? sender, EventArgs e)
        {
            // IsBusy stays true during the rebuild, so CanLoad reports false. Any exception is
            // swallowed, and the finally block clears the flag.
            IsBusy = true;
            try
            {
                Documentos.Clear();
                var docs = DataStoreDocumentos.Instance.GetDocumentos();
                foreach (var doc in docs)
                {
                    Documentos.Add(doc);
                }
                OnPropertyChanged(nameof(Documentos));
            }
            catch (Exception)
            {
            }
            finally
            {
                IsBusy = false;
            }
        }


        [RelayCommand(CanExecute =nameof(CanLoad))]
        private async Task LoadItems()
        {
            await DataStoreDocumentos.Instance.Refresh().ConfigureAwait(false);;
        }

        private bool CanLoad()
        {
            return !IsBusy;
        }
        private bool CanView()
        {
            return !ViendoImagenes;
        }

        public async void OnAppearing()
        {
            await LoadItems();
        }
        public void OnDisappearing()
        {
            DataStoreDocumentos.Instance.Clear();
            Documentos.Clear();
        }
        [RelayCommand(CanExecute =nameof(CanView))]
        private async Task OpenImage(Documento doc)
        {
            if (doc is null) return;
            // The popup is awaited until it closes, so CanView reports false for as long as it is
            // open.
            ViendoImagenes = true;
            await Shell.Current.ShowPopupAsync(new ViewImagesPopup(doc));
            
            ViendoImagenes = false;
        }
    }
}
