// Plain stand-in for the Android device itself: AndroidHost plays the system that starts the app's
// process, keeps its activity stack, runs its UI thread, records what it shows (dialogs, toasts,
// notifications, requests to other apps) and delivers intents, broadcasts and the push service's
// registration. stubs/Device and the tests drive the app through it.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Threading.Tasks;
using System.Xml.Linq;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Views;
using Android.Views.InputMethods;
using Android.Widget;

namespace Android.App
{
    /// <summary>A request the app made to another app: a picker, the camera or a file viewer.</summary>
    public sealed class ExternalRequest
    {
        internal ExternalRequest(Intent intent, object requester, int requestCode)
        {
            Intent = intent;
            Requester = requester;
            RequestCode = requestCode;
        }

        public Intent Intent { get; }

        internal object Requester { get; }

        internal int RequestCode { get; }
    }

    public static class AndroidHost
    {
        private const string GcmRegister = "com.google.android.c2dm.intent.REGISTER";
        private const string GcmRegistration = "com.google.android.c2dm.intent.REGISTRATION";

        private static readonly object Lock = new object();
        private static readonly List<Activity> Stack = new List<Activity>();
        private static readonly List<Java.Lang.Object> Shown = new List<Java.Lang.Object>();
        private static readonly List<string> ToastList = new List<string>();
        private static readonly List<Notification> NotificationList = new List<Notification>();
        private static readonly List<ExternalRequest> RequestList = new List<ExternalRequest>();
        private static readonly List<Exception> FaultList = new List<Exception>();
        private static Dictionary<int, string> _layouts = new Dictionary<int, string>();
        private static Dictionary<string, int> _ids = new Dictionary<string, int>();
        private static readonly Dictionary<string, Java.Lang.Object> Services = new Dictionary<string, Java.Lang.Object>();
        private static Task _serviceWork = Task.CompletedTask;
        private static UiLoop _ui;
        private static int _http;
        private static int _serviceCount;
        private static readonly LongTasks LongRunning = new LongTasks();

        static AndroidHost()
        {
            // Counts the app's HTTP calls in flight, so that the device can tell when it is idle.
            ActivitySource.AddActivityListener(new ActivityListener
            {
                ShouldListenTo = source => source.Name == "System.Net.Http",
                Sample = (ref ActivityCreationOptions<ActivityContext> _) => ActivitySamplingResult.PropagationData,
                ActivityStarted = _ => Interlocked.Increment(ref _http),
                ActivityStopped = _ => Interlocked.Decrement(ref _http),
            });
        }

        /// <summary>The app's assembly, the one holding its [Application] and its Resource class.</summary>
        public static Assembly App { get; private set; }

        /// <summary>The device's data folder: shared preferences, app files and external storage.</summary>
        public static string DataDir { get; private set; }

        public static bool Running { get; private set; }

        public static Application Application { get; private set; }

        /// <summary>The registration id the push service gave the app, once it asked.</summary>
        public static string RegistrationId { get; private set; }

        public static IReadOnlyList<Activity> Activities => Copy(Stack);

        public static Activity Top => Activities.LastOrDefault();

        /// <summary>
        /// Open dialogs and popups (Dialog, PopupWindow, ListPopupWindow), newest last; those of an
        /// activity under the top one are hidden behind it, as on Android.
        /// </summary>
        public static IReadOnlyList<Java.Lang.Object> Dialogs => Copy(Shown).Where(d =>
            !(((d as Dialog)?.Context ?? (d as PopupWindow)?.ContentView.Context) is Activity owner && owner != Top && Activities.Contains(owner))).ToList();

        public static IReadOnlyList<string> Toasts => Copy(ToastList);

        public static IReadOnlyList<Notification> Notifications => Copy(NotificationList);

        /// <summary>Open requests to other apps, newest last, answered by Answer.</summary>
        public static IReadOnlyList<ExternalRequest> Requests => Copy(RequestList);

        /// <summary>Exceptions that escaped the app's code on the UI thread or in its services.</summary>
        public static IReadOnlyList<Exception> Faults => Copy(FaultList);

        internal static SynchronizationContext UiContext => _ui;

        internal static bool IsUiThread => _ui?.IsCurrent == true;

        internal static Looper MainLooper { get; } = new Looper();

