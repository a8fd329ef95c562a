/*
 * Holds actions shared by pages with a common top bar: a loading label, a home button that opens
 * the main menu, and a logout button guarded by a confirmation dialog. Logout runs only from that
 * dialog's OK callback. It clears stored credentials, the saved URL and the shared user state
 * before the login page is shown.
 */
using System;
using jalriRel.Controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
  public class BaseActivityViewModel
  {
    private readonly IDialogService _dialogService;
    private readonly ICredentialsHandler _credentialsHandler;
    /// <summary>
    /// Set once when the instance is created, so it keeps the language that was active at that
    /// time.
    /// </summary>
    public string LoadingString { get; } = AppResources.Loading + "...";

    public BaseActivityViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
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
      _credentialsHandler = credentialsHandler;
    }

    //Shows dialog when logut button is clicked, and logs out if positive button is pressed.
    public void LogoutButtonClick()
    {
      _dialogService.CreateTwoButtonDialog(
                AppResources.Confirm,
                AppResources.TextConfirmLogout,
                AppResources.Cancel,
                AppResources.Ok,
                () =>
                {
                  return 0;
                },
                () =>
                {
                  Logout();
                  return 0;
                });
    }

    //Navigation request to main menu
    public  void HomeButtonClick()
    {
      MaintNavigator.Navigator().NavigateMainMenu();
    }

    //Basic logout method to remove credentials from devices storage,
    //and to begin login page again.
    private  void Logout()
    {
      // Credentials and URL are cleared first. Then the user is replaced with an empty one, the
      // logged-in flag is lowered and storage variables are reset, all before navigating to login.
      _credentialsHandler.RemoveCredentials();
      _credentialsHandler.ClearUrl();

      DataStorage.Storage.CurrentUser = new GaltaZoUser();
      DataStorage.Storage.UserIsLoggedIn = false;

      DataStorage.Storage.InitializeVariables();
      MaintNavigator.Navigator().NavigateLogin();
    }
  }
}
