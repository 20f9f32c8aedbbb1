/*
 * Exposes the AUV list from the shared DataStoreMensaje singleton to a view and keeps one AUV
 * selected. The constructor and the AuvsChange handler both copy the store's list into a new
 * collection, look up the selected AUV again by IdAUV, and fall back to the first entry when no
 * match remains. The Liberar, Aceptar and Rechazar commands pass the selected AUV to the store and
 * do nothing when none is selected.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CymeTec.Models;
using CymeTec.Services;
using System.Collections.ObjectModel;

namespace CymeTec.ViewModels
{
    public partial class AUVViewModel : ObservableObject
    {
         
        [ObservableProperty]
        public ObservableCollection<AUV> auvs;
        [ObservableProperty]
        private AUV auv;
        [ObservableProperty]
        public bool isBusy;

        public AUVViewModel()
        {
            Auvs = new ObservableCollection<AUV>(DataStoreMensaje.Instance.Auvs);
            if(Auvs!=null && Auv!=null)
            {
                Auv = Auvs.FirstOrDefault(x => x.IdAUV == Auv.IdAUV);
            }
            if ((Auvs !=null && Auvs.Count>0 && Auv == null) || (Auvs!=null && Auv!=null && Auvs.FirstOrDefault(x=>x.IdAUV==Auv.IdAUV) == null))
            {
                Auv = Auvs.FirstOrDefault();
            }
           
            // Every store change after this runs Ms_AuvsChange, which rebuilds the list and
            // selection.
            DataStoreMensaje.Instance.AuvsChange += Ms_AuvsChange;
        }
        void Ms_AuvsChange(object sender, string tipo = null, Message message = null)
        {
            Auvs = new ObservableCollection<AUV>(DataStoreMensaje.Instance.Auvs);
            if (Auvs != null && Auv != null)
            {
                // Swaps the selection for the new object with the same IdAUV, or null if it was
                // removed; for example, if AUV 3 vanished from a list of 1, 2, selection becomes
                // AUV 1.
                Auv = Auvs.FirstOrDefault(x => x.IdAUV == Auv.IdAUV);
            }
            if ((Auvs != null && Auvs.Count > 0 && Auv == null) || (Auvs != null && Auv != null && Auvs.FirstOrDefault(x => x.IdAUV == Auv.IdAUV) == null))
            {
                Auv = Auvs.FirstOrDefault();
            }
           
             // Raised again because the generated setters stay silent when the new value equals
             // the old one.
             OnPropertyChanged(nameof(Auvs));
             OnPropertyChanged(nameof(Auv));
         }

         [RelayCommand]
         public async Task Liberar()
         {
             if (Auv == null)
             {
                 return;
             }
            // The store is only asked to release the AUV after the user picks "Si".
            if (await Shell.Current.DisplayAlert("", $"Desea liberar la AUV {Auv.IdAUV}", "Si", "No"))
            {
                DataStoreMensaje.Instance.LiberarAUV(Auv);
            }

        }

        [RelayCommand]
         public void Aceptar()
         {
            if (Auv == null)
            {
                return;
            }
             DataStoreMensaje.Instance.AceptarAUV(Auv);
 

         }
         [RelayCommand]
         public void Rechazar()
         {
            if (Auv == null)
            {
                return;
            }
             DataStoreMensaje.Instance.RechazarAUV(Auv);
         }
     }
 }
