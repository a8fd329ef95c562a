/*
 * Keeps the action bar's selected tab in step with ViewPager swipes, using the page index as the
 * tab index.
 */
using Android.App;
using Android.Support.V4.View;

namespace FenreRa.UI.Components
{
    public class ViewPageListenerForActionBar : ViewPager.SimpleOnPageChangeListener
    {
        private ActionBar _bar;

        public ViewPageListenerForActionBar(ActionBar bar)
        {
            _bar = bar;
        }

        public override void OnPageSelected(int position)
        {
            _bar.SetSelectedNavigationItem(position);
        }
    }
}
