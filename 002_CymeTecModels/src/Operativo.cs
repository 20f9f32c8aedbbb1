/*
 * Groups the Cpe items of one operativo and exposes them as an ObservableCollection whose visible
 * contents are a filtered view. The full set lives in the private cpes list. Setting Filtro or
 * toggling Expanded clears the collection and re-adds the matching items from cpes, so bound views
 * get a Reset followed by one Add per item. With a non-empty filter, items match when their Vagon
 * or CTG digits contain it, whatever Expanded is. With an empty filter, every item shows when
 * expanded and none when collapsed.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Collections.ObjectModel;

namespace CymeTec.Models
{
    public class Operativo : ObservableCollection<Cpe>, INotifyPropertyChanged
    {
        /// <summary>
        /// Master list of every Cpe given to the constructor; the visible collection is always
        /// rebuilt from this.
        /// </summary>
        private List<Cpe> cpes { get; set; } = new List<Cpe>();
        private string _filtro = string.Empty;
        private bool _expanded = true;

        public string? Resumen { get; set; }
        public long NroOperativo { get; set; }
        public string? Destino { get; set; }
        public double TBrutas { get; set; }
        public int Vagones { get; set; }
        public string? Filtro
        {
            get
            {
                return _filtro;
            }
            set
            {
                _filtro = value;

                // Raises PropertyChanged through ObservableCollection's protected
                // OnPropertyChanged, before the items are rebuilt.
                OnPropertyChanged(new PropertyChangedEventArgs("Filtro"));
                // Rebuilds on every set, even when the value is unchanged. A null value is stored
                // as null and handled like an empty filter.
                this.Clear();
                if ((string.IsNullOrEmpty(_filtro) && _expanded) || (!string.IsNullOrEmpty(_filtro)))
                {
                    foreach (var item in cpes)
                    {
                        if (!string.IsNullOrEmpty(_filtro))
                        {
                            // Plain substring test on the decimal text. Example: filter "45" keeps
                            // Vagon 123 / CTG 4567 through the CTG, and drops Vagon 89 / CTG 1230.
                            if (!item.Vagon.ToString().Contains(_filtro) && !item.CTG.ToString().Contains(_filtro))
                            {
                                continue;
                            }
                        }
                        this.Add(item);
                    }
                }
            }
        }


        /// <summary>
        /// tBrutas arrives as a float and is widened into the double property. Every item goes into
        /// cpes, but only filter matches are added to the visible collection.
        /// </summary>
        public Operativo(string resumen, long operativo, string destino, float tBrutas, int vagones, List<Cpe> listado, string filtro = "") :
            base()
        {
            this.Resumen = resumen;
            this.NroOperativo = operativo;
            this.Destino = destino;
            this.TBrutas = tBrutas;
            this.Vagones = vagones;
            // Set true before filling, so an empty filter shows every item at construction.
            this._expanded = true;
            // A null filter argument becomes an empty string, so the filter is always non-null
            // after construction.
            _filtro = filtro ?? string.Empty;

            foreach (var item in listado)
            {
                this.cpes.Add(item);
                if (!string.IsNullOrEmpty(_filtro))
                {
                    if (!item.Vagon.ToString().Contains(_filtro) && !item.CTG.ToString().Contains(_filtro))
                    {
                        continue;
                    }
                }
                this.Add(item);
            }
        }
        /// <summary>
        /// Returns the master list itself, not a copy. Adding or removing items through it does not
        /// change the visible collection until Filtro or Expanded is set again.
        /// </summary>
        public List<Cpe> SinFiltro
        {
            get
            {
                return this.cpes;
            }
        }

        public bool Expanded
        {
            get
            {
                return _expanded;
            }
            set
            {

                // Unlike Filtro, this rebuilds and notifies only when the value actually changes.
                if (_expanded != value)
                {
                    _expanded = value;


                    OnPropertyChanged(new PropertyChangedEventArgs("Expanded"));
                    this.Clear();
                    // Uses the same rule as the Filtro setter. Collapsing with an active filter
                    // still shows the matches, and collapsing with no filter leaves the collection
                    // empty.
                    if ((string.IsNullOrEmpty(_filtro) && _expanded) || (!string.IsNullOrEmpty(_filtro)))
                    {
                        foreach (var item in cpes)
                        {
                            if (!string.IsNullOrEmpty(_filtro))
                            {
                                if (!item.Vagon.ToString().Contains(_filtro) && !item.CTG.ToString().Contains(_filtro))
                                {
                                    continue;
                                }
                            }
                            this.Add(item);
                        }
                    }
                }

            }
        }

    }
}
