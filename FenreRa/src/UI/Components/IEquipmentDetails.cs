/*
 * Contract for any component that can hand out its Android ViewPager.
 */
using Android.Support.V4.View;

namespace FenreRa.UI.Components
{
    public interface IEquipmentDetails
    {
        ViewPager GetViewPager();
    }
}
