/*
 * Holds four menu visibility flags in one lazily created shared instance, all starting true;
 * changes made through GetData are seen by every later caller.
 */
namespace jalriRel.navigation {
    public class MainMenuViewLoadData {
        private static MainMenuViewLoadData _sDataHolder;
        public static MainMenuViewLoadData GetData() {
            if (_sDataHolder == null) {
                _sDataHolder = new MainMenuViewLoadData();
            }

            return _sDataHolder;
        }
        /// <summary>
        /// A private constructor leaves GetData as the only way to get an instance.
        /// </summary>
        private MainMenuViewLoadData() {
            IsEquipmentsShown = true;
            IsJobsMenuShown = true;
            IsJobsMenuNewJobsShown = true;
            IsAndonMenuShown = true;
        }
        public bool IsEquipmentsShown { get; set; }
        public bool IsJobsMenuShown { get; set; }
        public bool IsJobsMenuNewJobsShown { get; set; }
        public bool IsAndonMenuShown { get; set; }
    }
}
