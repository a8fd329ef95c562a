/*
 * Backs the settings screen. It offers three display languages keyed by culture name and applies a
 * chosen one by storing it through the credentials handler, setting AppResources.Culture and
 * opening the main menu. After confirmation it logs the user out by clearing the credentials, the
 * server address and the cached session data, then returns to login.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using jalriRel.Controller.view;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.dataproxy;
using jalriRel.navigation;

namespace jalriRel.Viewmodel
{
    public class SettingsViewModel
    {
        private readonly IDialogService _dialogService;
        private readonly ICredentialsHandler _credentialsHandler;

        public string TitleString
        {
            get { return AppResources.Settings; }
        }

        public string ClearButtonString
        {
            get { return AppResources.ClearAddressButton; }
        }

        public string SelectLanguageButtonString
        {
            get { return AppResources.SelectLanguage; }
        }

        public Dictionary<string, string> Languages { get; }

        public SettingsViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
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
            _credentialsHandler = credentialsHandler;

            Languages = new Dictionary<string, string>
            {
                {"fi-FI", "Suomi"},
                {"en-US", "English"},
                {"sv-SE", "Svenska"}
            };
        }

        /*
         * Clears the address and removes saved credentials.
        */
        public void ClearButtonClick()
        {
            // The first callback belongs to Cancel and does nothing; only the second, on Ok, runs
            // LogOut.
            _dialogService.CreateTwoButtonDialog(AppResources.Confirm, AppResources.TextConfirmLogout,
                AppResources.Cancel, AppResources.Ok, () =>
                {
                    return 0;
                }, () =>
                {
                    LogOut();
                    return 0;
                });
        }

        public async void SelectLanguageButtonClickAsync()
        {
            string answer = await _dialogService.CreateLanguageDialogAsync(AppResources.SelectLanguage, Languages.Values.ToList());
            // The chosen display name is mapped back to its culture code by position, relying on
            // Keys and Values listing entries in matching order: if Values lists "Svenska" third,
            // the third key, "sv-SE", is stored. An answer not in the list gives index -1 and the
            // indexer throws, and in an async void method the caller cannot await or catch that
            // exception.
            _credentialsHandler.SetLanguage( (Languages.Keys.ToList())[Languages.Values.ToList().IndexOf(answer)]);
            // The culture is built from the value just stored and read back from the handler, so
            // resources switch language before the main menu is opened.
            AppResources.Culture =  new System.Globalization.CultureInfo(_credentialsHandler.GetLanguage());
            MaintNavigator.Navigator().NavigateMainMenu();
        }

        /// <summary>
        /// Resets the shared DataStorage to an empty user and a logged-out state before navigating,
        /// so the login screen starts without the previous session's data.
        /// </summary>
        private void LogOut()
        {
            _credentialsHandler.RemoveCredentials();
            _credentialsHandler.ClearUrl();
            DataStorage.Storage.CurrentUser = new datamodel.GaltaZoUser();
            DataStorage.Storage.UserIsLoggedIn = false;
            DataStorage.Storage.InitializeVariables();
            MaintNavigator.Navigator().NavigateLogin();
        }
    }
}
