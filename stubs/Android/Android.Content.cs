// Plain stand-in for the Android device's content layer (Android.Content and .PM/.Res,
// Android.Preferences, Android.Net, Android.Provider, Android.Database, Android.Webkit): contexts,
// intents, receivers, shared preferences kept in a file, and the content resolver over local files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content.PM;
using Android.Content.Res;
using Android.Database;
using Android.OS;

namespace Android.Content
{
    public abstract class Context : Java.Lang.Object
    {
        public const string NotificationService = "notification";
        public const string WindowService = "window";
        public const string InputMethodService = "input_method";

        public Context ApplicationContext => AndroidHost.Application;

        public ApplicationInfo ApplicationInfo => new ApplicationInfo();

        public PackageManager PackageManager => new PackageManager();

        public ContentResolver ContentResolver => new ContentResolver();

        public Resources Resources => AndroidHost.Resources;

        public virtual void StartActivity(Intent intent) => AndroidHost.StartActivity(intent, null, -1);

        public void StartService(Intent intent) => AndroidHost.StartService(intent);

        public void SendBroadcast(Intent intent) => AndroidHost.SendBroadcast(intent);

        public Java.Lang.Object GetSystemService(string name) => AndroidHost.GetSystemService(name);
    }

    [Flags]
    public enum ActivityFlags
    {
        ClearTop = 0x04000000,
        NewTask = 0x10000000,
    }

    public class Intent : Java.Lang.Object
    {
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionPick = "android.intent.action.PICK";
        public const string ActionGetContent = "android.intent.action.GET_CONTENT";
        public const string ActionMediaScannerScanFile = "android.intent.action.MEDIA_SCANNER_SCAN_FILE";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";

        private readonly Bundle _extras = new Bundle();

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        public Intent(string action, Net.Uri uri) : this(action)
        {
            Data = uri;
        }

        public Intent(Context context, Type type)
        {
            Component = type;
        }

        public string Action { get; private set; }

        public Net.Uri Data { get; private set; }

        public string Type { get; private set; }

        public ActivityFlags Flags { get; private set; }

        /// <summary>Null while no extra is set, as on Android.</summary>
        public Bundle Extras => _extras.Values.Count == 0 ? null : _extras;

        /// <summary>The class an explicit intent names.</summary>
        internal Type Component { get; private set; }

        /// <summary>
        /// The chooser title is ignored in this stub; Android shows it as the chooser's heading.
        /// </summary>
        public static Intent CreateChooser(Intent target, string title) =>
            new Intent(ActionChooser).PutExtra(ExtraIntent, target);

        public Intent PutExtra(string name, string value) => Put(name, value);

        public Intent PutExtra(string name, bool value) => Put(name, value);

        public Intent PutExtra(string name, int value) => Put(name, value);

        public Intent PutExtra(string name, Java.Lang.Object value) => Put(name, value);

        public Intent PutExtras(Bundle extras)
        {
            foreach (var pair in extras.Values)
            {
                _extras.Values[pair.Key] = pair.Value;
            }

            return this;
        }

        public string GetStringExtra(string name) => _extras.GetString(name);

        public int GetIntExtra(string name, int defaultValue) =>
            _extras.Values.TryGetValue(name, out var value) && value is int i ? i : defaultValue;

        public bool GetBooleanExtra(string name, bool defaultValue) =>
            _extras.Values.TryGetValue(name, out var value) && value is bool b ? b : defaultValue;

        public Intent SetClass(Context context, Type type)
        {
            Component = type;
            return this;
        }

        /// <summary>
        /// SetPackage ignores the package name in this stub; on Android it limits the intent to
        /// that app's components.
        /// </summary>
        public Intent SetPackage(string packageName) => this;

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        public Intent SetData(Net.Uri data)
        {
            Data = data;
            return this;
        }

        public Intent SetType(string type)
        {
            Type = type;
            return this;
        }

        public Intent SetDataAndType(Net.Uri data, string type)
        {
            Data = data;
            Type = type;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        internal object GetExtra(string name) => _extras.Values.TryGetValue(name, out var value) ? value : null;

        private Intent Put(string name, object value)
        {
            _extras.Values[name] = value;
            return this;
        }
    }

    public abstract class BroadcastReceiver : Java.Lang.Object
    {
        public abstract void OnReceive(Context context, Intent intent);

