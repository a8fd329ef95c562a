/*
 * Shows the details of an andon in two swipeable pages, a general one and an additional one, with
 * a reset button below. OnCreate builds the view model and wires the button. Each OnResume awaits
 * the view model's ResumeAsync and only then builds a new pager adapter with fresh fragments, so
 * the pages are rebuilt every time the screen returns to the foreground. The reset click is passed
 * straight to the view model.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Support.V4.View;
using Android.Widget;
using jalriRel.Controller.view;
using jalriRel.Dataproxy;
using jalriRel.Viewmodel;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using FenreRa.UI.Fragments;

namespace FenreRa.UI
{
    [Activity(Label = "", ScreenOrientation = ScreenOrientation.Portrait, Theme = "@style/TorrorixAlertTheme")]
    public class ActivityAndonDetails : BaseActivity
    {

        private AndonDetailsViewModel _viewModel;

        #region Views

        private Button ResetButton => FindViewById<Button>(Resource.Id.reset_button);

        #endregion

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.andon_details_layout);
            
            SetTheme(Android.Resource.Style.ThemeDeviceDefault);
            IDialogService dialogService    = new DialogCreator(this);
            ICredentialsHandler credHandler = new CredentialsHandlerAndroid(this);
            _viewModel                      = new AndonDetailsViewModel(dialogService, credHandler);

            Title = _viewModel.TitleString;
            ResetButton.Text = _viewModel.ResetButtonString;

            ResetButton.Click += ResetButtonClick;
        }

        protected override async void OnResume()
        {
            base.OnResume();
            SetProgressBarVisibility(true);
            // The fragments are created only after this await completes, so they are built once
            // the view model has finished resuming.
            await _viewModel.ResumeAsync();
            AddFragments();
        }

        private void AddFragments()
        {
            var generalFragment         = new AndonDetailsGeneralFragment();
            var additionalFragment      = new AndonDetailsAdditionalFragment();

            generalFragment.SetTitle(_viewModel.GeneralFragmentTitleString);
            additionalFragment.SetTitle(_viewModel.AdditionalFragmentTitleString);

            // A new adapter is created on every resume and replaces the previous one on the
            // ViewPager.
            var adapter = new GenericFragmentPagerAdaptor(SupportFragmentManager);
            adapter.AddFragment(generalFragment);
            adapter.AddFragment(additionalFragment);

            ViewPager viewPager = FindViewById<ViewPager>(Resource.Id.viewpager);
            // With only two pages, a limit of 2 keeps both fragments alive while the user swipes
            // between them.
            viewPager.OffscreenPageLimit = 2;
            viewPager.Adapter = adapter;
            adapter.NotifyDataSetChanged();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ResetButton.Click -= ResetButtonClick;
        }

        private void ResetButtonClick(object sender, EventArgs args)
        {
            _viewModel.ResetButtonClick();
        }
    }
}
