using System;
using Android.App;
using Android.Content;
using Android.Media;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Android.Util;
using Java.Lang;
using GalaSoft.MvvmLight.Helpers;
using jalriRel.Viewmodel;
using jalriRel.dataproxy;
using Newtonsoft.Json.Linq;
using FenreRa.dataproxy;

namespace FenreRa
{
	public static class MaintPushNotification
	{
		public static void Register(Context context) 
		{
			string senderIds = "YOUR_GCM_SENDER_ID";

			 // Register intent
    		Intent registrationIntent = new Intent("com.google.android.c2dm.intent.REGISTER");

    		// The request is addressed to the Google services package that runs C2DM registration.
    		registrationIntent.SetPackage("com.google.android.gsf");

    		// The "app" extra carries a PendingIntent so the registration service can identify the
    		// requesting package; its target intent is empty on purpose.
    		registrationIntent.PutExtra("app", PendingIntent.GetBroadcast(context, 0, new Intent(), 0));
    		registrationIntent.PutExtra("sender", senderIds);

	     	// Registration completes asynchronously; the token arrives later as a REGISTRATION
	     	// intent handled by galtaZoIntentService.
	     	context.StartService(registrationIntent);
	     	Android.Util.Log.Debug("", "REGISTRATION REQUEST SENT");
		}

		public static void Unregister(Context context)
		{
			Intent unregIntent = new Intent("com.google.android.c2dm.intent.UNREGISTER");
    		unregIntent.SetPackage("com.google.android.gsf");

    		unregIntent.PutExtra("app", PendingIntent.GetBroadcast(context, 0, new Intent(), 0));

			string projectId = "YOUR_GCM_SENDER_ID";
			unregIntent.PutExtra("sender", projectId);

	     	context.StartService(unregIntent);
		}
			
		/// <summary>
		/// Holds the last token received; empty until HandleRegistration runs in this process.
		/// </summary>
		static string _regid = "";

		public static string GetRegistrationId()
		{
			return _regid;
		}

		public static void SetRegistrationId(string s)
		{
			_regid = s;
		}
	}

	[Service()]
	public class galtaZoIntentService : IntentService
	{
		IntentServiceViewModel _viewModel = new IntentServiceViewModel();

		//WakeLock logic to keep the device awake while the service is handling intents
		static readonly object _lock = new object();
		static PowerManager.WakeLock _wakeLock;

		public static void RunIntentInService(Context context, Intent intent)
		{
			lock (_lock)
			{
				if (_wakeLock == null)
				{
					// This is not strictly necessary because the call to StartService
					// (below) will start the service. However, the presence of the
					// explicit PARTIAL_WAKE_LOCK 
					// is precautionary because the documentation for 
					// PowerManager.WakeLock acquire(long timeout) says the call doesn’t 
					// guarantee that the device will stay awake for 
					// at least the specified timeout.
					_wakeLock = PowerManager.FromContext(context).NewWakeLock(WakeLockFlags.Partial, "My WakeLock Tag");
				}
			}

			// Acquired on every call, matched by one Release per handled intent in OnHandleIntent,
			// so the lock is reference counted across queued intents.
			_wakeLock.Acquire();
			// Redirects whatever intent arrived, including the boot broadcast, to this service
			// class.
			intent.SetClass(context, typeof(galtaZoIntentService));
			context.StartService(intent);
		}

		protected override void OnHandleIntent(Intent intent)
		{
			try
			{
				Context context = ApplicationContext;
				string action = intent.Action;
				Log.Debug("", action);
				// Actions other than REGISTRATION and RECEIVE, such as the boot intent, fall
				// through and only release the wake lock.
				if (action.Equals("com.google.android.c2dm.intent.REGISTRATION"))
				{
					HandleRegistration(context, intent);
				}
				else if (action.Equals("com.google.android.c2dm.intent.RECEIVE"))
				{
					HandleMessage(context, intent);
				}
			}
			finally
			{
				// Release runs even when handling throws, otherwise the wake lock acquired in
				// RunIntentInService would be held.
				lock (_lock)
				{
					//release the wakelock once the intent has been handled
					_wakeLock?.Release();
				}
			}
		}


