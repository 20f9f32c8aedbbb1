/*
 * Generic result holder pairing a list of results with an optional error text; Dispose resets
 * both.
 */
using System;
using System.Collections.Generic;

namespace CymeTec.Models
{
    public class QueryReturn<T> : IDisposable
    {

        public string? Error { get; set; }
        public List<T> Results { get; set; } = new List<T>();

        /// <summary>
        /// Clears the current list before replacing it, so any caller still holding the old Results
        /// reference also sees it emptied. It can be called more than once.
        /// </summary>
        public void Dispose()
        {
            Results.Clear();
            Results = new List<T>();
            Error = null;
        }
    }
}
