/*
 * Builds a new-job form for the equipment already chosen in DataStorage, with labels, hints and
 * spinner choices taken from NewJobViewModel. A picture is either taken with the camera into a new
 * file under the public Pictures directory or picked from the gallery. OnActivityResult decodes
 * it, saves a compressed copy to local storage under "Photos", keeps that copy's path and name,
 * and shows a resized bitmap. On save, the date and time pickers become planned start and end
 * strings, the upload options are filled in, and everything goes to the view model's
 * SaveButtonClick. The static App class carries the camera's target file from TakeAPicture to
 * OnActivityResult.
 */
namespace FenreRa.UI
{
    using System;
    using System.IO;
    
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Database;
    using Android.Graphics;
    using Android.OS;
    using Android.Provider;
    using Android.Views;
    using Android.Webkit;
    using Android.Widget;
    using Components;
    using dataproxy;
    using jalriRel.Controller.view;
    using jalriRel.dataproxy;
    using jalriRel.Dataproxy;
    using static jalriRel.dataproxy.GaltaZoFileTransfer;
    using jalriRel.viewmodel;
    using Debug = System.Diagnostics.Debug;
    using File = Java.IO.File;

    [Activity(
        Label = "ActivityNewJob",
        Theme = "@style/Theme.AppCompat.Light.DarkActionBar",
        ScreenOrientation = ScreenOrientation.Portrait,
        WindowSoftInputMode = SoftInput.AdjustResize)]
    public class ActivityNewJob : BaseActivity
    {
        // Android app stuff.
        private string _filePath;
        /// <summary>
        /// Name of the picked or captured file, used as the upload file name and as the name of the
        /// stored copy.
        /// </summary>
        private string _fileName;
        /// <summary>
        /// Kept as "yyyy-MM-dd HH:mm" text. The constructor sets defaults, and SaveButton_Click
        /// overwrites them from the pickers.
        /// </summary>
        private string _plannedStart;
        private string _plannedEnd;
        /// <summary>
        /// Created in OnCreate and filled only in SaveButton_Click, so they hold nothing useful
        /// before the first save.
        /// </summary>
        private TransferOptions _options;
        private TransferParams _parameters;
        private ImageView _imageView;
        /// <summary>
        /// The single bitmap the form shows. It is recycled before each new pick or photo and again
        /// in OnDestroy.
        /// </summary>
        private Bitmap _bmp;
        private DialogCreator _dialogCreator;
        private CredentialsHandlerAndroid _credentialsHandler;
        private NewJobViewModel _viewModel;
        private View _popupView;

        // UI-elements.
        private Spinner Suppliers => FindViewById<Spinner>(Resource.Id.supplierSpinner);
        private Spinner JobTypes => FindViewById<Spinner>(Resource.Id.jobSpinner);
        private Spinner Priorities => FindViewById<Spinner>(Resource.Id.prioritySpinner);
        private Button PhotoButton => FindViewById<Button>(Resource.Id.PhotoButton);
        private Button AlbumButton => FindViewById<Button>(Resource.Id.AlbumButton);
        private Button SaveButton => FindViewById<Button>(Resource.Id.SaveButton);
        private EditText NameEditText => FindViewById<EditText>(Resource.Id.newJobJobEditText);
        private EditText DescriptionEditText => FindViewById<EditText>(Resource.Id.newJobDescriptionEditText);
        private EditText RefNoEditText => FindViewById<EditText>(Resource.Id.newJobRefNoEditText);
        private EditText PhotoDescriptionEditText => FindViewById<EditText>(Resource.Id.PhotoDescriptionEditText);
        private DatePicker StartDatePicker => FindViewById<DatePicker>(Resource.Id.StartDatePicker);
        private DatePicker EndDatePicker => FindViewById<DatePicker>(Resource.Id.EndDatePicker);
        private TimePicker StartTimePicker => FindViewById<TimePicker>(Resource.Id.StartTimePicker);
        private TimePicker EndTimePicker => FindViewById<TimePicker>(Resource.Id.EndTimePicker);
        private TextView EquipmentNameTextView => FindViewById<TextView>(Resource.Id.newJobAssetNameLabel);
        private ImageView NewJobImageView => FindViewById<ImageView>(Resource.Id.NewJobImageView);

        /// <summary>
        /// OnActivityResult uses these codes to tell a gallery pick apart from a camera shot.
        /// </summary>
        const int RequestCodeAlbum = 0;
        const int RequestCodePhoto = 1;

