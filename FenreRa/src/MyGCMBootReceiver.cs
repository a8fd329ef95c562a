/*
 * Forwards boot-completed and push registration or receive broadcasts to the intent service, which
 * holds a wake lock while handling them.
 */
using Android.App;
using Android.Content;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Java.Lang;

namespace FenreRa
{	
	[BroadcastReceiver]
	[IntentFilter(new [] { "android.intent.action.BOOT_COMPLETED" })]
	[IntentFilter(new [] { "com.google.android.c2dm.intent.RECEIVE", "com.google.android.c2dm.intent.REGISTRATION" }, Categories = new [] { "fenrera.fenrera" })]
	public class MyGCMBootReceiver :  BroadcastReceiver
	{
		public override void OnReceive(Context context, Intent intent)
		{
			// Boot intents go through too; the service acts only on registration and receive
			// actions.
			galtaZoIntentService.RunIntentInService(context, intent);

			SetResult(Result.Ok, null, null);
		}
	}
}
