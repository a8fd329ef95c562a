/*
 * Builds an action bar tab that, when selected, moves the ViewPager to the bar's selected index
 * without animation. The tab is returned and is not added to the bar here.
 */
using Android.App;
using Android.Support.V4.View;

namespace FenreRa.UI.Components
{
    public static class ViewPagerExtensions
    {
        public static ActionBar.Tab GetViewPageTab(this ViewPager viewPager, ActionBar actionBar, string name)
        {
            ActionBar.Tab viewPageTab = actionBar.NewTab();
            viewPageTab.SetText(name);
            viewPageTab.TabSelected += (sender, e) => viewPager.SetCurrentItem(actionBar.SelectedNavigationIndex, false);
            return viewPageTab;
        }
    }
}
