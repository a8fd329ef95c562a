// Plain stand-in for the Android device's OS layer (Android.OS, Android.Runtime, Android.Util):
// bundles, build version, storage folders, process, wake locks, the looper, display metrics and log.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;

namespace Android.Runtime
{
    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
    }

    [AttributeUsage(AttributeTargets.Parameter | AttributeTargets.ReturnValue)]
    public sealed class GeneratedEnumAttribute : Attribute
    {
    }

    public static class Extensions
    {
        public static T JavaCast<T>(this Java.Lang.Object instance) where T : class => (T)(object)instance;
    }
}

namespace Android.OS
{
    public interface IBinder
    {
    }

    public enum BuildVersionCodes
    {
        JellyBean = 16,
        M = 23,
    }

    public static class Build
    {
        public static class VERSION
        {
            /// <summary>The stand-in device runs Android 6.0 (API 23).</summary>
            public static BuildVersionCodes SdkInt => BuildVersionCodes.M;
        }
    }

    /// <summary>Extras: keys and values as the app put them.</summary>
    public class Bundle : Java.Lang.Object
    {
        internal readonly Dictionary<string, object> Values = new Dictionary<string, object>();

        public void PutString(string key, string value) => Values[key] = value;

        public string GetString(string key) => Values.TryGetValue(key, out var value) ? value as string : null;

        public bool ContainsKey(string key) => Values.ContainsKey(key);

        public ICollection<string> KeySet() => Values.Keys;

        public Java.Lang.Object Get(string key) =>
            Values.TryGetValue(key, out var value) && value != null
                ? value as Java.Lang.Object ?? new Java.Lang.Boxed(value)
                : null;
    }

    /// <summary>Storage folders of the device, under its data folder.</summary>
    public static class Environment
    {
        public const string DirectoryPictures = "Pictures";

        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidHost.ExternalStorage);

        public static Java.IO.File GetExternalStoragePublicDirectory(string type) =>
            new Java.IO.File(ExternalStorageDirectory, type);
    }

    public static class Process
    {
        public static int MyPid() => System.Environment.ProcessId;

        /// <summary>Ends the app, not the process that hosts the device.</summary>
        public static void KillProcess(int pid) => AndroidHost.Kill();
    }

    public enum WakeLockFlags
    {
        Partial = 1,
    }

    public class PowerManager : Java.Lang.Object
    {
        public static PowerManager FromContext(Context context) => new PowerManager();

        public WakeLock NewWakeLock(WakeLockFlags flags, string tag) => new WakeLock();

        /// <summary>The stand-in device never sleeps, so the lock only has to be there.</summary>
        public class WakeLock : Java.Lang.Object
        {
            public void Acquire()
            {
            }

            public void Release()
            {
            }
        }
    }

    /// <summary>Only the UI thread has a looper until a thread prepares its own.</summary>
    public sealed class Looper : Java.Lang.Object
    {
        [ThreadStatic]
        private static Looper _mine;

        public static Looper MyLooper() => AndroidHost.IsUiThread ? AndroidHost.MainLooper : _mine;

        public static void Prepare() => _mine = new Looper();
    }
}

namespace Android.Util
{
    public class DisplayMetrics : Java.Lang.Object
    {
        public int WidthPixels { get; set; }
    }

    /// <summary>The app's log goes to standard error.</summary>
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            System.Console.Error.WriteLine("D/" + tag + ": " + msg);
            return 0;
        }
    }
}