        /// <summary>
        /// Static, so its values are shared by every instance of the activity. TakeAPicture sets
        /// File, and OnActivityResult reads it back after the camera returns.
        /// </summary>
        public static class App
        {
            public static File File;
            public static File Dir;
            public static Bitmap Bitmap;
        }

        /// <summary>
        /// Default planned times: if the form opens at 09:30, start is today at 09:30 and end is
        /// the same time two days later.
        /// </summary>
        public ActivityNewJob()
        {
            _plannedStart = DateTime.Now.ToString(@"yyyy-MM-dd HH:mm");
            _plannedEnd = DateTime.Now.AddDays(2).ToString(@"yyyy-MM-dd HH:mm");
        }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            // JellyBean is API 16, so only API 17 and later switch to the Holo light theme. The
            // theme is set before SetContentView inflates the layout.
            if (Build.VERSION.SdkInt > BuildVersionCodes.JellyBean)
            {
                SetTheme(Android.Resource.Style.ThemeHoloLightDarkactionbar);
            }            

            SetContentView(Resource.Layout.NewJobLayout);

            _dialogCreator = new DialogCreator(this);
            _credentialsHandler = new CredentialsHandlerAndroid(this);
            // The view model gets its own DialogCreator and credentials handler, separate from the
            // two fields above.
            _viewModel = new NewJobViewModel(new DialogCreator(this), new CredentialsHandlerAndroid(this));
            
