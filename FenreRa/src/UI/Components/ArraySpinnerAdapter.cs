/*
 * Feeds plain strings to a spinner. Each string goes into the spinnertext view of the TypesSpinner
 * layout, with no striping. Which constructor is used decides ownership: an ObservableCollection
 * is kept by reference, while a List is copied first.
 */
using Android.App;
using Android.Content;
using Android.Views;
using Android.Widget;
using System.Collections.Generic;
using System.Collections.ObjectModel;
// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace


namespace FenreRa.UI.Components
{
	public class ArraySpinnerAdapter : BaseAdapter<string>
	{
		#region class variables

		/// <summary>
		/// Either the caller's collection or a private copy, depending on the constructor.
		/// </summary>
		private ObservableCollection<string> _list;
		private Context _activity;

		#endregion

		#region Constructor

		/// <summary>
		/// Keeps the caller's collection, so Clear and AddAll change it.
		/// </summary>
		public ArraySpinnerAdapter(Activity activity, ObservableCollection<string> list)
		{
			_activity = activity;
			_list = list;
		}

		/// <summary>
		/// Copies the list into a new ObservableCollection. Later changes on either side do not
		/// reach the other.
		/// </summary>
		public ArraySpinnerAdapter(Context activity, List<string> list)
		{
			_activity = activity;
			_list = new ObservableCollection<string>(list);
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
		/// Appends in order. Passing the adapter's own collection throws during enumeration.
		/// </summary>
		public void AddAll(ObservableCollection<string> list)
		{
			foreach (string str in list)
			{
				_list.Add(str);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override string this[int index] => _list[index];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Reuses the recycled view, or inflates the spinner item layout without attaching it.
			var view = convertView ?? LayoutInflater.FromContext(_activity).Inflate(Resource.Layout.TypesSpinner, parent, false);

			var item = this[position];

			view.FindViewById<TextView>(Resource.Id.spinnertext).Text = item;

			return view;
		}

		#endregion
	}
}
