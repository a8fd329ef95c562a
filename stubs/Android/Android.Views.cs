// Plain stand-in for the Android device's view layer (Android.Views, Android.Views.InputMethods):
// views are plain objects that hold what the app sets and raise the events it subscribes to, and
// LayoutInflater builds them from the app's own layout XML. Nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;

namespace Android.Views
{
    public enum ViewStates
    {
        Visible = 0,
        Invisible = 4,
        Gone = 8,
    }

    public class View : Java.Lang.Object
    {
        public View(Context context)
        {
            Context = context;
        }

        public event EventHandler Click;

        /// <summary>Never raised: the stand-in device has no focus moves and no keys.</summary>
        public event EventHandler FocusChange
        {
            add { }
            remove { }
        }

        public event EventHandler KeyPress
        {
            add { }
            remove { }
        }

        public interface IOnTouchListener
        {
            bool OnTouch(View v, MotionEvent e);
        }

        public Context Context { get; }

        public int Id { get; set; }

        public ViewStates Visibility { get; set; }

        public virtual bool Enabled { get; set; } = true;

        public bool Selected { get; set; }

        public bool Activated { get; set; }

        public float Alpha { get; set; } = 1;

        public ViewGroup.LayoutParams LayoutParameters { get; set; }

        public Drawable Background { get; set; }

        public ViewGroup Parent { get; internal set; }

        public bool IsFocused { get; private set; }

        /// <summary>
        /// Always null here, attached or not; on Android a view in a shown window gives that
        /// window's token.
        /// </summary>
        public IBinder WindowToken => null;

        /// <summary>A tap: the click listeners run when the view is enabled.</summary>
        public bool PerformClick()
        {
            if (!Enabled || Click == null)
            {
                return false;
            }

            Click(this, EventArgs.Empty);
            return true;
        }

        public View FindViewById(int id) => Find(id);

        public T FindViewById<T>(int id) where T : View => (T)Find(id);

        /// <summary>
        /// Sets the flag and returns true, but no other view loses its IsFocused; on Android,
        /// focusing one view takes focus from the one that had it.
        /// </summary>
        public bool RequestFocus() => IsFocused = true;

        /// <summary>
        /// This and the other background setters below change nothing, so Background keeps its last
        /// value; on Android they replace the background.
        /// </summary>
        public void SetBackgroundColor(Color color)
        {
        }

        public void SetBackgroundResource(int resid)
        {
        }

        public void SetBackgroundDrawable(Drawable background)
        {
        }

        public void SetPadding(int left, int top, int right, int bottom)
        {
        }

        /// <summary>
        /// The listener is dropped and never called, whereas Android hands it each touch on the
        /// view.
        /// </summary>
        public void SetOnTouchListener(IOnTouchListener listener)
        {
        }

        /// <summary>
        /// Always false, with the rectangle untouched; Android fills it and returns true when some
        /// of the view is on screen.
        /// </summary>
        public bool GetGlobalVisibleRect(Rect r) => false;

        internal virtual View Find(int id) => Id == id ? this : null;
    }

    public class ViewGroup : View
    {
        private readonly List<View> _children = new List<View>();

        public ViewGroup(Context context) : base(context)
        {
        }

        public int ChildCount => _children.Count;

        public View GetChildAt(int index) => _children[index];

        public void AddView(View child)
        {
            child.Parent?._children.Remove(child);
            _children.Add(child);
            child.Parent = this;
        }

        public void RemoveAllViews()
        {
            _children.ForEach(child => child.Parent = null);
            _children.Clear();
        }

        internal override View Find(int id) =>
            Id == id ? this : _children.Select(child => child.Find(id)).FirstOrDefault(found => found != null);

        public class LayoutParams : Java.Lang.Object
        {
            public const int MatchParent = -1;
            public const int WrapContent = -2;

            public LayoutParams(int width, int height)
            {
                Width = width;
                Height = height;
            }

            public int Width { get; set; }

            public int Height { get; set; }
        }

        public class MarginLayoutParams : LayoutParams
        {
            public MarginLayoutParams(int width, int height) : base(width, height)
            {
            }

            public int LeftMargin { get; set; }

            public int RightMargin { get; set; }

            public int TopMargin { get; set; }
        }
    }

    /// <summary>
    /// Builds views from the app's layout XML: the element name gives the type (unqualified names
    /// are Android.Widget or Android.Views types, qualified ones the lower-cased namespace and class
    /// name), android:id="@+id/x" gives Resource.Id.x, and android:text, android:hint and
    /// android:visibility are applied.
    /// </summary>
    public class LayoutInflater : Java.Lang.Object
    {
        private const string AndroidNs = "http://schemas.android.com/apk/res/android";
        private readonly Context _context;

        private LayoutInflater(Context context)
        {
            _context = context;
        }

        public static LayoutInflater From(Context context) => new LayoutInflater(context);

