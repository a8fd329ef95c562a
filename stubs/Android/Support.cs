// Plain stand-in for the Android Support libraries the app uses (Android.Support.V4.App,
// .V4.View, .V4.Widget, .V7.Widget, .Design.Widget): fragments with their lifecycle, the view
// pager that creates its adapter's pages and moves their visibility hint, and plain layouts.
using System;
using System.Collections.Generic;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

namespace Android.Support.V4.App
{
    using View = Android.Views.View;

    public class Fragment : Java.Lang.Object
    {
        private bool _resumed;

        public FragmentActivity Activity { get; private set; }

        /// <summary>
        /// With no activity this throws NullReferenceException, where the Support Fragment throws
        /// IllegalStateException for a fragment not attached.
        /// </summary>
        public Resources Resources => Activity.Resources;

        public View View { get; private set; }

        public bool IsAdded => Activity != null;

        public virtual bool UserVisibleHint { get; set; } = true;

        public virtual View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState) => null;

        public virtual void OnResume()
        {
        }

        public virtual void OnPause()
        {
        }

        public virtual void OnDestroyView()
        {
        }

        public virtual void OnDestroy()
        {
        }

        public virtual void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data) =>
            OnActivityResult(requestCode, (int)resultCode, data);

        /// <summary>The form older Support libraries gave this callback; the other one calls it.</summary>
        public virtual void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
        }

        public void StartActivityForResult(Intent intent, int requestCode) => AndroidHost.StartActivity(intent, this, requestCode);

        /// <summary>Adds the fragment to its activity: its view goes into the container.</summary>
        internal void Add(FragmentActivity activity, ViewGroup container)
        {
            Activity = activity;
            activity.Fragments.Added.Add(this);
            View = OnCreateView(activity.LayoutInflater, container, null);
            if (View != null)
            {
                container.AddView(View);
            }

            if (activity.Resumed)
            {
                Resume();
            }
        }

        internal void Resume()
        {
            if (!_resumed)
            {
                _resumed = true;
                OnResume();
            }
        }

        internal void Pause()
        {
            if (_resumed)
            {
                _resumed = false;
                OnPause();
            }
        }

        internal void Destroy()
        {
            Pause();
            OnDestroyView();
            OnDestroy();
        }
    }

    public class FragmentActivity : Activity
    {
        public FragmentManager SupportFragmentManager => Fragments;
    }

    /// <summary>The fragments added to one activity, which follow its lifecycle.</summary>
    public class FragmentManager : Java.Lang.Object
    {
        internal readonly List<Fragment> Added = new List<Fragment>();

        internal void Resume() => Added.ToArray().ForEach(f => f.Resume());

        internal void Pause() => Added.ToArray().ForEach(f => f.Pause());

        internal void Destroy() => Added.ToArray().ForEach(f => f.Destroy());
    }

    public abstract class FragmentPagerAdapter : V4.View.PagerAdapter
    {
        /// <summary>
        /// The manager is ignored: ViewPager.Populate adds the pages to the pager's own activity.
        /// </summary>
        protected FragmentPagerAdapter(FragmentManager fm)
        {
        }

        public abstract Fragment GetItem(int position);
    }

    internal static class ArrayExtensions
    {
        public static void ForEach<T>(this T[] items, Action<T> action) => Array.ForEach(items, action);
    }
}

namespace Android.Support.V4.View
{
    using Android.Support.V4.App;

    public abstract class PagerAdapter : Java.Lang.Object
    {
        internal ViewPager Pager { get; set; }

        public abstract int Count { get; }

        public virtual Java.Lang.ICharSequence GetPageTitleFormatted(int position) => null;

        public void NotifyDataSetChanged() => Pager?.Populate();
    }

    /// <summary>
    /// Creates the pages within OffscreenPageLimit of the current one, as a fragment pager adapter
    /// does: a new page's hint is set false, then the current page's true, then it gets its view.
    /// </summary>
    public class ViewPager : ViewGroup
    {
        private PagerAdapter _adapter;
        private int _current;
        private int _limit = 1;

        public ViewPager(Context context) : base(context)
        {
        }

        public PagerAdapter Adapter
        {
            get => _adapter;
            set
            {
                _adapter = value;
                // A null adapter throws here, where ViewPager accepts null.
                _adapter.Pager = this;
                _current = 0;
                Populate();
            }
        }

        public int CurrentItem
        {
            get => _current;
            set => SetCurrentItem(value, true);
        }

        public int OffscreenPageLimit
        {
            get => _limit;
            set
            {
                _limit = Math.Max(1, value);
                Populate();
            }
        }

