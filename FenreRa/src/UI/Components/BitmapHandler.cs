/*
 * Decodes images from files or byte arrays at reduced size. It turns landscape images upright by
 * rotating them 90 degrees, re-encodes bitmaps as JPEG bytes, and writes bytes into PCL local
 * storage. Sampling uses two passes: the options builders first decode bounds only to learn the
 * dimensions, then return options with a power-of-two InSampleSize and bounds-only turned off,
 * ready for the caller's real decode. The three async loaders run on long-running tasks and walk
 * the view model's Images in order, skipping entries without data, so their result lists line up
 * position by position.
 */
using Android.App;
using Android.Graphics;
using Android.Media;
using Android.Util;
using Android.Widget;
using jalriRel.viewmodel;
using PCLStorage;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Java.IO;
using Java.Lang;
using File = Java.IO.File;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace
namespace FenreRa.UI.Components
{
	public static class BitmapHandler
	{
		/// <summary>
		/// Height limit used when choosing the sample size. MaxSmaller is the matching width limit.
		/// </summary>
		private const int MaxBigger = 359;
		private const int MaxSmaller = 200;
		private const int ThumbMaxBigger = 359;
		private const int ThumbMaxSmaller = 200;
		private const int ThumbWidth = 64;
		private const int ThumbHeight = 128;

		public static BitmapFactory.Options CreateBmpOptions(File file)
		{
			var options = new BitmapFactory.Options
			{
				InJustDecodeBounds = true,
			};

			int inSampleSize = 1;
			BitmapFactory.DecodeFile(file.AbsolutePath, options);

			int imageWidth = options.OutWidth;
			int imageHeight = options.OutHeight;

			// Worked example for an image 2000 wide and 3000 high. Halved, that is 1500 by 1000.
			// With sample 1, 1500 > 359 and 1000 > 200, so it becomes 2. Then 750 and 500 give 4,
			// and 375 and 250 give 8. With 8, 187 is not above 359, so the loop stops and
			// InSampleSize is 8. The loop stops as soon as either dimension would reach its limit.
			if (imageHeight > MaxBigger || imageWidth > MaxSmaller)
			{
				while ((imageHeight / 2) / inSampleSize > MaxBigger
					&& (imageWidth / 2) / inSampleSize > MaxSmaller)
				{
					inSampleSize *= 2;
				}
				options.InSampleSize = inSampleSize;
			}
			// Turned off so the returned options decode real pixels instead of bounds only.
			options.InJustDecodeBounds = false;

			return options;
		}

		/// <summary>
		/// Null bytes return default options with no sampling. Otherwise this follows the same
		/// steps as the file overload.
		/// </summary>
		public static BitmapFactory.Options CreateBmpOptions(byte[] bytes)
		{
			var options = new BitmapFactory.Options();
			if (bytes == null)
			{
				return options;
			}

			options.InJustDecodeBounds = true;

			int inSampleSize = 1;
			BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

			int imageWidth = options.OutWidth;
			int imageHeight = options.OutHeight;
			if (imageHeight > MaxBigger || imageWidth > MaxSmaller)
			{
				while ((imageHeight / 2) / inSampleSize > MaxBigger
					&& (imageWidth / 2) / inSampleSize > MaxSmaller)
				{
					inSampleSize *= 2;
				}
				options.InSampleSize = inSampleSize;
			}
			options.InJustDecodeBounds = false;

			return options;
		}

		/// <summary>
		/// The thumbnail limits equal the full-size limits, so the sample size comes out the same
		/// as CreateBmpOptions. This overload has no null check, and null bytes throw at
		/// bytes.Length.
		/// </summary>
		public static BitmapFactory.Options CreateBmpThumbnailOptions(byte[] bytes)
		{
			var options = new BitmapFactory.Options
			{
				InJustDecodeBounds = true,
			};

			int inSampleSize = 1;
			BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

			int imageWidth = options.OutWidth;
			int imageHeight = options.OutHeight;

			if (imageHeight > MaxBigger || imageWidth > MaxSmaller)
			{
				while ((imageHeight / 2) / inSampleSize > ThumbMaxBigger
					&& (imageWidth / 2) / inSampleSize > ThumbMaxSmaller)
				{
					inSampleSize *= 2;
				}
				options.InSampleSize = inSampleSize;
			}
			options.InJustDecodeBounds = false;

			return options;
		}

		/// <summary>
		/// Returns null for a null bitmap. Otherwise it encodes as JPEG at quality 100.
		/// </summary>
		public static byte[] ConvertBitmapToByte(Bitmap bitmap)
		{
			byte[] data;
			using (var memoryStream = new MemoryStream())
			{
				if (bitmap == null)
				{
					return null;
				} 
				bitmap.Compress(Bitmap.CompressFormat.Jpeg, 100, memoryStream);
				data = memoryStream.ToArray();
			}
			return data;
		}

		public static Bitmap ConvertBytesToBitmap(Activity activity, byte[] bytes)
		{
			if(bytes == null)
			{
				return null;
			}

			return ResizeAndRotateByteArray(activity, bytes);
		}

		/// <summary>
		/// ReplaceExisting applies to the subfolder as well as the file, so an existing folder of
		/// that name is replaced. The folder path is returned, not the file path.
		/// </summary>
		public static async Task<string> SaveBytesToPclLocalStorage(string subfolder, byte[] bytes, string fileName)
		{
			var folderPcl = await FileSystem.Current.LocalStorage.CreateFolderAsync(subfolder
				, CreationCollisionOption.ReplaceExisting);
			string filePath = folderPcl.Path;

			var tempFile = await folderPcl.CreateFileAsync(fileName
				, CreationCollisionOption.ReplaceExisting);

			using(Stream stream = await tempFile.OpenAsync(PCLStorage.FileAccess.ReadAndWrite))
			{ 
				stream.Write(bytes, 0, bytes.Length);
			}
			return filePath;
		}

