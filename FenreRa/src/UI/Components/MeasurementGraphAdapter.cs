using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Android.Content;
using Android.Graphics;
using Android.Runtime;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using OxyPlot.Xamarin.Android;
using RecyclerView = Android.Support.V7.Widget.RecyclerView;

namespace FenreRa.UI.Components
{
    /// <summary>
    /// Feeds a RecyclerView with a header, one graph row per measurement and a footer. Position 0
    /// is the header, which shows a "no measurements" text. Positions 1 to n hold the graphs, and
    /// n+1 is the footer. The footer holds a measurement-type spinner, a list of measurement values
    /// and previous/next page buttons. The adapter keeps its own copies of the view model's
    /// measurements, type strings and values. The footer handlers ask the view model to load a
    /// page, then refill the values list from it and notify the list's adapter. Reload refreshes
    /// the view model and refills all three copies.
    /// </summary>
    public class MeasurementGraphAdapter : RecyclerView.Adapter
    {
        private class MeasurementViewHolder : RecyclerView.ViewHolder
        {
            public readonly PlotView PlotView;

            /// <summary>
            /// Xamarin.Android uses this constructor to wrap an existing Java instance. It leaves
            /// PlotView null.
            /// </summary>
            public MeasurementViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public MeasurementViewHolder(View itemView) : base(itemView)
            {
                PlotView = itemView.FindViewById<PlotView>(Resource.Id.FragmentGraphItem_PlotView);
            }
        }

        private class HeaderViewHolder : RecyclerView.ViewHolder
        {
            public readonly TextView NoItemsFoundTextView;

            public HeaderViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public HeaderViewHolder(View itemView) : base(itemView)
            {
                NoItemsFoundTextView = itemView.FindViewById<TextView>(Resource.Id.EquipmentFragment_Measurements_NoItemsFoundTextView);
            }
        }

        private class FooterViewHolder : RecyclerView.ViewHolder
        {
            public readonly Spinner MeasurementTypeSpinner;
            public readonly ListView MeasurementValuesList;
            public readonly Button NextPageButton;
            public readonly Button PreviousPageButton;

            public FooterViewHolder(IntPtr javaReference, JniHandleOwnership transfer) : base(javaReference, transfer)
            {
            }

            public FooterViewHolder(View itemView) : base(itemView)
            {
                MeasurementTypeSpinner = itemView.FindViewById<Spinner>(Resource.Id.EquipmentFragment_Spinner_Measurementtype);
                MeasurementValuesList = itemView.FindViewById<ListView>(Resource.Id.EquipmentFragment_ListView_Measurements);
                NextPageButton = itemView.FindViewById<Button>(Resource.Id.EquipmentFragment_Button_Next);
                PreviousPageButton = itemView.FindViewById<Button>(Resource.Id.EquipmentFragment_Button_Back);
            }
        }

        /// <summary>
        /// GetItemViewType returns these values, and OnCreateViewHolder chooses a layout and holder
        /// from them.
        /// </summary>
        private const int TypeHeader = 0;
        private const int TypeFooter = 1;
        private const int TypeItem = 2;

        private readonly Context _context;
        /// <summary>
        /// These are copies made at construction, so later view model changes show only after
        /// Reload or a footer handler copies them again.
        /// </summary>
        private readonly List<GaltaZoMeasurement> _items;
        private readonly List<string> _measurementStrings;
        /// <summary>
        /// The footer passes this same list instance to the values list adapter, and the handlers
        /// clear and refill it in place before notifying that adapter.
        /// </summary>
        private readonly List<GaltaZoMeasurementValue> _measurementValues;
        private readonly EquipmentFragmentMeasurementsViewModel _viewModel;

        public MeasurementGraphAdapter(Context context, EquipmentFragmentMeasurementsViewModel viewModel)
        {
            if (context == null)
            {
                throw new ArgumentNullException(nameof(context));
            }

            if (viewModel == null)
            {
                throw new ArgumentNullException(nameof(viewModel));
            }

            _context = context;
            _viewModel = viewModel;

            _items = new List<GaltaZoMeasurement>(_viewModel.Measurements);
            _measurementStrings = new List<string>(_viewModel.MeasurementStrings);
            _measurementValues= new List<GaltaZoMeasurementValue>(_viewModel.Values);
        }