        internal static ISharedPreferences Preferences { get; private set; }

        internal static Resources Resources { get; private set; }

        internal static string ExternalStorage => Path.Combine(DataDir, "sdcard");

        /// <summary>The app's label: the one of its launcher activity.</summary>
        internal static string Label => LauncherActivity()?.GetCustomAttribute<ActivityAttribute>().Label;

        /// <summary>
        /// Starts the app as a new process would: the app's static state is set afresh, its
        /// [Application] is created and OnCreate runs, then its MainLauncher activity starts.
        /// </summary>
        public static void Start(Assembly app, string dataDir)
        {
            Kill();
            App = app;
            DataDir = Path.GetFullPath(dataDir);
            Directory.CreateDirectory(ExternalStorage);
            // PCLStorage's local storage is the app's private files folder in the data folder.
            System.Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(DataDir, "files"));
            ResetStatics(app, new HashSet<Assembly>());
            var resource = app.GetTypes().First(t => t.Name == "Resource" && t.GetNestedType("Id") != null);
            _layouts = Fields(resource.GetNestedType("Layout")).ToDictionary(f => (int)f.GetValue(null), f => f.Name);
            _ids = Fields(resource.GetNestedType("Id")).ToDictionary(f => f.Name, f => (int)f.GetValue(null));
            lock (Lock)
            {
                ToastList.Clear();
                NotificationList.Clear();
                RequestList.Clear();
                FaultList.Clear();
                Services.Clear();
            }

            Preferences = new SharedPreferences(Path.Combine(DataDir, "shared_prefs", "preferences.xml"));
            Resources = new Resources();
            Java.Util.Locale.Default = new Java.Util.Locale("en_US");
            RegistrationId = null;
            _ui = new UiLoop();
            Running = true;
            Run(() =>
            {
                var type = app.GetTypes().First(t => t.GetCustomAttribute<ApplicationAttribute>() != null);
                Application = (Application)(type.GetConstructor(new[] { typeof(IntPtr), typeof(Runtime.JniHandleOwnership) }) != null
                    ? Activator.CreateInstance(type, IntPtr.Zero, Runtime.JniHandleOwnership.DoNotTransfer)
                    : Activator.CreateInstance(type));
                Application.OnCreate();
                StartActivity(new Intent(Application, LauncherActivity()), null, -1);
            });
        }

        /// <summary>Ends the app as the system kills a process: no callbacks, the UI thread stops.</summary>
        public static void Kill()
        {
            Running = false;
            _ui?.Stop();
            lock (Lock)
            {
                Stack.Clear();
                Shown.Clear();
            }
        }

        /// <summary>Runs the action on the UI thread and waits for it; its exception is rethrown.</summary>
        public static void Run(Action action)
        {
            if (!Running)
            {
                throw new InvalidOperationException("The app is not running.");
            }

            _ui.Run(action);
        }

        /// <summary>
        /// Waits until nothing is queued on the UI thread, no HTTP call or service intent is in flight
        /// and no thread-pool work waits, for a quiet period; false if that did not come in time.
        /// </summary>
        public static bool WaitIdle(int timeoutMs = 10000, int quietMs = 100)
        {
            var clock = Stopwatch.StartNew();
            var quietSince = 0L;
            while (clock.ElapsedMilliseconds < timeoutMs)
            {
                if (Running && (!_ui.Idle || _http > 0 || _serviceCount > 0 || ThreadPool.PendingWorkItemCount > 0 || LongRunning.Count > 0))
                {
                    quietSince = clock.ElapsedMilliseconds;
                }
                else if (clock.ElapsedMilliseconds - quietSince >= quietMs)
                {
                    return true;
                }

                Thread.Sleep(5);
            }

            return false;
        }

        /// <summary>The Back key: closes the open request or dialog, else goes to the top activity.</summary>
        public static void Back() => Run(() =>
        {
            if (Requests.Count > 0)
            {
                Answer(Requests.Last(), null);
            }
            else if (Dialogs.Count > 0)
            {
                Dismiss(Dialogs.Last());
            }
            else
            {
                Top?.OnBackPressed();
            }
        });

