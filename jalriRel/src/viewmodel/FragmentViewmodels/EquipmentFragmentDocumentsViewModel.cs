/*
 * Fetches the file list of the equipment held in DataStorage through a DataController, and asks
 * through the dialog service for a description before an upload. The view reads the localized
 * label properties and Files. The list only reflects the current equipment after ResumeAsync has
 * finished.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.Resources;
using jalriRel.dataproxy;
using jalriRel.Controller.view;


namespace jalriRel.Viewmodel.FragmentViewmodels
{
    /// <summary>
    /// Lists documents of the selected equipment and asks for a description when uploading.
    /// </summary>
    public class EquipmentFragmentDocumentsViewModel
    {
        private readonly DataController _controller;
        private readonly IDialogService _dialogService;

        /// <summary>
        /// Each label property reads AppResources on every get; nothing is cached in this class.
        /// </summary>
        public string IdString
        {
            get { return AppResources.Id; }
        }
        public string NameString
        {
            get { return AppResources.Name; }
        }
        public string CreatedString
        {
            get { return AppResources.Created; }
        }
        public string FileChooserTitleString
        {
            get { return AppResources.ChooseAFile; }
        }
        public string UploadString
        {
            get { return AppResources.UploadDocument; }
        }
        public string DescriptionString
        {
            get { return AppResources.Description; }
        }
        public string CancelString
        {
            get { return AppResources.Cancel; }
        }
        public string OkString
        {
            get { return AppResources.Ok; }
        }
        public string NoItemsFoundString
        {
            get { return AppResources.NoDataToDisplay; }
        }
        public string FailedToDownloadDocumentString
        {
            get { return AppResources.FailedToDownloadDocument; }
        }

        public string FailedToUploadDocumentString
        {
            get { return AppResources.FailedToUploadDocument; }
        }

        public string NoAppFoundString
        {
            get { return AppResources.TextNoAppFound; }
        }

        /// <summary>
        /// Files starts as an empty list, so the view can read it before the first ResumeAsync
        /// without a null check.
        /// </summary>
        public List<GaltaZoFile> Files { get; private set; }

        /// <summary>
        /// Both arguments are checked before any field is set, so a null argument throws without
        /// leaving a partly built instance.
        /// </summary>
        public EquipmentFragmentDocumentsViewModel(ICredentialsHandler credentialsHandler, IDialogService dialogService)
        {
            if (credentialsHandler == null)
            {
                throw new ArgumentNullException(nameof(credentialsHandler));
            }
            if (dialogService == null)
            {
                throw new ArgumentNullException(nameof(dialogService));
            }
           
            // The credentials handler is used only to build this DataController and is not kept as
            // a field.
            _controller = new DataController(credentialsHandler);
            _dialogService = dialogService;
            Files = new List<GaltaZoFile>();
        }

        public async Task ResumeAsync()
        {
            // Replaces the list, so a view holding the old list must re-read Files.
            Files = await _controller.GetEquipmentFilesAsync(DataStorage.Storage.SelectedEquipment.Id);
        }
        /// <summary>
        /// Returns whatever the edit-text dialog yields; its value on Cancel depends on the dialog
        /// service.
        /// </summary>
        public async Task<string> DisplayDescriptionDialog()
        {
            // Nothing is checked or trimmed here, so an empty or null result reaches the caller
            // exactly as the dialog gives it.
            return await _dialogService.CreateDialogWithEditTextAndTwoButtons(AppResources.UploadDocument,
                AppResources.TextAddDescription, AppResources.Ok, AppResources.Cancel, AppResources.Description);
        }
    }
}
