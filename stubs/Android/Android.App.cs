// Plain stand-in for the Android device's app layer (Android.App): the application, activities
// with their lifecycle run by AndroidHost, services, dialogs, notifications and pending intents,
// and the manifest attributes that AndroidHost reads.
using System;
using System.Threading;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.App
{
    public enum Result
    {
        Canceled = 0,
        FirstUser = 1,
        Ok = -1,
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public bool MainLauncher { get; set; }

        public string Icon { get; set; }

        public string Theme { get; set; }

        public Content.PM.ScreenOrientation ScreenOrientation { get; set; }

        public Content.PM.LaunchMode LaunchMode { get; set; }

        public bool NoHistory { get; set; }

        public SoftInput WindowSoftInputMode { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ApplicationAttribute : Attribute
    {
        public bool Debuggable { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    public class Application : Context
    {
        public Application()
        {
        }

        public Application(IntPtr handle, JniHandleOwnership transfer)
        {
        }

        /// <summary>The UI thread's context.</summary>
        public static SynchronizationContext SynchronizationContext => AndroidHost.UiContext;

        public virtual void OnCreate()
        {
        }
    }

    public class Activity : Context
    {
        private readonly FrameLayout _content;

        public Activity()
        {
            Window = new Window(this);
            _content = new FrameLayout(this) { Id = Resource.Id.Content };
            Window.DecorView.AddView(_content);
        }

        public Intent Intent { get; set; }

        public Window Window { get; }

        public LayoutInflater LayoutInflater => LayoutInflater.From(this);

        public IWindowManager WindowManager => (IWindowManager)GetSystemService(WindowService);

        public bool IsFinishing { get; private set; }

        /// <summary>Where a result goes: the activity or fragment that asked, and its request code.</summary>
        internal object Requester { get; set; }

        internal int RequestCode { get; set; } = -1;

        internal Result ResultCode { get; private set; } = Result.Canceled;

        internal Intent ResultData { get; private set; }

        internal bool Resumed { get; private set; }

        internal bool Stopped { get; private set; }

        internal Support.V4.App.FragmentManager Fragments { get; } = new Support.V4.App.FragmentManager();

        public virtual void SetContentView(int layoutResID)
        {
            _content.RemoveAllViews();
            LayoutInflater.Inflate(layoutResID, _content);
        }

        public virtual void SetContentView(View view)
        {
            _content.RemoveAllViews();
            _content.AddView(view);
        }

        public View FindViewById(int id) => Window.DecorView.FindViewById(id);

        public T FindViewById<T>(int id) where T : View => (T)FindViewById(id);

        /// <summary>
        /// SetTheme does nothing in this stub; on Android it applies the given theme to the
        /// activity.
        /// </summary>
        public void SetTheme(int resid)
        {
        }

        /// <summary>
        /// SetVisible does nothing in this stub; on Android it shows or hides the activity's
        /// window.
        /// </summary>
        public virtual void SetVisible(bool visible)
        {
        }

        public void RunOnUiThread(Action action)
        {
            if (AndroidHost.IsUiThread)
            {
                action();
            }
            else
            {
                AndroidHost.Post(action);
            }
        }

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivity(intent, this, requestCode);

        public void SetResult(Result resultCode, Intent data)
        {
            ResultCode = resultCode;
            ResultData = data;
        }

        public virtual void Finish()
        {
            if (!IsFinishing)
            {
                IsFinishing = true;
                AndroidHost.Finish(this);
            }
        }

        /// <summary>Finishes every activity of the app's task.</summary>
        public void FinishAffinity() => AndroidHost.FinishAll();

        public virtual void OnBackPressed() => Finish();

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnStart()
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnStop()
        {
        }

        protected virtual void OnDestroy()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
        }

        internal void Create()
        {
            // OnCreate always gets a null bundle in this stub, while Android passes the saved
            // state when an activity is recreated.
            OnCreate(null);
            OnStart();
        }

        internal void Resume()
        {
            if (Stopped)
            {
                Stopped = false;
                OnStart();
            }

            if (!Resumed)
            {
                Resumed = true;
                OnResume();
                Fragments.Resume();
            }
        }

        internal void Pause()
        {
            if (Resumed)
            {
                Resumed = false;
                Fragments.Pause();
                OnPause();
            }
        }

        internal void Stop()
        {
            Pause();
            if (!Stopped)
            {
                Stopped = true;
                OnStop();
            }
        }

        internal void Destroy()
        {
            Stop();
            IsFinishing = true;
            Fragments.Destroy();
            OnDestroy();
        }

        internal void NewIntent(Intent intent) => OnNewIntent(intent);

        internal void ActivityResult(int requestCode, Result resultCode, Intent data) => OnActivityResult(requestCode, resultCode, data);
    }

    public class Service : Context
    {
    }

    /// <summary>Handles each intent it is started with on a worker thread, one after another.</summary>
    public abstract class IntentService : Service
    {
        protected abstract void OnHandleIntent(Intent intent);

        internal void HandleIntent(Intent intent) => OnHandleIntent(intent);
    }

    public class Dialog : Java.Lang.Object
    {
        public Dialog(Context context)
        {
            Context = context;
            Window = new Window(context);
        }

        public Window Window { get; }

        internal Context Context { get; }

        public void Show() => AndroidHost.Show(this);

        public void Dismiss() => AndroidHost.Dismiss(this);
    }

    /// <summary>Shows its title, if any, above the view the app gives it.</summary>
    public class AlertDialog : Dialog
    {
        private AlertDialog(Context context) : base(context)
        {
        }

        public class Builder : Java.Lang.Object
        {
            private readonly Context _context;
            private string _title;
            private View _view;

            public Builder(Context context)
            {
                _context = context;
            }

            public Builder SetTitle(string title)
            {
                _title = title;
                return this;
            }

            public Builder SetView(View view)
            {
                _view = view;
                return this;
            }

            public AlertDialog Create()
            {
                var dialog = new AlertDialog(_context);
                if (_title != null)
                {
                    dialog.Window.DecorView.AddView(new TextView(_context) { Text = _title });
                }

                if (_view != null)
                {
                    dialog.Window.DecorView.AddView(_view);
                }

                return dialog;
            }

            public AlertDialog Show()
            {
                var dialog = Create();
                dialog.Show();
                return dialog;
            }
        }
    }

    /// <summary>The old action bar tab API; nothing on the stand-in device creates an action bar.</summary>
    public abstract class ActionBar : Java.Lang.Object
    {
        public abstract int SelectedNavigationIndex { get; }

        public abstract Tab NewTab();

        public abstract void SetSelectedNavigationItem(int position);

        public abstract class Tab : Java.Lang.Object
        {
            public abstract event EventHandler<TabEventArgs> TabSelected;

            public abstract Tab SetText(string text);
        }

        public class TabEventArgs : EventArgs
        {
        }
    }

    [Flags]
    public enum PendingIntentFlags
    {
        OneShot = 0x40000000,
    }

    /// <summary>An intent kept for later: Send() starts the activity or sends the broadcast.</summary>
    public class PendingIntent : Java.Lang.Object
    {
        private readonly Intent _intent;
        private readonly bool _activity;

        private PendingIntent(Intent intent, bool activity)
        {
            _intent = intent;
            _activity = activity;
        }

        /// <summary>
        /// GetActivity and GetBroadcast ignore the context, request code and flags in this stub.
        /// OneShot therefore does not limit Send to a single use, as it does on Android.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, true);

        public static PendingIntent GetBroadcast(Context context, int requestCode, Intent intent, PendingIntentFlags flags) =>
            new PendingIntent(intent, false);

        public void Send()
        {
            if (_activity)
            {
                AndroidHost.StartActivity(_intent, null, -1);
            }
            else
            {
                AndroidHost.SendBroadcast(_intent);
            }
        }
    }

    [Flags]
    public enum NotificationDefaults
    {
        Vibrate = 2,
    }

    public enum NotificationPriority
    {
        Max = 2,
    }

    public class Notification : Java.Lang.Object
    {
        public string ContentTitle { get; private set; }

        public string ContentText { get; private set; }

        public string Ticker { get; private set; }

        public PendingIntent ContentIntent { get; private set; }

        internal string Key { get; set; }

        public class Builder : Java.Lang.Object
        {
            private readonly Notification _notification = new Notification();

            public Builder(Context context)
            {
            }

            public Builder SetContentTitle(string title)
            {
                _notification.ContentTitle = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                _notification.ContentText = text;
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                _notification.Ticker = tickerText;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                _notification.ContentIntent = intent;
                return this;
            }

            /// <summary>
            /// SetDefaults, SetPriority and SetSmallIcon ignore their arguments in this stub;
            /// Android applies the defaults, priority and icon to the notification.
            /// </summary>
            public Builder SetDefaults(NotificationDefaults defaults) => this;

            public Builder SetPriority(int pri) => this;

            public Builder SetSmallIcon(int icon) => this;

            public Notification Build() => _notification;
        }
    }

    /// <summary>Posted notifications are recorded by the device until cancelled.</summary>
    public class NotificationManager : Java.Lang.Object
    {
        public void Notify(string tag, int id, Notification notification)
        {
            notification.Key = tag + "/" + id;
            AndroidHost.Notify(notification);
        }

        public void Cancel(string tag, int id) => AndroidHost.CancelNotification(tag + "/" + id);
    }
}

namespace Android
{
    /// <summary>The platform's own resource ids, with their Android values.</summary>
    public static class Resource
    {
        public static class Layout
        {
            public const int SimpleSpinnerDropDownItem = 17367049;
        }

        public static class Id
        {
            public const int Content = 16908290;
        }

        public static class Style
        {
            public const int ThemeDeviceDefault = 16974120;
            public const int ThemeDeviceDefaultLightDarkActionBar = 16974143;
            public const int ThemeHoloLightDarkactionbar = 16974105;
        }
    }
}
