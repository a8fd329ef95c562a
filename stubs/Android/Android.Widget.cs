// Plain stand-in for the Android device's widgets (Android.Widget, Android.Text): plain objects
// holding text, hint, checked state, adapter and selection, raising the app's events. Adapter
// views build no rows of their own; whoever reads the screen asks the adapter for them.
using System;
using System.Collections;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Views;

namespace Android.Text
{
    public class TextChangedEventArgs : EventArgs
    {
    }
}

namespace Android.Widget
{
    public class TextView : View
    {
        private string _text = "";

        public TextView(Context context) : base(context)
        {
        }

        /// <summary>Raised on every change, the app's own settings included, as Android does.</summary>
        public event EventHandler<Text.TextChangedEventArgs> TextChanged;

        public string Text
        {
            get => _text;
            set
            {
                _text = value ?? "";
                TextChanged?.Invoke(this, new Text.TextChangedEventArgs());
            }
        }

        public string Hint { get; set; }

        public float TextSize { get; set; }

        public Typeface Typeface { get; set; }

        /// <summary>
        /// Text colour and all-caps are dropped here, where Android applies them to the shown text.
        /// </summary>
        public void SetTextColor(Color color)
        {
        }

        public void SetAllCaps(bool allCaps)
        {
        }
    }

    public class EditText : TextView
    {
        public EditText(Context context) : base(context)
        {
        }
    }

    public class Button : TextView
    {
        public Button(Context context) : base(context)
        {
        }
    }

    public class CheckBox : Button
    {
        private bool _checked;

        public CheckBox(Context context) : base(context)
        {
        }

        public event EventHandler CheckedChange;

        /// <summary>A change raises CheckedChange, as on Android.</summary>
        public bool Checked
        {
            get => _checked;
            set
            {
                if (_checked != value)
                {
                    _checked = value;
                    CheckedChange?.Invoke(this, EventArgs.Empty);
                }
            }
        }
    }

    public class ImageView : View
    {
        public ImageView(Context context) : base(context)
        {
        }

        public enum ScaleType
        {
            CenterCrop,
        }

        /// <summary>The bitmap shown, which the screen reads back as a picture of its size.</summary>
        public Bitmap ImageBitmap { get; private set; }

        public void SetImageBitmap(Bitmap bm)
        {
            ImageBitmap = bm;
        }

        /// <summary>
        /// This and SetImageDrawable leave ImageBitmap unchanged, while on Android each replaces
        /// the image shown.
        /// </summary>
        public void SetImageResource(int resId)
        {
        }

        public void SetImageDrawable(Drawable drawable)
        {
        }

        public void SetScaleType(ScaleType scaleType)
        {
        }
    }

    public class ImageButton : ImageView
    {
        public ImageButton(Context context) : base(context)
        {
        }
    }