        /// <summary>
        /// Answers a request to another app with a file (null: the user backed out). A picker
        /// returns the file, the camera writes it where the app asked; the result reaches the asker.
        /// </summary>
        public static void Answer(ExternalRequest request, string path) => Run(() =>
        {
            lock (Lock)
            {
                RequestList.Remove(request);
            }

            var result = Result.Canceled;
            Intent data = null;
            if (path != null)
            {
                result = Result.Ok;
                if (request.Intent.Action == Provider.MediaStore.ActionImageCapture)
                {
                    File.Copy(path, ((Net.Uri)request.Intent.GetExtra(Provider.MediaStore.ExtraOutput)).Path, true);
                }
                else
                {
                    data = new Intent().SetData(Net.Uri.FromFile(new Java.IO.File(path)));
                }
            }

            if (request.RequestCode >= 0)
            {
                DeliverResult(request.Requester, request.RequestCode, result, data);
            }

            Top?.Resume();
        });

        internal static void Post(Action action) => _ui?.Enqueue(action);

        internal static void Fault(Exception e)
        {
            lock (Lock)
            {
                FaultList.Add(e);
            }

            Console.Error.WriteLine("E/AndroidRuntime: " + e);
        }

        internal static void StartActivity(Intent intent, object requester, int requestCode) => Post(() =>
        {
            if (intent.Component == null)
            {
                OpenExternal(intent, requester, requestCode);
            }
            else
            {
                Launch(intent, requester, requestCode);
            }
        });

        internal static void Finish(Activity activity) => Post(() =>
        {
            if (!Activities.Contains(activity))
            {
                return;
            }

            var wasTop = activity == Top;
            activity.Pause();
            Remove(activity);
            if (activity.RequestCode >= 0)
            {
                DeliverResult(activity.Requester, activity.RequestCode, activity.ResultCode, activity.ResultData);
            }

            if (wasTop)
            {
                Top?.Resume();
            }

            activity.Destroy();
        });

        internal static void FinishAll() => Post(() =>
        {
            foreach (var activity in Activities.Reverse())
            {
                Remove(activity);
                activity.Destroy();
            }
        });

        internal static void StartService(Intent intent)
        {
            if (intent.Action == GcmRegister)
            {
                // The push service stand-in answers a registration with a new registration id.
                RegistrationId = "APA91" + Guid.NewGuid().ToString("N");
                SendBroadcast(new Intent(GcmRegistration).PutExtra("registration_id", RegistrationId));
                return;
            }

            var type = intent.Component;
            if (type == null || !typeof(IntentService).IsAssignableFrom(type))
            {
                return;
            }

            Interlocked.Increment(ref _serviceCount);
            lock (Lock)
            {
                _serviceWork = _serviceWork.ContinueWith(_ =>
                {
                    try
                    {
                        ((IntentService)Activator.CreateInstance(type)).HandleIntent(intent);
                    }
                    catch (Exception e)
                    {
                        Fault(e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _serviceCount);
                    }
                }, TaskScheduler.Default);
            }
        }

        /// <summary>Delivers the intent to each receiver whose [IntentFilter] names its action.</summary>
        internal static void SendBroadcast(Intent intent) => Post(() =>
        {
            foreach (var type in App.GetTypes().Where(t => typeof(BroadcastReceiver).IsAssignableFrom(t) && !t.IsAbstract))
            {
                if (type == intent.Component || type.GetCustomAttributes<IntentFilterAttribute>().Any(f => f.Actions.Contains(intent.Action)))
                {
                    ((BroadcastReceiver)Activator.CreateInstance(type)).OnReceive(Application, intent);
                }
            }
        });

        internal static Java.Lang.Object GetSystemService(string name)
        {
            lock (Lock)
            {
                if (!Services.TryGetValue(name, out var service))
                {
                    service = name == Context.NotificationService ? new NotificationManager()
                        : name == Context.WindowService ? new WindowManager()
                        : name == Context.InputMethodService ? new InputMethodManager()
                        : (Java.Lang.Object)null;
                    Services[name] = service;
                }

                return service;
            }
        }

        internal static void ShowToast(string text) => Add(ToastList, text);

        internal static void Notify(Notification notification) => Add(NotificationList, notification);

        internal static void CancelNotification(string key)
        {
            lock (Lock)
            {
                NotificationList.RemoveAll(n => n.Key == key);
            }
        }

        internal static void Show(Java.Lang.Object dialog)
        {
            lock (Lock)
            {
                if (!Shown.Contains(dialog))
                {
                    Shown.Add(dialog);
                }
            }
        }

