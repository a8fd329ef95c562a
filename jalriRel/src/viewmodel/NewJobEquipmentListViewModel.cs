/*
 * Supplies the localized title of the new job equipment list.
 */
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
    public class NewJobEquipmentListViewModel
    {
        public string TitleString { get { return AppResources.NewJob; } }
    }
}
