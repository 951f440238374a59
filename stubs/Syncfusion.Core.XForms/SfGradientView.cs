// Stand-in for the Syncfusion.Xamarin.Core package (not served here): a gradient view holding its brush and gradient stops.
using System.Collections.ObjectModel;
using Xamarin.Forms;

namespace Syncfusion.XForms.Graphics
{
    public class SfGradientView : View
    {
        public SfGradientBrush BackgroundBrush { get; set; }
    }

    public abstract class SfGradientBrush
    {
    }

    [ContentProperty("GradientStops")]
    public class SfLinearGradientBrush : SfGradientBrush
    {
        public ObservableCollection<SfGradientStop> GradientStops { get; } = new ObservableCollection<SfGradientStop>();
    }

    public class SfGradientStop
    {
        public Color Color { get; set; }
        public double Offset { get; set; }
    }
}
