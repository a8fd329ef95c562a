/*
 * Shows a job's details as four swipeable fragment pages (general, additional, photos, documents)
 * in a ViewPager, with the title, page titles and button text taken from a JobDetailsViewModel.
 * The complete button forwards to the view model, and back closes the activity only when the
 * general and additional fragments both allow it.
 */
using System;
using Android.App;
using Android.Content.PM;
using Android.Util;
using Android.Widget;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using FenreRa.UI.Fragments;
using jalriRel.navigation;

namespace FenreRa.UI
{
	/// <summary>
	/// SingleTop reuses the instance already on top of the stack instead of creating another one.
	/// </summary>
	[Activity( Label = "" , ScreenOrientation = ScreenOrientation.Portrait , Theme = "@style/Theme.AppCompat.Light.DarkActionBar" , LaunchMode = LaunchMode.SingleTop )]
	public class ActivityJobDetails : BaseActivity
	{
		private JobInfoGeneralFragment _generalFragment;
		private JobInfoAdditionalFragment _additionalFragment;
		private JobInfoPhotosFragment _photosFragment;
		private JobInfoDocumentsFragment _documentsFragment;

		private jalriRel.viewmodel.JobDetailsViewModel _viewModel;

		private Button CompleteButton => FindViewById<Button>(Resource.Id.complete_job_button);

		protected override void OnCreate(Android.OS.Bundle bundle)
		{
			base.OnCreate(bundle);

			SetContentView(Resource.Layout.activity_jobdetails);

			_viewModel = new jalriRel.viewmodel.JobDetailsViewModel(new DialogCreator(this), new CredentialsHandlerAndroid(this));
			Title = _viewModel.TitleString;

			CompleteButton.Text = _viewModel.CompleteButtonString;

			_generalFragment = new JobInfoGeneralFragment();
			_additionalFragment = new JobInfoAdditionalFragment();
			_photosFragment = new JobInfoPhotosFragment();
			_documentsFragment = new JobInfoDocumentsFragment();

			_generalFragment.SetTitle(_viewModel.GeneralFragmentTitleString);
			_additionalFragment.SetTitle(_viewModel.AdditionalFragmentTitleString);
			_photosFragment.SetTitle(_viewModel.PhotosFragmentTitleString);
			_documentsFragment.SetTitle(_viewModel.DocumentsFragmentTitleString);

			// The pages appear in the order the fragments are added.
			GenericFragmentPagerAdaptor _adapter = new GenericFragmentPagerAdaptor(SupportFragmentManager);
			_adapter.AddFragment(_generalFragment);
			_adapter.AddFragment(_additionalFragment);
			_adapter.AddFragment(_photosFragment);
			_adapter.AddFragment(_documentsFragment);

			CompleteButton.Click += CompleteButtonClick;

			var pager = FindViewById<Android.Support.V4.View.ViewPager>(Resource.Id.jobdetails_viewpager);
			// Keeps up to two pages on each side of the current one alive. From the first page,
			// pages two and three stay built while the fourth may be destroyed.
			pager.OffscreenPageLimit = 2;
			pager.Adapter = _adapter;
			_adapter.NotifyDataSetChanged();
		}

		private void CompleteButtonClick(object sender, EventArgs args)
		{
			_viewModel.CompleteButtonClick();
		}

		protected override void OnDestroy()
		{
			base.OnDestroy();
			// Frees the photo fragment's bitmaps when the activity is destroyed.
			_photosFragment.RecycleBitmaps();
			CompleteButton.Click -= CompleteButtonClick;
		}

		protected override void OnPause()
		{
			base.OnPause();
			Log.Debug("ActivityJobDetails" , "OnPause");
		}

		protected override void OnResume()
		{
			base.OnResume();
			Log.Debug("ActivityJobDetails" , "OnResume");
		}

		public override void OnBackPressed()
		{
			// Base OnBackPressed is never called, so when either fragment blocks back, the press
			// does nothing.
			if (_generalFragment.IsBackButtonEnabled && _additionalFragment.BackButtonEnabled())
			{

				Finish();
			}
		}
	}
}
