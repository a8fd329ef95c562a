/*
 * Shows key/value string pairs as two-line striped rows, with the key in the first text view and
 * the value in the second. The pairs live in the caller's List, which Clear and AddAll modify
 * directly.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	public class ArrayTwoStringAdapter : BaseAdapter<KeyValuePair<string, string>>
	{
		#region class variables

		/// <summary>
		/// The caller's list, not a copy.
		/// </summary>
		private List<KeyValuePair<string, string>> _list;
		private readonly Activity _activity;
		/// <summary>
		/// The stripe order is reversed here: position 0 gets 0x30FFFFFF and position 1 gets
		/// 0x30BBBBBB.
		/// </summary>
		private int[] _colors = { 0x30FFFFFF, 0x30BBBBBB };

		#endregion

		#region Constructor

		public ArrayTwoStringAdapter(Activity activity, List<KeyValuePair<string, string>> list)
		{
			_activity = activity;
			_list = list;
		}

		#endregion

		#region Class properties

		public override int Count
		{
			get { return _list.Count; }
		}

		#endregion

		#region Class methods

		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Appends pairs in order. Duplicate keys are kept as separate rows.
		/// </summary>
		public void AddAll(List<KeyValuePair<string, string>> list)
		{
			foreach (KeyValuePair<string, string> kvp in list)
			{
				_list.Add(kvp);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override KeyValuePair<string, string> this[int index]
		{
			get { return _list[index]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Reuses the recycled row, or inflates a new one that the list view will attach.
			var view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ListItemTwoStringValue, parent, false);

			// Reapplied each call because reused rows keep their old color.
			view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

			var item = this[position];

			view.FindViewById<TextView>(Resource.Id.texta).Text = item.Key;
			view.FindViewById<TextView>(Resource.Id.textb).Text = item.Value;

			return view;
		}

		#endregion
	}
}