    public class ProgressBar : View
    {
        public ProgressBar(Context context) : base(context)
        {
        }
    }

    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1,
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context) : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        public new class LayoutParams : MarginLayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }

            public GravityFlags Gravity { get; set; }
        }
    }

    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context) : base(context)
        {
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context) : base(context)
        {
        }
    }

    public class TableLayout : LinearLayout
    {
        public TableLayout(Context context) : base(context)
        {
        }

        public new class LayoutParams : LinearLayout.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class TableRow : LinearLayout
    {
        public TableRow(Context context) : base(context)
        {
        }
    }

    public class DatePicker : FrameLayout
    {
        private DateTime _dateTime = DateTime.Today;

        public DatePicker(Context context) : base(context)
        {
        }

        /// <summary>Raised when the date changes.</summary>
        public event EventHandler DateChanged;

        public DateTime DateTime
        {
            get => _dateTime;
            set
            {
                _dateTime = value;
                DateChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>Months count from 0, and overflowing values roll on, as on Android.</summary>
        public void UpdateDate(int year, int month, int dayOfMonth) =>
            DateTime = new DateTime(year, 1, 1).AddMonths(month).AddDays(dayOfMonth - 1);
    }

    public class TimePicker : FrameLayout
    {
        // Starts at the current time, as on Android.
        private int _hour = DateTime.Now.Hour;
        private int _minute = DateTime.Now.Minute;

        public TimePicker(Context context) : base(context)
        {
        }

        /// <summary>Raised when the hour or the minute changes.</summary>
        public event EventHandler TimeChanged;

        public int Hour
        {
            get => _hour;
            set
            {
                _hour = value;
                TimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int Minute
        {
            get => _minute;
            set
            {
                _minute = value;
                TimeChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public Java.Lang.Integer CurrentHour
        {
            get => new Java.Lang.Integer(Hour);
            set => Hour = value;
        }

        public Java.Lang.Integer CurrentMinute
        {
            get => new Java.Lang.Integer(Minute);
            set => Minute = value;
        }

        public void SetIs24HourView(Java.Lang.Boolean is24HourView)
        {
        }
    }

    public abstract class BaseAdapter : Java.Lang.Object
    {
        public abstract int Count { get; }

        public virtual Java.Lang.Object GetItem(int position) => null;

        public abstract long GetItemId(int position);

        public abstract View GetView(int position, View convertView, ViewGroup parent);

        /// <summary>Nothing to redraw: rows are built from the adapter whenever the screen is read.</summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public abstract class BaseAdapter<T> : BaseAdapter
    {
        public abstract T this[int position] { get; }
    }

    /// <summary>Shows each item's ToString() in the TextView that the item layout is.</summary>
    public class ArrayAdapter<T> : BaseAdapter<T>
    {
        private readonly Context _context;
        private readonly int _resource;
        private readonly IList _items;

        public ArrayAdapter(Context context, int textViewResourceId, IList<T> objects) : this(context, textViewResourceId, (IList)objects)
        {
        }

        protected ArrayAdapter(Context context, int textViewResourceId, IList objects)
        {
            _context = context;
            _resource = textViewResourceId;
            _items = objects;
        }

        public override int Count => _items.Count;

        /// <summary>
        /// Items come back only through this indexer: GetItem is not overridden and gives null,
        /// while Android's ArrayAdapter returns the item at that position.
        /// </summary>
        public override T this[int position] => (T)_items[position];

        public override long GetItemId(int position) => position;

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            var view = (TextView)(convertView ?? LayoutInflater.From(_context).Inflate(_resource, parent, false));
            view.Text = _items[position]?.ToString();
            return view;
        }
    }

    public class ArrayAdapter : ArrayAdapter<object>
    {
        public ArrayAdapter(Context context, int textViewResourceId, IList objects) : base(context, textViewResourceId, objects)
        {
        }
    }

    public abstract class BaseExpandableListAdapter : Java.Lang.Object
    {
        public abstract int GroupCount { get; }

        public abstract bool HasStableIds { get; }

        public abstract int GetChildrenCount(int groupPosition);

        public abstract Java.Lang.Object GetGroup(int groupPosition);

        public abstract Java.Lang.Object GetChild(int groupPosition, int childPosition);

        public abstract long GetGroupId(int groupPosition);

        public abstract long GetChildId(int groupPosition, int childPosition);

        public abstract View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent);

        public abstract View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent);

        public abstract bool IsChildSelectable(int groupPosition, int childPosition);

        /// <summary>Nothing to redraw: rows are built from the adapter whenever the screen is read.</summary>
        public void NotifyDataSetChanged()
        {
        }
    }

    public abstract class AdapterView : ViewGroup
    {
        private int _selection = -1;

        protected AdapterView(Context context) : base(context)
        {
        }

        public event EventHandler<ItemClickEventArgs> ItemClick;

        public event EventHandler<ItemSelectedEventArgs> ItemSelected;

        public BaseAdapter Adapter { get; set; }

        /// <summary>The first item is selected while no other has been.</summary>
        public int SelectedItemPosition => _selection < 0 && Adapter?.Count > 0 ? 0 : _selection;

        /// <summary>
        /// ItemSelected is raised at once on every call, the same position again included; Android
        /// tells the listener only when the selection differs from the one last reported.
        /// </summary>
        public void SetSelection(int position)
        {
            _selection = position;
            ItemSelected?.Invoke(this, new ItemSelectedEventArgs(position));
        }

        /// <summary>A tap on the row at this position.</summary>
        public bool PerformItemClick(View view, int position, long id)
        {
            if (ItemClick == null)
            {
                return false;
            }

            ItemClick(this, new ItemClickEventArgs(position));
            return true;
        }

        public class ItemClickEventArgs : EventArgs
        {
            public ItemClickEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }

        public class ItemSelectedEventArgs : EventArgs
        {
            public ItemSelectedEventArgs(int position)
            {
                Position = position;
            }

            public int Position { get; }
        }
    }

    public class AbsListView : AdapterView
    {
        public AbsListView(Context context) : base(context)
        {
        }

        public event EventHandler Scroll;

        /// <summary>Every row shows on the stand-in device, so the last one is visible.</summary>
        public int LastVisiblePosition => (Adapter?.Count ?? 0) - 1;

        /// <summary>The user scrolls the list down to its last row.</summary>
        public void PerformScroll() => Scroll?.Invoke(this, EventArgs.Empty);

        public new class LayoutParams : ViewGroup.LayoutParams
        {
            public LayoutParams(int width, int height) : base(width, height)
            {
            }
        }
    }

    public class ListView : AbsListView
    {
        public ListView(Context context) : base(context)
        {
        }
    }

    public class GridView : AbsListView
    {
        public GridView(Context context) : base(context)
        {
        }
    }

    public class Spinner : AdapterView
    {
        public Spinner(Context context) : base(context)
        {
        }
    }

    public class ExpandableListView : ListView
    {
        private readonly HashSet<int> _expanded = new HashSet<int>();

        public ExpandableListView(Context context) : base(context)
        {
        }

        public event EventHandler<GroupClickEventArgs> GroupClick;

        public event EventHandler<ChildClickEventArgs> ChildClick;

        public BaseExpandableListAdapter ExpandableListAdapter { get; private set; }

        public void SetAdapter(BaseExpandableListAdapter adapter) => ExpandableListAdapter = adapter;

        public bool ExpandGroup(int groupPos) => _expanded.Add(groupPos);

        public bool CollapseGroup(int groupPos) => _expanded.Remove(groupPos);

        public bool IsGroupExpanded(int groupPosition) => _expanded.Contains(groupPosition);

        /// <summary>A tap on a group row: the app's handler, else the group opens or closes.</summary>
        public void PerformGroupClick(int groupPosition)
        {
            if (GroupClick != null)
            {
                GroupClick(this, new GroupClickEventArgs(groupPosition));
            }
            else if (!CollapseGroup(groupPosition))
            {
                ExpandGroup(groupPosition);
            }
        }

        /// <summary>A tap on a child row.</summary>
        public void PerformChildClick(int groupPosition, int childPosition) =>
            ChildClick?.Invoke(this, new ChildClickEventArgs(groupPosition, childPosition));

        public class GroupClickEventArgs : EventArgs
        {
            public GroupClickEventArgs(int groupPosition)
            {
                GroupPosition = groupPosition;
            }

            public int GroupPosition { get; }
        }

        public class ChildClickEventArgs : EventArgs
        {
            public ChildClickEventArgs(int groupPosition, int childPosition)
            {
                GroupPosition = groupPosition;
                ChildPosition = childPosition;
            }

            public int GroupPosition { get; }

            public int ChildPosition { get; }
        }
    }

    public enum ToastLength
    {
        Short = 0,
        Long = 1,
    }

    /// <summary>Shown toasts are recorded by the device.</summary>
    public class Toast : Java.Lang.Object
    {
        private readonly string _text;

        private Toast(string text)
        {
            _text = text;
        }

        /// <summary>
        /// The duration is ignored; only the text is kept.
        /// </summary>
        public static Toast MakeText(Context context, string text, ToastLength duration) => new Toast(text);

        public void Show() => AndroidHost.ShowToast(_text);
    }

    /// <summary>Open while shown: the device lists it among the open dialogs.</summary>
    public class PopupWindow : Java.Lang.Object
    {
        public PopupWindow(Context context)
        {
        }

        /// <summary>
        /// Width and height are dropped, so Width and Height stay 0 until set; Android's
        /// constructor sets them from these arguments.
        /// </summary>
        public PopupWindow(View contentView, int width, int height)
        {
            ContentView = contentView;
        }

        public View ContentView { get; set; }

        public int Width { get; set; }

        public int Height { get; set; }

        public bool OutsideTouchable { get; set; }

        public bool Focusable { get; set; }

        public int AnimationStyle { get; set; }

        public void ShowAtLocation(View parent, GravityFlags gravity, int x, int y) => AndroidHost.Show(this);

        public void ShowAsDropDown(View anchor) => AndroidHost.Show(this);

        public void Dismiss() => AndroidHost.Dismiss(this);
    }

    /// <summary>A drop-down list; open while shown, answered by a tap on one of its items.</summary>
    public class ListPopupWindow : Java.Lang.Object
    {
        public ListPopupWindow(Context context)
        {
        }

        public event EventHandler<AdapterView.ItemClickEventArgs> ItemClick;

        public View AnchorView { get; set; }

        public int Width { get; set; }

        public bool Modal { get; set; }

        public BaseAdapter Adapter { get; private set; }

        public bool IsShowing => AndroidHost.IsShown(this);

        public void SetAdapter(BaseAdapter adapter) => Adapter = adapter;

        public void Show() => AndroidHost.Show(this);

        public void Dismiss() => AndroidHost.Dismiss(this);

        /// <summary>
        /// Raises ItemClick whether or not the list is showing and without closing it; Android's
        /// PerformItemClick does nothing and returns false while the popup is not shown.
        /// </summary>
        public bool PerformItemClick(int position)
        {
            ItemClick?.Invoke(this, new AdapterView.ItemClickEventArgs(position));
            return ItemClick != null;
        }
    }
}
