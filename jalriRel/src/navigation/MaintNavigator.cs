/*
 * Keeps one process-wide navigation object; SetNavigator must run before Navigator, which throws
 * until a navigator is set.
 */
using System;

namespace jalriRel.navigation {
    public abstract class MaintNavigator {
        private static INavigation _sNavigator;

        public static INavigation Navigator() {
            if (_sNavigator == null) {
                throw new Exception("Illegal state, navigator not set.");
            }
            return _sNavigator;
        }

        public static void SetNavigator(INavigation navigator) {
            // Only the first non-null call takes effect; passing null leaves the field unset, so a
            // later call can still set it.
            if (_sNavigator == null)
            {
                _sNavigator = navigator;
            }
        }
    }
}
