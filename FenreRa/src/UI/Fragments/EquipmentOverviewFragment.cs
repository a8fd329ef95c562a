/*
 * Builds an equipment's overview tab: a header with name, organisation, type, state and install
 * date, plus summary boxes for documents, measurements, andon, OEE, jobs, faults and logistics.
 * OnCreateView inflates the layout, creates the controllers and view model on one shared
 * credentials handler, subscribes the tap handlers and fills the header. OnResume loads the view
 * model once per created view and builds only the boxes whose parameter name appears in the
 * selected equipment's Apps list. Tapping a box moves the ViewPager given to SetViewPager to the
 * matching fragment's tab. OnDestroy removes the handlers stored in the public EventHandler
 * fields.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Support.V4.View;
using Android.Views;
using Android.Widget;
using OxyPlot.Xamarin.Android;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.dataproxy;
using jalriRel.Viewmodel.FragmentViewmodels;
using OxyPlot.Axes;
using OxyPlot.Series;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using Color = Android.Graphics.Color;
using Typeface = Android.Graphics.Typeface;

namespace FenreRa.UI.Fragments
{
    /// <summary>
    /// A ViewPager page that summarises the selected equipment and jumps to the detail tab whose
    /// box the user taps.
    /// </summary>
    public class EquipmentOverviewFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// Serves the measurement and OEE requests; its pending tasks are not cancelled in OnPause.
        /// </summary>
        private DataController _mController;
        /// <summary>
        /// Serves the document file count; its async tasks are cancelled on every OnPause.
        /// </summary>
        private ListEquipmentController _eqController;
        /// <summary>
        /// Root of the inflated layout, kept so the box builders can still look up views after
        /// OnCreateView has returned and while OnResume awaits.
        /// </summary>
        private View _viewRef;
        private ViewPager _viewPager;
        private RelativeLayout _andonBox;
        private RelativeLayout _oeeBox;
        private RelativeLayout _faultsBox;
        private RelativeLayout _jobsBox;
        private RelativeLayout _documentsBox;
        private RelativeLayout _logisticsBox;
        private LinearLayout _measurementsContainerLayout;
        /// <summary>
        /// Not readonly because SetMeasurementsFragment can replace it; the tap lambda reads the
        /// field when clicked, so a replacement takes effect without re-subscribing.
        /// </summary>
        private EquipmentMeasurementsFragment _measurementsFragment;
        /// <summary>
        /// Replaceable through SetFaultsFragment; a null value makes CreateFaultBox leave the
        /// faults box hidden.
        /// </summary>
        private EquipmentFaultsFragment _faultsFragment;
        private readonly EquipmentDocumentsFragment _docsFragment;
        private readonly EquipmentAndonFragment _andonFragment;
        private readonly EquipmentOeeFragment _oeeFragment;
        private readonly EquipmentJobsFragment _jobFragment;
        private readonly EquipmentLogisticsFragment _logisticsFragment;
        private CredentialsHandlerAndroid _credentialsHandler;
        private PlotView _jobPlotView;
        /// <summary>
        /// False after each OnCreateView; the first OnResume sets it and builds the boxes, and
        /// later resumes of the same view only clear the loading state.
        /// </summary>
        private bool _initialized;

        /// <summary>
        /// Handlers are stored in fields rather than passed as inline lambdas, because removing a
        /// delegate with -= only works with the same instance that was added.
        /// </summary>
        public EventHandler SwitchAndonPage;
        public EventHandler SwitchOeePage;
        public EventHandler SwitchMeasurementsPage;
        public EventHandler SwitchDocumentsPage;
        public EventHandler SwitchLogisticsPage;
        public EventHandler SwitchJobsPage;
        private EquipmentFragmentOverviewViewModel _viewModel;
        /// <summary>
        /// Stays null until CreateMeasurementsBox runs, which RemoveMeasurementsClickEvents checks
        /// for.
        /// </summary>
        private List<View> _measurementBoxes;

        /// <summary>
        /// Takes the detail fragments whose tab positions the boxes jump to; a null fragment turns
        /// its box tap into a no-op through SwitchPage.
        /// </summary>
        public EquipmentOverviewFragment(EquipmentMeasurementsFragment measurementsFragment, EquipmentFaultsFragment faultsFragment, EquipmentDocumentsFragment docsFragment, EquipmentAndonFragment andonFragment, EquipmentOeeFragment oeeFragment, EquipmentJobsFragment jobFragment, EquipmentLogisticsFragment logisticsFragment)
        {
            _measurementsFragment = measurementsFragment;
            _faultsFragment = faultsFragment;
            _docsFragment = docsFragment;
            _andonFragment = andonFragment;
            _oeeFragment = oeeFragment;
            _jobFragment = jobFragment;
            _logisticsFragment = logisticsFragment;
        }

        /// <summary>
        /// Must be called before taps can navigate; until then SwitchPage and the fault box
        /// handlers do nothing.
        /// </summary>
        public void SetViewPager(ViewPager viewPager)
        {
            _viewPager = viewPager;
        }

        public void SetMeasurementsFragment(EquipmentMeasurementsFragment measurementsFragment)
        {
            _measurementsFragment = measurementsFragment;
        }

        public void SetFaultsFragment(EquipmentFaultsFragment faultsFragment)
        {
            _faultsFragment = faultsFragment;
        }

        /// <summary>
        /// Cancels only the equipment controller's work; requests already in flight on the other
        /// controllers keep running.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            _eqController.CancelAsyncTasks();
        }

        /// <summary>
        /// Selects the pager item at the fragment's own tab position; does nothing if either the
        /// pager or the fragment is null.
        /// </summary>
        public void SwitchPage(IMaintFragment fragment)
        {
            if (_viewPager != null && fragment != null)
            {
                _viewPager.CurrentItem = fragment.GetTabPosition();
            }


        }

        /// <summary>
        /// Besides inflating, this resets _initialized so a recreated view gets its boxes built
        /// again on the next OnResume.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.equipment_overview_layout, container, false);

            _viewRef = view;
            // One credentials handler bound to the hosting Activity is shared by both controllers
            // and the view model.
            _credentialsHandler = new CredentialsHandlerAndroid(Activity);
            _eqController = new ListEquipmentController(_credentialsHandler);
            _mController = new DataController(_credentialsHandler);
            _initialized = false;

            _andonBox = view.FindViewById<RelativeLayout>(Resource.Id.overview_andon_box);
            _oeeBox = view.FindViewById<RelativeLayout>(Resource.Id.overview_oee_box);
            _jobsBox = view.FindViewById<RelativeLayout>(Resource.Id.overview_jobs_box);
            _documentsBox = view.FindViewById<RelativeLayout>(Resource.Id.overview_documents_box);
            _logisticsBox = view.FindViewById<RelativeLayout>(Resource.Id.overview_logistics_box);
            _measurementsContainerLayout = view.FindViewById<LinearLayout>(Resource.Id.overview_mea_container_linear_layout);
            _viewModel = new EquipmentFragmentOverviewViewModel(_credentialsHandler);


            // Shows the loading state until OnResume finishes building the boxes.
            SetLoaded(false);

            // Must run after the box lookups above, since it subscribes to their Click events.
            SetupClickEvents();

            var tvEqName = view.FindViewById<TextView>(Resource.Id.overview_tv_eqName);
            var tvOrganisation = view.FindViewById<TextView>(Resource.Id.overview_tv_organisation);
            var tvType = view.FindViewById<TextView>(Resource.Id.overview_tv_type);
            var tvCurrentState = view.FindViewById<TextView>(Resource.Id.overview_tv_currentState);
            var tvInstalledSince = view.FindViewById<TextView>(Resource.Id.overview_tv_installedSince);
            var ivStateImage = view.FindViewById<ImageView>(Resource.Id.overview_stateImageview);

            // The header reads SelectedEquipment right after constructing the view model, before
            // ResumeAsync has run in OnResume.
            tvEqName.Text = _viewModel.SelectedEquipment.Name;
            tvOrganisation.Text = _viewModel.OrganisationString + ": " + _viewModel.SelectedEquipment.Organisation;
            tvType.Text = _viewModel.TypeString + ": " + _viewModel.SelectedEquipment.EqTypeName;
            // Uses += so the label is appended to any text the layout already holds in this view.
            tvCurrentState.Text += _viewModel.CurrentStateString + ": " + _viewModel.SelectedEquipment.State;
            // On a parse failure installDate keeps DateTime's default value, so the label shows
            // that value formatted rather than failing.
            DateTime.TryParse(_viewModel.SelectedEquipment.InstallDate, out var installDate);
            // The custom format keeps only year, month and day, dropping any time part of the
            // stored install date.
            var dateString = installDate.ToString("yyyy-MM-dd");
            tvInstalledSince.Text += _viewModel.InstallDateString + ": " + dateString;

            Drawable drawable;
            // Maps StateId "0" to the red dot, "1" to orange and "2" to green; any other value,
            // including null, falls to the grey dot.
            switch (_viewModel.SelectedEquipment.StateId)
            {
                case "0":
                    drawable = Resources.GetDrawable(Resource.Drawable.red_dot);
                    break;
                case "1":
                    drawable = Resources.GetDrawable(Resource.Drawable.orange_dot);
                    break;
                case "2":
                    drawable = Resources.GetDrawable(Resource.Drawable.green_dot);
                    break;

                default:
                    drawable = Resources.GetDrawable(Resource.Drawable.grey_dot);
                    break;
            }

            ivStateImage.SetImageDrawable(drawable);
            return view;
        }



        /// <summary>
        /// async void because the framework override cannot return a Task. Exceptions from
        /// ResumeAsync are caught by the try below, which then builds no box.
        /// </summary>
        public async override void OnResume()
        {
            // The guard below makes box building happen only once per created view, so boxes are
            // not added twice on returning to the page.
            base.OnResume();


            if (!_initialized)
            {
                _initialized = true;
            }
            else
            {
                SetLoaded(true);
                return;
            }

            try
            {
                // Loads the view model's data before any box reads it; an exception here skips
                // every box but still reaches SetLoaded(true).
                await _viewModel.ResumeAsync();

                // With a null Apps list no boxes are built and all of them keep the visibility set
                // in the layout.
                if (_viewModel.SelectedEquipment.Apps != null)
                {

                    // Boxes are built one after another in a fixed order, each awaited, so a slow
                    // request delays every box after it and an exception stops the remaining ones.
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_docs"))
                    {
                        await CreateDocsBox();
                    }
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_measurement"))
                    {
                        await CreateMeasurementsBox();
                    }
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_andon"))
                    {
                        CreateAndonBox();
                    }
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_oee"))
                    {
                        await CreateOeeBox();
                    }
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_jobs"))
                    {
                        CreateJobBox();
                    }
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_faults"))
                    {
                        CreateFaultBox();
                    }

                    // The logistics check uses the plain name "logistics", unlike the other
                    // parameter names.
                    if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "logistics"))
                    {
                        // The last request is fetched first and passed in, so CreateLogisticsBox
                        // can choose its label and response layout from it.
                        var lastLogisticReq = await new LogisticsController(_credentialsHandler).GetLastLogisticsReqAsync(_viewModel.SelectedEquipment
                            .Id);
                        await CreateLogisticsBox(lastLogisticReq);
                    }
                }

            }
            catch (Exception)
            {
            }

            // Reached on success and after any caught exception, so the loading state always ends.
            SetLoaded(true);

        }

        /// <summary>
        /// Handlers are removed when the fragment is destroyed so the views no longer call back
        /// into it.
        /// </summary>
        public override void OnDestroy()
        {
            base.OnDestroy();

            UnSubscribeClickEvents();
        }

        /// <summary>
        /// Covers the five fixed boxes; measurement boxes are wired in AddMeasurementsClickEvents
        /// and the faults box inside CreateFaultBox.
        /// </summary>
        private void SetupClickEvents()
        {
            // Each lambda reads its fragment field at click time and forwards to SwitchPage.
            SwitchAndonPage = (b, a) =>
            {
                SwitchPage(_andonFragment);
            };

            SwitchLogisticsPage = (b, a) =>
            {
                SwitchPage(_logisticsFragment);
            };

            SwitchDocumentsPage = (b, a) =>
            {
                SwitchPage(_docsFragment);
            };

            SwitchJobsPage = (b, a) =>
            {
                SwitchPage(_jobFragment);
            };

            SwitchMeasurementsPage = (b, a) =>
            {
                SwitchPage(_measurementsFragment);
            };

            SwitchOeePage = (b, a) =>
            {
                SwitchPage(_oeeFragment);
            };

            _andonBox.Click += SwitchAndonPage;
            _oeeBox.Click += SwitchOeePage;
            _jobsBox.Click += SwitchJobsPage;
            _documentsBox.Click += SwitchDocumentsPage;
            _logisticsBox.Click += SwitchLogisticsPage;

        }

        /// <summary>
        /// Removes exactly the delegate instances stored by SetupClickEvents.
        /// </summary>
        private void UnSubscribeClickEvents()
        {
            _andonBox.Click -= SwitchAndonPage;
            _oeeBox.Click -= SwitchOeePage;
            _jobsBox.Click -= SwitchJobsPage;
            _documentsBox.Click -= SwitchDocumentsPage;
            _logisticsBox.Click -= SwitchLogisticsPage;

            // Reads _viewModel.SelectedEquipment, so it relies on the view model created in
            // OnCreateView; measurement handlers are removed only when that app is listed.
            if (_viewModel.SelectedEquipment.Apps != null)
            {

                if (_viewModel.SelectedEquipment.Apps.Exists(app => app.ParamName == "hm_tabs_measurement"))
                {
                    RemoveMeasurementsClickEvents();
                }
            }

        }

        /// <summary>
        /// Shows the count string exactly as the controller returns it, then reveals the box.
        /// </summary>
        private async Task CreateDocsBox()
        {
            var fileCount = await _eqController.GetNoOfFilesAsync(_viewModel.SelectedEquipment.Id);

            _viewRef.FindViewById<TextView>(Resource.Id.overview_tv_doc_count).Text = fileCount;
            _viewRef.FindViewById<TextView>(Resource.Id.overview_tv_doc_headline).Text = _viewModel.DocumentsString;
            _documentsBox.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Adds one inflated row per active measurement into the container and subscribes each row
        /// to the measurements tab.
        /// </summary>
        private async Task CreateMeasurementsBox()
        {
            // A new list each call, so only rows from the latest build are tracked for
            // unsubscribing.
            _measurementBoxes = new List<View>();

            // Uses the equipment id from DataStorage.Storage; a null result leaves the container
            // empty and subscribes no handlers.
            var measurements = await _mController.GetActiveMeasurementsAsync(DataStorage.Storage.SelectedEquipment.Id, "7");

            if (measurements == null)
            {
                return;
            }

            foreach (var measurement in measurements)
            {
                // One request per measurement, awaited in turn, so n active measurements cost n +
                // 1 requests in total.
                var lastValue = await _mController.GetLastMeasurementAsync(DataStorage.Storage.SelectedEquipment.Id, measurement.TypeId);
            
           
                // Inflated without a parent and then attached, so the row is added to the
                // container only by the following AddView.
                var measurementBox = LayoutInflater.FromContext(Activity).Inflate(Resource.Layout.equipment_overview_measurement_layout,
                    null);
                _measurementsContainerLayout.AddView(measurementBox);
                measurementBox.FindViewById<TextView>(Resource.Id.overview_mea_tv_type).Text = measurement.TypeName;
                // Value and unit are joined with no separator, so a value of "12.5" with unit
                // "bar" shows as "12.5bar".
                measurementBox.FindViewById<TextView>(Resource.Id.overview_mea_tv_value).Text = lastValue.Value + lastValue.Unit;
                _measurementBoxes.Add(measurementBox);
            }

            // Subscribes after every row exists, so each tracked row gets exactly one handler.
            AddMeasurementsClickEvents();
        }

        private void AddMeasurementsClickEvents()
        {
            foreach (var box in _measurementBoxes)
            {
                box.Click += SwitchMeasurementsPage;
            }
        }

        /// <summary>
        /// Returns early when no measurement rows were built, which happens if OnResume never
        /// reached CreateMeasurementsBox.
        /// </summary>
        private void RemoveMeasurementsClickEvents()
        {
            if (_measurementBoxes == null)
            {
                return;
            }
            foreach (var box in _measurementBoxes)
            {
                box.Click -= SwitchMeasurementsPage;
            }
        }


        /// <summary>
        /// Works only from data already loaded into SelectedEquipment, so unlike most box builders
        /// it makes no request.
        /// </summary>
        private void CreateAndonBox()
        {
            var tvBoxTitle = _viewRef.FindViewById<TextView>(Resource.Id.overview_tv_andon_headline);
            var tvStatusHeadline = _viewRef.FindViewById<TextView>(Resource.Id.overview_tv_andon_statusHeadline);
            var tvStatus = _viewRef.FindViewById<TextView>(Resource.Id.overview_andon_tv_status);
            var tvMessageHeadline = _viewRef.FindViewById<TextView>(Resource.Id.overview_andon_tv_messageHeadline);
            var tvMessage = _viewRef.FindViewById<TextView>(Resource.Id.overview_andon_tv_message);
            var ivGreen = _viewRef.FindViewById<ImageView>(Resource.Id.overview_andon_iv_green);
            var ivOrange = _viewRef.FindViewById<ImageView>(Resource.Id.overview_andon_iv_orange);
            var ivRed = _viewRef.FindViewById<ImageView>(Resource.Id.overview_andon_iv_red);

            tvBoxTitle.Text = _viewModel.AndonString;
            tvStatusHeadline.Text = _viewModel.StatusString;

            // With no last andon call the three lights keep their layout images and the status
            // shows the no-data text.
            if (_viewModel.SelectedEquipment.LastAndonCall != null)
            {
                tvStatus.Text = " " + _viewModel.SelectedEquipment.LastAndonCall.AndonStatusDesc;
                tvMessageHeadline.Text = " " + _viewModel.MessageString;
                tvMessage.Text = _viewModel.SelectedEquipment.LastAndonCall.Message;

                // Color code "0" lights the first image with green_light; "2" puts red_light on
                // the middle image; "1" puts orange_light on the third; any other code leaves the
                // images as laid out and shows the no-data status.
                if (_viewModel.SelectedEquipment.LastAndonCall.AndonColorCode == "0")
                {
                    ivGreen.SetImageResource(Resource.Drawable.green_light);
                    ivOrange.SetImageResource(Resource.Drawable.orange_light_off);
                    ivRed.SetImageResource(Resource.Drawable.orange_light_off);
                }
                else if (_viewModel.SelectedEquipment.LastAndonCall.AndonColorCode == "2")
                {
                    ivGreen.SetImageResource(Resource.Drawable.orange_light_off);
                    ivOrange.SetImageResource(Resource.Drawable.red_light);
                    ivRed.SetImageResource(Resource.Drawable.orange_light_off);
                }
                else if (_viewModel.SelectedEquipment.LastAndonCall.AndonColorCode == "1")
                {
                    ivGreen.SetImageResource(Resource.Drawable.orange_light_off);
                    ivOrange.SetImageResource(Resource.Drawable.orange_light_off);
                    ivRed.SetImageResource(Resource.Drawable.orange_light);
                }
                else
                {
                    tvStatus.Text = _viewModel.NoDataToDisplayString;
                }
            }
            else
            {
                tvStatus.Text = _viewModel.NoDataToDisplayString;
            }

            _andonBox.Visibility = ViewStates.Visible;

        }

        /// <summary>
        /// Reads the "value" and "unit" entries from the OEE dictionary and shows them joined, for
        /// example "85" and "%" as "85%".
        /// </summary>
        private async Task CreateOeeBox()
        {
            var oeeList = await _mController.GetOeeAsync(_viewModel.SelectedEquipment.Id);
            var value = "";
            var unit = "";

            // A missing key leaves the string null, and concatenating null adds nothing, so a
            // missing entry just drops out of the text.
            oeeList.TryGetValue("value", out value);
            oeeList.TryGetValue("unit", out unit);

            _viewRef.FindViewById<TextView>(Resource.Id.overview_oee_textview_box_title).Text = _viewModel.OeeString;
            _viewRef.FindViewById<TextView>(Resource.Id.overview_oee_tv_amountOf).Text = value + unit;
            _oeeBox.Visibility = ViewStates.Visible;
        }

        private void CreateJobBox()
        {
            _viewRef.FindViewById<TextView>(Resource.Id.overview_jobs_tv_headline).Text = _viewModel.JobsString;
            // Hidden first and shown again only in the empty branch below.
            _viewRef.FindViewById<TextView>(Resource.Id.overview_job_tv_noOfChecks).Visibility = ViewStates.Gone;
            var jobTextContainer = _viewRef.FindViewById<LinearLayout>(Resource.Id.overview_job_ll_textContainer);



            // Added to the container before the legend rows so the total line sits above them; its
            // text is filled after the loop.
            var tvTotal = new TextView(Activity);
            tvTotal.TextSize = 10f;
            tvTotal.SetTextColor(Color.Black);
            jobTextContainer.AddView(tvTotal);

            _jobPlotView = _viewRef.FindViewById<PlotView>(Resource.Id.overview_job_plotview);

            // The int constructor takes pixels, so each colour swatch is 15 by 15 pixels with a
            // 5-pixel top margin.
            var layoutParams = new LinearLayout.LayoutParams(15, 15) { TopMargin = 5 };

            var leftMarginParams = new LinearLayout.LayoutParams(LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent) { LeftMargin = 8 };
            // Requires the first series of JobPlotModel to be a PieSeries; otherwise the cast
            // throws and OnResume's catch stops the remaining boxes.
            if (((PieSeries)_viewModel.JobPlotModel.Series[0]).Slices.Count > 0)
            {
                // Builds one legend row per pie slice: a swatch in the slice's fill colour
                // followed by its label and value.
                foreach (var slice in ((PieSeries)_viewModel.JobPlotModel.Series[0]).Slices)
                {
                    var textContainer = new LinearLayout(Activity)
                    {
                        Orientation = Orientation.Horizontal,
                        LayoutParameters = leftMarginParams
                    };

                    var color = slice.Fill.ToColor();

                    var colorView = new View(Activity)
                    {
                        LayoutParameters = layoutParams
                    };
                    colorView.SetBackgroundColor(color);




                    var textView = new TextView(Activity)
                    {
                        TextSize = 10f
                    };
                    textView.SetTextColor(Color.Black);
                    // With a single argument string.Join returns it unchanged, so a slice labelled
                    // "Open" with value 3 reads "Open (3)".
                    textView.Text = string.Join(" ", $"{slice.Label} ({slice.Value})");

                    textView.LayoutParameters = leftMarginParams;
                    textContainer.AddView(colorView);
                    textContainer.AddView(textView);

                    jobTextContainer.AddView(textContainer);
                }

                tvTotal.Text = _viewModel.TotalString + ": " + _viewModel.TotalJobs;
                tvTotal.LayoutParameters = leftMarginParams;

                // The plot is given the view model's model only when there is at least one slice
                // to draw.
                _jobPlotView.Model = _viewModel.JobPlotModel;
                _jobPlotView.SetBackgroundColor(Color.Transparent);
                _jobPlotView.Visibility = ViewStates.Visible;

            }
            else
            {
                // With no slices the plot is hidden and the count text shows "0" in its place.
                _jobPlotView.Visibility = ViewStates.Gone;
                _viewRef.FindViewById<TextView>(Resource.Id.overview_job_tv_noOfChecks).Visibility = ViewStates.Visible;
                _viewRef.FindViewById<TextView>(Resource.Id.overview_job_tv_noOfChecks).Text = "0";
            }

            _jobsBox.Visibility = ViewStates.Visible;
        }

        /// <summary>
        /// Does nothing when no faults fragment was supplied; any exception while filling the box
        /// is caught here, so later boxes are still built.
        /// </summary>
        private void CreateFaultBox()
        {
            try
            {
                if (_faultsFragment != null)
                {
                    _faultsBox = _viewRef.FindViewById<RelativeLayout>(Resource.Id.overview_fault_box);
                    _faultsBox.Visibility = ViewStates.Visible;

                    // Taps on the whole box and on the inner layout below both move the pager to
                    // the faults tab, each checking the pager for null.
                    _faultsBox.Click += (a, b) =>
                    {
                        if (_viewPager != null)
                        {
                            _viewPager.CurrentItem = _faultsFragment.GetTabPosition();
                        }
                    };

                    _viewRef.FindViewById<TextView>(Resource.Id.overview_fault_tv_headline).Text = _viewModel.FaultsString;
                    var plotView = _viewRef.FindViewById<PlotView>(Resource.Id.overview_fault_plotview);
                    var tvNoData = _viewRef.FindViewById<TextView>(Resource.Id.overview_fault_tv_noData);

                    // DisplayGraph decides between the fault plot and the no-data text; exactly
                    // one of the two is made visible.
                    if (_viewModel.DisplayGraph)
                    {
                        plotView.Model = _viewModel.FaultPlotModel;
                        // Passing true makes OxyPlot refresh the series data before redrawing.
                        _viewModel.FaultPlotModel.InvalidatePlot(true);
                        tvNoData.Visibility = ViewStates.Gone;
                        plotView.Visibility = ViewStates.Visible;
                    }
                    else
                    {
                        tvNoData.Visibility = ViewStates.Visible;
                        plotView.Visibility = ViewStates.Gone;
                    }

                    _viewRef.FindViewById<RelativeLayout>(Resource.Id.overview_faults_box_ll1).Click += (a, b) =>
                    {
                        if (_viewPager != null)
                        {
                            _viewPager.CurrentItem = _faultsFragment.GetTabPosition();
                        }
                    };
                }
            }
            catch (Exception)
            {
            }

        }



        /// <summary>
        /// Sets the priority label, message and response lines from the last logistics request,
        /// then reveals the box.
        /// </summary>
        private async Task CreateLogisticsBox(GaltaZoLogistic lastLogisticReq)
        {

            var logController = new LogisticsController(_credentialsHandler);

            await logController.GetLogisticsAsync(_viewModel.SelectedEquipment.Id, "1", "15");

            _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_headline).Text = _viewModel.LogisticsString;

            // Priority "2" gets a red badge and "0" a grey one, each reading " type - priority
            // name "; the priority name comes from the controller's GetPriorityById.
            if (lastLogisticReq.PriorityId == "2" && lastLogisticReq.StateId != "11")
                {
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).SetBackgroundResource(Resource.Drawable.rounded_button_red);
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).Text = " " + lastLogisticReq.Type + " - " +
                                                                                                            logController.GetPriorityById(lastLogisticReq.PriorityId) + " ";
                }
                else if (lastLogisticReq.PriorityId == "0" && lastLogisticReq.StateId != "11")
                {
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).SetBackgroundResource(Resource.Drawable.rounded_button_grey);
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).Text = " " + lastLogisticReq.Type + " - " +
                                                                                                            logController.GetPriorityById(lastLogisticReq.PriorityId) + " ";
                }
                else if (lastLogisticReq.StateId == "11")
                {
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).SetBackgroundResource(Resource.Drawable.rounded_button_blue);
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).Text = _viewModel.NoActiveRequestsString;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_msg).Visibility = ViewStates.Gone;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Visibility = ViewStates.Gone;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Visibility = ViewStates.Gone;
                }
                else
                {
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).SetBackgroundResource(Resource.Drawable.rounded_button_blue);
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_priority).Text = _viewModel.NoActiveRequestsString;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_msg).Visibility = ViewStates.Gone;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Visibility = ViewStates.Gone;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Visibility = ViewStates.Gone;
                }

                // The message text is set in every case, even where the branches above hid its
                // view.
                _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_msg).Text = lastLogisticReq.Message;

                // For a priority other than "2" and "0" both response lines stay hidden.
                if (lastLogisticReq.PriorityId != "2" && lastLogisticReq.PriorityId != "0")
                {
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Visibility = ViewStates.Gone;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Visibility = ViewStates.Gone;
                }
                else if (lastLogisticReq.Responses != null && lastLogisticReq.StateId != "11")
                {
                    // A count of "0" shows the bold white no-responses text and hides the detail
                    // line.
                    if (lastLogisticReq.ResponsesCount == "0")
                    {
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Typeface = Typeface.DefaultBold;
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).SetTextColor(Color.White);
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Text = _viewModel.NoResponsesString;
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Visibility = ViewStates.Gone;
                    }
                    else if (lastLogisticReq.Responses != null)
                    {
                        // Makes the message visible again and shows the first response's text;
                        // this needs Responses to hold at least one item.
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_msg).Visibility = ViewStates.Visible;
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Text = _viewModel.ResponseString + ":";
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Text = lastLogisticReq.Responses[0].Message;
                        _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response_detail).Visibility = ViewStates.Visible;
                    }


                }
                else
                {
                    // Covers priority "2" or "0" with a null Responses list or StateId "11",
                    // showing the bold dark grey no-responses text.
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Typeface = Typeface.DefaultBold;
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).SetTextColor(Color.DarkGray);
                    _viewRef.FindViewById<TextView>(Resource.Id.overview_log_tv_response).Text = _viewModel.NoResponsesString;
                }

            // Set last, so the box appears only after every label above has been filled.
            _logisticsBox.Visibility = ViewStates.Visible;
        }
    }

}
