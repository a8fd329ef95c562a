/*
 * Maps booleans to view visibility. The plain variants hide with Gone, which frees the layout
 * space. The WithInvisible variants use Invisible, which keeps the space. The Inverse variants
 * negate the value first, so ConvertInverse(true) gives Gone.
 */
using Android.Views;

namespace FenreRa.controller.view
{
    static class BooleanToVisibilityConverter
    {
        private static ViewStates GetVisibility(bool value)
        {
            return value ? ViewStates.Visible : ViewStates.Gone;
        }

        private static ViewStates GetVisibilityWithInvisible(bool value)
        {
            return value ? ViewStates.Visible : ViewStates.Invisible;
        }

        public static ViewStates Convert(bool value)
        {
            return GetVisibility(value);
        }

        public static ViewStates ConvertInverse(bool value)
        {
            return GetVisibility(!value);
        }

        public static ViewStates ConvertWithInvisible(bool value)
        {
            return GetVisibilityWithInvisible(value);
        }

        public static ViewStates ConvertInverseWithInvisible(bool value)
        {
            return GetVisibilityWithInvisible(!value);
        }
    }
}
