/*
 * Backs the account registration form, whose bound fields raise PropertyChanged when they change.
 * RegisterAsync checks the input locally, then posts a sign-up check for the email. Only if that
 * check passes does it post the registration itself. An error or success dialog is shown for each
 * outcome. Both posts run on a worker thread through BackendManager.DoPost, and closing the
 * success dialog returns to the login page through the injected navigation service.
 */
using JetBrains.Annotations;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Net.Http;
using System;
using System.Collections.Generic;
using jalriRel.Controller.view;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Datamodel;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

using jalriRel.Viewmodel.Interface;
using Newtonsoft.Json.Linq;


namespace jalriRel.Viewmodel
{
    public class RegisterViewModel : IRegisterViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Read on every use, so a change to the environment variable applies to the next request;
        /// without it the built-in default host is used, with the script path appended either way.
        /// </summary>
        private static string Host => (Environment.GetEnvironmentVariable("FENRERA_SIGNUP_HOST") ?? "https://prod.backend.example") + "/index.php";

        private const string Url = "/auth/";
        private const string SignUpCheckUrl = "signup_check";
        private const string SignUpUrl = "sign_up";
        private INavigation _navigationService;
        private IDialogService _dialogService;
        private ICredentialsHandler _credentialsHandler;
        private string _accountName;
        private string _email;
        private bool _acceptedAgreement;

        //Constructor, requires any INavigation type class, ICredentialsHandler type class,
        // and IdialogService type class.
        public RegisterViewModel(INavigation navigationService, IDialogService dialogService,
            ICredentialsHandler credentialsHandler)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException("INavigation");
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException("IDialogService");
            }
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException("credentialsHandler");
            }
            _navigationService = navigationService;
            _dialogService = dialogService;
            _credentialsHandler = credentialsHandler;
        }

        //strings that are used in View

        public string TitleString { get { return AppResources.Register; } }
        public string AccountNameText { get { return AppResources.AccountCompanyName; } }
        public string EmailText { get { return AppResources.Email; } }
        public string InfoText { get { return AppResources.TextRegisterInfo; } }
        public string AgreementText { get { return AppResources.TextRegisterConfirmation; } }
        public string NoAuthorityText { get { return AppResources.TextRegisterAuthRequired; } }
        public string RegisterButtonText { get { return AppResources.RegisterAccount; } }
        //Binded two-way data from the Register View

        public string AccountName
        {
            get { return _accountName; }
            set
            {
                // Null is ignored, so the field keeps its last text, and the event fires only for
                // a real change.
                if (value != null && (_accountName != value))
                {
                    _accountName = value;

                    OnPropertyChanged();
                }
            }
        }

        public string Email
        {
            get { return _email; }
            set
            {
                if (value != null && (_email != value))
                {
                    _email = value;

                    OnPropertyChanged();
                }
            }
        }

        public bool AcceptedAgreement
        {
            get { return _acceptedAgreement; }
            set
            {
                // Unlike the text properties, this raises PropertyChanged on every set, even when
                // the value is the same.
                _acceptedAgreement = value;

                OnPropertyChanged();
            }
        }

        //Method called from fragment,
        //First checks if everything is filled correctly
        //If not, error dialog will be shown
        //If everything is correct, register check backend call will be sent
        //If check succeeds,
        //Account feedback form will be sent.
        public async Task RegisterAsync()
        {
            // Both checks run before any network call; an email such as "a@b" passes because it
            // has an at sign and three characters.
            if (!IsValidEmail(Email) || !IsValidAccount(AccountName))
            {
                DisplayErrorMessage(AppResources.FailedToRegister);
                return;
            }
            if (!AcceptedAgreement)
            {
                DisplayErrorMessage(NoAuthorityText);
                return;
            }
            // The registration is posted only when the check returns true; any other outcome shows
            // the generic failure message.
            var registerCheck = await CheckRegistrationWorks();
            if (registerCheck)
            {
                var sendRegister = await SendRegistrationAsync();
                if (sendRegister)
                {
                    DisplaySuccessMessage();
                }
                else
                {
                    DisplayErrorMessage(AppResources.FailedToRegister);
                }
            }
            else
            {
                DisplayErrorMessage(AppResources.FailedToRegister);
            }
        }
        //Error dialog is shown with the given message.
        private void DisplayErrorMessage(string message)
        {
            _dialogService.CreateSingleButtonDialog(
                AppResources.Error,
                message,
                AppResources.Close,
                () =>
                {
                    return 0;
                });
        }

        //Success dialog is shown,
        //When close button is pressed,
        //Login page is opened again
        private void DisplaySuccessMessage()
        {
            _dialogService.CreateSingleButtonDialog(
                AppResources.Success,
                AppResources.TextRegisterSuccess,
                AppResources.Close,
                () =>
                {
                    // Navigates only when the user closes the dialog, not when it is shown.
                    _navigationService.NavigateLogin();
                    return 0;
                });
        }
        //Method that sends backend call,
        //Email shouldnt be in use already
        private async Task<bool> CheckRegistrationWorks()
        {
            // DoPost returns its response directly, so it runs inside Task.Run to keep the
            // caller's thread free while it waits.
            return await Task.Run(() =>
            {
                List<KeyValuePair<string, string>> body = new List<KeyValuePair<string, string>>()
                {
                  new KeyValuePair<string, string>("field","email"),
                  new KeyValuePair<string, string>("value",Email)

                };
                var response = BackendManager.DoPost(Host + Url + SignUpCheckUrl, body, false, true, true);
                // Any response text containing a 0 character counts as a failed check; everything
                // else counts as success.
                if(!response.Contains("0"))
                {
                    return true;
                }
                return false;
            });
        }
        //Method that sends account feedback form,
        //With accountname,email and source = mob.
        private async Task<bool> SendRegistrationAsync()
        {
            return await Task.Run(() =>
            {
                List<KeyValuePair<string, string>> body = new List<KeyValuePair<string, string>>()
                {
                    new KeyValuePair<string, string>("acc_name",AccountName),
                    new KeyValuePair<string, string>("email",Email),
                    new KeyValuePair<string, string>("src","mob"),
                };
                var response = BackendManager.DoPost(Host + Url + SignUpUrl, body, false, true, true);
                // Success here needs a 1 somewhere in the response text, while the check above
                // fails on a 0.
                return response.Contains("1");
            });
        }

        //These are basic local methods to check that email and account follow acceptable formula.

        private bool IsValidAccount(string account)
        {
            // Only the length is checked: three or more characters, so "abc" passes and "ab"
            // fails.
            return account != null && account.Length >= 3;
        }
        private bool IsValidEmail(string email)
        {
            // Any text of three or more characters holding an at sign passes; no other structure
            // is checked.
            return email != null && email.Contains("@") && email.Length >= 3;
        }
        public event PropertyChangedEventHandler PropertyChanged;

        [NotifyPropertyChangedInvocator]
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // The caller's member name fills propertyName, so the setters above report their own
            // property names.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
