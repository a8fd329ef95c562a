/*
 * Backs a job details screen: tab and button captions, the job's text fields, loading state, and
 * its work times, expenses, materials and images, each raising PropertyChanged on change. All
 * three constructors build the same empty collections and parser. Only the one taking a dialog
 * service can show the completion dialog, and the parameterless one creates no backend client.
 * Loading shows while data is loading or any counted upload is running.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using jalriRel.Controller.view;
using jalriRel.Dataproxy;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.viewmodel
{
    public class JobDetailsViewModel : INotifyPropertyChanged
    {
        public string TitleString => AppResources.JobDetails;
        public string GeneralFragmentTitleString => AppResources.General;
        public string AdditionalFragmentTitleString => AppResources.Additional;
        public string PhotosFragmentTitleString => AppResources.Photos;
        public string DocumentsFragmentTitleString => AppResources.Documents;
        public string CompleteButtonString => AppResources.Complete;

        public JobDetailsViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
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
            _backend = new GaltaZoBackendCalls(credentialsHandler);

            _workTimes = new ObservableCollection<GaltaZoWorkTime>();
            _expenses = new ObservableCollection<GaltaZoExpense>();
            _materials = new ObservableCollection<GaltaZoMaterial>();
            Images = new ObservableCollection<JobImageModelAndroid>();

            Parser = new GaltaZoDataParser();

            Queue = false;
        }

        /// <summary>
        /// Without a dialog service, CompleteButtonClick does nothing, because the dialog call is
        /// null-conditional.
        /// </summary>
        public JobDetailsViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _backend = new GaltaZoBackendCalls(credentialsHandler);

            _workTimes = new ObservableCollection<GaltaZoWorkTime>();
            _expenses = new ObservableCollection<GaltaZoExpense>();
            _materials = new ObservableCollection<GaltaZoMaterial>();
            Images = new ObservableCollection<JobImageModelAndroid>();

            Parser = new GaltaZoDataParser();

            Queue = false;
        }

        private readonly IDialogService _dialogService;
        private readonly GaltaZoBackendCalls _backend;

        /// <summary>
        /// Shows a Cancel/OK confirmation. Only OK sends state "11" for the selected job through
        /// the backend and then returns to the main menu; both callbacks return 0.
        /// </summary>
        public void CompleteButtonClick()
        {
            _dialogService?.CreateTwoButtonDialog(AppResources.Confirm, AppResources.TextConfirmCompleteJob,
                AppResources.Cancel, AppResources.Ok,
                () =>
                {
                    return 0;
                },
                () =>
                {
                    // The job id is read when OK is pressed, not when the dialog opens.
                    _backend.ChangeJobState(DataStorage.Storage.SelectedJob.Id, "11");
                    MaintNavigator.Navigator().NavigateMainMenu();
                    return 0;
                }
            );
        }

        private GaltaZoDataParser Parser { get; set; }
        
        /// <summary>
        /// SelectedIndex and Queue are plain fields, so changing them raises no PropertyChanged.
        /// </summary>
        public int SelectedIndex = 0;
        public bool Queue = false;

        /// <summary>
        /// Leaves both _dialogService and _backend null, so CompleteButtonClick shows nothing.
        /// </summary>
        public JobDetailsViewModel()
        {
            _workTimes = new ObservableCollection<GaltaZoWorkTime>();
            _expenses = new ObservableCollection<GaltaZoExpense>();
            _materials = new ObservableCollection<GaltaZoMaterial>();
            Images = new ObservableCollection<JobImageModelAndroid>();

            Parser = new GaltaZoDataParser();

            Queue = false;
        }

        private string _equipmentName;
        public string EquipmentName
        {
            get
            {
                return _equipmentName;
            }
            set
            {
                // String == compares values, so setting the same text again raises no notice; the
                // text setters below follow the same pattern.
                if (value != _equipmentName)
                {
                    _equipmentName = value;
                    NotifyPropertyChanged("EquipmentName");
                }
            }
        }
        private string _name;

        public string Name
        {
            get
            {
                return _name;
            }
            set
            {
                if (value != _name)
                {
                    _name = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }
        private string _description;

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                if (value != _description)
                {
                    _description = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        private string _date;

        public string Date
        {
            get
            {
                return _date;
            }
            set
            {
                if (value != _date)
                {
                    _date = value;
                    NotifyPropertyChanged("Date");
                }
            }
        }
        private string _typeDescription;

        public string TypeDescription
        {
            get
            {
                return _typeDescription;
            }
            set
            {
                if (value != _typeDescription)
                {
                    _typeDescription = value;
                    NotifyPropertyChanged("TypeDescription");
                }
            }
        }
        private string _priorityDescription;

        public string Priority
        {
            get
            {
                return _priorityDescription;
            }
            set
            {
                if (value != _priorityDescription)
                {
                    _priorityDescription = value;
                    // The notice names the property, Priority, even though the field is
                    // _priorityDescription.
                    NotifyPropertyChanged("Priority");
                }
            }
        }
 
        /// <summary>
        /// Derived rather than set from outside: CheckLoading recomputes it from IsDataLoading and
        /// the upload count.
        /// </summary>
        public bool IsLoading { get; private set; }
 
        /// <summary>
        /// Raises a notice only when the combined flag flips. Example: with data not loading, two
        /// uploads started and one finished, the count is 1 and the flag stays true; after the
        /// second finishes the count is 0, IsLoading turns false and one notice fires.
        /// </summary>
        private void CheckLoading()
        {
            bool isLoading = _isDataLoading || _uploadCount > 0;
            if (isLoading != IsLoading)
            {
                IsLoading = isLoading;
                NotifyPropertyChanged("IsLoading");
            }
        }

        private bool _isDataLoading;
        public bool IsDataLoading
        {
            get
            {
                return _isDataLoading;
            }
            set
            {
                if (value != _isDataLoading)
                {
                    _isDataLoading = value;
                    NotifyPropertyChanged("IsDataLoading");
                    // Runs after the IsDataLoading notice, so a view gets that notice and, if the
                    // combined flag flips, an IsLoading notice too.
                    CheckLoading();
                }
            }
        }

        /// <summary>
        /// Counts uploads in flight; each UploadStarted should be paired with one UploadFinished.
        /// </summary>
        private int _uploadCount;
        public void UploadStarted()
        {
            _uploadCount++;
            CheckLoading();
        }
        public void UploadFinished()
        {
            _uploadCount--;
            // Clamping at zero stops an extra UploadFinished from leaving the count at −1, which
            // would make the next start reach 0 and show no loading.
            if (0 > _uploadCount)
            {
                _uploadCount = 0;
            }
            CheckLoading();
        }

        private ObservableCollection<GaltaZoWorkTime> _workTimes;
        public ObservableCollection<GaltaZoWorkTime> WorkTimes
        {
            get
            {
                return _workTimes;
            }

            set
            {
                if (value == _workTimes) return;
                _workTimes = value;
                NotifyPropertyChanged("WorkTimes");
            }
        }

        private ObservableCollection<GaltaZoExpense> _expenses;
        public ObservableCollection<GaltaZoExpense> Expenses
        {
            get
            {
                return _expenses;
            }

            set
            {
                if (value == _expenses) return;
                _expenses = value;
                NotifyPropertyChanged("Expenses");
            }
        }

        private ObservableCollection<GaltaZoMaterial> _materials;
        public ObservableCollection<GaltaZoMaterial> Materials
        {
            get
            {
                return _materials;
            }

            set
            {
                if (value == _materials) return;
                _materials = value;
                NotifyPropertyChanged("Materials");
            }
        }

        /// <summary>
        /// Get-only, so the instance never changes and needs no replacement notice; ClearImages
        /// empties it in place.
        /// </summary>
        public ObservableCollection<JobImageModelAndroid> Images { get; }

        public void ClearImages()
        {
            Images.Clear();
        }
        
        public void LoadWorkTimes(ObservableCollection<GaltaZoWorkTime> data)
        {
            // Refills the existing collection instead of replacing it, so bound views see its
            // Clear and Add events before the extra WorkTimes notice. If data is this same
            // instance, Clear empties it and nothing is copied.
            WorkTimes.Clear();

            foreach (var i in data)
            {
                WorkTimes.Add(i);
            }

            NotifyPropertyChanged("WorkTimes");
        }
        public void LoadExpenses(ObservableCollection<GaltaZoExpense> data)
        {
            Expenses.Clear();
            // The same in-place refill as LoadWorkTimes, done by index. data must not be null,
            // since Count() on null throws.
            int count = data.Count();
            for (int x = 0; x < count; x++)
            {
                Expenses.Add(data[x]);
            }
            NotifyPropertyChanged("Expenses");
        }
        public void LoadMaterials(ObservableCollection<GaltaZoMaterial> data)
        {
            Materials.Clear();
            // The same as LoadExpenses, for materials.
            int count = data.Count();
            for (int x = 0; x < count; x++)
            {
                Materials.Add(data[x]);
            }
            NotifyPropertyChanged("Materials");
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

    }
}
