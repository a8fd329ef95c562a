/*
 * Lists the documents attached to the selected equipment, opens one by downloading it to external
 * storage and handing it to an app matched by MIME type, and uploads a new one picked through the
 * system file chooser. The view model loads the file list in ResumeAsync, and UpdateView copies
 * its Files into the adapter. That reload runs on resume, on swipe refresh, after a successful
 * upload and whenever the file transfer raises its callback. The refresh and callback handlers are
 * attached in OnResume and detached in OnPause. An upload takes two steps: the chooser starts with
 * RequestCodeChooseFile, and the picked URI returns in OnActivityResult, which asks for a
 * description before sending the bytes.
 */
using System;
using System.Net;
using System.IO;
using Android.OS;
using Android.Views;
using Android.Widget;
using FenreRa.UI.Components;
using FenreRa.dataproxy;
using jalriRel.Dataproxy;
using jalriRel.datamodel;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Webkit;
using Java.IO;
using Android.Net;
using jalriRel.dataproxy;
using Android.Support.V4.Widget;
using FenreRa.controller.view;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Threading.Tasks;

namespace FenreRa.UI.Fragments
{
    //It is important that this class does not expose any methods available to Java. If it does, the same method may 
    //be called indirectly by Xamarin, resulting in race conditions. 
    public class EquipmentDocumentsFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// Request code passed to StartActivityForResult and checked in OnActivityResult; a result
        /// carrying any other code is ignored.
        /// </summary>
        private const int RequestCodeChooseFile = 3;

