/*
 * Lists document records as rows. Each row shows id, file name, description and date behind labels
 * taken from the documents view model, over alternating translucent backgrounds. The adapter keeps
 * the caller's List itself, so Clear and AddAll act on that list, and Count and the indexer
 * reflect it immediately.
 */
using Android.App;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using jalriRel.Datamodel;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Collections.Generic;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	public class ArrayFileAdapter : BaseAdapter<GaltaZoFile>
	{
		#region class variables

		/// <summary>
		/// The caller's list, not a copy. Changes made through Clear and AddAll are visible to the
		/// caller.
		/// </summary>
		private readonly List<GaltaZoFile> _list;
		private readonly Activity _activity;
		private readonly JobFragmentDocumentsViewModel _viewModel;
		/// <summary>
		/// Row stripes. The position modulo the array length picks one, so the rows alternate
		/// between the two.
		/// </summary>
		private readonly int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

		#endregion

		#region Constructor

		public ArrayFileAdapter(JobFragmentDocumentsViewModel viewModel, Activity activity, List<GaltaZoFile> list)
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
		/// Adds items in the given order without removing duplicates. Passing the adapter's own
		/// list throws while enumerating.
		/// </summary>
		public void AddAll(List<GaltaZoFile> list)
		{
			foreach(GaltaZoFile galtaZoFile in list)
			{
				_list.Add(galtaZoFile);
			}
		}

		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoFile this[int index] => _list[index];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			// Inflating with attachToRoot false returns the row itself for the list view to place.
			var view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.ListItemFile, parent, false);

			// Needed on each call since recycled rows carry their previous stripe. For example,
			// position 4 gives 4 % 2 = 0, which is 0x30BBBBBB.
			view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

			GaltaZoFile item = this[position];

			view.FindViewById<TextView>(Resource.Id.texta).Text = _viewModel.IdString + ": " + item.Id;
			view.FindViewById<TextView>(Resource.Id.textb).Text = _viewModel.NameString + ": " + item.Filename;
			view.FindViewById<TextView>(Resource.Id.textc).Text = _viewModel.DescriptionString + ": " + item.Description;
			// The date is labelled with the created label. Null values print as nothing after the
			// colon.
			view.FindViewById<TextView>(Resource.Id.textmiddle).Text = _viewModel.CreatedString + ": " + item.Date;

			return view;
		}
		#endregion
	}
}
