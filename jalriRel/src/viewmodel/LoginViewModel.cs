/*
 * Drives the login screen. It takes credentials either from the stored handler or from its public
 * fields, normalises the server address and rejects missing values. It then runs the blocking
 * login request on a background task, and on success saves the credentials and address and
 * navigates to the main menu or to the respond page for a pending andon call. It also sets the UI
 * culture from the stored language and handles register, address reset and quit confirmation.
 */
using System;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.Dataproxy;
using jalriRel.dataproxy;
using jalriRel.Resources;
using System.ComponentModel;
using jalriRel.navigation;

namespace jalriRel.viewmodel
{
    public class LoginViewModel : INotifyPropertyChanged
    {
        public LoginViewModel(ICredentialsHandler credentialsHandler, IDialogService dialogService)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            _credentialsHandler = credentialsHandler;
            _dialogService = dialogService;

            Remember = true;

            // A non-empty stored address prefills Url and sets IsUrlStored; otherwise they stay
            // null and false.
            if (!string.IsNullOrEmpty(_credentialsHandler.GetUrl()))
            {
                IsUrlStored = true;
                Url = _credentialsHandler.GetUrl();
            }
        }

        public string TitleString => AppResources.Login;
        public string LoginButtonString => AppResources.Login;
        public string RegisterButtonString => AppResources.Register;
        public string ClearAddressButtonString => AppResources.ClearAddressButton;
        public string UsernameString => AppResources.Username;
        public string PasswordString => AppResources.Password;
        public string AddressString => AppResources.Address;

        public string Message;
        public string AndonCallId;

        public string Username;
        public string Password;
        public string Url;
        public bool Remember;
        public bool IsUrlStored { get; private set;}

        public void SetLocale()
        {
            // Writes the stored language back to the handler, then builds a culture from it. Any
            // failure, such as a null or unknown culture name, falls back to en-US.
            _credentialsHandler.SetLanguage(_credentialsHandler.GetLanguage());
            try
            {
                AppResources.Culture = new System.Globalization.CultureInfo(_credentialsHandler.GetLanguage());
            }
            catch
            {
                AppResources.Culture = new System.Globalization.CultureInfo("en-US");
            }
        }

        public async Task<string> Login(bool usingSavedCredentials, bool redirect, bool redirectToRespondPage)
        {
            string username;
            string password;
            string url;
            if (usingSavedCredentials)
            {
                username = _credentialsHandler.GetUsername();
                password = _credentialsHandler.GetPassword();
                url = _credentialsHandler.GetUrl();
            }
            else
            {
                username = Username;
                password = Password;
                url = Url;
            }

            // Example: an address abc becomes abc/index.php, which gives the login URL
            // abc/index.php/auth/login.
            if (!string.IsNullOrEmpty(url) && !url.Contains("/index.php")) url = url + "/index.php";
            if (url == "prod.example/index.php") url = "https://" + url;

            string loginUrl;

            // A null address returns "404" before validation, so no dialog appears. An empty
            // address continues and is reported below.
            if (url != null)
                loginUrl = url + "/auth/login";
            else
                return "404";

            string errorMessage = "";

            // Collects every missing value into one message, one line each, and returns null after
            // the dialog without contacting the server.
            if (string.IsNullOrEmpty(username))
            {
                errorMessage = errorMessage + AppResources.TextInsertUsername + "\n";
            }
            if (string.IsNullOrEmpty(password))
            {
                errorMessage = errorMessage + AppResources.TextInsertPassword + "\n";
            }
            if (string.IsNullOrEmpty(url))
            {
                errorMessage = errorMessage + AppResources.TextInsertUrl;
            }
            if (errorMessage != "")
            {
                _dialogService.CreateSingleButtonDialog(AppResources.Error, errorMessage, AppResources.Close, () =>
                {
                    return 0;
                });
                return null;
            }

            var response = await TryLoginAsync(loginUrl, username, password);

            if (response == BackendManager.LoginSuccess)
            {
                DataStorage.Storage.UserIsLoggedIn = true;
                // The saved address is the normalised one, including /index.php.
                _credentialsHandler.SaveCredentials(username, password);
                _credentialsHandler.SaveUrl(url);
                if (redirect)
                {
                    // Only redirect together with redirectToRespondPage and a non-null call id
                    // opens the respond page; every other successful path opens the main menu.
                    if (redirectToRespondPage)
                    {
                        // With no call id there is nothing to respond to, so only the main menu
                        // opens.
                        if (AndonCallId == null)
                        {
                            MaintNavigator.Navigator().NavigateMainMenu();
                        }
                        else
                        {
                            MaintNavigator.Navigator()
                                .NavigateRespondPage(AndonCallId, Message);
                        }
                    }
                    else
                    {
                        MaintNavigator.Navigator().NavigateMainMenu();
                    }
                }
                else
                {
                    MaintNavigator.Navigator().NavigateMainMenu();
                }
                
            }
            else
            {
                _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.LoginError, AppResources.Close, () =>
                {
                    return 0;
                });
            }
            // Returns the backend's response string. Missing input gives null and a null address
            // gives "404".
            return response;
        }

        private async Task<string> TryLoginAsync(String url, String username, String password)
        {
            // Runs the blocking request on a long-running task so the caller's thread is not held.
            // On success the password is also stored on the current user inside that task.
            return await Task.Factory.StartNew(() =>
            {
                string output = BackendManager.DoRequest(url, username, password);
                if (output == BackendManager.LoginSuccess)
                {
                    DataStorage.Storage.CurrentUser.Password = password;
                }
                return output;
            }, TaskCreationOptions.LongRunning);
        }

        public bool TryConfUrl()
        {
            string url = _credentialsHandler.GetUrl();
            // True whenever any address is stored, even an empty string.
            return url != null;
        }

        public void LoginButtonClick()
        {
        }

        public void RegisterButtonClick()
        {
            MaintNavigator.Navigator().NavigateRegister();
        }

        public void ResetAddressButtonClick()
        {
            _credentialsHandler.ClearUrl();
        }
        public void BackPressed()
        {
            // Asks the user to confirm quitting; only OK quits the application.
            _dialogService?.CreateTwoButtonDialog(AppResources.Confirm, AppResources.TextConfirmQuit,
             AppResources.Cancel, AppResources.Ok,
             () =>
             {
                 return 0;
             },
             () =>
             {
                 MaintNavigator.Navigator().QuitApplication();
                 return 0;
             });
        }
        public event PropertyChangedEventHandler PropertyChanged;
        public void NotifyPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
        private readonly ICredentialsHandler _credentialsHandler;
        private readonly IDialogService _dialogService;
    }
}
