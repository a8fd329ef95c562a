/*
 * Binds andon call records to list rows. Each row is inflated from a layout or reused, then given
 * an alternating translucent background. It gets a bullet icon picked from the record's color code
 * and four "label: value" lines, with the labels read from the view model. The adapter holds the
 * caller's collection itself, so Clear and AddAll change that collection, and Count and the
 * indexer read it live.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Java.Lang;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;
using System.Collections.ObjectModel;

// ReSharper disable RedundantAssignment
// ReSharper disable PossibleNullReferenceException
// ReSharper disable InconsistentNaming
// ReSharper disable CheckNamespace

namespace FenreRa.UI.Components
{
	public class ArrayAndonHistoryAdapter : BaseAdapter<GaltaZoAndonCall>
	{
		#region Class Variables

		/// <summary>
		/// The caller's collection, not a copy. Mutations made here or by the caller show up in
		/// Count and GetView.
		/// </summary>
		private readonly ObservableCollection<GaltaZoAndonCall> _list;
		private readonly Activity _activity;
		private readonly AndonFragmentAdditionalViewModel _viewModel;
		/// <summary>
		/// Row background colors with alpha 0x30. Even positions take the first entry and odd
		/// positions take the second.
		/// </summary>
		private readonly int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

		#endregion Class Variables

		#region Class Constructors

		public ArrayAndonHistoryAdapter(AndonFragmentAdditionalViewModel viewModel, Activity activity, ObservableCollection<GaltaZoAndonCall> list)
		{
			_activity = activity;
			_list = list;
			_viewModel = viewModel;
		}

		#endregion Class Constructors

		#region Class Properties

		public override int Count => _list.Count;

		#endregion Class Properties

		#region Class Methods

		public void Clear()
		{
			_list.Clear();
		}

		/// <summary>
		/// Appends in order and keeps duplicates. Passing the adapter's own collection would modify
		/// it while enumerating it, which throws.
		/// </summary>
		public void AddAll(ObservableCollection<GaltaZoAndonCall> list)
		{
			foreach (var galtaZoAndonCall in list)
			{
				_list.Add(galtaZoAndonCall);
			}
		}

		/// <summary>
		/// The id is just the position, so it changes whenever items are inserted or removed ahead
		/// of it.
		/// </summary>
		public override long GetItemId(int position)
		{
			return position;
		}

		public override GaltaZoAndonCall this[int index] => _list[index];

		public override View GetView(int position, View convertView, ViewGroup parent)
		{
			var view = convertView;
			// A recycled row is reused as is. A new row is inflated with attachToRoot false
			// because the list view attaches it itself.
			if(view == null) view = _activity.LayoutInflater.Inflate(Resource.Layout.ListItemAndon, parent, false);

			// Set on every call because a recycled row keeps its previous color. For example,
			// position 3 gives 3 % 2 = 1, which is 0x30FFFFFF.
			view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

			GaltaZoAndonCall item = this[position];

			Drawable drawable;
			// Only "0", "1" and "2" pick a specific bullet. Any other code, including null, falls
			// through to BulletMissing.
			switch (item.AndonColorCode)
			{
				case "0":
					drawable = _activity.Resources.GetDrawable(Resource.Drawable.BulletConnected);
					break;
				case "1":
					drawable = _activity.Resources.GetDrawable(Resource.Drawable.BulletConnection);
					break;
				case "2":
					drawable = _activity.Resources.GetDrawable(Resource.Drawable.BulletDisconnected);
					break;
				default:
					drawable = _activity.Resources.GetDrawable(Resource.Drawable.BulletMissing);
					break;
			}

			view.FindViewById<ImageView>(Resource.Id.andon_image).SetImageDrawable(drawable);
			// A null field shows as nothing after the colon, since string concatenation treats
			// null as empty.
			view.FindViewById<TextView>(Resource.Id.texta).Text = _viewModel.CreatedString + ": " + item.Created;
			view.FindViewById<TextView>(Resource.Id.textb).Text = _viewModel.SenderString + ": " + item.Sender;
			view.FindViewById<TextView>(Resource.Id.textc).Text = _viewModel.MessageString + ": "  + item.Message;
			view.FindViewById<TextView>(Resource.Id.textmiddle).Text = _viewModel.StatusString + ": " + item.AndonStatusDesc;

			return view;
		}

		#endregion Class Methods
	}
}
