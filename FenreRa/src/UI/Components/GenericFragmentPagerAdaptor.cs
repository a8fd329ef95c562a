using System.Collections.Generic;

using Android.Support.V4.App;

namespace FenreRa.UI.Components
{
    /// <summary>
    /// Pager adapter over the tabs added to it, in the order they were added; each tab's title is
    /// the one set on its fragment.
    /// </summary>
    public class GenericFragmentPagerAdaptor : FragmentPagerAdapter
    {
        private readonly List<GenericViewPagerFragment> _fragmentList = new List<GenericViewPagerFragment>();

        public GenericFragmentPagerAdaptor(FragmentManager fm) : base(fm)
        {
        }

        public override int Count
        {
            get { return _fragmentList.Count; }
        }

        public override Fragment GetItem(int position)
        {
            return _fragmentList[position];
        }

        public override Java.Lang.ICharSequence GetPageTitleFormatted(int position)
        {
            return new Java.Lang.String(_fragmentList[position].GetTitle());
        }

        public void AddFragment(GenericViewPagerFragment fragment)
        {
            _fragmentList.Add(fragment);
        }
    }
}
