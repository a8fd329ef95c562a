using Android.App;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	/// <summary>
	/// Adapter for the work order list with text filtering over a saved copy of the loaded jobs.
	/// </summary>
	public class ArrayJobAdapter : BaseAdapter<GaltaZoJob>
	{
		#region class variables

		private readonly MainMenuJobFragmentViewModel _viewModel;
		private ObservableCollection<GaltaZoJob> _items;
		/// <summary>
		/// Only AddAll fills this, so Filter needs AddAll to have been called first.
		/// </summary>
		private List<GaltaZoJob> _originalItems; // store the original values so that after a filter the list can be reloaded to its original state
		private readonly Activity _activity;
		private int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };
		#endregion

		#region Constructor

		public ArrayJobAdapter(MainMenuJobFragmentViewModel viewModel, Activity activity, ObservableCollection<GaltaZoJob> items)
		{
			_viewModel = viewModel;
			_activity = activity;
			_items = items;
		}

		#endregion

		#region Class properties

		public override int Count => _items.Count;

		#endregion

		#region Class methods

		public void Clear()
		{
			_items.Clear();
		}

		/// <summary>
		/// Snapshot the incoming jobs before adding them so filtering can restore this set later.
		/// </summary>
		public void AddAll(ObservableCollection<GaltaZoJob> list)
		{
			_originalItems = new List<GaltaZoJob>(list);
			foreach (GaltaZoJob job in list)
			{
				_items.Add(job);
			}
		}
		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoJob this[int index] => _items[index];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			if (view == null) view = _activity.LayoutInflater.Inflate(Resource.Layout.ListItemMainJob, parent, false);

			view.SetBackgroundColor(new Android.Graphics.Color(_colors[position % _colors.Length]));

			GaltaZoJob item = this[position];
			view.FindViewById<TextView>(Resource.Id.pmnumber).Text = "#" + item.SoNumber + " ";
			view.FindViewById<TextView>(Resource.Id.itemname).Text = item.EquipmentName;
			view.FindViewById<TextView>(Resource.Id.textdescription).Text = _viewModel.DescriptionString + ": " + item.Description;
			view.FindViewById<TextView>(Resource.Id.textstatus).Text = _viewModel.StatusString + ": " + item.StatusDesc;
			view.FindViewById<TextView>(Resource.Id.texttype).Text = _viewModel.TypeString + ": " + item.TypeDesc;
			view.FindViewById<TextView>(Resource.Id.textcreated).Text = _viewModel.CreatedString + ": " + item.DateCreated;
			
			return view;
		}

		/// <summary>
		/// An empty query restores every saved job; otherwise jobs are matched by name
		/// or by order number, both case-insensitive.
		/// </summary>
		public void Filter(string text)
		{
			// Lower-cased once so the name and order number comparisons ignore case; a null text throws here.
			string query = text.ToLower();

			// Emptied first so a restored list never holds duplicates.
			_items.Clear();
			if (string.IsNullOrEmpty(query))
			{
				PopulateFilteredList(_originalItems);
			}
			else
			{
				var result = _originalItems.Where(item =>
					item.Name.ToLower().Contains(query) ||
					item.MSoNumber.ToLower().Contains(query)).ToList();

				_items = new ObservableCollection<GaltaZoJob>(result);
			}
		}

		private void PopulateFilteredList(IEnumerable<GaltaZoJob> list)
		{
			foreach (var item in list)
			{
				_items.Add(item);
			}
		}
		#endregion
	}
}
