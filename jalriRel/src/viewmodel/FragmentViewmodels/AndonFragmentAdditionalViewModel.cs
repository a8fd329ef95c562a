/*
 * Supplies the labels and recent-call list for a secondary andon detail view: the constructor
 * builds an AndonController from the credentials, and ResumeAsync asks it for the last two calls
 * of the andon held in DataStorage's SelectedAndon and wraps them in a new ObservableCollection.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.dataproxy;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class AndonFragmentAdditionalViewModel
    {
        private readonly AndonController _controller;

        /// <summary>
        /// Null until the first ResumeAsync completes; each resume replaces the whole collection
        /// rather than editing it, so anything still holding the old instance keeps the old items.
        /// </summary>
        public ObservableCollection<GaltaZoAndonCall> AndonHistory { get; set; }

        public string AndonHistoryString
        {
            get { return AppResources.AndonHistory; }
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
        public string StatusString
        {
            get { return AppResources.Status; }
        }

        public AndonFragmentAdditionalViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }

            _controller = new AndonController(credentialsHandler);
        }

        public async Task ResumeAsync()
        {
            AndonHistory = new ObservableCollection<GaltaZoAndonCall>(
                await _controller.GetLastTwoAndons(DataStorage.Storage.SelectedAndon));
        }
    }
}
