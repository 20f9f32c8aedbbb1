/*
 * Event arguments carrying the divisions as a single ListKms value.
 */
using CymeTec.Models;

namespace CymeTec.Services.EventsArgs
{
    public interface IDivisionesEventArgs
    {
        ListKms Divisiones { get; set; }
    }
}