        internal static void Dismiss(Java.Lang.Object dialog)
        {
            lock (Lock)
            {
                Shown.Remove(dialog);
            }
        }

        internal static bool IsShown(Java.Lang.Object dialog) => Copy(Shown).Contains(dialog);

        /// <summary>The layout XML for a layout id: the app's embedded layout/NAME.xml.</summary>
        internal static XElement Layout(int id)
        {
            if (id == Resource.Layout.SimpleSpinnerDropDownItem)
            {
                return new XElement("TextView");
            }

            using (var stream = App.GetManifestResourceStream("layout/" + _layouts[id] + ".xml"))
            {
                return XElement.Load(stream ?? throw new InvalidOperationException("Layout " + _layouts[id] + " is not in the app."));
            }
        }

        /// <summary>The value of an android:id attribute: @+id/x is Resource.Id.x.</summary>
        internal static int Id(string reference) =>
            reference == "@android:id/content" ? Resource.Id.Content : _ids[reference.Substring(reference.IndexOf('/') + 1)];

        private static void Launch(Intent intent, object requester, int requestCode)
        {
            var type = intent.Component;
            var singleTop = type.GetCustomAttribute<ActivityAttribute>()?.LaunchMode == LaunchMode.SingleTop;
            var existing = Activities.LastOrDefault(a => a.GetType() == type);
            if (existing != null && (intent.Flags.HasFlag(ActivityFlags.ClearTop) || (singleTop && existing == Top)))
            {
                foreach (var above in Activities.SkipWhile(a => a != existing).Skip(1).Reverse())
                {
                    Remove(above);
                    above.Destroy();
                }

                if (singleTop)
                {
                    existing.NewIntent(intent);
                    existing.Resume();
                    return;
                }

                Remove(existing);
                existing.Destroy();
            }

            var below = Top;
            below?.Pause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            activity.Requester = requester;
            activity.RequestCode = requestCode;
            Add(Stack, activity);
            activity.Create();
            if (!activity.IsFinishing)
            {
                activity.Resume();
            }

            if (below != null && below.GetType().GetCustomAttribute<ActivityAttribute>()?.NoHistory == true)
            {
                below.Finish();
            }
            else
            {
                below?.Stop();
            }
        }

        private static void OpenExternal(Intent intent, object requester, int requestCode)
        {
            var target = intent.Action == Intent.ActionChooser ? (Intent)intent.GetExtra(Intent.ExtraIntent) : intent;
            Add(RequestList, new ExternalRequest(target, requester, requestCode));
            Top?.Stop();
        }

        private static void DeliverResult(object requester, int requestCode, Result resultCode, Intent data)
        {
            if (requester is Activity activity)
            {
                activity.ActivityResult(requestCode, resultCode, data);
            }
            else if (requester is Support.V4.App.Fragment fragment)
            {
                fragment.OnActivityResult(requestCode, resultCode, data);
            }
        }

        /// <summary>Takes the activity off the stack with the dialogs and popups it showed.</summary>
        private static void Remove(Activity activity)
        {
            lock (Lock)
            {
                Stack.Remove(activity);
                Shown.RemoveAll(d => (d as Dialog)?.Context == activity || (d as PopupWindow)?.ContentView.Context == activity);
            }
        }

        private static Type LauncherActivity() =>
            App.GetTypes().FirstOrDefault(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);

        private static IEnumerable<FieldInfo> Fields(Type type) => type.GetFields(BindingFlags.Public | BindingFlags.Static);

        /// <summary>
        /// A process start: static fields of the app's own assemblies (those it references that are
        /// not signed packages) get their initial values again, their type initializers run anew.
        /// </summary>
        private static unsafe void ResetStatics(Assembly assembly, HashSet<Assembly> done)
        {
            if (assembly == typeof(AndroidHost).Assembly || assembly.GetName().GetPublicKeyToken()?.Length > 0 || !done.Add(assembly))
            {
                return;
            }

            foreach (var type in assembly.GetTypes().Where(t => !t.IsGenericTypeDefinition && !t.Name.Contains('<')))
            {
                foreach (var field in type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly)
                             .Where(f => !f.IsLiteral && !f.IsInitOnly))
                {
                    field.SetValue(null, field.FieldType.IsValueType ? Activator.CreateInstance(field.FieldType) : null);
                }

                // Invoke runs a type initializer only once in a process; its code is called directly.
                if (type.TypeInitializer != null)
                {
                    ((delegate*<void>)type.TypeInitializer.MethodHandle.GetFunctionPointer())();
                }
            }

