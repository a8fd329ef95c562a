/*
 * Exposes the andon call currently selected in DataStorage, the equipment it belongs to, and
 * localized labels for a general detail view.
 */
using jalriRel.datamodel;
using jalriRel.Resources;
using jalriRel.dataproxy;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class AndonFragmentGeneralViewModel
    {
        public GaltaZoEquipment SelectedEquipment;

        public string IdString
        {
            get { return AppResources.Id; }
        }
        public string DescriptionString
        {
            get { return AppResources.Description; }
        }
        public string CreatedString
        {
            get { return AppResources.Created; }
        }
        public string SenderString
        {
            get { return AppResources.Sender; }
        }
        public string MessageString
        {
            get { return AppResources.Message; }
        }

        public GaltaZoAndonCall SelectedAndon
        {
            get { return DataStorage.Storage.SelectedAndon; }
        }

        /// <summary>
        /// The equipment is looked up once here from the selected call's EquipmentId, so an andon
        /// must already be selected before construction; SelectedAndon is read live on every get,
        /// so the two can differ if the selection changes later.
        /// </summary>
        public AndonFragmentGeneralViewModel()
        {
            SelectedEquipment = DataStorage.Storage.GetEquipmentById(SelectedAndon.EquipmentId);
        }
    }
}
