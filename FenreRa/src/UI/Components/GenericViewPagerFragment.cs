/*
 * Hosts a view supplied as a factory delegate inside a ViewPager fragment, and keeps a title and a
 * loaded flag for the pager code. OnCreateView runs the factory to build the view, and OnPause
 * clears the loaded flag.
 */
using System;

using Android.OS;
using Android.Support.V4.App;
using Android.Views;

namespace FenreRa.UI.Components
{
    public class GenericViewPagerFragment : Fragment, IMaintFragment
    {
        /// <summary>
        /// Runs once per OnCreateView. When it is null, OnCreateView returns null and the fragment
        /// has no view.
        /// </summary>
        private Func<LayoutInflater, ViewGroup, Bundle, View> _view;
        private string _title;
        private bool _loaded;

        /// <summary>
        /// Once paused, the fragment reports IsLoaded() as false until SetLoaded(true) is called
        /// again.
        /// </summary>
        public override void OnPause()
        {
            base.OnPause();
            SetLoaded(false);
        }

        /// <summary>
        /// Leaves _view null, so a fragment built this way shows no view.
        /// </summary>
        public GenericViewPagerFragment()
        {
            _title = "UnnamedFragment";
            _loaded = false;
        }

        /// <summary>
        /// This constructor sets no title, so GetTitle returns null until SetTitle is called.
        /// </summary>
        public GenericViewPagerFragment(Func<LayoutInflater, ViewGroup, Bundle, View> view)
        {
            _view = view;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);

            return _view?.Invoke(inflater, container, savedInstanceState);
        }

        public void SetLoaded(bool loaded)
        {
            _loaded = loaded;
        }

        public bool IsLoaded()
        {
            return _loaded;
        }

        public string GetTitle()
        {
            return _title;
        }

        public void SetTitle(string title)
        {
            _title = title;
        }

        /// <summary>
        /// The base fragment reports position 0; subclasses override this to give their own tab
        /// index.
        /// </summary>
        public virtual int GetTabPosition()
        {
            return 0;
        }
    }
}