        /// <summary>
        /// SetResult does nothing in this stub; on Android it sets the result code, data and extras
        /// of an ordered broadcast.
        /// </summary>
        public void SetResult(Result code, string data, Bundle extras)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    /// <summary>The actions a receiver takes; the stand-in delivers each broadcast by them.</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
    }

    public interface ISharedPreferences
    {
        bool Contains(string key);

        string GetString(string key, string defValue);

        ISharedPreferencesEditor Edit();
    }

    public interface ISharedPreferencesEditor
    {
        ISharedPreferencesEditor PutString(string key, string value);

        ISharedPreferencesEditor Remove(string key);

        void Apply();
    }

    /// <summary>Preferences kept in an XML file in the device's data folder, as Android keeps them.</summary>
    internal sealed class SharedPreferences : Java.Lang.Object, ISharedPreferences
    {
        private readonly string _file;
        private readonly Dictionary<string, string> _values;

        public SharedPreferences(string file)
        {
            _file = file;
            _values = File.Exists(file)
                ? XElement.Load(file).Elements("string").ToDictionary(e => (string)e.Attribute("name"), e => e.Value)
                : new Dictionary<string, string>();
        }

        public bool Contains(string key)
        {
            lock (_values)
            {
                return _values.ContainsKey(key);
            }
        }

        public string GetString(string key, string defValue)
        {
            lock (_values)
            {
                return _values.TryGetValue(key, out var value) ? value : defValue;
            }
        }

        public ISharedPreferencesEditor Edit() => new Editor(this);

        private sealed class Editor : ISharedPreferencesEditor
        {
            private readonly SharedPreferences _owner;
            private readonly List<Action<Dictionary<string, string>>> _changes = new List<Action<Dictionary<string, string>>>();

            public Editor(SharedPreferences owner)
            {
                _owner = owner;
            }

            public ISharedPreferencesEditor PutString(string key, string value)
            {
                // A null value is stored as the key's value in this stub, and the saved file reads
                // it back as an empty string. On Android, PutString with null removes the key
                // instead.
                _changes.Add(values => values[key] = value);
                return this;
            }

            public ISharedPreferencesEditor Remove(string key)
            {
                _changes.Add(values => values.Remove(key));
                return this;
            }

            /// <summary>
            /// Apply writes the file before it returns in this stub. Android's Apply updates memory
            /// at once and writes to disk in the background.
            /// </summary>
            public void Apply()
            {
                lock (_owner._values)
                {
                    _changes.ForEach(change => change(_owner._values));
                    Directory.CreateDirectory(Path.GetDirectoryName(_owner._file));
                    new XElement("map", _owner._values.Select(p => new XElement("string", new XAttribute("name", p.Key), p.Value)))
                        .Save(_owner._file);
                }
            }
        }
    }

    /// <summary>Resolves the file URIs that the stand-in's pickers hand back.</summary>
    public class ContentResolver : Java.Lang.Object
    {
        /// <summary>
        /// Query ignores everything but the URI here and always returns a one-row cursor built from
        /// the URI's path. Android asks the URI's content provider, which may return null.
        /// </summary>
        public ICursor Query(Net.Uri uri, string[] projection, string selection, string[] selectionArgs, string sortOrder) =>
            new FileCursor(uri.Path);

        public string GetType(Net.Uri uri) =>
            Webkit.MimeTypeMap.Singleton.GetMimeTypeFromExtension(Path.GetExtension(uri.Path).TrimStart('.'));

        /// <summary>
        /// OpenInputStream opens the URI's path as a local file whatever its scheme. Android
        /// resolves content URIs through their provider.
        /// </summary>
        public Stream OpenInputStream(Net.Uri uri) => File.OpenRead(uri.Path);

        /// <summary>One row: the file's path (_data) and its name (_display_name).</summary>
        private sealed class FileCursor : Java.Lang.Object, ICursor
        {
            private readonly string[] _row;

            public FileCursor(string path)
            {
                _row = new[] { path, Path.GetFileName(path) };
            }

            public bool MoveToFirst() => true;

            public int GetColumnIndex(string columnName) =>
                Array.IndexOf(new[] { Provider.MediaStore.MediaColumns.Data, Provider.MediaStore.MediaColumns.DisplayName }, columnName);

            public string GetString(int columnIndex) => _row[columnIndex];