        public override void OnBindViewHolder(RecyclerView.ViewHolder holder, int position)
        {
            // Dispatch goes by the holder's runtime type, not by position. A footer holder falls
            // through both checks and is not rebound, because it is fully set up in
            // OnCreateViewHolder.
            Type type = holder.GetType();

            if (type == typeof(HeaderViewHolder))
            {
                var headerViewHolder = (HeaderViewHolder) holder;
                headerViewHolder.NoItemsFoundTextView.Text = _viewModel.NoMeasurementsFoundString;

                // This checks the view model's live list, not the _items copy.
                if (_viewModel.Measurements.Count > 0)
                {
                    headerViewHolder.NoItemsFoundTextView.Visibility = ViewStates.Gone;
                }
                else
                {
                    headerViewHolder.NoItemsFoundTextView.Visibility = ViewStates.Visible;
                }

                return;
            }

            if (type == typeof(MeasurementViewHolder))
            {
                var measurementViewHolder = (MeasurementViewHolder) holder;

                try
                {
                    // The header takes position 0, so position 1 maps to _items[0]. If anything
                    // throws, the PlotView keeps the model it had before.
                    measurementViewHolder.PlotView.Model = _items[position - 1].GraphPlotModel;
                }
                catch (Exception)
                {
                    // igore
                }
            }
        }

        public override RecyclerView.ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType)
        {
            if (viewType == TypeItem)
            {
                // The views are inflated without a parent, so the layout parameters of the root
                // are not applied from a parent.
                View itemView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.FragementGraphItem, null);
                return new MeasurementViewHolder(itemView);
            }