        /// <summary>
        /// smoothScroll is ignored, and no listener hears OnPageSelected, which ViewPager raises
        /// when the current item changes.
        /// </summary>
        public void SetCurrentItem(int item, bool smoothScroll)
        {
            _current = item;
            Populate();
        }

        /// <summary>
        /// Pages that fall outside the limit keep their views and stay added, where ViewPager has
        /// its fragment pager adapter detach them.
        /// </summary>
        internal void Populate()
        {
            if (!(_adapter is FragmentPagerAdapter pages) || pages.Count == 0)
            {
                return;
            }

            _current = Math.Clamp(_current, 0, pages.Count - 1);
            var created = new List<Fragment>();
            for (var i = Math.Max(0, _current - _limit); i <= Math.Min(pages.Count - 1, _current + _limit); i++)
            {
                var page = pages.GetItem(i);
                if (page.Activity == null && !created.Contains(page))
                {
                    page.UserVisibleHint = false;
                    created.Add(page);
                }
            }

            for (var i = 0; i < pages.Count; i++)
            {
                var page = pages.GetItem(i);
                if ((page.Activity != null || created.Contains(page)) && page.UserVisibleHint != (i == _current))
                {
                    page.UserVisibleHint = i == _current;
                }
            }

            created.ForEach(page => page.Add((FragmentActivity)Context, this));
        }

        public class SimpleOnPageChangeListener : Java.Lang.Object
        {
            public virtual void OnPageSelected(int position)
            {
            }
        }
    }
}

namespace Android.Support.V4.Widget
{
    public class SwipeRefreshLayout : ViewGroup
    {
        public SwipeRefreshLayout(Context context) : base(context)
        {
        }

        public event EventHandler Refresh;

        public bool Refreshing { get; set; }

        /// <summary>The pull-down gesture.</summary>
        public void PerformRefresh() => Refresh?.Invoke(this, EventArgs.Empty);
    }
}

namespace Android.Support.V7.Widget
{
    /// <summary>Lays out every row when its adapter is set (SetAdapter).</summary>
    public class RecyclerView : ViewGroup
    {
        public RecyclerView(Context context) : base(context)
        {
        }

        public Adapter GetAdapter() => _adapter;

        private Adapter _adapter;

        /// <summary>Every row is laid out at once: a view holder is made and bound for each position.</summary>
        public void SetAdapter(Adapter adapter)
        {
            _adapter = adapter;
            RemoveAllViews();
            for (var i = 0; i < adapter.ItemCount; i++)
            {
                var holder = adapter.OnCreateViewHolder(this, adapter.GetItemViewType(i));
                adapter.OnBindViewHolder(holder, i);
                AddView(holder.ItemView);
            }
        }

        /// <summary>
        /// Ignored: rows are bound without it, where RecyclerView lays out nothing until it has a
        /// layout manager.
        /// </summary>
        public void SetLayoutManager(LayoutManager layout)
        {
        }

        public void AddItemDecoration(ItemDecoration decor)
        {
        }

        public abstract class Adapter : Java.Lang.Object
        {
            public abstract int ItemCount { get; }

            public virtual int GetItemViewType(int position) => 0;

            public abstract ViewHolder OnCreateViewHolder(ViewGroup parent, int viewType);

            public abstract void OnBindViewHolder(ViewHolder holder, int position);

            /// <summary>Nothing to redraw: the rows made by SetAdapter keep their views.</summary>
            public void NotifyDataSetChanged()
            {
            }
        }

        public abstract class ViewHolder : Java.Lang.Object
        {
            protected ViewHolder(View itemView)
            {
                ItemView = itemView;
            }

            protected ViewHolder(IntPtr javaReference, JniHandleOwnership transfer)
            {
            }

            public View ItemView { get; }
        }

        public abstract class LayoutManager : Java.Lang.Object
        {
        }

        public abstract class ItemDecoration : Java.Lang.Object
        {
            public virtual void GetItemOffsets(Graphics.Rect outRect, View view, RecyclerView parent, State state)
            {
            }
        }

        public class State : Java.Lang.Object
        {
        }
    }

    public class GridLayoutManager : RecyclerView.LayoutManager
    {
        /// <summary>
        /// The span count is ignored, so rows are not arranged in columns.
        /// </summary>
        public GridLayoutManager(Context context, int spanCount)
        {
        }
    }
}

namespace Android.Support.Design.Widget
{
    public class TextInputLayout : LinearLayout
    {
        public TextInputLayout(Context context) : base(context)
        {
        }

        public string Hint { get; set; }
    }
}
