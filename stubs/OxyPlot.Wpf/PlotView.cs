// Stand-in for the OxyPlot.Wpf package, which NuGet does not serve here. Only what the program
// uses: a PlotView control with a bindable Model, mapped to the XAML namespace the views use.
// It holds its model and draws nothing. PlotModel.InvalidatePlot needs no attached view in
// OxyPlot.Core 2.0.0 (it returns when there is none), so the model is not attached.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://oxyplot.org/wpf", "OxyPlot.Wpf")]

namespace OxyPlot.Wpf
{
    public class PlotView : Control
    {
        public static readonly DependencyProperty ModelProperty = DependencyProperty.Register(
            nameof(Model), typeof(PlotModel), typeof(PlotView), new PropertyMetadata(null));

        public PlotModel Model
        {
            get => (PlotModel)GetValue(ModelProperty);
            set => SetValue(ModelProperty, value);
        }

        // Fills the area so that mouse events (MouseDoubleClick) reach the control.
        protected override void OnRender(DrawingContext drawingContext)
        {
            drawingContext.DrawRectangle(Background ?? Brushes.Transparent, null, new Rect(RenderSize));
        }
    }
}
