/*
 * Backs the andon details page. It reloads the selected andon's equipment and that andon's last
 * two andons into shared storage, and asks for confirmation before opening fault report creation.
 * ResumeAsync reads DataStorage.Storage.SelectedAndon, so an andon must be selected first; both
 * results are written back to storage rather than returned.
 */
using System;
using System.Threading.Tasks;
using JetBrains.Annotations;
using jalriRel.Controller.view;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Datamodel;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
  public class AndonDetailsViewModel
  {
    private readonly IDialogService _dialogService;
    private readonly controller.view.ListEquipmentController _eqController;
    private readonly controller.view.AndonController _controller;
    public string TitleString { get { return AppResources.AndonDetails; } }
    public string GeneralFragmentTitleString { get { return AppResources.General; } }
    public string AdditionalFragmentTitleString { get { return AppResources.Additional; } }
    public string ResetButtonString { get { return AppResources.ResetAndonStatus; } }
    public AndonDetailsViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
    {
      if (dialogService == null)
      {
        throw new ArgumentNullException("dialogService");
      }
      if (credentialsHandler == null)
      {
        throw new ArgumentNullException("credentialsHandler");
      }
      _dialogService = dialogService;
      _eqController = new controller.view.ListEquipmentController(credentialsHandler);
      _controller = new controller.view.AndonController(credentialsHandler);
    }
    public async Task ResumeAsync()
    {
      // Stored as the selected equipment, which the fault report view model later reads for its id
      // and default start time.
      DataStorage.Storage.SelectedEquipment = await _eqController.GetSingleEquipmentByIdAsync(DataStorage.Storage.SelectedAndon.EquipmentId);
      // Awaited after the equipment call, so the two requests run one after the other.
      DataStorage.Storage.SelectedAndon.LastTwoAndons = await _controller.GetLastTwoAndons(DataStorage.Storage.SelectedAndon);
    }
    //Create alert dialog for reset confirmation,
    //when positive button is pressed fault report creation is opened.
    public void ResetButtonClick()
    {
      // Cancel only closes the dialog; OK opens fault report creation, and this method itself
      // sends nothing to the backend.
      _dialogService.CreateTwoButtonDialog(
        AppResources.Confirm,
        AppResources.TextConfirmResetAndon,
        AppResources.Cancel,
        AppResources.Ok,
        () =>
        {
          return 0;
        },
        () =>
        {
          MaintNavigator.Navigator().NavigateCreateFaultReport(false);
          return 0;
        });
    }
  }
}