		private void HandleMessage(Context context, Intent intent)
		{
			//Logging and getting the message body
			string message = "";
			foreach (var key in intent.Extras.KeySet())
			{
				var value = intent.Extras.Get(key);
				Log.Debug("", Java.Lang.String.Format("%s %s (%s", key, value.ToString(), value.Class.Name));
				if (key == "message")
				{
					message = value.ToString();
				}
			}

			// Case-insensitive match, so "Logistiikka" and "LOGISTIIKKA" both pick the logistics
			// ticker; any other or empty message gets the andon ticker.
			string ticker = message.ToLower().Contains("logistiikka") ?
				_viewModel.LogisticReceivedString : _viewModel.AndonReceivedString;

			//Create an intent that is "redirectable" for the app. 
			var resultIntent = new Intent(this, typeof(UI.ActivitySplash));
			resultIntent.PutExtra("redirect","true");
			resultIntent.PutExtras(intent.Extras);

			//this wrapper is needed to create a unique pendingintent, otherwise all notifications
			//will open the same activity. Accessed by the .Notify() last parameter later
			int pendingIntentId = (int)(System.DateTime.Now.Ticks / System.TimeSpan.TicksPerMillisecond);
			resultIntent.PutExtra("id", pendingIntentId);

			PendingIntent pendingIntent =
				PendingIntent.GetActivity(this, pendingIntentId, resultIntent, PendingIntentFlags.OneShot);

			//prepares our notification with needed parameters
			Notification notification = new Notification.Builder(this)
				.SetContentTitle(ApplicationInfo.LoadLabel(context.PackageManager))
				.SetContentText(message)
				.SetContentIntent(pendingIntent)
				.SetTicker(ticker)
				.SetDefaults(NotificationDefaults.Vibrate)
				.SetPriority((int)NotificationPriority.Max)
				.SetSmallIcon(Resource.Drawable.icon) //should be a small white icon for status bar!
				.Build();

			//System bar notification manager 
			NotificationManager notificationManager =
				(NotificationManager)GetSystemService(Context.NotificationService);

			//id of the notification, needed for Notify()
			int notificationId = pendingIntentId;
			// Tag plus time-based id means a new notification is added each time instead of
			// replacing the previous one.
			notificationManager.Notify("id", notificationId, notification);

			// Pop-up
			if (jalriRel.dataproxy.DataStorage.Storage.UserIsLoggedIn)
			{
				var notificationIntent = new Intent(this, typeof(UI.ActivityDialog));
				// The id goes into the incoming intent's extras, which are then copied into the
				// dialog intent on the next lines.
				intent.PutExtra("id", notificationId);
				// NewTask is required because the activity is started from a service context.
				notificationIntent.AddFlags(ActivityFlags.NewTask);
				notificationIntent.PutExtras(intent.Extras);
				StartActivity(notificationIntent);
			}
			       	
		}

		private void HandleRegistration(Context context, Intent intent)
		{
			// Null when the intent reports an error instead of a token; the token held before is
			// then kept, here and on the server.
			string registration = intent.GetStringExtra("registration_id");

			// Debug logging
			foreach (var key in intent.Extras.KeySet())
			{
				var value = intent.Extras.Get(key);
				Log.Debug("", Java.Lang.String.Format("%s %s (%s", key, value.ToString(), value.Class.Name));
			}
			Log.Debug("", "REGID: " + registration);
			if (registration == null) return;
			MaintPushNotification.SetRegistrationId(registration);

			// Send gcm registration id to the server
			CredentialsHandlerAndroid credentialsHandler = new CredentialsHandlerAndroid(context);
			GaltaZoBackendCalls backendCalls = new GaltaZoBackendCalls(credentialsHandler);
			// The token is sent to the backend on every REGISTRATION intent, tagged with the
			// platform "android".
			backendCalls.UpdateUserParams(registration, "android");

			return;
		}

		public class UserParams
		{
			public string mobile_platform;
			public string reg_id;

			public UserParams(string _mobile_platform, string _reg_id)
			{
				mobile_platform = _mobile_platform;
				reg_id = _reg_id;
			}

			public string toString()
			{
				// Form-encoded body with bracketed keys, for example
				// "user_params[mobile_platform]=android&user_params[reg_id]=abc".
				return "user_params[mobile_platform]=" + mobile_platform + "&user_params[reg_id]=" + reg_id;
			}
		}
	}
}
