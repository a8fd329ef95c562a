// Plain stand-in for OxyPlot.Xamarin.Android: a PlotView that holds its model (OxyPlot.Core's)
// without drawing it, and OxyColor.ToColor().
using Android.Content;
using Android.Views;
using OxyPlot;

namespace OxyPlot.Xamarin.Android
{
    public class PlotView : View
    {
        public PlotView(Context context) : base(context)
        {
        }

        public PlotModel Model { get; set; }
    }

    public static class ExtensionMethods
    {
        public static global::Android.Graphics.Color ToColor(this OxyColor color) =>
            new global::Android.Graphics.Color(color.R, color.G, color.B, color.A);
    }
}
