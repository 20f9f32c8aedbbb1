/*
 * Wraps a document for display: its NOMBRE becomes the bindable Titulo, and each of its IMAGENES
 * is copied in order into the observable Imagenes collection when the view model is built.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Models;
using System.Collections.ObjectModel;

namespace CymeTec.ViewModels
{
    public partial class ImagenesViewModel : ObservableObject
    {
        public ObservableCollection<ImagenDocumento> Imagenes { get; private set; } = new ObservableCollection<ImagenDocumento>();
        [ObservableProperty]
        public string titulo = string.Empty;
        public ImagenesViewModel(Documento documento)
        {
            Titulo = documento.NOMBRE;
            Imagenes.Clear();
            foreach (var imagen in documento.IMAGENES)
            {
                Imagenes.Add(imagen);
            }
        }
    }
}