		/// <summary>
		/// Returns a new bitmap rotated with filtering on. The source bitmap is left as it was and
		/// is not recycled.
		/// </summary>
		public static Bitmap RotateBitmap(Bitmap source, float angle)
		{
			var matrix = new Matrix();
			matrix.PostRotate(angle);
			return Bitmap.CreateBitmap(source, 0, 0, source.Width, source.Height
				, matrix, true);
		}

		/// <summary>
		/// Null and already-recycled bitmaps are ignored, so repeated calls do nothing more.
		/// </summary>
		public static void RecycleBitmap(Bitmap bitmap)
		{
			if(bitmap == null)
			{
				return;
			}
			if(!bitmap.IsRecycled)
			{
				bitmap.Recycle();
			} 
		}

		public static async Task<List<Bitmap>> LoadImagesAsync(Activity activity, JobDetailsViewModel mViewModel)
		{
			return await Task.Factory.StartNew(() =>
			{
				var metrics = new DisplayMetrics();
				var list = new List<Bitmap>();

				activity.WindowManager.DefaultDisplay.GetMetrics(metrics);

				// list the portrait and landscape images, rotating portrait images to fit the screen as we go
				foreach (JobImageModelAndroid item in mViewModel.Images)
				{
					bool isPortrait = false;

					// An image without data is skipped, as the thumbnail path does.
					if (item.Image == null)
						continue;

					var options = CreateBmpOptions(item.Image);

					// The options from CreateBmpOptions make this a sampled decode rather than a
					// full-size one.
					var bitmapTemp = BitmapFactory.DecodeByteArray(item.Image, 0, item.Image.Length, options);

					int width = bitmapTemp.Width;
					int height = bitmapTemp.Height;

					// Set when the image is wider than tall. Such images are turned 90 degrees, so
					// every result is upright or square.
					if (width > height)
					{
						// the rotated image is not written back into the Images list; only this local list holds it
						isPortrait = true;
					}

					if (isPortrait)
					{
						bitmapTemp = RotateBitmap(bitmapTemp, 90);
					}

					list.Add(bitmapTemp);
				}
				return list;
			},TaskCreationOptions.LongRunning);
		}

		public static async Task<List<Bitmap>> LoadThumbnailsAsync(Activity activity, JobDetailsViewModel mViewModel)
		{
			return await Task.Factory.StartNew(()=> 
			{
				var metrics = new DisplayMetrics();
				var list = new List<Bitmap>();

				activity.WindowManager.DefaultDisplay.GetMetrics(metrics);

				// list the portrait and landscape images, rotating portrait images to fit the screen as we go
				foreach (JobImageModelAndroid item in mViewModel.Images)
				{
					if (item.Image != null)
					{
						var bitmapTemp = BitmapFactory.DecodeByteArray(item.Image, 0, item.Image.Length, CreateBmpThumbnailOptions(item.Image));

						bitmapTemp = CheckBitmapRotation(activity, bitmapTemp);

						// Keeps the decoded size, and RecycleInput lets the utility recycle the
						// input bitmap once the thumbnail exists.
						var thumb = ThumbnailUtils.ExtractThumbnail(bitmapTemp, bitmapTemp.Width, bitmapTemp.Height, ThumnailExtractOptions.RecycleInput);
						list.Add(thumb);
					}
				}
				// Asks the Java runtime for a collection after all the thumbnails are decoded.
				JavaSystem.Gc();
				return list;
			},TaskCreationOptions.LongRunning);
		}
		/// <summary>
		/// Images without data are skipped, as LoadThumbnailsAsync skips them, so each entry
		/// belongs to the thumbnail at the same position.
		/// </summary>
		public static async Task<List<byte[]>> LoadImagesIntoByteArraysAsync(Activity activity, JobDetailsViewModel mViewModel)
		{
			return await Task.Factory.StartNew(() =>
			{
				// Each image is decoded with sampling, rotated if landscape, then re-encoded as
				// JPEG. The resulting bytes therefore differ from the stored ones.
				return mViewModel.Images.Where(v => v?.Image != null).Select(v => ConvertBitmapToByte(ResizeAndRotateByteArray(activity, v?.Image))).ToList();
			},TaskCreationOptions.LongRunning);
		}

		/// <summary>
		/// Rotates landscape bitmaps by 90 degrees. The unrotated input is returned untouched, and
		/// when a rotation happens it is not recycled.
		/// </summary>
		public static Bitmap CheckBitmapRotation(Activity activity, Bitmap img)
		{
			var metrics = new DisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(metrics);

			int width = img.Width;
			int height = img.Height;

			if (width > height)
			{
				img = RotateBitmap(img, 90);
			}
			return img;
		}

		/// <summary>
		/// The shared sample-then-rotate path used by ConvertBytesToBitmap and
		/// LoadImagesIntoByteArraysAsync. Null bytes return null.
		/// </summary>
		public static Bitmap ResizeAndRotateByteArray(Activity activity, byte[] bytes)
		{
			if(bytes == null)
			{
				return null;
			}
			var metrics = new DisplayMetrics();
			activity.WindowManager.DefaultDisplay.GetMetrics(metrics);

			var options = CreateBmpOptions(bytes);
			var bitmapTemp = BitmapFactory.DecodeByteArray(bytes, 0, bytes.Length, options);

			// When the bytes cannot be decoded, DecodeByteArray returns null and reading Width
			// throws.
			int width = bitmapTemp.Width;
			int height = bitmapTemp.Height;

			if (width > height)
			{
				bitmapTemp = RotateBitmap(bitmapTemp, 90);
			}

			return bitmapTemp;
		}
	}
}
