/*
 * Backs the new-job form for the selected equipment: it holds localized labels, the type and
 * priority lists that the pickers index into, and string collections for suppliers and priorities
 * that raise change notifications. The constructor filters DataStorage.Storage.Types into JobTypes
 * and PriorityTypes for the current user's domain. SaveButtonClick resolves the picker positions
 * against those lists. It validates the name and description, shows an error dialog when either is
 * missing, and otherwise submits the job through GaltaZoBackendCalls on a background task.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Ioc;
using jalriRel.Controller.view;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Datamodel;
using jalriRel.Resources;

namespace jalriRel.viewmodel
{
    public class NewJobViewModel
    {
        private string MEquipmentName { get; set; }
        private readonly IDialogService _dialogService;
        private readonly GaltaZoBackendCalls _backend;

        #region UIBindings

        private ObservableCollection<string> MJobTypes { get; set; }
        private ObservableCollection<string> MJobSuppliers { get; set; }
        private ObservableCollection<string> MJobPriorities { get; set; }

        /// <summary>
        /// Filled once in the constructor; its order is what selectedJobTypePosition indexes into.
        /// </summary>
        public List<GaltaZoType> JobTypes { get; set; }
        public List<GaltaZoType> PriorityTypes { get; set; }


        public string TitleString => AppResources.NewJob;
        public string NewJobForString => AppResources.NewJobForAsset;
        public string NameString => AppResources.Name;
        public string DescriptionString => AppResources.Description;
        public string SupplierString => AppResources.Supplier;
        public string CustomerRefNoString => AppResources.CustomerRefNo;
        public string JobTypeString => AppResources.Type;
        public string PriorityString => AppResources.Priority;
        public string StartDateAndTimeString => AppResources.StartDateAndTime;
        public string EndDateAndTimeString => AppResources.EndDateAndTime;
        public string UploadPhotoString => AppResources.UploadPhoto;
        public string PhotoDescriptionString => AppResources.PhotoDescription;
        public string PhotoButtonString => AppResources.Photo;
        public string AlbumButtonString => AppResources.Album;
        public string TapToReturnString => AppResources.TapToReturn;
        public string SaveButtonString => AppResources.Submit;

        public string EquipmentName
        {
            set
            {
                // String != compares values, so assigning the same name again raises no
                // notification.
                if (value != MEquipmentName)
                {
                    MEquipmentName = value;
                    NotifyPropertyChanged("EquipmentName");
                }
            }
            get { return MEquipmentName; }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public ObservableCollection<string> JobPriorities
        {
            set
            {
                // For collections, != compares references, so a different instance holding the
                // same items still raises a notification.
                if (value != MJobPriorities)
                {
                    MJobPriorities = value;
                    NotifyPropertyChanged("JobPriorities");
                }
            }
            get { return MJobPriorities; }
        }

        public ObservableCollection<string> JobSuppliers
        {
            set
            {
                if (value != MJobSuppliers)
                {
                    MJobSuppliers = value;
                    NotifyPropertyChanged("JobSuppliers");
                }
            }
            get { return MJobSuppliers; }
        }

        public void LoadSupplierData(ObservableCollection<string> data)
        {
            // Keeps the existing instance and replaces its items in order, so bindings to that
            // instance see the change; a notification is raised after the copy.
            JobSuppliers.Clear();
            for (var i = 0; i < data.Count(); i++)
            {
                JobSuppliers.Add(data[i]);
            }

            NotifyPropertyChanged("JobSuppliers");
        }

        public void LoadJobTypeData(ObservableCollection<string> data)
        {
        }

        public void LoadPriorityData(ObservableCollection<string> data)
        {
            // Unlike suppliers, priorities get a new collection through the setter, which raises
            // one notification; a second one follows after the copy.
            JobPriorities = new ObservableCollection<string>();

            for (var i = 0; i < data.Count; i++)
            {
                JobPriorities.Add(data[i]);
            }

            NotifyPropertyChanged("JobPriorities");
        }

        #endregion

        #region Commands

        public async Task<bool> SaveButtonClick(int selectedJobTypePosition, int selectedPriorityTypePosition, string name, string description, string refNo, string plannedStart, string plannedEnd, GaltaZoFileTransfer.TransferOptions options)
        {
            // Messages accumulate, each followed by a newline. With both fields empty, the dialog
            // text is the description message, a newline, the name message and a newline.
            var error = "";

            if (string.IsNullOrEmpty(description))
            {
                error = error + AppResources.InsertDescription + "\n";
            }
            if (String.IsNullOrEmpty(name))
            {
                error = error + AppResources.InsertName + "\n";
            }
            if (string.IsNullOrEmpty(error))
            {
                // Both positions must be valid indexes into JobTypes and PriorityTypes, or the
                // list indexer throws. The call uses whatever equipment is in
                // DataStorage.Storage.SelectedEquipment at submit time, and an exception from
                // AddJob surfaces through the await.
                await Task.Run(async () =>
                {
                    await _backend.AddJob(
                        DataStorage.Storage.SelectedEquipment.Id,
                        DataStorage.Storage.SelectedEquipment.OrganisationId,
                        JobTypes[selectedJobTypePosition].TypesId,
                        PriorityTypes[selectedPriorityTypePosition].TypesId,
                        name,
                        description,
                        "0",
                        refNo,
                        plannedStart,
                        plannedEnd,
                        options);
                });
            }
            else
            {
                _dialogService.CreateSingleButtonDialog(
                    AppResources.Error, 
                    error,
                    AppResources.Close,
                    () =>
                    {
                        return 0;
                    });
            }

            // True only means validation passed; the backend result is not inspected.
            return string.IsNullOrEmpty(error);
        }

        #endregion

        public NewJobViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
        {
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            _dialogService = dialogService;
            // Each view model builds its own backend client from the credentials handler it is
            // given.
            _backend = new GaltaZoBackendCalls(credentialsHandler);

            MJobTypes = new ObservableCollection<string>();
            MJobSuppliers = new ObservableCollection<string>();
            MJobPriorities = new ObservableCollection<string>();

            // The lambda reads CurrentUser for each type, so a non-null current user is needed
            // whenever Types is not empty. Both lists are snapshots and do not follow later
            // changes to storage.
            JobTypes =
                DataStorage.Storage.Types.Where(
                    type =>
                        type.CategoryType == GaltaZoType.TypeCategory.TaskType &&
                        type.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList();

            PriorityTypes =
                DataStorage.Storage.Types.Where(
                    type =>
                        type.CategoryType == GaltaZoType.TypeCategory.PriorityType &&
                        type.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList();

        }
    }
}
