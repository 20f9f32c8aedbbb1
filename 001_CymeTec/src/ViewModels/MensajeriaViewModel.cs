/*
 * Keeps which tab is shown and whether each tab has a badge. Both store events run the same
 * handler, which recomputes both badges from the store's counts regardless of what changed. The
 * constructor runs it once so the badges are right from the start.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CymeTec.Models;
using CymeTec.Services;

namespace CymeTec.ViewModels
{
    /// <summary>
    /// Pestañas de la mensajería: mensajes y AUV, cada una con su aviso de pendientes.
    /// </summary>
    public partial class MensajeriaViewModel : ObservableObject
    {
        [ObservableProperty]
        private bool verMensajes = true;

        [ObservableProperty]
        private bool verAuvs;

        [ObservableProperty]
        private bool badgeMensajes;

        [ObservableProperty]
        private bool badgeAuvs;

        public MensajeriaViewModel()
        {
            DataStoreMensaje.Instance.MessagesChange += Ms_Change;
            DataStoreMensaje.Instance.AuvsChange += Ms_Change;
            Ms_Change(this, null);
        }

        /// <summary>
        /// Its arguments are not used.
        /// </summary>
        private void Ms_Change(object sender, string? tipo = null, Message? message = null)
        {
            BadgeMensajes = DataStoreMensaje.Instance.MensajesSinLeer > 0;
            BadgeAuvs = DataStoreMensaje.Instance.AuvsAAceptar > 0;
        }
    }
}
