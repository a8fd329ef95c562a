/*
 * Keeps the job list a screen binds to, with its loaded and empty-state flags. Jobs arrive one at
 * a time through LoadData(job), which appends, or all at once through LoadData(collection), which
 * swaps in a new collection.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using jalriRel.datamodel;

namespace jalriRel.viewmodel
{
    public class JobListViewModel : INotifyPropertyChanged
    {
        public int SelectedIndex = 0;

        public JobListViewModel()
        {
            _mItems = new ObservableCollection<GaltaZoJob>();
            SelectedIndex = 0;
            // The field already starts false, so the setter returns early and sends no notice
            // here.
            NoJobsFound = false;
        }

        private ObservableCollection<GaltaZoJob> _mItems { get; set; }
        public bool IsDataLoaded { get; set; }
        private bool _mNoJobsFound { get; set; }
        public bool NoJobsFound
        {
            get
            {
                return _mNoJobsFound;
            }

            set
            {
                if (value == _mNoJobsFound) return;
                _mNoJobsFound = value;
                NotifyPropertyChanged("NoJobsFound");
            }

        }
        public ObservableCollection<GaltaZoJob> Items
        {
            get
            {
                return _mItems;
            }

            set
            {
                if (value == _mItems) return;
                _mItems = value;
                NotifyPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Appends to the current collection and does not set IsDataLoaded.
        /// </summary>
        public void LoadData(GaltaZoJob job)
        {
            Items.Add(job);
            NotifyPropertyChanged("Items");
        }

        /// <summary>
        /// Unlike the equipment list, this swaps in a new collection, so views must rebind through
        /// the "Items" notice.
        /// </summary>
        public void LoadData(ObservableCollection<GaltaZoJob> data)
        {
            // The setter sends an "Items" notice here while the new collection is still empty; a
            // null data then throws on the next line, leaving this empty list in place.
            Items = new ObservableCollection<GaltaZoJob>();
            int count = data.Count();
            for (int x = 0; x < count; x++)
            {
                Items.Add(data[x]);
            }
            NotifyPropertyChanged("Items");
            // Raises no notice, so bindings are not told of this change.
            IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
