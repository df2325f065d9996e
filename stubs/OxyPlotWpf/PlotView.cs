// STAND-IN for the PlotView of OxyPlot.Wpf, which no registry serves: only what the views use, a
// control that holds the plot model its view model fills. It draws nothing: the one served
// renderer, OxyPlot.SkiaSharp, needs OxyPlot.Core 2.2.0, and the view models use the ColumnSeries
// of 2.0.0, which 2.2.0 no longer has.
using System.Windows;
using System.Windows.Controls;

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty =
            DependencyProperty.Register(nameof(Model), typeof(PlotModel), typeof(PlotView));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }
    }
}
