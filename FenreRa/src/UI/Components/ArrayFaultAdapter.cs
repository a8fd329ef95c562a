/*
 * Shows fault records as list rows. Each row is reused or inflated, striped by position, and
 * filled with seven "label: value" lines whose labels come from the faults view model. The adapter
 * works on the caller's List directly, so Clear and AddAll change it.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Collections.Generic;

namespace FenreRa.UI.Components
{
	public class ArrayFaultAdapter : BaseAdapter<GaltaZoFault>
	{
		#region class variables

		/// <summary>
		/// Held by reference. Count, the indexer and GetView all read this same list.
		/// </summary>
		private readonly List<GaltaZoFault> _list;
		private readonly Activity _activity;
		private readonly EquipmentFragmentFaultsViewModel _viewModel;
		/// <summary>
		/// Alternating stripe colors, indexed by position modulo 2.
		/// </summary>
		private readonly int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

		#endregion

		#region Constructor

		public ArrayFaultAdapter(EquipmentFragmentFaultsViewModel viewModel, Activity activity, List<GaltaZoFault> list)
		{
			_viewModel = viewModel;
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
		/// Appends each fault in order, duplicates included. The adapter does not notify the list
		/// view itself.
		/// </summary>
		public void AddAll(List<GaltaZoFault> list)
		{
			foreach (GaltaZoFault fault in list)
			{
				_list.Add(fault);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoFault this[int index] => _list[index];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Reuses the recycled row when there is one. Otherwise it inflates one without
			// attaching it, leaving that to the list view.
			var view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ListItemFault, parent, false);

			// Reapplied each time because reused rows keep old colors. Position 0 gets 0x30BBBBBB
			// and position 1 gets 0x30FFFFFF.
			view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

			GaltaZoFault item = this[position];

			// Every field is written on every call so no value from a reused row is left behind.
			// Null values print as empty text.
			view.FindViewById<TextView>(Resource.Id.texta).Text = _viewModel.IdString + ": " + item.Id;
			view.FindViewById<TextView>(Resource.Id.textb).Text = _viewModel.FaultGroupString + ": " + item.Group;
			view.FindViewById<TextView>(Resource.Id.textc).Text = _viewModel.FaultLocationString + ": " + item.Location;
			view.FindViewById<TextView>(Resource.Id.textmiddle).Text = _viewModel.FaultTypeString + ": " + item.Type;
			view.FindViewById<TextView>(Resource.Id.textfive).Text = _viewModel.FaultReasonString + ": " + item.Reason;
			view.FindViewById<TextView>(Resource.Id.textsix).Text = _viewModel.NotesString + ": " + item.Notes;
			view.FindViewById<TextView>(Resource.Id.textseven).Text = _viewModel.CreatedString + ": " + item.Created;

			return view;
		}
		#endregion
	}
}
