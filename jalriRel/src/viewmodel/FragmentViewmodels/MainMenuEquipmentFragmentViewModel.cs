/*
 * Drives the main menu asset view: an expandable list of organisations whose equipment is fetched
 * per organisation on demand, plus a flat equipment list whose andon countdown texts UpdateTimers
 * rewrites. GetAssetsForOrganisationAsync fills one organisation's Assets through
 * ListEquipmentController. It is guarded by HasLoadedAssets and by a cancellation token that Pause
 * cancels and replaces. RefreshButtonClick recopies the equipment list from DataStorage and resets
 * each stored organisation so its assets can be loaded again. ListItemClick stores the chosen
 * equipment in DataStorage before navigating to its details.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Threading;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Datamodel;
using static jalriRel.dataproxy.DataStorage;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    public class MainMenuEquipmentFragmentViewModel
    {
        private List<GaltaZoEquipment> _items;
        private ObservableCollection<GaltaZoOrganisation> _expandableItems;

        private CancellationTokenSource _cts;
        private readonly ListEquipmentController _controller;

        //====== Style ======
        public string TitleString => AppResources.Assets;
        public string OrganisationString => AppResources.Organisation;
        public string OpenJobsString => AppResources.OpenJobs;
        public string NoItemsFoundString => AppResources.NoDataToDisplay;

        //====== Getter und Setter ======
        public List<GaltaZoEquipment> Items
        {
            get { return _items; }
            // Replaces the list only when given a different reference; no change event is raised.
            set
            {
                if (value == _items) return;
                _items = value;
            }
        }

        public ObservableCollection<GaltaZoOrganisation> ExpandableItems
        {
            get { return _expandableItems; }
            set
            {
                if (value == _expandableItems) return;
                _expandableItems = value;
            }
        }

        public MainMenuEquipmentFragmentViewModel(ICredentialsHandler credentialsHandler)
        {
            if (credentialsHandler == null)
                throw new ArgumentNullException(nameof(credentialsHandler));

            _controller = new ListEquipmentController(credentialsHandler);
            ExpandableItems = _controller.GetOrganisations();
            Items = new List<GaltaZoEquipment>();
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Length of the andon countdown in minutes; UpdateTimers counts down from it.
        /// </summary>
        private double _countdownDurationInMinutes = 10;
        public void Pause()
        {
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }

        public async Task GetAssetsForOrganisationAsync(int orgIndex)
        {
            CancellationToken token = _cts.Token;
            // orgIndex must be within ExpandableItems, or the indexer throws before any state
            // changes.
            var selectedOrg = ExpandableItems[orgIndex];
            // Set before the load, so a second tap while it runs does not fetch again.
            selectedOrg.HasLoadedAssets = true;
            try
            {
                var assets = await _controller.GetEquipmentByOrgIdAsync(selectedOrg.Id);
                token.ThrowIfCancellationRequested();

                foreach (var asset in assets)
                {
                    // Adds only assets whose OrganisationId equals the organisation's Id, even
                    // though the fetch was made by that id.
                    if (asset.OrganisationId == selectedOrg.Id)
                    {
                        selectedOrg.Assets.Add(asset);
                    }
                    // Checked per item so a Pause stops filling the list partway through;
                    // HasLoadedAssets is then false again.
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (OperationCanceledException) { selectedOrg.HasLoadedAssets = false; }
        }

        public void ListItemClick(string eqId)
        {
            // The equipment is looked up by id in storage and stored as returned before
            // navigation.
            DataStorage.Storage.SelectedEquipment = DataStorage.Storage.GetEquipmentById(eqId);
            MaintNavigator.Navigator().NavigateEquipmentDetails();
        }

        public void RefreshButtonClick()
        {
            // A null or an empty storage list both give an empty Items.
            if (DataStorage.Storage.Equipment != null && DataStorage.Storage.Equipment.Count > 0)
            {
                Items = new List<GaltaZoEquipment>(DataStorage.Storage.Equipment);
            }
            else
            {
                Items = new List<GaltaZoEquipment>();
            }


            // Each stored organisation is collapsed and marked as not loaded, with an empty asset
            // list.
            foreach (var org in DataStorage.Storage.LeveledAssetOrganisations)
            {
                org.IsExpanded = false;
                org.HasLoadedAssets = false;
                org.Assets = new List<GaltaZoEquipment>();
            }
        }

        public void SettingsButtonClick()
        {
            MaintNavigator.Navigator().NavigateSettings();
        }

        public void UpdateTimers(bool increment)
        {
            if (Items != null)
            {
                foreach (GaltaZoEquipment item in Items)
                {
                    // A null item ends the whole pass, so items after it keep their old text.
                    if (item == null)
                        return;

                    if (item.DisplayAndonTimer)
                    {
                        // A ProblemDuration of -1 clears the text.
                        if (item.ProblemDuration == -1) { item.ProblemTimeCounter = ""; }
                        else if (Math.Floor(_countdownDurationInMinutes - item.ProblemDuration) > 0)
                        {
                            item.ProblemTimeCounter = Math.Floor(_countdownDurationInMinutes - item.ProblemDuration) + " min";

                            if (increment)
                            {
                                item.ProblemDuration += 0.1;
                            }
                        }
                        else { item.ProblemTimeCounter = "0 min"; }
                    }
                }
            }
        }
    }
}