        public static LayoutInflater FromContext(Context context) => new LayoutInflater(context);

        public View Inflate(int resource, ViewGroup root) => Inflate(resource, root, root != null);

        public View Inflate(int resource, ViewGroup root, bool attachToRoot)
        {
            var view = Build(AndroidHost.Layout(resource));
            // A view built with a root but not attached keeps null LayoutParameters here; Android
            // takes its layout params from the root.
            if (root == null || !attachToRoot)
            {
                return view;
            }

            root.AddView(view);
            return root;
        }

        private View Build(XElement element)
        {
            var type = ViewType(element.Name.LocalName);
            var view = (View)Activator.CreateInstance(type, _context);
            var id = (string)element.Attribute(XName.Get("id", AndroidNs));
            if (id != null)
            {
                view.Id = AndroidHost.Id(id);
            }

            var text = (string)element.Attribute(XName.Get("text", AndroidNs));
            var hint = (string)element.Attribute(XName.Get("hint", AndroidNs));
            if (view is TextView textView)
            {
                textView.Text = text ?? "";
                textView.Hint = hint;
            }
            else if (view is Support.Design.Widget.TextInputLayout inputLayout)
            {
                inputLayout.Hint = hint;
            }

            var visibility = (string)element.Attribute(XName.Get("visibility", AndroidNs));
            if (visibility != null)
            {
                view.Visibility = (ViewStates)Enum.Parse(typeof(ViewStates), visibility, true);
            }

            // requestFocus elements are skipped and focus nothing; Android has their parent view
            // request focus.
            foreach (var child in element.Elements().Where(e => e.Name.LocalName != "requestFocus"))
            {
                ((ViewGroup)view).AddView(Build(child));
            }

            return view;
        }

        private static Type ViewType(string name)
        {
            var types = typeof(View).Assembly.GetTypes().Concat(AndroidHost.App.GetTypes());
            var type = name.Contains('.')
                ? types.FirstOrDefault(t => t.Namespace?.ToLowerInvariant() + "." + t.Name == name)
                : typeof(View).Assembly.GetType("Android.Widget." + name) ?? typeof(View).Assembly.GetType("Android.Views." + name);
            return type ?? throw new InvalidOperationException("No view type for layout element <" + name + ">");
        }
    }

    public class Window : Java.Lang.Object
    {
        internal Window(Context context)
        {
            DecorView = new FrameLayout(context);
        }

        /// <summary>The root of everything the window shows.</summary>
        public ViewGroup DecorView { get; }

        public void SetFlags(WindowManagerFlags flags, WindowManagerFlags mask)
        {
        }

        public bool RequestFeature(WindowFeatures featureId) => true;

        public void SetBackgroundDrawable(Drawable drawable)
        {
        }

        public void SetLayout(int width, int height)
        {
        }

        public void SetSoftInputMode(SoftInput mode)
        {
        }
    }

    [Flags]
    public enum WindowManagerFlags
    {
        Fullscreen = 0x00000400,
    }

    public enum WindowFeatures
    {
        NoTitle = 1,
    }

    [Flags]
    public enum SoftInput
    {
        AdjustResize = 0x10,
        AdjustPan = 0x20,
    }

    [Flags]
    public enum GravityFlags
    {
        Center = 0x11,
        CenterVertical = 0x10,
    }

    public class WindowManagerLayoutParams : ViewGroup.LayoutParams
    {
        public WindowManagerLayoutParams() : base(MatchParent, MatchParent)
        {
        }
    }

    public interface IWindowManager
    {
        Display DefaultDisplay { get; }
    }

    /// <summary>The stand-in device's screen, 1080 pixels wide.</summary>
    public class Display : Java.Lang.Object
    {
        public void GetMetrics(Util.DisplayMetrics outMetrics)
        {
            outMetrics.WidthPixels = 1080;
        }
    }

    internal sealed class WindowManager : Java.Lang.Object, IWindowManager
    {
        public Display DefaultDisplay { get; } = new Display();
    }

    public enum MotionEventActions
    {
        Down = 0,
    }

    public enum Axis
    {
        X = 0,
        Y = 1,
    }

    public class MotionEvent : Java.Lang.Object
    {
        public MotionEventActions Action { get; }

        /// <summary>
        /// Every axis reads 0 here; Android gives the event's coordinate on that axis.
        /// </summary>
        public float GetAxisValue(Axis axis) => 0;
    }
}

namespace Android.Views.InputMethods
{
    public enum ShowFlags
    {
        Implicit = 1,
    }

    public enum HideSoftInputFlags
    {
        ImplicitOnly = 1,
    }

    /// <summary>The stand-in device has no soft keyboard to show or hide.</summary>
    public class InputMethodManager : Java.Lang.Object
    {
        public bool ShowSoftInput(View view, ShowFlags flags) => false;

        public bool HideSoftInputFromWindow(IBinder windowToken, HideSoftInputFlags flags) => false;
    }
}
