/*
 * Shows a transparent full-screen dialog activity whose content is driven by a DialogViewModel. On
 * each resume it registers itself as the navigator's current activity and passes the intent's
 * andon call id and message to the view model, flagged as logistics when the message contains a
 * fixed marker text.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Util;
using FenreRa.controller;
using FenreRa.controller.view;
using FenreRa.dataproxy;
using jalriRel.Controller;
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using jalriRel.navigation;
using jalriRel.Viewmodel;
using FenreRa.UI.Components;
using Debug = System.Diagnostics.Debug;

namespace FenreRa.UI
{
	[Activity(Theme = "@style/Theme_Dialog")]
	public class ActivityDialog : Activity
	{
		private bool _isLogistics;

		private DialogViewModel _viewModel;

		protected override void OnCreate(Bundle bundle)
		{
			base.OnCreate(bundle);
			Window.SetFlags(Android.Views.WindowManagerFlags.Fullscreen , Android.Views.WindowManagerFlags.Fullscreen);
			// Window features must be requested before SetContentView, otherwise Android throws.
			Window.RequestFeature(Android.Views.WindowFeatures.NoTitle);
			SetContentView(Resource.Layout.activity_dialog);
			// MATCH_PARENT for both width and height, so the dialog fills the screen.
			Window.SetLayout(Android.Views.WindowManagerLayoutParams.MatchParent,Android.Views.WindowManagerLayoutParams.MatchParent);
			// Alpha 0 makes the window background fully transparent.
			Window.SetBackgroundDrawable(new Android.Graphics.Drawables.ColorDrawable(new Android.Graphics.Color(0,0,0,0)));
			_viewModel = new DialogViewModel(new DialogCreator(this));
		}

		protected override void OnResume()
		{
			base.OnResume();
			((MaintNavigatorAndroid)MaintNavigator.Navigator()).SetCurrentActivity(this);
			string andon_call_id = this.Intent.GetStringExtra("andon_call_id");
			string message = this.Intent.GetStringExtra("message");
			// The intent must carry a message, because a null message throws here.
			_isLogistics=message.Contains("Logistiikkakutsu");
			_viewModel.Resume(_isLogistics, andon_call_id, message);
		}
	}

}
