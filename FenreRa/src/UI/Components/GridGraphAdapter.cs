/*
 * Backs a list or grid with measurements and shows each one's GraphPlotModel in a PlotView from
 * the graph item layout. Views are inflated only when no recycled view is passed in, and the plot
 * model is then swapped in.
 */
using System;
using System.Collections.Generic;
using Android.Content;
using Android.Views;
using Android.Widget;
using jalriRel.Datamodel;
using OxyPlot.Xamarin.Android;

namespace FenreRa.UI.Components
{
    public class GridGraphAdapter : BaseAdapter<GaltaZoMeasurement>
    {
        private readonly Context _context;
        private readonly List<GaltaZoMeasurement> _items;

        public GridGraphAdapter(Context context, List<GaltaZoMeasurement> items)
        {
            // Both arguments are required. The list is kept by reference, so changes the caller
            // makes show up after a data-set notification.
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (items == null)
            {
                throw new ArgumentNullException(nameof(items));
            }

            _context = context;
            _items = items;
        }

        /// <summary>
        /// The position is the id, so ids are not stable if the list is reordered.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            if (convertView == null)
            {
                convertView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.FragementGraphItem, null);
            }

            PlotView plotView = convertView.FindViewById<PlotView>(Resource.Id.FragmentGraphItem_PlotView);

            try
            {
                // If reading the model throws, the assignment is skipped and a recycled view keeps
                // its previous plot.
                plotView.Model = _items[position].GraphPlotModel;
            }
            catch (Exception)
            {
                // ignore
            }

            return convertView;
        }

        private void GetGraphData(GaltaZoMeasurement measurement)
        {
        }

        public override int Count
        {
            get { return _items.Count; }
        }

        public override GaltaZoMeasurement this[int position]
        {
            get { return _items[position]; }
        }
    }
}
