/*
 * Portrait-only activity that just shows the ActivitySendMessage layout on top of BaseActivity.
 */
using Android.App;
using Android.OS;
using Android.Content.PM;

namespace FenreRa.UI
{
    [Activity(Label = "ActivitySendMessage", ScreenOrientation = ScreenOrientation.Portrait)]
    public class ActivitySendMessage : BaseActivity
    {
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(Resource.Layout.ActivitySendMessage);
        }
    }
}
