/*
 * Shows the prompt for a newly received call. Andon and logistics calls get the same Close and
 * View choices and differ only in the dialog title and text. Close finishes the current page
 * through the navigator, and View opens the respond page for the given call id and message.
 */
using System;
using jalriRel.Controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
  public class DialogViewModel
  {
    private readonly IDialogService _dialogService;
    public DialogViewModel(IDialogService dialogService)
    {
      if (dialogService == null)
      {
        throw new ArgumentNullException("dialogService");
      }
      _dialogService = dialogService;
    }

    //Dialog, called when new andon is received,
    //when view button is clicked new page is freshly opened for selected andon.
    public void Resume(bool isLogistics,string callId,string message)
    {
      // isLogistics only chooses the wording; both branches pass callId and message on unchanged.
      if (!isLogistics)
      {
        _dialogService.CreateTwoButtonDialog(
        AppResources.Andon,
          AppResources.NewAndonReceived,
          AppResources.Close,
          AppResources.View,
          ()=>
          {
            MaintNavigator.Navigator().Finish();
            return 0;
          },
          ()=>
          {
            MaintNavigator.Navigator().NavigateRespondPage(callId, message);
            return 0;
          });
      }
      else
      {
        _dialogService.CreateTwoButtonDialog(
            AppResources.Logistics,
            AppResources.NewLogisticsReceived,
            AppResources.Close,
            AppResources.View,
            () =>
            {
              MaintNavigator.Navigator().Finish();
              return 0;
            },
            () =>
            {
              MaintNavigator.Navigator().NavigateRespondPage(callId, message);
              return 0;
            });
      }
    }
  }
}
