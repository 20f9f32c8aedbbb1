/*
 * Header texts computed from Configuracion and AppInfo on each read; nothing raises change
 * notifications.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Models;

namespace CymeTec.ViewModels
{
    public partial class MenuHeaderViewModel : ObservableObject
    {
        /// <summary>
        /// Apellido "X" and Nombre "Y" give "X, Y"; an empty Apellido gives "Y".
        /// </summary>
        public string NombreAMostrar => string.IsNullOrEmpty(Configuracion.Apellido) ? Configuracion.Nombre : Configuracion.Apellido + ", " + Configuracion.Nombre;
        public string NombreApp => AppInfo.Name;
        public string VersionApp => $"Versión {AppInfo.VersionString}.{AppInfo.BuildString}";
        public bool Test => Configuracion.Servidor == 0;
    }
}
