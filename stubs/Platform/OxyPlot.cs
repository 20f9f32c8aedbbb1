// Stand-in for OxyPlot.Maui.Skia (the renderer of OxyPlot on MAUI). The plot model itself is the
// real OxyPlot.Core; this view only holds it, as there is no screen to draw on.
[assembly: XmlnsDefinition("http://oxyplot.org/skia", "OxyPlot.Maui.Skia")]

namespace OxyPlot.Maui.Skia
{
    public static class MauiAppBuilderExtensions
    {
        public static MauiAppBuilder UseOxyPlotSkia(this MauiAppBuilder builder) => builder;
    }

    public class PlotView : View
    {
        public static readonly BindableProperty ModelProperty =
            BindableProperty.Create(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}
