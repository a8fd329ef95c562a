/*
 * Holds a titled list of andon calls plus loading and no-results flags for a bound view. It raises
 * PropertyChanged when Items, IsLoading or NoAndonsFound changes, but Title changes raise no
 * notice.
 */
using System.Collections.Generic;
using System.ComponentModel;
using jalriRel.datamodel;

namespace jalriRel.viewmodel
{
    public class AndonListViewModel : INotifyPropertyChanged
    {
        public string Title { get; set; }
        
        private List<GaltaZoAndonCall> _mAndonList;
        public List<GaltaZoAndonCall> Items
        {
            get
            {
                return _mAndonList;
            }

            set
            {
                // Compares references only, so assigning the same list instance raises no notice
                // even if its contents changed; AddItem covers that case.
                if (value == _mAndonList) return;
                _mAndonList = value;
                NotifyPropertyChanged("Items");
            }
        }

        /// <summary>
        /// Appends to the very list passed to the constructor or last assigned to Items, so the
        /// caller's list grows too. Items must not be null.
        /// </summary>
        public void AddItem(GaltaZoAndonCall item)
        {
            // List<T> raises no change events of its own; the "Items" notice below is the only
            // signal that an item was added.
            Items.Add(item);
            NotifyPropertyChanged("Items");
        }

        public AndonListViewModel(string title, List<GaltaZoAndonCall> andons)
        {
            Title = title;
            // Sets the fields rather than the properties, so construction raises no notices.
            _mAndonList = andons;

            _mNoAndonsFound = false;
        }

        private bool _mIsLoading;
        public bool IsLoading
        {
            get
            {
                return _mIsLoading;
            }
            set
            {
                if (value == _mIsLoading) return;
                _mIsLoading = value;
                NotifyPropertyChanged("IsLoading");
            }
        }

        private bool _mNoAndonsFound;
        public bool NoAndonsFound
        {
            get
            {
                return _mNoAndonsFound;
            }

            set
            {
                if (value == _mNoAndonsFound) return;
                _mNoAndonsFound = value;
                NotifyPropertyChanged("NoAndonsFound");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers, the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
