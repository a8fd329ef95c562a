/*
 * Lists a job's documents and lets the user open or add them. Tapping a row downloads the file on
 * a worker thread to the external storage root, then offers it to an app that can view its MIME
 * type. The add button opens a system file picker; the chosen file is read into memory, given a
 * description and uploaded to the selected job, after which the list reloads. Pull-to-refresh and
 * the file transfer callback both go through OnRefresh, which reloads from the view model. The
 * callback is attached on resume and detached on pause.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Database;
using Android.Net;
using Android.OS;
using Android.Runtime;
using Android.Support.V4.Widget;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Java.IO;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using Exception = System.Exception;
using Uri = Android.Net.Uri;
using File = Java.IO.File;
using FenreRa.dataproxy;
using FenreRa.UI.Components;
using System.Collections.Generic;

namespace FenreRa.UI.Fragments
{
    public class JobInfoDocumentsFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// Request code that OnActivityResult matches to recognize the file picker's result.
        /// </summary>
        private const int RequestCodeChooseFile = 3;

        private readonly int _positionInTabArray;
        private readonly Java.IO.File _filePath;
        private TextView _noItemsFoundTxt;
        private ListView _list;
        private ArrayFileAdapter _adapter;
        private Button _newDocumentButton;
        private SwipeRefreshLayout _swipeContainer;
        private GaltaZoFileTransfer _fileTransfer;
        private JobFragmentDocumentsViewModel _viewModel;

        public JobInfoDocumentsFragment()
        {
            // Downloads are saved directly under the external storage root, and files are opened
            // from the same path.
            _filePath = Android.OS.Environment.ExternalStorageDirectory;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            View view = inflater.Inflate(Resource.Layout.layout_job_fragment_documents, container, false);
            _viewModel = new JobFragmentDocumentsViewModel(
                new CredentialsHandlerAndroid(Activity), new Components.DialogCreator(Activity));

            _fileTransfer = new GaltaZoFileTransfer(new CredentialsHandlerAndroid(Activity));
            // Starts empty; UpdateView fills it once the view model has loaded.
            _adapter = new ArrayFileAdapter(_viewModel, Activity, new List<GaltaZoFile>());


            _noItemsFoundTxt = view.FindViewById<TextView>(Resource.Id.noItemsFound);
            _noItemsFoundTxt.Text = _viewModel.NoItemsFoundString;
            _newDocumentButton = view.FindViewById<Button>(Resource.Id.new_document_button);
            _newDocumentButton.Click += NewDocumentButtonClick;
            _newDocumentButton.Text = _viewModel.AddDocumentString;
            _list = view.FindViewById<ListView>(Resource.Id.documents_list);
            _list.Adapter = _adapter;
            _list.ItemClick += ListItemClick;
            _swipeContainer = view.FindViewById<SwipeRefreshLayout>(Resource.Id.swipe_container);
            _swipeContainer.Refresh += OnRefresh;

            return view;
        }

        public override async void OnResume()
        {
            base.OnResume();
            await _viewModel.ResumeAsync();
            UpdateView(_viewModel.Documents);
            // Unlike the other tabs, SetLoaded(true) runs on every resume, after the documents are
            // shown.
            SetLoaded(true);
            // Refresh is also subscribed in OnCreateView; removing it first keeps OnRefresh
            // attached once however often the fragment resumes, so a pull runs one reload.
            _swipeContainer.Refresh -= OnRefresh;
            _swipeContainer.Refresh += OnRefresh;
            // Paired with the removal in OnPause, so each resume and pause leaves exactly one
            // subscription.
            _fileTransfer.CallbackAction += FileTransferCallback;
        }

        public override void OnPause()
        {
            base.OnPause();
            _fileTransfer.CallbackAction -= FileTransferCallback;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Matches the subscription made in OnCreateView and OnResume.
            _swipeContainer.Refresh -= OnRefresh;
        }

        // -- UI CODE BELOW --

        private async void OnRefresh(object sender, EventArgs args)
        {
            //Show refresh
            _swipeContainer.Refreshing = true;

            await _viewModel.RefreshAsync();
            UpdateView(_viewModel.Documents);

            _swipeContainer.Refreshing = false;
        }

        public int GetTabPosition()
        {
            return _positionInTabArray;
        }

        private async void ListItemClick(object sender, AdapterView.ItemClickEventArgs e)
        {
            // A null entry gives a null URL; any exception while parsing it ends the tap before a
            // download starts.
            string url = _viewModel.Documents[e.Position]?.Url;
            string fileName = string.Empty;
            try
            {
                fileName = Uri.Parse(url).LastPathSegment;
            }
            catch (Exception)
            {
                return;
            }

            //Show refresh
            _swipeContainer.Refreshing = true;

            //Download file
            bool downloaded = await Task.Run(() => DownloadFile(url));

            //Hide refresh
            _swipeContainer.Refreshing = false;

            //Open file
            if (downloaded)
                StartChooser(_filePath + "/" + fileName);
        }

        /// <summary>
        /// Runs on a worker thread; the save path is the storage root plus the URL's last segment,
        /// e.g. ".../docs/report.pdf" becomes "&lt;root&gt;/report.pdf". Returns false, after
        /// saying so, when the download fails.
        /// </summary>
        private bool DownloadFile(string url)
        {
            string fileName = Uri.Parse(url).LastPathSegment;
            WebClient myWebClient = new WebClient();
            try
            {
                myWebClient.DownloadFile(url, _filePath + "/" + fileName);
                return true;
            }
            catch (WebException)
            {
                // Android requires a Looper on the calling thread to show a Toast, and this worker
                // thread has none until Looper.Prepare runs. Only a WebException is turned into
                // false.
                if (Looper.MyLooper() == null)
                {
                    Looper.Prepare();
                }
                Toast.MakeText(Activity, _viewModel.DownloadFailedString, ToastLength.Short).Show();
                return false;
            }
        }

        private void StartChooser(String path)
        {
            Intent intent = new Intent();
            intent.SetAction(Intent.ActionView);
            var file = new File(path);
            MimeTypeMap mime = MimeTypeMap.Singleton;
            // Everything after the last dot is used as the extension, so "report.v2.pdf" gives
            // "pdf".
            var extension = file.Name.Substring(file.Name.LastIndexOf(".") + 1);
            var mimeType = mime.GetMimeTypeFromExtension(extension);
            intent.SetDataAndType(Uri.FromFile(file), mimeType);
            // With no matching activity, StartActivity would throw ActivityNotFoundException, so a
            // toast is shown instead.
            if (Activity.PackageManager.QueryIntentActivities(intent, PackageInfoFlags.MatchDefaultOnly).Count == 0)
            {
                Toast.MakeText(Activity, _viewModel.NoAppFoundString, ToastLength.Short).Show();
                return;
            }

            Activity.StartActivity(intent);
        }

        /// <summary>
        /// An empty or null list shows the "no items" text and empties the list.
        /// </summary>
        public void UpdateView(List<GaltaZoFile> fileList)
        {
            if (fileList != null && fileList.Count > 0)
            {
                // Gone is written only when the text is not already hidden.
                if (_noItemsFoundTxt.Visibility != ViewStates.Gone)
                {
                    _noItemsFoundTxt.Visibility = ViewStates.Gone;
                }
                if (_adapter != null)
                {
                    _adapter.Clear();
                    _adapter.AddAll(fileList);
                    _adapter.NotifyDataSetChanged();
                    
                    // Posting to the application's SynchronizationContext runs a second notify on
                    // the main thread after the current work finishes.
                    global::Android.App.Application.SynchronizationContext.Post(_ =>
                    {
                        _adapter.NotifyDataSetChanged();
                    }, null);
                }
            }
            else
            {
                _noItemsFoundTxt.Visibility = ViewStates.Visible;
                _adapter?.Clear();
                _adapter?.NotifyDataSetChanged();
            }
        }

        private void NewDocumentButtonClick(object sender, EventArgs args)
        {
            Intent intent = new Intent(Intent.ActionGetContent);
            intent.SetType("*/*");
            Intent target = Intent.CreateChooser(intent, _viewModel.ChooseFileString);
            StartActivityForResult(target, RequestCodeChooseFile);
        }

        public override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Cancelled picks and results with no Intent are ignored.
            if (resultCode == Result.Ok && data != null)
            {
                switch (requestCode)
                {
                    case RequestCodeChooseFile:
                        // Set description
                        string description = await _viewModel.DisplayDescriptionDialog();
                        // A null description from the dialog stops the flow before any upload or
                        // spinner.
                        if (description == null)
                            return;

                        _swipeContainer.Refreshing = true;

                        var success = await TryUploadFileAsync(data.Data, description);
                        // The list is reloaded only after a successful upload; the spinner is
                        // cleared either way.
                        if (success)
                        {
                            await _viewModel.ResumeAsync();
                            UpdateView(_viewModel.Documents);
                        }
                        _swipeContainer.Refreshing = false;
                        break;
                }
            }
        }


        private async Task<bool> TryUploadFileAsync(Uri uri, string description)
        {
            string fileName = "placeholderName";
            try
            {
                // Any failure looking up the display name keeps the "placeholderName" fallback.
                fileName = GetFileNameFromUri(Activity, uri);
            }
            catch (Exception)
            {
                // ignored
            }
            string mimeType = Activity.ContentResolver.GetType(uri);
            byte[] fileByteArray = null;
            // The whole file is copied into memory, so its size sets the memory this upload needs.
            using (Stream inputStream = Activity.ContentResolver.OpenInputStream(uri))
            using (var data = new MemoryStream())
            {
                inputStream.CopyTo(data);
                fileByteArray = data.ToArray();
            }

            try
            {
                // Uploads to the currently selected job's Id, returning the upload's own result;
                // an exception shows a toast and yields false.
                return await _fileTransfer.UploadFileAsync(fileByteArray, null, fileName, description,
                    DataStorage.Storage.SelectedJob.Id, mimeType, "so-doc");
            }
            catch (Exception)
            {
                Toast.MakeText(Activity, _viewModel.UploadFailedString, ToastLength.Short).Show();

            }
            return false;
        }

        private void FileTransferCallback()
        {
            // OnRefresh touches views, so the reload is run through RunOnUiThread.
            Activity.RunOnUiThread(delegate { OnRefresh(null, null); });
        }

        public string GetFileNameFromUri(Context context, Uri uri)
        {
            string fileName = "";
            // Only the display-name column is requested, and only the first row is read; with no
            // rows the result stays an empty string.
            string[] projection = {Android.Provider.MediaStore.MediaColumns.DisplayName};
            ICursor cursor = context.ContentResolver.Query(uri, projection, null, null, null);
            int column_index = cursor.GetColumnIndex(projection[0]);
            if(cursor.MoveToFirst()) 
            {
                fileName = cursor.GetString(column_index);
            }
            cursor.Close();
            return fileName;
        }
    }
}
