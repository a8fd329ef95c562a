/*
 * Shows the selected job's photos as a grid of thumbnails, lets the user add one from the gallery
 * or the camera, and uploads each added photo. OnCreateView wires the views and an empty adapter.
 * OnResume loads the job's images once, through the data controller and BitmapHandler, and caches
 * the thumbnails in _localBmpCache; later resumes only rebind that cache. The two buttons start
 * activities under request codes 0 and 1, and OnActivityResult turns the returned image into bytes
 * and a 64x128 thumbnail, saves and uploads it, then calls OnResume to redraw. Tapping a tile
 * decodes its full bytes into a popup.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Threading;
using System.IO;
using Android.App;
using Android.Content;
using Android.Database;
using Android.Graphics;
using Android.Media;
using Android.OS;
using Android.Provider;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.IO;
using Java.Lang;
using FenreRa.UI.Components;
using jalriRel.controller.view;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Dataproxy;
using jalriRel.viewmodel;
using FenreRa.dataproxy;
using Uri = Android.Net.Uri;
using jalriRel.Viewmodel.FragmentViewmodels;


namespace FenreRa.UI.Fragments
{
    public class JobInfoPhotosFragment : GenericViewPagerFragment
    {
        /// <summary>
        /// Static, so the camera output file chosen in TakeAPicture is still known when
        /// OnActivityResult runs, and it is shared by every instance of the fragment.
        /// </summary>
        public static class FileData
        {
            public static Java.IO.File File;
            public static Java.IO.File Dir;
            public static Bitmap Bitmap;
        }

        /// <summary>
        /// The token from this source goes to LoadDetailsImagesAsync and is cancelled in
        /// RecycleBitmaps; the file name and path keep these placeholder values until an image is
        /// returned.
        /// </summary>
        public JobInfoPhotosFragment()
        {
            _cts = new CancellationTokenSource();
            _token = _cts.Token;

            _fileName = "noname";
            _filePath = "nopath";
        }

        string _fileName;
        string _filePath;
        Button _photoButton;
        Button _albumButton;
        TextView _noItemsFoundTextView;

        private DataController _mController;
        private JobDetailsViewModel _mViewModel;
        View _popupView;
        View _viewRef;
        GridView _imgGrid;
        /// <summary>
        /// _localBmpCache is the list the grid shows, while _imgDataList holds full image bytes
        /// that PopupImage reads by the tapped tile's position.
        /// </summary>
        List<Bitmap> _imgList;
        List<Bitmap> _localBmpCache;
        List<Bitmap> _thumbNails;
        List<byte[]> _imgDataList;

        CancellationTokenSource _cts;
        CancellationToken _token;
        ImageAdapter _imageAdapter;
        bool _initialized;
        CredentialsHandlerAndroid _credentialsHandler;
        jalriRel.Viewmodel.FragmentViewmodels.JobFragmentPhotosViewModel _viewModel;

        ProgressBar _progressIndicator;

        /// <summary>
        /// These codes tell OnActivityResult whether the result came from the gallery picker or the
        /// camera.
        /// </summary>
        private const int RequestCodeAlbum = 0;
        private const int RequestCodePhoto = 1;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = inflater.Inflate(Resource.Layout.ScanJobInfoPhotos, container, false);
            _credentialsHandler = new CredentialsHandlerAndroid(Activity);
            _mController = new DataController(_credentialsHandler);
            _viewRef = view;
            // Must run before TakeAPicture, which builds the camera file inside FileData.Dir.
            CreateDirectoryForPictures();

            _initialized = false;

            _viewModel = new JobFragmentPhotosViewModel();

            _progressIndicator = view.FindViewById<ProgressBar>(Resource.Id.Progress_spinner_horizontal1);
            _noItemsFoundTextView = view.FindViewById<TextView>(Resource.Id.TextView_ProductListViewNorecordsFound);
            _photoButton = view.FindViewById<Button>(Resource.Id.Photo_Button);
            _albumButton = view.FindViewById<Button>(Resource.Id.Choose_Button);

            _noItemsFoundTextView.Text = _viewModel.NoPhotosFoundString;
            _photoButton.Text = _viewModel.PhotoString;
            _albumButton.Text = _viewModel.AlbumString;

            _photoButton.Click += TakeAPicture;
            _albumButton.Click += ChoosePicture;

            TableLayout.LayoutParams rowParams = new TableLayout.LayoutParams(
                TableRow.LayoutParams.WrapContent, TableRow.LayoutParams.WrapContent);

            TableLayout table = new TableLayout(Activity);
            table.LayoutParameters = rowParams;

            TableRow row = new TableRow(Activity);
            row.LayoutParameters = rowParams;

            _imgList = new List<Bitmap>();
            _imgDataList = new List<byte[]>();
            _localBmpCache = new List<Bitmap>();
            _thumbNails = new List<Bitmap>();
            _imgGrid = view.FindViewById<GridView>(Resource.Id.gridView);

            // Starts bound to the still-empty _thumbNails list; UpdateImages later replaces this
            // adapter.
            _imageAdapter = new ImageAdapter(Activity, _thumbNails);
            _imgGrid.Adapter = _imageAdapter;

            // The lambda reads the _imgDataList field when a tile is clicked, so it sees the list
            // ReloadImages or OnActivityResult put there, not the empty one made above.
            _imgGrid.ItemClick += (sender, args) =>
            {
                PopupImage(inflater, view, _imgDataList, args);
            };
            
            return view;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            _photoButton.Click -= TakeAPicture;
            _albumButton.Click -= ChoosePicture;
        }

        /// <summary>
        /// Shows the tapped image full size in an unanimated popup centred vertically on the
        /// fragment's view. Tapping the image hides it, recycles its bitmap, requests a GC and
        /// dismisses the popup. The toast appears whether or not the entry had data.
        /// </summary>
        private void PopupImage(LayoutInflater inflater, View view, List<byte[]> images, AdapterView.ItemClickEventArgs args)
        {
            _popupView = inflater.Inflate(Resource.Layout.GalleryLayout, null);

            PopupWindow popup = new PopupWindow(_popupView, LinearLayout.LayoutParams.WrapContent, LinearLayout.LayoutParams.WrapContent);

            popup.ShowAtLocation(view, GravityFlags.CenterVertical, 0, 0);
            popup.AnimationStyle = 0;

            ImageView fullImageView = _popupView.FindViewById<ImageView>(Resource.Id.imageView);

            // The loaders leave out images without data, so the entry of a tile is not null.
            if (images[args.Position] != null)
            {
                Bitmap bmp = FenreRa.UI.Components.BitmapHandler.ConvertBytesToBitmap(Activity, images[args.Position]);
                fullImageView.SetImageBitmap(bmp);

                fullImageView.Click += (a, b) =>
                {
                    _popupView.Visibility = ViewStates.Gone;
                    fullImageView.SetImageBitmap(null);
                    fullImageView.Visibility = ViewStates.Gone;
                    // The image view is cleared first so the bitmap is no longer drawn when it is
                    // recycled.
                    bmp.Recycle();
                    JavaSystem.Gc();
                    popup.Dismiss();
                };
            }
            
            Toast.MakeText(Activity, _viewModel.TapToReturnString, ToastLength.Short).Show();
        }

        /// <summary>
        /// The first resume only marks the fragment initialized; later ones call SetLoaded(true).
        /// With an empty cache the job view model is fetched and the images loaded; otherwise the
        /// cached thumbnails are rebound without loading. For example, after a photo is added,
        /// OnActivityResult calls this with one cached thumbnail, so only UpdateImages runs.
        /// </summary>
        public override async void OnResume()
        {
            base.OnResume();

            if (!_initialized)
            {
                _initialized = true;
            }
            else
            {
                SetLoaded(true);
            }

            if (_localBmpCache.Count == 0)
            {
                _mViewModel = _mController.GetJobDetailsViewModel();

                await ReloadImages();
            }
            else
            {
                UpdateImages(_localBmpCache);
            }
        }

        /// <summary>
        /// The controller must load the images before BitmapHandler reads bytes and thumbnails from
        /// _mViewModel. The back button stays disabled and the spinner visible for the whole load,
        /// and both are reset on success and on failure.
        /// </summary>
        private async Task ReloadImages()
        {
            DataStorage.Storage.IsBackButtonDisabled = true;
            _progressIndicator.Visibility = ViewStates.Visible;

            try
            {
                await _mController.LoadDetailsImagesAsync(_token);
                _imgDataList = await FenreRa.UI.Components.BitmapHandler.LoadImagesIntoByteArraysAsync(Activity, _mViewModel);
                _thumbNails = await FenreRa.UI.Components.BitmapHandler.LoadThumbnailsAsync(Activity, _mViewModel);
                _localBmpCache.AddRange(_thumbNails);

                // UpdateImages always hides the no-items text, so the check below decides its
                // final state from the byte list.
                UpdateImages(_localBmpCache);

                if (_imgDataList == null || _imgDataList.Count == 0)
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Gone;
                }
            }
            catch (System.Exception e)
            {
                // On failure the error is only logged, and whatever _imgDataList held before the
                // failure decides whether the no-items text shows.
                Android.Util.Log.Debug("", e.Message + "\n" + e.StackTrace);

                DataStorage.Storage.IsBackButtonDisabled = false;
                _progressIndicator.Visibility = ViewStates.Gone;
                if (_imgDataList == null || _imgDataList.Count == 0)
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Visible;
                }
                else
                {
                    _noItemsFoundTextView.Visibility = ViewStates.Gone;
                }
            }

            _progressIndicator.Visibility = ViewStates.Gone;
            DataStorage.Storage.IsBackButtonDisabled = false;
        }

        /// <summary>
        /// Landscape bitmaps are turned 90 degrees so every tile is upright; a 128x64 bitmap is
        /// rotated, while a 64x64 one is not, since its width is not greater than its height.
        /// </summary>
        private void AddImageToList(Bitmap bmp)
        {
            bool isLandscape = false;
            int width = bmp.Width;
            int height = bmp.Height;
            if (width > height)
                isLandscape = true;
            if (isLandscape)
                bmp = FenreRa.UI.Components.BitmapHandler.RotateBitmap(bmp, 90);

            _localBmpCache.Add(bmp);
            UpdateImages(_localBmpCache);
        }

        /// <summary>
        /// Builds a new adapter over the given list instead of changing the old one, and always
        /// shows the grid and hides the no-items text, even for an empty list.
        /// </summary>
        public void UpdateImages(List<Bitmap> list)
        {
            _imageAdapter = new ImageAdapter(Activity, list);
            _imgGrid.Adapter = _imageAdapter;
            _imageAdapter.NotifyDataSetChanged();

            _imgGrid.Visibility = ViewStates.Visible;
            _noItemsFoundTextView.Visibility = ViewStates.Gone;
        }

        public override async void OnActivityResult(int requestCode, [GeneratedEnum] Result resultCode, Intent data)
        {
            base.OnActivityResult(requestCode, resultCode, data);

            // Only a successful result is handled; a cancelled pick or capture leaves everything
            // unchanged.
            if (resultCode == Result.Ok)
            {
                Uri uri = null;
                Intent mediaScanIntent = new Intent(Intent.ActionMediaScannerScanFile);
                Java.IO.File file = null;
                byte[] imgData = null;
                Bitmap thumbnail = null;

                if (requestCode == RequestCodeAlbum)
                {
                    uri = data.Data;

                    // Looks up the file path of the picked content URI through its media data
                    // column, reading the first row of the cursor.
                    string[] projection = { MediaStore.MediaColumns.Data };
                    ICursor cursor = Activity.ContentResolver.Query(uri, projection, null, null, null);
                    cursor.MoveToFirst();

                    int columnIndex = cursor.GetColumnIndex(projection[0]);
                    string picturePath = cursor.GetString(columnIndex);

                    cursor.Close();

                    // BitmapHandler works out decode options from the file bytes, and
                    // ExtractThumbnail scales the decoded bitmap to 64x128.
                    thumbnail = ThumbnailUtils.ExtractThumbnail(BitmapFactory.DecodeFile(picturePath, BitmapHandler.CreateBmpThumbnailOptions(System.IO.File.ReadAllBytes(picturePath))), 64, 128);
                    imgData = System.IO.File.ReadAllBytes(picturePath);

                    if (_imgDataList != null)
                    {
                        _imgDataList.Add(imgData);
                    }
                    else
                    {
                        _imgDataList = new List<byte[]>();
                        _imgDataList.Add(imgData);
                    }
                    _thumbNails.Add(thumbnail);

                    // The file name is the URI text after its last slash; a URI ending in
                    // "/media/42" gives "42".
                    file = new Java.IO.File(uri.ToString(), uri.ToString().Substring(uri.ToString().LastIndexOf("/") + 1));
                    _fileName = file.Name;
                }
                
                if (requestCode == RequestCodePhoto)
                {
                    // The path is the one TakeAPicture passed to the camera as its output file.
                    file = new Java.IO.File(FileData.File.AbsolutePath);
                    uri = Uri.FromFile(file);
                    _fileName = file.Name;
                    imgData = System.IO.File.ReadAllBytes(file.Path);
                    if (_imgDataList != null)
                    {
                        _imgDataList.Add(imgData);
                    }
                    else
                    {
                        _imgDataList = new List<byte[]>();
                        _imgDataList.Add(imgData);
                    }
                    thumbnail = ThumbnailUtils.ExtractThumbnail(BitmapFactory.DecodeFile(file.Path, BitmapHandler.CreateBmpThumbnailOptions(imgData)), 64, 128);
                    _thumbNails.Add(thumbnail);
                }

                // Asks the media scanner to index the returned image.
                mediaScanIntent.SetData(uri);
                Activity.SendBroadcast(mediaScanIntent);

                if (thumbnail != null)
                {
                    // The thumbnail is already in _thumbNails; AddImageToList also puts it in the
                    // cache the grid shows.
                    AddImageToList(thumbnail);
                }

                // The bytes are saved under "Photos" first, because the upload reads the returned
                // _filePath.
                _filePath = await FenreRa.UI.Components.BitmapHandler.SaveBytesToPclLocalStorage("Photos", imgData, _fileName);
                await UploadPhotoAsync();
                // With the cache now non-empty, OnResume only redraws the grid from it.
                OnResume();
            }
        }

        /// <summary>
        /// Uploads the saved file as a JPEG for the selected job and returns the transfer's result.
        /// </summary>
        async Task<bool> UploadPhotoAsync()
        {
            return (await new GaltaZoFileTransfer(_credentialsHandler).UploadFileAsync(null, _filePath, _fileName, "N/A", DataStorage.Storage.SelectedJob.Id,
                "image/jpeg", "so-doc"));
        }

        void ChoosePicture(object sender, EventArgs eventArgs)
        {
            var intent = new Intent(Intent.ActionPick, MediaStore.Images.Media.ExternalContentUri);
            Activity.SetResult(Result.Ok, intent);

            StartActivityForResult(Intent.CreateChooser(intent, ""), RequestCodeAlbum);
        }

        void TakeAPicture(object sender, EventArgs eventArgs)
        {
            var intent = new Intent(MediaStore.ActionImageCapture);

            // A new GUID in each name keeps every capture a separate file in the pictures folder.
            FileData.File = new Java.IO.File(FileData.Dir, string.Format("myPhoto_{0}.jpg", System.Guid.NewGuid()));

            // Makes the camera write the full image to FileData.File, which OnActivityResult then
            // reads.
            intent.PutExtra(MediaStore.ExtraOutput, Uri.FromFile(FileData.File));
            Activity.SetResult(Result.Ok, intent);

            StartActivityForResult(intent, RequestCodePhoto);
        }

        /// <summary>
        /// Points FileData.Dir at the public Pictures folder and creates it if it does not exist.
        /// </summary>
        void CreateDirectoryForPictures()
        {
            FileData.Dir = new Java.IO.File(
                Android.OS.Environment.GetExternalStoragePublicDirectory(
                    Android.OS.Environment.DirectoryPictures).AbsolutePath);           

            if (!FileData.Dir.Exists())
            {
                FileData.Dir.Mkdirs();
            }
        }

        /// <summary>
        /// Recycles the bitmaps in all three bitmap lists, drops the byte list, cancels pending
        /// loads and detaches the grid's adapter.
        /// </summary>
        public void RecycleBitmaps()
        {
            if (_imgList != null)
            {
                foreach (Bitmap bmp in _imgList)
                {
                    BitmapHandler.RecycleBitmap(bmp);
                }
            }
            if (_localBmpCache != null)
            {
                foreach (Bitmap bmp in _localBmpCache)
                {
                    BitmapHandler.RecycleBitmap(bmp);
                }
            }
            if (_imgDataList != null)
            {
                _imgDataList.Clear();
                _imgDataList = null;
            }
            if (_thumbNails != null)
            {
                foreach (Bitmap bmp in _thumbNails)
                {
                    BitmapHandler.RecycleBitmap(bmp);
                }
            }

            _cts?.Cancel();

            _imgGrid.Adapter = null;
            _imgList = null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Bitmaps are released here, when the fragment is destroyed, not when its view is.
            RecycleBitmaps();
        }
    }
}