            if (viewType == TypeHeader)
            {
                View headerView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.HeaderNoItems, null);
                return new HeaderViewHolder(headerView);
            }

            if (viewType == TypeFooter)
            {
                View footerView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.Measurements, null);

                var footerHolder = new FooterViewHolder(footerView);
                footerHolder.NextPageButton.Text = _viewModel.NextPageString;
                footerHolder.PreviousPageButton.Text = _viewModel.PreviousPageString;

                var listAdapter = new ArrayMeasurementAdapter(_viewModel, _context, _measurementValues);
                footerHolder.MeasurementValuesList.Adapter = listAdapter;

                var spinnerAdapter = new ArraySpinnerAdapter(_context, _measurementStrings);
                footerHolder.MeasurementTypeSpinner.Adapter = spinnerAdapter;

                // Previous starts disabled and greyed.
                footerHolder.PreviousPageButton.Enabled = false;
                footerHolder.PreviousPageButton.SetTextColor(Color.LightGray);

                // With no measurement types the whole footer is hidden.
                if (_measurementStrings.Count <= 0)
                {
                    footerView.Visibility = ViewStates.Gone;
                }

                if(_viewModel.Page == 1)
                {
                    footerHolder.PreviousPageButton.Enabled = false;
                }

                if (_viewModel.Values.Count > 0)
                {
                    // The Total of the first value is read as the page count. For example, with
                    // Total "3" on page 3, Next is disabled.
                    int totalAmountOfPages = Int32.Parse(_viewModel.Values[0].Total);

                    if (_viewModel.Page >= totalAmountOfPages)
                    {
                        footerHolder.NextPageButton.Enabled = false;
                        footerHolder.NextPageButton.SetTextColor(Color.LightGray);
                    }
                }

                // The spinner position is used as an index into Measurements to get the TypeId.
                // MeasurementStrings and Measurements must therefore stay in the same order and
                // length.
                footerHolder.MeasurementTypeSpinner.ItemSelected += async (sender, args) =>
                {
                    await _viewModel.LoadFirstPageAsync(_viewModel.Measurements[footerHolder.MeasurementTypeSpinner.SelectedItemPosition].TypeId);

                    _measurementValues.Clear();
                    _measurementValues.AddRange(_viewModel.Values);
                    listAdapter.NotifyDataSetChanged();
                    footerHolder.PreviousPageButton.Enabled = false;
                    footerHolder.PreviousPageButton.SetTextColor(Color.LightGray);

                    // The new type starts on page 1, so Next is offered again when it has more pages.
                    bool hasNextPage = _viewModel.Values.Count > 0 && _viewModel.Page < Int32.Parse(_viewModel.Values[0].Total);
                    footerHolder.NextPageButton.Enabled = hasNextPage;
                    footerHolder.NextPageButton.SetTextColor(hasNextPage ? Color.Black : Color.LightGray);
                };

                // After loading the next page, Previous is always enabled. Next is disabled once
                // Page reaches the total. For example, page 2 of 3 moves to page 3 and greys Next.
                footerHolder.NextPageButton.Click += async (sender, args) =>
                {
                    // Without measurement types the spinner has no selection to index with, so the
                    // click does nothing.
                    if(_viewModel.MeasurementStrings.Count <= 0)
                    {
                        return;
                    }

                    await _viewModel.LoadNextPageAsync(_viewModel.Measurements[footerHolder.MeasurementTypeSpinner.SelectedItemPosition].TypeId);

                    _measurementValues.Clear();
                    _measurementValues.AddRange(_viewModel.Values);

                    listAdapter.NotifyDataSetChanged();

                    if (!footerHolder.PreviousPageButton.Enabled)
                    {
                        footerHolder.PreviousPageButton.Enabled = true;
                        footerHolder.PreviousPageButton.SetTextColor(Color.Black);
                    }

                    if (_viewModel.Values.Count > 0)
                    {
                        int totalAmountOfPages = Int32.Parse(_viewModel.Values[0].Total);

                        if (_viewModel.Page >= totalAmountOfPages)
                        {
                            footerHolder.NextPageButton.Enabled = false;
                            footerHolder.NextPageButton.SetTextColor(Color.LightGray);
                        }
                    }
                };

                // After going back, Previous is disabled only on page 1. Next is always
                // re-enabled, since a later page exists.
                footerHolder.PreviousPageButton.Click += async (sender, args) =>
                {
                    if (_viewModel.MeasurementStrings.Count <= 0)
                    {
                        return;
                    }

                    await _viewModel.LoadPreviousPageAsync(_viewModel.Measurements[footerHolder.MeasurementTypeSpinner.SelectedItemPosition].TypeId);

                    _measurementValues.Clear();
                    _measurementValues.AddRange(_viewModel.Values);
                    listAdapter.NotifyDataSetChanged();

                    if (_viewModel.Page == 1)
                    {
                        footerHolder.PreviousPageButton.Enabled = false;
                        footerHolder.PreviousPageButton.SetTextColor(Color.LightGray);
                    }

                    footerHolder.NextPageButton.Enabled = true;
                    footerHolder.NextPageButton.SetTextColor(Color.Black);
                };

                return new FooterViewHolder(footerView);
            }

            return null;
        }

        /// <summary>
        /// With 3 items, position 0 is the header, 1 to 3 are items and 4 is the footer. With no
        /// items, position 1 is the footer.
        /// </summary>
        public override int GetItemViewType(int position)
        {
            if (position == 0)
            {
                return TypeHeader;
            }

            if (position == _items.Count + 1)
            {
                return TypeFooter;
            }

            return TypeItem;
        }

        /// <summary>
        /// The header and footer are always present, so an empty list still gives 2 rows.
        /// </summary>
        public override int ItemCount
        {
            get { return _items.Count + 2; }
        }

        /// <summary>
        /// Reload works through the _viewModel field. It awaits the refresh, then refills the three
        /// lists in place so the footer's list adapter keeps the same instance, and rebinds.
        /// </summary>
        public async System.Threading.Tasks.Task Reload(EquipmentFragmentMeasurementsViewModel viewmodel)
        {
            await _viewModel.RefreshButtonClickAsync();
            _items.Clear();
            _measurementStrings.Clear();
            _measurementValues.Clear();
            _items.AddRange(_viewModel.Measurements);
            _measurementStrings.AddRange(_viewModel.MeasurementStrings);
            _measurementValues.AddRange(_viewModel.Values);
            NotifyDataSetChanged();
        }
    }
}
