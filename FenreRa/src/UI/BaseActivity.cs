/*
 * Base for the app's screens. It places each screen layout inside a loading-overlay wrapper that
 * supplies the home and logout buttons, title and progress bar, and forwards button clicks to
 * BaseActivityViewModel. OnCreate and OnResume point the shared navigator at this activity, and
 * OnResume and OnPause record visibility in DataStorage. Subclasses call SetContentView after
 * base.OnCreate and then use Title, SetProgressBarVisibility and the button visibility setters.
 */
namespace FenreRa.UI
{
    using System;
    using Android.Support.V4.App;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.OS;
    using Android.Views;
    using Android.Widget;
    using jalriRel.Viewmodel;

    [Activity(Label = "BaseActivity")]
    public class BaseActivity : FragmentActivity
    {
        private BaseActivityViewModel _viewModel;

        #region Properties

        /// <summary>
        /// These properties search the current content view on each access. They return null before
        /// SetContentView and find the wrapper's views after it.
        /// </summary>
        private ImageButton HomeButton => FindViewById<ImageButton>(Resource.Id.baselayout_home_button);

        private ImageButton LogoutButton => FindViewById<ImageButton>(Resource.Id.baselayout_logout_button);

        private TextView TitleTextView => FindViewById<TextView>(Resource.Id.baselayout_title);

        private FrameLayout ProgressBarHolder => FindViewById<FrameLayout>(Resource.Id.loading_layout);

        private TextView ProgressTextView => FindViewById<TextView>(Resource.Id.loading_layout_text);
        #endregion Properties

        #region Lifecycle methods

        protected override void OnCreate(Bundle bundle)
        {
            // After base setup the navigator is pointed at this activity. The cast assumes the
            // splash screen registered a MaintNavigatorAndroid.
            base.OnCreate(bundle);
            ((controller.view.MaintNavigatorAndroid)jalriRel.navigation.MaintNavigator.Navigator()).SetCurrentActivity(this);
            this._viewModel = new BaseActivityViewModel(new FenreRa.UI.Components.DialogCreator(this),new FenreRa.dataproxy.CredentialsHandlerAndroid(this));
        }

        public override void SetContentView(int layoutResId)
        {
            this.Window.SetFlags(WindowManagerFlags.Fullscreen, WindowManagerFlags.Fullscreen);
            // Window features must be requested before any content is set, so this runs first.
            this.Window.RequestFeature(WindowFeatures.NoTitle);

            base.SetContentView(layoutResId);

            var wrapperLayout = this.LayoutInflater.Inflate(Resource.Layout.LoadingLayoutWrapper, null);
            var frameLayout = wrapperLayout.FindViewById<FrameLayout>(Resource.Id.loading_layout_info_frame);
            // The screen layout is inflated into the wrapper's frame, then the wrapper becomes the
            // content, so views from both are found through FindViewById.
            this.LayoutInflater.Inflate(layoutResId, frameLayout);
            base.SetContentView(wrapperLayout);
            // Null-conditional, because the view model exists only if base OnCreate ran first.
            this.ProgressTextView.Text = this._viewModel?.LoadingString;
            this.HomeButton.Click += this.HomeButtonClick;
            this.LogoutButton.Click += this.LogoutButtonClick;
            this.HomeButton.Visibility = ViewStates.Visible;
            // By default the home button is shown and logout is hidden. Subclasses change this
            // through the visibility setters.
            this.LogoutButton.Visibility = ViewStates.Gone;
        }

        protected override void OnResume()
        {
            base.OnResume();
            // Marks the app visible and re-registers with the navigator, so navigation targets the
            // activity now in the foreground.
            this.SetVisible(true);
            ((controller.view.MaintNavigatorAndroid)jalriRel.navigation.MaintNavigator.Navigator()).SetCurrentActivity(this);
        }

        protected override void OnPause()
        {
            base.OnPause();
            this.SetVisible(false);
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            this.HomeButton.Click -= this.HomeButtonClick;
            this.LogoutButton.Click -= this.LogoutButtonClick;
            this.ProgressBarHolder.Click -= this.LoadingLayoutClick;
        }

        #endregion Lifecycle methods

        #region Utility methods

        /// <summary>
        /// Reads and writes the wrapper's title text view rather than the window title. A write is
        /// skipped when the view is missing or the text is unchanged.
        /// </summary>
        protected string Title
        {
            get
            {
                return this.TitleTextView?.Text;
            }

            set
            {
                if (this.TitleTextView != null && this.TitleTextView.Text != value)
                {
                    this.TitleTextView.Text = value;
                }
            }
        }

        private void LogoutButtonClick(object sender, EventArgs args)
        {
            this._viewModel.LogoutButtonClick();
        }

        private void HomeButtonClick(object sender, EventArgs args)
        {
            this._viewModel.HomeButtonClick();
        }

        private void LoadingLayoutClick(object sender, EventArgs args)
        {
        }

        /// <summary>
        /// Records the value in DataStorage.IsVisible and does not call the base implementation.
        /// </summary>
        public override void SetVisible(bool v)
        {
            jalriRel.dataproxy.DataStorage.Storage.IsVisible = v;
        }

        protected void SetHomeButtonVisibility(bool visible)
        {
            this.HomeButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        protected void SetLogoutButtonVisibility(bool visible)
        {
            this.LogoutButton.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }
        public void SetProgressBarVisibility(bool visible)
        {
            // Before SetContentView the holder cannot be found, so the call does nothing.
            if (this.ProgressBarHolder == null)
            {
                return;
            }

            this.ProgressBarHolder.Visibility = visible ? ViewStates.Visible : ViewStates.Gone;
        }

        #endregion Utility methods
    }
}