        private readonly int _positionInTabArray;
        /// <summary>
        /// Root of external storage, set in the constructor; downloads are written straight into it
        /// under the last segment of their URL, so a later download with the same file name
        /// replaces the earlier one.
        /// </summary>
        private readonly Java.IO.File _filePath;
        private TextView _noItemsFoundTxt;
        private ListView _list;
        private ArrayFileAdapter _adapter;
        private ImageButton _newDocumentButton;
        private SwipeRefreshLayout _swipeContainer;
        /// <summary>
        /// Performs uploads; its CallbackAction triggers a refresh, but only while subscribed
        /// between OnResume and OnPause.
        /// </summary>
        private GaltaZoFileTransfer _fileTransfer;
        private EquipmentFragmentDocumentsViewModel _viewModel;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.fragment_equipment_documents, container, false);

            CredentialsHandlerAndroid handler = new CredentialsHandlerAndroid(Activity);

            // The view model, the adapter's view model and the file transfer all share this one
            // credentials handler.
            _viewModel = new EquipmentFragmentDocumentsViewModel(handler, new DialogCreator(Activity));

            _adapter = new ArrayFileAdapter(new JobFragmentDocumentsViewModel(handler, new DialogCreator(Activity)), Activity, 
                                            new System.Collections.Generic.List<GaltaZoFile>());

            _noItemsFoundTxt = view.FindViewById<TextView>(Resource.Id.fragment_equipment_documents_no_document_found_text_view);
            _noItemsFoundTxt.Text = _viewModel.NoItemsFoundString;

            _newDocumentButton = view.FindViewById<ImageButton>(Resource.Id.fragment_equipment_documents_new_button);
            _newDocumentButton.Click += NewDocumentButtonClick;

            _list = view.FindViewById<ListView>(Resource.Id.fragment_equipment_documents_list_view);
            _list.Adapter = _adapter;
            _list.ItemClick += ListItemClick;
            _swipeContainer = view.FindViewById<SwipeRefreshLayout>(Resource.Id.fragment_equipment_documents_swipeContainer);
            _fileTransfer = new GaltaZoFileTransfer(handler);

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            // The list is filled only after ResumeAsync completes; SetLoaded then marks the tab as
            // loaded.
            await _viewModel.ResumeAsync();

            UpdateView(_viewModel.Files);
            SetLoaded(true);

            // Subscribed after the first load, so a refresh gesture or transfer callback cannot
            // arrive before the view model has data; OnPause removes both, so each resume adds
            // them once.
            _swipeContainer.Refresh += OnRefresh;
            _fileTransfer.CallbackAction += FileTransferCallback;
        }

        public override void OnPause()
        {
            base.OnPause();
            _swipeContainer.Refresh -= OnRefresh;
            _fileTransfer.CallbackAction -= FileTransferCallback;

        }

        private async void OnRefresh(object sender, EventArgs args)
        {
            // The spinner is forced on so that a refresh started from FileTransferCallback, not by
            // a swipe, also shows progress; it is cleared once the reload has been shown.
            _swipeContainer.Refreshing = true;
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Files);
            _swipeContainer.Refreshing = false;
        }

        public EquipmentDocumentsFragment(int position)
        {
            _positionInTabArray = position;
            _filePath = Android.OS.Environment.ExternalStorageDirectory;
        }

        public override int GetTabPosition()
        {
            return _positionInTabArray;
        }

        //A document was clicked, download it and open based on MIME type
        private async void ListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // The row position indexes the view model's Files directly, relying on the adapter
            // holding the same list in the same order, which UpdateView keeps; a URL whose path
            // ends in /docs/manual.pdf gives the file name manual.pdf.
            string url = _viewModel.Files[e.Position].Url;
            string fileName = Android.Net.Uri.Parse(url).LastPathSegment;
            // The blocking WebClient download runs on a worker thread so the UI thread stays
            // responsive; the chooser starts only after it returns, and only when it succeeded.
            if (await System.Threading.Tasks.Task.Run(() => DownloadFile(url)))
                StartChooser(_filePath + "/" + fileName);
        }

        /// <summary>
        /// Runs on a worker thread from ListItemClick; returns true once the file is saved under
        /// the URL's last path segment, or false after a toast when WebClient reports a
        /// WebException; other exception types reach the caller.
        /// </summary>
        private bool DownloadFile(string url)
        {
            string fileName = Android.Net.Uri.Parse(url).LastPathSegment;
            WebClient client = new WebClient();
            try
            {
                client.DownloadFile(url, _filePath + "/" + fileName);
                return true;
            }
            catch (WebException)
            {
                // A Toast needs a Looper on the calling thread, and a pool thread normally has
                // none, so one is prepared first; a thread that already has one keeps it.
                if (Looper.MyLooper() == null)
                {
                    Looper.Prepare();
                }
                Android.Widget.Toast.MakeText(Activity, _viewModel.FailedToDownloadDocumentString, ToastLength.Short).Show();
                return false;
            }
        }

        private void StartChooser(string path)
        {
            //Figure out what MIME type the file has
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            // This is the same path DownloadFile wrote to, built from the same last path segment.
            Java.IO.File file = new Java.IO.File(path);
            MimeTypeMap mimeTypeMap = MimeTypeMap.Singleton;
            // The extension is everything after the last dot, so "report.v2.pdf" gives "pdf";
            // a name with no dot gives LastIndexOf -1, so the whole name is used.
            string extension = file.Name.Substring(file.Name.LastIndexOf(".") + 1);
            // An unknown extension gives a null MIME type, which is then set on the intent as it
            // is.
            string mimeType = mimeTypeMap.GetMimeTypeFromExtension(extension);

            //Set the intent
            intent.SetDataAndType(Android.Net.Uri.FromFile(file), mimeType);

            //If no app on the phone exists to open the file type, display a Toast
            if (Activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count == 0)
            {
                Android.Widget.Toast.MakeText(Activity, _viewModel.NoAppFoundString, ToastLength.Short).Show();
            } else
            {
                Activity.StartActivity(intent);
            }
        }

        //Posts the adapter refresh to the UI thread to prevent cross-thread access exception
        public void UpdateView(System.Collections.Generic.List<GaltaZoFile> fileList)
        {
            // A null or empty list takes the else branch, which shows the no-items text and
            // empties the adapter, so old rows do not stay when the view model returns nothing.
            if (fileList != null && fileList.Count > 0)
            {
                if (_noItemsFoundTxt.Visibility != ViewStates.Gone)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Gone;
                }
                if (_adapter != null)
                {
                    // The contents are replaced, not merged, so each call mirrors the view model's
                    // Files exactly.
                    _adapter.Clear();
                    _adapter.AddAll(fileList);
                    _adapter.NotifyDataSetChanged();
                    // A second notification is queued on the application's UI synchronization
                    // context so the list also redraws when this method runs off the UI thread.
                    Android.App.Application.SynchronizationContext.Post(_ =>
                        {
                            _adapter.NotifyDataSetChanged();
                        }
                    , null);
                }
            }
            else
            {
                _noItemsFoundTxt.Visibility = ViewStates.Visible;
                _adapter?.Clear();
                _adapter?.NotifyDataSetChanged();
            }
        }

        //The new documentbutton was clicked, so open a file system chooser
        private async void NewDocumentButtonClick(object sender, EventArgs args)
        {
            Intent galleryIntent = new Intent(Intent.ActionGetContent);
            galleryIntent.SetType("*/*");
            Intent intent = Intent.CreateChooser(galleryIntent, _viewModel.FileChooserTitleString);
            await Task.Run(() => StartActivityForResult(intent, RequestCodeChooseFile));
            // The list is reloaded once the chooser call returns; the upload and its own reload
            // happen in OnActivityResult.
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Files);
        }

        public override async void OnActivityResult(int requestCode, int resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);
            // All three conditions must hold, so a cancelled chooser, a missing result or another
            // request code does nothing.
            if (resultCode == (int)Android.App.Result.Ok && data != null && requestCode == RequestCodeChooseFile)
            {
                string description = await _viewModel.DisplayDescriptionDialog();
                // A null description means the dialog was dismissed, so nothing is uploaded and
                // the spinner is never shown.
                if (description == null)
                {
                    return;
                }
                _swipeContainer.Refreshing = true;
                // The list is reloaded only when the upload reports success; on failure the
                // spinner is still cleared.
                if (await TryUploadFileAsync(data.Data, description))
                {
                    await _viewModel.ResumeAsync();
                    UpdateView(_viewModel.Files);
                }
                _swipeContainer.Refreshing = false;
            }
        }

        private async Task<bool> TryUploadFileAsync(Android.Net.Uri uri, string description)
        {
            // Kept when GetFileNameFromUri throws, so a failed name lookup does not stop the
            // upload.
            string name = "placeholderName";
            try
            {
                name = GetFileNameFromUri(Activity, uri);
            } catch(Exception)
            {
            }
            // MIME type reported by the content provider; it is sent along with the bytes.
            string type = Activity.ContentResolver.GetType(uri);
            byte[] fileArray;
            // The whole file is copied into memory because UploadFileAsync takes a byte array;
            // both streams are closed when the block ends.
            using (var stream = Activity.ContentResolver.OpenInputStream(uri))
            using (var memoryStream = new MemoryStream())
            {
                stream.CopyTo(memoryStream);
                fileArray = memoryStream.ToArray();
            }
            try
            {
                // Sends the file against the selected equipment's Id with the "eq-doc" tag; any
                // exception from the upload shows a failure toast and the method returns false.
                return await _fileTransfer.UploadFileAsync(fileArray, 
                                                           null, name, description, 
                                                           DataStorage.Storage.SelectedEquipment.Id, 
                                                           type, "eq-doc");
            }
            catch (Exception)
            {
                Android.Widget.Toast.MakeText(Activity, _viewModel.FailedToUploadDocumentString, ToastLength.Short).Show();
            }
            return false;
        }

        private void FileTransferCallback()
        {
            // The callback may fire off the UI thread, so the refresh is marshalled onto it, and
            // OnRefresh then reloads and redraws.
            Activity.RunOnUiThread(() => OnRefresh(null, null));
        }

        /// <summary>
        /// Queries the content resolver for the URI's DisplayName column and returns the first
        /// row's value, or an empty string when the query returns no rows.
        /// </summary>
        public string GetFileNameFromUri(Context context, Android.Net.Uri uri)
        {
            ICursor cursor = null;
            string name = "";
            string[] projection = { Android.Provider.MediaStore.MediaColumns.DisplayName };
            cursor = context.ContentResolver.Query(uri, projection, null, null, null);

            int nameIndex = cursor.GetColumnIndex(projection[0]);

            if (cursor.MoveToFirst())
            {
                name = cursor.GetString(nameIndex);
            }

            // The cursor is closed before returning on the normal path.
            cursor.Close();
            return name;
        }
    }
}
