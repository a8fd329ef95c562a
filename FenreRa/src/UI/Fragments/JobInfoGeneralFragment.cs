/*
 * Shows a job's header details and its list of logged work times, with a button to add one.
 * OnCreateView fills the header from the view model's selected job and binds the progress bar to
 * the work-time loading flag. OnResume awaits the view model's reload, then rebuilds the list. The
 * back button is reported disabled while that reload runs.
 */
using System;
using Android.App;
using Android.OS;
using Android.Views;
using Android.Widget;
using jalriRel.Viewmodel.FragmentViewmodels;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using FenreRa.controller.view;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Helpers;
using jalriRel.dataproxy;


namespace FenreRa.UI.Fragments
{
    public class JobInfoGeneralFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// False from the start of OnResume until ResumeAsync completes.
        /// </summary>
        public bool IsBackButtonEnabled { get; private set; }

        /// <summary>
        /// False until the first resume after view creation; later resumes call SetLoaded(true).
        /// </summary>
        private bool _initialized;
        private ListView _workTimesListView;
        private Button _addWorkTimeButton;
        private JobFragmentGeneralViewModel _viewModel;
        private ProgressBar _progressIndicator;
        private Binding _progressBinding;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_job_tab_maintenance, container, false);
            _initialized = false;
            _viewModel = new JobFragmentGeneralViewModel(new CredentialsHandlerAndroid(Activity));
            var job = _viewModel.SelectedJob;

            // Each line joins a label and a value with ": ", so a label "Name" and a job name
            // "Pump" show as "Name: Pump".
            view.FindViewById<TextView>(Resource.Id.job_equipment).Text = _viewModel.AssetNameString + ": " + job.EquipmentName;
            view.FindViewById<TextView>(Resource.Id.job_name).Text = _viewModel.NameString + ": " + job.Name;
            view.FindViewById<TextView>(Resource.Id.job_description).Text = _viewModel.DescriptionString + ": " + job.Description;
            view.FindViewById<TextView>(Resource.Id.job_date_created).Text = _viewModel.DateString + ": " + job.DateCreated;
            view.FindViewById<TextView>(Resource.Id.job_type).Text = _viewModel.TypeString + ": " + job.TypeDesc;
            view.FindViewById<TextView>(Resource.Id.job_priority).Text = _viewModel.PriorityString + ": " + job.PriorityDesc;

            view.FindViewById<TextView>(Resource.Id.job_work_time_description_label).Text = _viewModel.DescriptionString;
            view.FindViewById<TextView>(Resource.Id.job_work_time_duration_label).Text = _viewModel.DurationString;

            _progressIndicator = view.FindViewById<ProgressBar>(Resource.Id.progressBar);
            _addWorkTimeButton = view.FindViewById<Button>(Resource.Id.button_add_work_time);
            _addWorkTimeButton.Text = _viewModel.AddWorktimeString;
            _workTimesListView = view.FindViewById<ListView>(Resource.Id.work_time_list);

            _workTimesListView.ItemClick += WorkTimeListItemClick;
            _addWorkTimeButton.Click += AddWorkTimeButtonClick;
            // A one-way binding: each change of IsLoadingWorkTimes is converted to a visibility
            // and written to the progress bar.
            _progressBinding = this.SetBinding(
                () => _viewModel.IsLoadingWorkTimes, () => _progressIndicator.Visibility)
                .ConvertSourceToTarget(BooleanToVisibilityConverter.Convert);

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();

            if (!_initialized)
            {
                _initialized = true;
            }
            else
            {
                SetLoaded(true);
            }

            IsBackButtonEnabled = false;
            await _viewModel.ResumeAsync();
            IsBackButtonEnabled = true;
            // The load is awaited first, so the list is skipped if the fragment was detached in
            // the meantime.
            if (IsAdded)
            {
                UpdateView();
            }
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _addWorkTimeButton.Click -= AddWorkTimeButtonClick;
            _workTimesListView.ItemClick -= WorkTimeListItemClick;
        }

        private void AddWorkTimeButtonClick(object sender, EventArgs args)
        {
            _viewModel.AddWorktimeButtonClick();
        }

        private void WorkTimeListItemClick(object sender, AdapterView.ItemClickEventArgs args)
        {
            // Forwards the tapped row's position to the view model, which maps it to a work time.
            _viewModel.ListItemClick(args.Position);
        }

        private void UpdateView()
        {
            // A fresh adapter over the view model's current WorkTimes replaces the old one on
            // every call.
            ArrayTwoStringAdapter adapter = new ArrayTwoStringAdapter(Activity, _viewModel.WorkTimes);
            _workTimesListView.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }
    }
}