            foreach (var reference in assembly.GetReferencedAssemblies())
            {
                ResetStatics(Assembly.Load(reference), done);
            }
        }

        private static void Add<T>(List<T> list, T item)
        {
            lock (Lock)
            {
                list.Add(item);
            }
        }

        private static IReadOnlyList<T> Copy<T>(List<T> list)
        {
            lock (Lock)
            {
                return list.ToList();
            }
        }

        /// <summary>The UI thread: one thread that runs, in order, everything posted to it.</summary>
        private sealed class UiLoop : SynchronizationContext
        {
            private readonly BlockingCollection<Action> _queue = new BlockingCollection<Action>();
            private readonly Thread _thread;
            private int _pending;
            private volatile bool _stopped;

            public UiLoop()
            {
                _thread = new Thread(Loop) { IsBackground = true, Name = "main" };
                _thread.Start();
            }

            public bool IsCurrent => Thread.CurrentThread == _thread;

            public bool Idle => _pending == 0;

            public override void Post(SendOrPostCallback d, object state) => Enqueue(() => d(state));

            public override void Send(SendOrPostCallback d, object state) => Run(() => d(state));

            public override SynchronizationContext CreateCopy() => this;

            public void Enqueue(Action action)
            {
                if (_stopped)
                {
                    return;
                }

                Interlocked.Increment(ref _pending);
                _queue.Add(action);
            }

            public void Run(Action action)
            {
                if (IsCurrent)
                {
                    action();
                    return;
                }

                ExceptionDispatchInfo error = null;
                using (var done = new ManualResetEventSlim())
                {
                    Enqueue(() =>
                    {
                        try
                        {
                            action();
                        }
                        catch (Exception e)
                        {
                            error = ExceptionDispatchInfo.Capture(e);
                        }
                        finally
                        {
                            done.Set();
                        }
                    });
                    while (!done.Wait(100))
                    {
                        if (_stopped)
                        {
                            throw new InvalidOperationException("The app has ended.");
                        }
                    }
                }

                error?.Throw();
            }

            public void Stop() => _stopped = true;

            private void Loop()
            {
                SetSynchronizationContext(this);
                while (!_stopped)
                {
                    if (!_queue.TryTake(out var action, 100))
                    {
                        continue;
                    }

                    try
                    {
                        if (!_stopped)
                        {
                            action();
                        }
                    }
                    catch (Exception e)
                    {
                        Fault(e);
                    }
                    finally
                    {
                        Interlocked.Decrement(ref _pending);
                    }
                }
            }
        }

        /// <summary>
        /// Counts the tasks started with TaskCreationOptions.LongRunning that still run (the core
        /// makes its backend calls in them, on threads of their own), from the runtime's task events;
        /// those started while no app runs (such as the test runner's own) are not the app's.
        /// </summary>
        private sealed class LongTasks : System.Diagnostics.Tracing.EventListener
        {
            private readonly ConcurrentDictionary<int, bool> _running = new ConcurrentDictionary<int, bool>();

            public int Count => _running.Count;

            protected override void OnEventSourceCreated(System.Diagnostics.Tracing.EventSource source)
            {
                if (source.Name == "System.Threading.Tasks.TplEventSource")
                {
                    // TaskTransfer | Tasks (TaskScheduled) and TaskStops (TaskCompleted).
                    EnableEvents(source, System.Diagnostics.Tracing.EventLevel.Informational, (System.Diagnostics.Tracing.EventKeywords)0x43);
                }
            }

            protected override void OnEventWritten(System.Diagnostics.Tracing.EventWrittenEventArgs e)
            {
                if (e.EventName == "TaskScheduled" && Running && ((int)e.Payload[4] & (int)TaskCreationOptions.LongRunning) != 0)
                {
                    _running[(int)e.Payload[2]] = true;
                }
                else if (e.EventName == "TaskCompleted")
                {
                    _running.TryRemove((int)e.Payload[2], out _);
                }
            }
        }
    }
}
