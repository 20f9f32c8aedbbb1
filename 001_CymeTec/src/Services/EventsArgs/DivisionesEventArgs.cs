/*
 * Event payload that carries a ListKms value in Divisiones to subscribers.
 */
using CymeTec.Services.EventsArgs;
using System;

namespace CymeTec.Services.EventsArgs
{
    public class DivisionesEventArgs : EventArgs, IDivisionesEventArgs
    {
        public CymeTec.Models.ListKms Divisiones { get; set; }
    }
}
