/*
 * Exposes only localized label texts for the job photos screen, with its empty-state text taken
 * from NoDataToDisplay.
 */
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class JobFragmentPhotosViewModel
    {
        public string PhotoString => AppResources.Photo;
        public string AlbumString => AppResources.Album;
        public string TapToReturnString => AppResources.TapToReturn;
        public string NoPhotosFoundString => AppResources.NoDataToDisplay;
    }
}
