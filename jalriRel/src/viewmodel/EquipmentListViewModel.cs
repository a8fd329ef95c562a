/*
 * Keeps an observable list of equipment for a list view, together with a selected index, a loaded
 * flag and a no-results flag. LoadData refills the same collection in place and then marks the
 * data as loaded.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using jalriRel.datamodel;

namespace jalriRel.viewmodel
{
    public class EquipmentListViewModel : INotifyPropertyChanged
    {
        /// <summary>
        /// SelectedIndex is a plain field, so changing it raises no notice.
        /// </summary>
        public int SelectedIndex = 0;

        public EquipmentListViewModel()
        {
            _mItems = new ObservableCollection<GaltaZoEquipment>();
            SelectedIndex = 0;
        }

        private ObservableCollection<GaltaZoEquipment> _mItems { get; set; }
        public bool IsDataLoaded { get; set; }
        private bool _mNoEquipmentFound { get; set; }
        public bool NoEquipmentFound
        {
            get
            {
                return _mNoEquipmentFound;
            }

            set
            {
                if (value == _mNoEquipmentFound) return;
                _mNoEquipmentFound = value;
                NotifyPropertyChanged("NoEquipmentFound");
            }
        }
        public ObservableCollection<GaltaZoEquipment> Items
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

        public void LoadData(ObservableCollection<GaltaZoEquipment> data)
        {
            // Refilling the existing collection keeps views bound to it, and they see its Clear
            // and Add events before the extra Items notice. If data is Items itself, Clear empties
            // it first and nothing is copied back. data must not be null.
            Items.Clear();
            int count = data.Count();
            for (int x = 0; x < count; x++)
            {
                Items.Add(data[x]);
            }
            NotifyPropertyChanged("Items");
            // Set without a notice, so views learn of it only by reading it.
            IsDataLoaded = true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
