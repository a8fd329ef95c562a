/*
 * Adapts type records for a spinner, showing only each record's TypeDescription in the
 * TypesSpinner layout, with no background striping. The List passed in is used directly, so Clear
 * and AddAll change the caller's list.
 */
using Android.App;
using Android.Views;
using Android.Widget;
using jalriRel.Datamodel;
using System.Collections.Generic;
// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	public class ArrayTypeAdapter : BaseAdapter<GaltaZoType>
	{
		#region class variables

		/// <summary>
		/// Held by reference. Count and the indexer read it live.
		/// </summary>
		private readonly List<GaltaZoType> _list;
		private readonly Activity _activity;
		#endregion

		#region Constructor

		public ArrayTypeAdapter(Activity activity, List<GaltaZoType> list)
		{
			_activity = activity;
			_list = list;
		}
		#endregion

		#region Class properties

		public override int Count => _list.Count;
		#endregion

		#region Class methods

		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Appends in order and keeps duplicates.
		/// </summary>
		public void AddAll(List<GaltaZoType> list)
		{
			foreach (GaltaZoType type in list)
			{
				_list.Add(type);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoType this[int index] => _list[index];

		/// <summary>
		/// Reuses the recycled view, or inflates one from the activity's inflater without attaching
		/// it.
		/// </summary>
		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			View view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.TypesSpinner, parent, false);

			GaltaZoType item = this[position];

			// Only the description is shown. A null description gives empty text.
			view.FindViewById<TextView>(Resource.Id.spinnertext).Text = item.TypeDescription;

			return view;
		}
		#endregion
	}
}
