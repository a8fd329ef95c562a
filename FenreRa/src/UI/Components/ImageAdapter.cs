/*
 * Shows a list of bitmaps as fixed-size thumbnails. Each entry is an ImageView, reused from
 * convertView when possible, that holds the bitmap at that position.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using Java.Lang;

namespace FenreRa.UI.Components
{
	public class ImageAdapter : BaseAdapter
	{
	    private readonly Context _context;
        private readonly List<Bitmap> _thumbnails;

	    public ImageAdapter(Context context, List<Bitmap> thumbnails)
		{
			_context = context;
		    _thumbnails = thumbnails;
		}

		public override int Count
		{
			get { return _thumbnails.Count; }
		}

		public override Object GetItem (int position)
		{
			return null;
		}

		public override long GetItemId (int position)
		{
			return 0;
		}

		// create a new ImageView for each item referenced by the Adapter
		public override View GetView (int position, View convertView, ViewGroup parent)
		{
			ImageView imageView;
			if (convertView == null) {  // if it's not recycled, initialize some attributes
				imageView = new ImageView(_context);
				// Size, scale type and padding are set only on new views. A recycled view keeps
				// them from when it was created, at 85 by 85 pixels with 8 pixels of padding.
				imageView.LayoutParameters = new AbsListView.LayoutParams(85, 85);
				imageView.SetScaleType(ImageView.ScaleType.CenterCrop);
				imageView.SetPadding(8, 8, 8, 8);
			} else {
				imageView = (ImageView)convertView;
			}

            // A bitmap that has already been recycled is not drawn, so a reused view keeps
            // whatever image it showed before.
            if (!_thumbnails[position].IsRecycled)
            {
                imageView.SetImageBitmap(_thumbnails[position]);
            }
		    
			return imageView;
		}
	}
}