            public void Close()
            {
            }
        }
    }
}

namespace Android.Content.PM
{
    public enum ScreenOrientation
    {
        Portrait = 1,
    }

    public enum LaunchMode
    {
        Multiple = 0,
        SingleTop = 1,
    }

    public enum PackageInfoFlags
    {
        MatchDefaultOnly = 0x00010000,
    }

    public class ResolveInfo : Java.Lang.Object
    {
    }

    public class PackageManager : Java.Lang.Object
    {
        /// <summary>The stand-in device has one viewer, for any file of a known type.</summary>
        public IList<ResolveInfo> QueryIntentActivities(Intent intent, PackageInfoFlags flags) =>
            intent.Type != null ? new List<ResolveInfo> { new ResolveInfo() } : new List<ResolveInfo>();
    }

    public class ApplicationInfo : Java.Lang.Object
    {
        public string LoadLabel(PackageManager pm) => AndroidHost.Label;
    }
}

namespace Android.Content.Res
{
    public class Configuration : Java.Lang.Object
    {
        public Java.Util.Locale Locale { get; set; }
    }

    public class Resources : Java.Lang.Object
    {
        public Util.DisplayMetrics DisplayMetrics => new Util.DisplayMetrics();

        /// <summary>
        /// GetDrawable returns a new empty drawable for any id in this stub; Android throws
        /// Resources.NotFoundException for an id it does not have.
        /// </summary>
        public Graphics.Drawables.Drawable GetDrawable(int id) => new Graphics.Drawables.Drawable();

        /// <summary>Nothing on the stand-in device follows the configuration's locale.</summary>
        public void UpdateConfiguration(Configuration config, Util.DisplayMetrics metrics)
        {
        }
    }
}

namespace Android.Preferences
{
    using Android.Content;

    public static class PreferenceManager
    {
        public static ISharedPreferences GetDefaultSharedPreferences(Context context) => AndroidHost.Preferences;
    }
}

namespace Android.Net
{
    public class Uri : Java.Lang.Object
    {
        private readonly string _text;

        private Uri(string text)
        {
            _text = text;
        }

        public string LastPathSegment => Path.TrimEnd('/').Split('/').Last();

        public string Path => System.Uri.TryCreate(_text, UriKind.Absolute, out var uri) ? System.Uri.UnescapeDataString(uri.AbsolutePath) : _text;

        public static Uri Parse(string text) => new Uri(text);

        public static Uri FromFile(Java.IO.File file) => new Uri(new System.Uri(file.AbsolutePath).AbsoluteUri);

        public override string ToString() => _text;
    }
}

namespace Android.Provider
{
    public static class MediaStore
    {
        public const string ActionImageCapture = "android.media.action.IMAGE_CAPTURE";
        public const string ExtraOutput = "output";

        public static class MediaColumns
        {
            public const string Data = "_data";
            public const string DisplayName = "_display_name";
        }

        public static class Images
        {
            public static class Media
            {
                public static readonly Net.Uri ExternalContentUri = Net.Uri.Parse("content://media/external/images/media");

                public static class InterfaceConsts
                {
                    public const string Data = MediaColumns.Data;
                }
            }
        }
    }
}

namespace Android.Database
{
    public interface ICursor
    {
        bool MoveToFirst();

        int GetColumnIndex(string columnName);

        string GetString(int columnIndex);

        void Close();
    }
}

namespace Android.Webkit
{
    public class MimeTypeMap : Java.Lang.Object
    {
        /// <summary>
        /// Only these nine extensions are known in this stub. Android's map has many more, and both
        /// return null for an unknown extension.
        /// </summary>
        private static readonly Dictionary<string, string> Types = new Dictionary<string, string>
        {
            ["pdf"] = "application/pdf", ["txt"] = "text/plain", ["jpg"] = "image/jpeg", ["jpeg"] = "image/jpeg",
            ["png"] = "image/png", ["doc"] = "application/msword", ["xls"] = "application/vnd.ms-excel",
            ["docx"] = "application/vnd.openxmlformats-officedocument.wordprocessingml.document",
            ["xlsx"] = "application/vnd.openxmlformats-officedocument.spreadsheetml.sheet",
        };

        public static MimeTypeMap Singleton { get; } = new MimeTypeMap();

        public string GetMimeTypeFromExtension(string extension) =>
            Types.TryGetValue(extension.ToLowerInvariant(), out var type) ? type : null;
    }
}
