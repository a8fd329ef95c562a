/*
 * Binds logistics messages from a held list into recycled list rows, one row per message. GetView
 * picks a priority icon and a state badge from each message's State and PriorityId strings, turns
 * DateCreated into a coarse age, and fills the text fields with labels taken from the view model.
 * Clear and AddAll edit the same list instance passed to the constructor, and Count and the
 * indexer read it live, so edits appear once the list view is refreshed.
 */
using System;
using System.Collections.Generic;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Components
{
    /// <summary>
    /// Adapter for logistics messages showing priority, state, sender, target and age.
    /// </summary>
    public class ArrayLogisticsAdapter : BaseAdapter<GaltaZoLogistic>
    {
        /// <summary>
        /// The reference is kept, not copied, so Clear and AddAll also change the list the caller
        /// passed in.
        /// </summary>
        private readonly List<GaltaZoLogistic> _list;
        private readonly Android.App.Activity _activity;
        private readonly EquipmentFragmentLogisticsViewModel _viewModel;
        // Colors that are alternating on every row
        private int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

        /// <summary>
        /// The activity supplies both the layout inflater and the drawable resources used in
        /// GetView.
        /// </summary>
        public ArrayLogisticsAdapter(EquipmentFragmentLogisticsViewModel viewModel, Android.App.Activity activity, List<GaltaZoLogistic> list)
        {
            _viewModel = viewModel;
            _activity = activity;
            _list = list;
        }
        public override int Count => _list.Count;

        /// <summary>
        /// Neither this nor AddAll calls NotifyDataSetChanged, so the caller must refresh the list
        /// view afterwards.
        /// </summary>
        public void Clear()
        {
            _list.Clear();
        }

        /// <summary>
        /// Items are appended after any already held, so calling this twice without Clear
        /// duplicates them; a null argument throws when the foreach starts.
        /// </summary>
        public void AddAll(List<GaltaZoLogistic> list)
        {
            foreach (var item in list)
            {
                _list.Add(item);
            }
        }
        /// <summary>
        /// The id is the row position, so ids shift whenever items are cleared or added.
        /// </summary>
        public override long GetItemId(int position)
        {
            return position;
        }
        public override GaltaZoLogistic this[int index] => _list[index];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is fully re-bound below, including every visibility flag, so no
            // content carries over from its previous message.
            var view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.logisticslistitemlayout, parent, false);
            // Even positions get the gray tint and odd positions the white one: row 0 gray, row 1
            // white, row 2 gray.
            view.SetBackgroundColor(new Android.Graphics.Color(_colors[position % _colors.Length]));

            // The indexer reads _list directly, so a position outside the list throws.
            var item = this[position];

            Android.Graphics.Drawables.Drawable drawable;
            // A finished state "Valmis" always gets the gray icon, whatever the priority.
            // Otherwise priority "0" is red, "2" yellow, and any other value gets the arrow image.
            if (item.State == "Valmis")
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.priority_gray);
            }
            else if (item.PriorityId == "0")
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.priority_red);
            }
            else if (item.PriorityId == "2")
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.priority_yellow);
            }
            else
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.otviews_vaarape2_black_20x20);
            }
            view.FindViewById<ImageView>(Resource.Id.PriorityImageview).SetImageDrawable(drawable);
            var stateView = view.FindViewById<View>(Resource.Id.state_view);

            // An unknown state shows no badge, as "Valmis" does.
            switch (item.State)
            {
                case "Aloitettu":
                    // Visibility is set in each case because a recycled row may have been left
                    // Gone by an earlier message.
                    stateView.Visibility = ViewStates.Visible;
                    stateView.Background = _activity.Resources.GetDrawable(Resource.Drawable.started);
                    break;
                case "Kuitattu":
                    stateView.Visibility = ViewStates.Visible;
                    stateView.Background = _activity.Resources.GetDrawable(Resource.Drawable.acknowledged);
                    break;
                case "Uusi":
                    stateView.Visibility = ViewStates.Visible;
                    stateView.Background = _activity.Resources.GetDrawable(Resource.Drawable.newstate);
                    break;
                case "Valmis":
                default:
                    stateView.Visibility = ViewStates.Gone;
                    break;
            }

            // DateCreated is parsed with the current culture and throws on text it cannot read.
            // Age uses local time.
            TimeSpan time = (DateTime.Now) - (DateTime.Parse(item.DateCreated));
            string strHoursOrDaysAgo;
            // The age is truncated: 0.7 h gives "< 1h ago", 5.9 h gives "5h ago" and 50 h gives
            // "2d ago".
            if (time.TotalHours < 24)
            {
                if (((int)time.TotalHours) == 0)
                {
                    strHoursOrDaysAgo = "< 1h ago";
                }
                else
                {
                    strHoursOrDaysAgo = ((int)time.TotalHours) + "h ago";
                }
            }
            else
            {
                // Days are truncated as well, so 47 hours still gives "1d ago".
                strHoursOrDaysAgo = ((int)time.TotalDays) + "d ago";
            }
            view.FindViewById<TextView>(Resource.Id.LogisticsTypeOfMessage).Text = item.Type;
            // The state text is padded with one space on each side.
            view.FindViewById<TextView>(Resource.Id.ItemState).Text = " " + item.State + " ";
            view.FindViewById<TextView>(Resource.Id.message).Text = _viewModel.MessageString + ": " + item.Message;
            view.FindViewById<TextView>(Resource.Id.sender).Text = _viewModel.SenderString + " " + item.Sender;
            view.FindViewById<TextView>(Resource.Id.target).Text = _viewModel.TargetString + ": " + item.Target;

            // The internal note field is always hidden in this adapter.
            view.FindViewById<TextView>(Resource.Id.internalNote).Visibility = ViewStates.Gone;
            // The age string follows the created label after a single space.
            view.FindViewById<TextView>(Resource.Id.created).Text = _viewModel.CreatedString 
                                                                    + " " + strHoursOrDaysAgo;



            return view;
        }
    }
}
