/*
 * Data item for one wagon entry (Vagon, CTG, TBrutas, Orden) with a Download flag; Operativo
 * filters and shows lists of these.
 */
using System.Runtime.CompilerServices;

namespace CymeTec.Models
{
    public class Cpe
    {
        private bool _download = false;
        public int Vagon { get; set; }
        public long CTG { get; set; }
        public double TBrutas { get; set; }
        public int Orden { get; set; }
        /// <summary>
        /// The setter writes the backing field only when the value differs and raises no change
        /// notification, so it behaves the same as a plain auto-property.
        /// </summary>
        public bool Download
        {
            get
            {
                return _download;
            }
            set
            {
                if (_download != value)
                {
                    _download = value;
                }
            }
        }
    }
}
