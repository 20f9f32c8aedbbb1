/*
 * Holds data for one named division: a list of OxyPlot limit points, the current point, a
 * direction value, a flag, and running extreme values.
 */
using CymeTec.Models;
using CymeTec.Services;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;
using System.Runtime.CompilerServices;
using static System.Runtime.InteropServices.JavaScript.JSType;

namespace CymeTec.ViewModels
{
    internal class LimitesDivision
    {
        public string Division { get; internal set; }
        public double maxvalvel { get; set; }
        public DataPoint Actual { get; set; }
        public int Sentido { get; set; }
        public bool conAuv { get; set; }

        public List<DataPoint> Limites { get; set; } = new List<DataPoint>();
        /// <summary>
        /// maxval and minval start at opposite ends of double's range, so until they are assigned,
        /// maxval is below minval.
        /// </summary>
        public double maxval { get; set; } = double.MinValue;
        public double minval { get; set; } = double.MaxValue;

        public LimitesDivision(string division)
        {
            Division = division;
        }
    }
}
