/*
 * Renders measurement values as striped rows showing value with unit, time and creator. Each label
 * comes from the measurements view model. The adapter needs only a Context, not an Activity,
 * because it gets its inflater from that context. It holds the caller's List by reference, so
 * Clear and AddAll change that list.
 */
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Collections.Generic;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	public class ArrayMeasurementAdapter : BaseAdapter<GaltaZoMeasurementValue>
	{
		#region class variables

		/// <summary>
		/// Shared with the caller. Count and the indexer read it directly.
		/// </summary>
		private readonly List<GaltaZoMeasurementValue> _list;
		/// <summary>
		/// Any Context will do. GetView only uses it to get a LayoutInflater.
		/// </summary>
		private readonly Context _activity;
		private readonly EquipmentFragmentMeasurementsViewModel _viewModel;
		/// <summary>
		/// Two stripe colors chosen by position modulo 2.
		/// </summary>
		private int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

		#endregion

		#region Constructor

		public ArrayMeasurementAdapter(EquipmentFragmentMeasurementsViewModel viewModel, Context activity, List<GaltaZoMeasurementValue> list)
		{
			_viewModel = viewModel;
			_activity = activity;
			_list = list;
		}
		#endregion

		#region Class properties

		public override int Count
		{
			get
			{
				return _list.Count;
			}
		}
		#endregion

		#region Class methods

		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Appends in order and keeps duplicates. No change notification is raised here.
		/// </summary>
		public void AddAll(List<GaltaZoMeasurementValue> list)
		{
			foreach (GaltaZoMeasurementValue measurementValue in list)
			{
				_list.Add(measurementValue);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoMeasurementValue this[int index]
		{
			get { return _list[index]; }
		}

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Reuses a recycled row, or inflates one from the context without attaching it to the
			// parent.
			var view = convertView ?? LayoutInflater.FromContext(_activity).Inflate(Resource.Layout.ListItemMeasurement, parent, false);

			// Reapplied on reuse. Position 5 gives 5 % 2 = 1, so it gets 0x30FFFFFF.
			view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

			GaltaZoMeasurementValue item = this[position];

			// Value and unit are joined with a space. For example, value 12.5 with unit "V" shows
			// "label: 12.5 V". A null unit leaves a trailing space.
			view.FindViewById<TextView>(Resource.Id.texta).Text = _viewModel.ValueString + ": " + item.Value + " " + item.Unit;
			view.FindViewById<TextView>(Resource.Id.textb).Text = _viewModel.TimeString + ": " + item.Time;
			view.FindViewById<TextView>(Resource.Id.textc).Text = _viewModel.CreatedByString + ": " + item.CreatedBy;

			return view;
		}
		#endregion
	}
}
