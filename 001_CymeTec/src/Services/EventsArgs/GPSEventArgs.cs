/*
 * Event payload holding only an error string, exposed through IGPSEventArgs.
 */
using System;

namespace CymeTec.Services.EventsArgs
{
    public class GPSEventArgs : IGPSEventArgs
    {
        public String Error { get; set; }
    }
}
