/*
 * Lists strings one per row, using the language row layout with alternating backgrounds. The list
 * passed in is kept by reference, so Clear and AddAll change the caller's list. Neither notifies
 * the view, so the caller must ask for a redraw.
 */
using System.Collections.Generic;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;

namespace FenreRa.UI.Components
{
    public class ArrayLanguageAdapter : BaseAdapter<string>
    {
        private readonly List<string> _list;
        private readonly Context _activity;
        private readonly int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

        public ArrayLanguageAdapter(Context activity, List<string> list)
        {
            _activity = activity;
            _list = list;
        }
        public override int Count => _list.Count;

        public void Clear()
        {
            _list.Clear();
        }

        public void AddAll(List<string> list)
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
        public override string this[int index] => _list[index];

        public override View GetView(int position, View convertView, ViewGroup parent)
        {
            // A recycled row is reused, and a new one is inflated from the stored context only
            // when convertView is null.
            var view = convertView ?? LayoutInflater.FromContext(_activity).Inflate(Resource.Layout.languagelayout, parent, false);

            // Even positions get the darker first colour and odd positions the lighter second.
            view.SetBackgroundColor(new Color(_colors[position % _colors.Length]));

            var item = this[position];
            view.FindViewById<TextView>(Resource.Id.Textview).Text = item;

            return view;
        }
    }
}
