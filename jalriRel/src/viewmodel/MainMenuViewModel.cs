/*
 * Backs the main menu screen: it exposes localized labels, preloads data when the menu is shown
 * again, and asks for confirmation before quitting on a back press. ResumeAsync and
 * PreloadAndonDataAsync read tokens from a shared CancellationTokenSource that Pause cancels and
 * then replaces. Login-page data is loaded only while DataStorage.Storage.HasLoadedData is false,
 * and the Andon lists only when the current user has that module active.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using jalriRel.Controller.view;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.viewmodel
{
    public class MainMenuViewModel
    {
        private readonly ICredentialsHandler _credentialsHandler;
        private readonly IDialogService _dialogService;
        /// <summary>
        /// Replaced on every Pause, so a token read before Pause stays cancelled and tokens read
        /// afterwards are not.
        /// </summary>
        private CancellationTokenSource _cts;

        public string TitleString => AppResources.MainMenu;

        public string NoModulesFoundString => AppResources.NoModules;

        public string AssetsString => AppResources.Assets;

        public string JobsString => AppResources.Jobs;

        public string AndonString => AppResources.Andon;

        public MainMenuViewModel(ICredentialsHandler credentialsHandler, IDialogService dialogService)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(_credentialsHandler));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
            _credentialsHandler = credentialsHandler;
            _dialogService = dialogService;
            _cts = new CancellationTokenSource();
        }

        /// <summary>
        /// Preloads data, only to be used after navigation back to the main menu
        /// </summary>
        public async Task ResumeAsync()
        {
            // The token is not passed to the controllers, so cancellation is only noticed after
            // each load completes. Every exception, including the OperationCanceledException from
            // a cancelled token, is swallowed by the empty catch, so callers never see a failure.
            var token = _cts.Token;
            var controller = new DataController(_credentialsHandler);

            try
            {
                if (!DataStorage.Storage.HasLoadedData)
                {
                    await controller.LoadDataFromLoginPage();
                    token.ThrowIfCancellationRequested();
                    // Set only when the load finished without a Pause in between, so a cancelled
                    // or failed load is retried on the next resume.
                    DataStorage.Storage.HasLoadedData = true;
                }

                if (DataStorage.Storage.CurrentUser.GetModuleActiveByParam(GaltaZoUser.ModuleParamAndon))
                {
                    await PreloadAndonDataAsync();
                    token.ThrowIfCancellationRequested();
                }
            }
            catch (Exception)
            {}
        }

        /// <summary>
        /// Cancels background data loading
        /// </summary>
        public void Pause()
        {
            // Cancelling first stops an in-flight resume at its next check; the new source lets
            // the next ResumeAsync run normally.
            _cts.Cancel();
            _cts = new CancellationTokenSource();
        }

        private async Task PreloadAndonDataAsync()
        {
            var controller = new AndonController(_credentialsHandler);
            var token = _cts.Token;
            try
            {
                await controller.LoadAll();
                token.ThrowIfCancellationRequested();

                await controller.LoadQueue();
                token.ThrowIfCancellationRequested();
            }
            catch (Exception)
            {}
        }

        public void BackPressed()
        {
            // If storage has the back button disabled, the press is ignored and no dialog appears.
            // The first callback does nothing, the second asks the navigator to quit, and both
            // return 0.
            if (!DataStorage.Storage.IsBackButtonDisabled)
            {
                // Show dialog box
                _dialogService.CreateTwoButtonDialog(
                    AppResources.Confirm, 
                    AppResources.TextConfirmQuit, 
                    AppResources.Cancel, 
                    AppResources.Ok,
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
        }
    }
}
