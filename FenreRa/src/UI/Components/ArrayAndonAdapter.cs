/*
 * Shows andon calls as list rows. The adapter keeps the caller's list by reference. For each row,
 * GetView picks a status dot from the color code, fills the equipment, message and created texts
 * with labels from the view model, and shows or hides the report and timer lines. Clear and AddAll
 * change that same list, and neither calls NotifyDataSetChanged, so the caller must ask for a
 * redraw after changing the data.
 */
using System.Collections.Generic;
using Android.Content.PM;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Components
{
    public class ArrayAndonAdapter : BaseAdapter<GaltaZoAndonCall>
    {
        /// <summary>
        /// The same List instance the caller passed in, so changes made through Clear or AddAll
        /// also appear in the caller's list.
        /// </summary>
        private List<GaltaZoAndonCall> _list;
        private Android.App.Activity _activity;
        private readonly MainMenuAndonFragmentViewModel _viewModel;
        //Colors that are alternating on every alarm row
        private int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

        public ArrayAndonAdapter(MainMenuAndonFragmentViewModel viewModel, Android.App.Activity activity, List<GaltaZoAndonCall> list)
        {
            _viewModel = viewModel;
            _activity = activity;
            _list = list;
        }
        public override int Count => _list.Count;

        public void Clear()
        {
            _list.Clear();
        }

        public void AddAll(List<GaltaZoAndonCall> list)
        {
            foreach (var item in list)
            {
                _list.Add(item);
            }
        }
        public override long GetItemId(int position)
        {
            return position;
        }
        public override GaltaZoAndonCall this[int index] => _list[index];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row keeps whatever the previous item set, which is why every text and
            // both optional lines below are set again on each call.
            var view = convertView ?? _activity.LayoutInflater.Inflate(Resource.Layout.andonlistitemlayout, parent, false);


            // The background alternates by position parity: row 3 gives 3 % 2 = 1, the lighter
            // second color, and row 4 gives the darker first one.
            view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));
            GaltaZoAndonCall item = this[position];

            Android.Graphics.Drawables.Drawable drawable;
            // Codes "0", "1" and "2" pick the red, yellow and green dot; any other value,
            // including null, falls through to the black icon.
            if (item.AndonColorCode == "0")
            {

                drawable = _activity.Resources.GetDrawable(Resource.Drawable.red_dot);
            }
            else if (item.AndonColorCode == "1")
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.yellow_dot);
            }
            else if (item.AndonColorCode == "2")
            {

                drawable = _activity.Resources.GetDrawable(Resource.Drawable.green_dot);
            }
            else
            {
                drawable = _activity.Resources.GetDrawable(Resource.Drawable.otviews_vaarape2_black_20x20);
            }

            view.FindViewById<ImageView>(Resource.Id.faultimageview).SetImageDrawable(drawable);

            view.FindViewById<TextView>(Resource.Id.EquipmentName).Text = item.EquipmentName;
            view.FindViewById<TextView>(Resource.Id.message).Text = _viewModel.MessageString + ": " + item.Message;
            view.FindViewById<TextView>(Resource.Id.created).Text = _viewModel.CreatedString + ": " + item.Created;

            // The report line is shown for every code except "1". It reads the No text when
            // FaultReportId is null, empty or the literal text "null", and Yes otherwise.
            if (item.AndonColorCode != "1")
            {
                view.FindViewById<TextView>(Resource.Id.isAlarm).Visibility = ViewStates.Visible;
                if (item.FaultReportId == "null" || item.FaultReportId == null
                                                || item.FaultReportId == "")
                {
                    view.FindViewById<TextView>(Resource.Id.isAlarm).Text = 
                        _viewModel.ReportAvailableString + ": " + _viewModel.NoString;
                }
                else
                {
                    view.FindViewById<TextView>(Resource.Id.isAlarm).Text = _viewModel.ReportAvailableString + ": " + _viewModel.YesString;
                }
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.isAlarm).Visibility = ViewStates.Gone;
            }


            // The counter is shown only for an open call with code "2", and it displays
            // ProblemTimeCounter exactly as stored on the item.
            if (item.AndonColorCode == "2" && item.IsOpen)
            {
                view.FindViewById<TextView>(Resource.Id.andongreenTimeCounter).Visibility = ViewStates.Visible;


                view.FindViewById<TextView>(Resource.Id.andongreenTimeCounter).Text = item.ProblemTimeCounter;
            }
            else
            {
                view.FindViewById<TextView>(Resource.Id.andongreenTimeCounter).Visibility = ViewStates.Gone;
            }

            return view;
        }
    }
}
