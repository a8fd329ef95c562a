/*
 * Supplies the job documents screen with its file list, its label texts and a description prompt.
 * Documents is a plain auto-property with no change notification, so the view must read it again
 * after awaiting a load. Each load fetches the files of the job selected in DataStorage, read at
 * call time rather than captured in the constructor. DisplayDescriptionDialog hands the prompt
 * texts to the injected dialog service and returns its answer.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.Controller.view;

namespace jalriRel.Viewmodel.FragmentViewmodels
{
    /// <summary>
    /// View model for the job documents screen. Documents are filled by ResumeAsync and
    /// RefreshAsync.
    /// </summary>
    public class JobFragmentDocumentsViewModel
    {
        private readonly DataController _controller;
        private readonly IDialogService _dialogService;

        public JobFragmentDocumentsViewModel(ICredentialsHandler credentialsHandler, IDialogService dialogService)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }

            _controller = new DataController(credentialsHandler);
            _dialogService = dialogService;

            // Starts as an empty list so the view can read Documents before the first load.
            Documents = new List<GaltaZoFile>();
        }

        public async Task ResumeAsync()
        {
            // The controller's result replaces Documents as returned, with no fallback to the
            // previous list.
            Documents = await _controller.GetJobFilesAsync(DataStorage.Storage.SelectedJob.Id);
        }

        public async Task RefreshAsync()
        {
            // Does exactly what ResumeAsync does; the two methods differ only in name.
            Documents = await _controller.GetJobFilesAsync(DataStorage.Storage.SelectedJob.Id);
        }

        /// <summary>
        /// Passes the upload title, description prompt, Ok and Cancel labels and description text
        /// to the service; what the returned string holds on cancel is decided by the service.
        /// </summary>
        public async Task<string> DisplayDescriptionDialog()
        {
            return await
                _dialogService.CreateDialogWithEditTextAndTwoButtons(AppResources.UploadDocument, AppResources.TextAddDescription, AppResources.Ok, AppResources.Cancel, AppResources.Description);
        }

        public string AddDocumentString => AppResources.AddDocument;
        public string UploadDocumentString => AppResources.UploadDocument;
        public string AddDescriptionString => AppResources.TextAddDescription;
        public string DescriptionString => AppResources.Description;
        public string CancelString => AppResources.Cancel;
        public string OkString => AppResources.Ok;
        public string NoAppFoundString => AppResources.TextNoAppFound;
        public string DownloadFailedString => AppResources.FailedToDownloadDocument;
        public string UploadFailedString => AppResources.FailedToUploadDocument;
        public string ChooseFileString => AppResources.ChooseAFile;
        public string IdString => AppResources.Id;
        public string CreatedString => AppResources.Created;
        public string NameString => AppResources.Name;
        /// <summary>
        /// Uses the same NoDataToDisplay text as the other screens' empty states.
        /// </summary>
        public string NoItemsFoundString => AppResources.NoDataToDisplay;
        public List<GaltaZoFile> Documents { get; set; }
    }
}