            // UI-elements.
            FindViewById<TextView>(Resource.Id.newJobLabel).Text = _viewModel.NewJobForString;
            FindViewById<TextView>(Resource.Id.newJobSupplierLabel).Text = _viewModel.SupplierString;
            FindViewById<TextView>(Resource.Id.newJobJobTypeLabel).Text = _viewModel.JobTypeString;
            FindViewById<TextView>(Resource.Id.newJobPriorityLabel).Text = _viewModel.PriorityString;
            FindViewById<TextView>(Resource.Id.startDateTextView).Text = _viewModel.StartDateAndTimeString;
            FindViewById<TextView>(Resource.Id.endDateTextView).Text = _viewModel.EndDateAndTimeString;
            FindViewById<TextView>(Resource.Id.uploadPhotoLabel).Text = _viewModel.UploadPhotoString;           
            PhotoButton.Text = _viewModel.PhotoButtonString;
            AlbumButton.Text = _viewModel.AlbumButtonString;
            SaveButton.Text = _viewModel.SaveButtonString;
            FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.newJobJobInputLayout).Hint = _viewModel.NameString;
            FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.newJobDescriptionInputLayout).Hint = _viewModel.DescriptionString;
            FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.newRefNoInputLayout).Hint = _viewModel.CustomerRefNoString;
            FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.PhotoDescriptionInputLayout).Hint = _viewModel.PhotoDescriptionString;            

            // Must run before TakeAPicture, which builds its file inside App.Dir.
            CreateDirectoryForPictures();
            Title = _viewModel.TitleString;
            _options = new TransferOptions();
            _parameters = new TransferParams();
            // Assumes SelectedEquipment was set before this activity started, as the equipment
            // list's item click does.
            EquipmentNameTextView.Text = DataStorage.Storage.SelectedEquipment.Name;
            NewJobImageView.SetScaleType(ImageView.ScaleType.CenterCrop);          
            // The job type and priority spinners are read by position on save, so their adapters
            // must keep the view model's list order.
            Suppliers.Adapter = new ArrayAdapter(this, Android.Resource.Layout.SimpleSpinnerDropDownItem, DataStorage.Storage.JobSuppliers);         
            JobTypes.Adapter = new ArrayTypeAdapter(this, _viewModel.JobTypes);
            Priorities.Adapter = new ArrayTypeAdapter(this, _viewModel.PriorityTypes);
            PhotoButton.Click += TakeAPicture;
            AlbumButton.Click += ChoosePicture;
            SaveButton.Click += SaveButton_Click;           

            // Image
            _imageView = FindViewById<ImageView>(Resource.Id.NewJobImageView);
            _imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
            _imageView.SetPadding(8, 8, 8, 8);
            _imageView.Click += (a, b) => 
            {
                PopupImage();
            };
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            // Frees the bitmap memory when the screen is gone; the image view still shows it
            // while the screen is only paused.
            BitmapHandler.RecycleBitmap(_bmp);
        }

        private async void SaveButton_Click(object sender, EventArgs e)
        {   
            // API 23 and later read the TimePicker's Hour and Minute. Older versions use
            // CurrentHour and CurrentMinute, which are boxed Java integers.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.M)
            {
                // Start date
                DateTime start = StartDatePicker.DateTime;
                start = start.AddMinutes(StartTimePicker.Minute);
                start = start.AddHours(StartTimePicker.Hour);
                _plannedStart = start.ToString(@"yyyy-MM-dd HH:mm");

                // End date
                DateTime end = EndDatePicker.DateTime;
                end = end.AddMinutes(EndTimePicker.Minute);
                end = end.AddHours(EndTimePicker.Hour);
                _plannedEnd = end.ToString(@"yyyy-MM-dd HH:mm");
            }
            else
            {
                // Start date
                DateTime start = StartDatePicker.DateTime;
                start = start.AddMinutes(StartTimePicker.CurrentMinute.DoubleValue());
                start = start.AddHours(StartTimePicker.CurrentHour.DoubleValue());
                _plannedStart = start.ToString(@"yyyy-MM-dd HH:mm");

                // End date
                DateTime end = EndDatePicker.DateTime;
                end = end.AddMinutes(EndTimePicker.CurrentMinute.DoubleValue());
                end = end.AddHours(EndTimePicker.CurrentHour.DoubleValue());
                _plannedEnd = end.ToString(@"yyyy-MM-dd HH:mm");
            }       

            // File and file paramters
            _parameters.file_type = "so-doc";
           
            _parameters.file_name = _fileName;
            _parameters.domain_id = DataStorage.Storage.CurrentUser.UserDomain;
            _parameters.descr = PhotoDescriptionEditText.Text;
            _options.FilePath = _filePath;
            _options.FileName = _fileName;
            // Form field key under which the upload sends the file.
            _options.FileKey = "files[]";

            // Server info
            _options.Server = _credentialsHandler.GetUrl() + "/uploads/do_upload";
            _options.MimeType = "image/jpeg";
            _options.ParamsObj = _parameters;
            _options.TrustAllHosts = false;
            _options.ChunkedMode = true;
            _options.Id = "1";

            // Finishes only after SaveButtonClick has saved, so the activity stays alive while
            // saving, and a form with a required field left empty stays under its error dialog.
            if (await _viewModel.SaveButtonClick(
                JobTypes.SelectedItemPosition,
                Priorities.SelectedItemPosition,
                NameEditText.Text,
                DescriptionEditText.Text,
                RefNoEditText.Text,
                _plannedStart,
                _plannedEnd,
                _options))
            {
                Finish();
            }
        }

        private void PopupImage()
        {
            // The full-screen layout is inflated without a parent, and the popup wraps its
            // content, centred over the activity's content root.
            LayoutInflater.Inflate(Resource.Layout.Newsfeed, (ViewGroup)FindViewById(Android.Resource.Id.Content), false);
            _popupView = LayoutInflater.Inflate(Resource.Layout.FullScreenPicture, null);

            PopupWindow popup = new PopupWindow(_popupView, WindowManagerLayoutParams.WrapContent, WindowManagerLayoutParams.WrapContent);
            popup.ShowAtLocation(FindViewById(Android.Resource.Id.Content), GravityFlags.Center, 0, 0);
            // The popup layout reuses the same view id as the form's image view.
            ImageView fullImageView = _popupView.FindViewById<ImageView>(Resource.Id.NewJobImageView);
            // _bmp may already be recycled by a new pick, and drawing a recycled bitmap
            // throws.
            if (_bmp != null && !_bmp.IsRecycled)
            {
                fullImageView.SetImageBitmap(_bmp);
            }           

            // Tapping the popup clears its image view before dismissing, so the popup no longer
            // holds _bmp.
            fullImageView.Click += (a, b) =>
            {             
                _popupView.Visibility = ViewStates.Gone;
                fullImageView.SetImageBitmap(null);
                popup.Dismiss();
            };

            Toast.MakeText(this, _viewModel.TapToReturnString, ToastLength.Short).Show();
        }

        // Receive the name of the file to send on server
        protected async override void OnActivityResult(int requestCode, Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            if (resultCode == Result.Ok) // if everything was ok
            {  
                // Each branch below sets uri and f; any other request code leaves both null.
                global::Android.Net.Uri uri = null;
                // The broadcast asks the media scanner to index the file at uri.
                Intent mediaScanIntent = new Intent("android.intent.action.MEDIA_SCANNER_SCAN_FILE");
                File f = null;

                // If we chose the picture from galery
                if (requestCode == RequestCodeAlbum)
                {
                    // Gallery branch: it queries the MediaStore data column to get a file path for
                    // the picked content URI, then decodes the full bitmap from that path. It
                    // reads only the first row.
                    uri = data.Data;
                    string[] filePathColumn = { MediaStore.Images.Media.InterfaceConsts.Data };
                    ICursor cursor = ContentResolver.Query(uri, filePathColumn, null, null, null);
                    cursor.MoveToFirst();
                    int columnIndex = cursor.GetColumnIndex(filePathColumn[0]);
                    string filePath = cursor.GetString(columnIndex);
                    cursor.Close();
                    _bmp = BitmapFactory.DecodeFile(filePath);
                    // A pick that gives no picture is left as a cancelled one is.
                    if (_bmp == null) return;

                    // Built only to take the last segment of the URI as a name. For example, a URI
                    // ending in "/media/42" gives the name "42".
                    f = new File(uri.ToString(), uri.ToString().Substring(uri.ToString().LastIndexOf('/') + 1));
                    _fileName = f.Name;
                }
                else
                { 
                    if (RequestCodePhoto == requestCode) // if we chose the camera
                    {
                        // Camera branch: it uses App.File, where TakeAPicture told the camera to
                        // write, rather than reading from data. Setting _bmp to null makes the
                        // decode below run.
                        f = new File(App.File.AbsolutePath);
                        uri = global::Android.Net.Uri.FromFile(f);
                        _fileName = f.Name;
                        _bmp = null;
                    }
                }

                // Required for android 4.4.+
                mediaScanIntent.SetData(uri);
                SendBroadcast(mediaScanIntent);

                // Decode options are derived from f. Only the camera path reaches the decode with
                // _bmp still null.
                BitmapFactory.Options o = BitmapHandler.CreateBmpOptions(f);
                if (_bmp == null)
                {
                    _bmp = BitmapFactory.DecodeFile(App.File.AbsolutePath, o);
                }
                
                // Rotate, compress and re-position to a lower quality Bitmap
                byte[] byteArray = BitmapHandler.ConvertBitmapToByte(_bmp);
                BitmapHandler.RecycleBitmap(_bmp);
                _filePath = await BitmapHandler.SaveBytesToPclLocalStorage("Photos", byteArray, _fileName);
                _bmp = BitmapHandler.ResizeAndRotateByteArray(this, byteArray);

                // If resizing gives null, the image view stays empty, since it was cleared before
                // the pick.
                if (_bmp != null)
                {
                    _imageView.SetImageBitmap(_bmp);
                }
                OnResume();
            }
        }

        /// <summary>
        /// Recycles the current bitmap and clears the view before the picker opens, so the view
        /// never draws a recycled bitmap.
        /// </summary>
        private void ChoosePicture(object sender, EventArgs eventArgs)
        {
            if (_bmp != null)
            {
                BitmapHandler.RecycleBitmap(_bmp);
            }
            _imageView.SetImageBitmap(null);
            Intent intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            SetResult(Result.Ok, intent);
            StartActivityForResult(Intent.CreateChooser(intent, ""), RequestCodeAlbum);
        }

        /// <summary>
        /// Recycles the current bitmap and clears the view before asking the camera for a new shot.
        /// </summary>
        private void TakeAPicture(object sender, EventArgs eventArgs)
        {
            BitmapHandler.RecycleBitmap(_bmp);
            _imageView.SetImageBitmap(null);
            Intent intent = new Intent(MediaStore.ActionImageCapture);
            // A new GUID name each time, "myPhoto_<guid>.jpg" in App.Dir, so a new photo never
            // overwrites an earlier one.
            App.File = new File(App.Dir, string.Format("myPhoto_{0}.jpg", Guid.NewGuid()));
            // ExtraOutput asks the camera app to write the full image to this URI, which
            // OnActivityResult later reads through App.File.
            intent.PutExtra(MediaStore.ExtraOutput, global::Android.Net.Uri.FromFile(App.File));
            SetResult(Result.Ok, intent);
            StartActivityForResult(intent, RequestCodePhoto);
        }

        private void CreateDirectoryForPictures()
        {
            // Uses the public Pictures directory on external storage and creates it, with any
            // parents, when it is absent.
            App.Dir = new File(global::Android.OS.Environment.GetExternalStoragePublicDirectory(global::Android.OS.Environment.DirectoryPictures).AbsolutePath);
            if (!App.Dir.Exists())
            {
                App.Dir.Mkdirs();
            }
        }
    }
}
