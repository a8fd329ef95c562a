/*
 * Shows organisations as expandable groups whose children are their equipment, each with a status
 * dot and an optional andon countdown. The groups collection is held by reference, with no copy
 * kept, and UpdateData can swap it out. GetGroupView indents each organisation by level and hides
 * it when it is a hidden parent or its parent organisation is collapsed. GetChildView fills the
 * equipment row through InflateEquipmentLayout, which also writes computed andon timer values back
 * onto the equipment object before showing them.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Components
{
    [Android.App.Activity(Label = "ArrayExpandableListAdapter")]
    public class ArrayExpandableListAdapter : BaseExpandableListAdapter
    {
        private Android.App.Activity _activity;
        /// <summary>
        /// Shared with the caller, so changes to the collection's contents show up here; UpdateData
        /// replaces the reference itself.
        /// </summary>
        private ObservableCollection<jalriRel.Datamodel.GaltaZoOrganisation> _groups;
        private  LayoutInflater _inflater;
        private readonly Context _context;
        private readonly MainMenuEquipmentFragmentViewModel _viewModel;

        /// <summary>
        /// Only swaps the reference; nothing here asks the list view to redraw.
        /// </summary>
        public void UpdateData(ObservableCollection<jalriRel.Datamodel.GaltaZoOrganisation> groups)
        {
            _groups = groups;
        }

        private int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };

        public ArrayExpandableListAdapter(MainMenuEquipmentFragmentViewModel viewModel, ObservableCollection<jalriRel.Datamodel.GaltaZoOrganisation> groups, Context context)
        {
            _viewModel = viewModel;
            _groups = groups;
            _context = context;
            _inflater = LayoutInflater.FromContext(context);

        }

        /// <summary>
        /// Replaces the inflater used for new rows and stores the activity; the row code below
        /// reads drawables through _context.
        /// </summary>
        public void SetInflater(LayoutInflater inflater, Android.App.Activity activity)
        {
            _inflater = inflater;
            _activity = activity;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {

            var item = convertView; //re-use views
            jalriRel.Datamodel.GaltaZoOrganisation organisation = _groups[groupPosition];

            if (item == null)
                item = _inflater.Inflate(Resource.Layout.list_item, null);

            TextView orgNameTextview = item.FindViewById<TextView>(Resource.Id.listtopic);

            View greenActionBarView = item.FindViewById<View>(Resource.Id.action_bar_strip);

            ImageView assetsImageView = item.FindViewById<ImageView>(Resource.Id.imageView1);
            //add some padding for different levels in the tree.
            string paddingDisplay = "";
            if (organisation.Level != null)
            {
                // Each level adds five spaces, so Level "3" gives fifteen spaces; a non-null Level
                // must parse as an integer.
                for (int i = 0; i < int.Parse(organisation.Level); i++)
                {
                    paddingDisplay = paddingDisplay + "     ";
                }
            }


            item.FindViewById<TextView>(Resource.Id.listtopic).Text = paddingDisplay +organisation.Name;

            // A re-used row may have been hidden for another organisation; shown unless hidden below.
            orgNameTextview.Visibility = ViewStates.Visible;
            greenActionBarView.Visibility = ViewStates.Visible;
            assetsImageView.Visibility = ViewStates.Visible;

            //hide items that are labled as hiden in Galtazo.
            if (organisation.IsParent && !organisation.Show)
            {
                // Unlike the job list, a row is hidden here only when it is both a parent and not
                // shown.
                orgNameTextview.Visibility = ViewStates.Gone;
                greenActionBarView.Visibility = ViewStates.Gone;
                assetsImageView.Visibility = ViewStates.Gone;
                // Marking the hidden parent as expanded lets its child organisations pass the
                // ParentOrg.IsExpanded check below, so they appear without the user expanding a
                // row they cannot see.
                organisation.IsExpanded = true;
                return item;
            }

            //Hide not expanded Organisations
            if (organisation.ParentOrg != null)
            {
                // Organisations under a collapsed parent are hidden and return before the icon is
                // set; top-level organisations with no parent always reach the icon.
                orgNameTextview.Visibility = !organisation.ParentOrg.IsExpanded ?
                     ViewStates.Gone : ViewStates.Visible;
                greenActionBarView.Visibility = !organisation.ParentOrg.IsExpanded ?
                    ViewStates.Gone : ViewStates.Visible;
                assetsImageView.Visibility = !organisation.ParentOrg.IsExpanded ?
                    ViewStates.Gone : ViewStates.Visible;
                if (!organisation.ParentOrg.IsExpanded)
                    return item;
            }
            assetsImageView.SetImageResource(organisation.IsExpanded ?
                Resource.Drawable.otviews_vaarape1_black_20x20 :
                Resource.Drawable.otviews_vaarape2_black_20x20);

            return item;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            GaltaZoEquipment equipment = null;
            try
            {
                // If the lookup throws a Java exception, equipment stays null, and
                // InflateEquipmentLayout then returns without touching the row.
                equipment = _groups[groupPosition].Assets[childPosition];
            }
            catch (Java.Lang.Exception) { }
            View itemView = convertView ?? _inflater.Inflate(Resource.Layout.equipmenttitlelayoutitem, parent, false);

            // An empty collection, or a group with no assets, gets the view back unfilled.
            if (_groups.Count <= 0 || _groups[groupPosition].Assets.Count <= 0) return itemView;

            // The background alternates by child position parity, with odd rows taking the lighter
            // colour.
            itemView.SetBackgroundColor(new Color(_colors[childPosition % _colors.Length]));

            InflateEquipmentLayout(equipment, itemView);

            return itemView;
        }

        private void InflateEquipmentLayout(GaltaZoEquipment item, View view)
        {
            // A null item leaves the row showing whatever a recycled view last held.
            if (item == null) return;
            Android.Graphics.Drawables.Drawable drawable;
            // StateId "0", "1", "2" and "5" map to the red, yellow, green and gray dots; any other
            // value gets the black icon.
            switch (item.StateId)
            {
                case "0":
                    drawable = _context.Resources.GetDrawable(Resource.Drawable.red_dot);
                    break;
                case "1":
                    drawable = _context.Resources.GetDrawable(Resource.Drawable.yellow_dot);
                    break;
                case "2":
                    drawable = _context.Resources.GetDrawable(Resource.Drawable.green_dot);
                    break;
                case "5":
                    drawable = _context.Resources.GetDrawable(Resource.Drawable.gray_dot);
                    break;
                default:
                    drawable =
                        _context.Resources.GetDrawable(Resource.Drawable.otviews_vaarape2_black_20x20);
                    break;


            }

            //calculate andon timer
            if (item.MAndonStatus != null && item.MAndonStatus.ColorCode == "2" && item.MAndonStatus.Responses[0].Id == null)
            {
                // Runs only when the andon status exists, has color code "2" and its first
                // response has no Id, so Responses must then hold at least one entry. DateCreated
                // goes through DateTime.Parse and must be in a format the current culture accepts.
                item.ProblemStartDate = DateTime.Parse(item.MAndonStatus.DateCreated).ToString("yyyy-MM-dd");
                item.ProblemStartTime = DateTime.Parse(item.MAndonStatus.DateCreated).ToString("HH:mm:ss");
                var timediff = (DateTime.Now) - (DateTime.Parse(item.MAndonStatus.DateCreated));

                // Minutes since the status was created, rounded: 7 min 40 s gives 8.
                item.ProblemDuration = Java.Lang.Math.Round(timediff.TotalMinutes);
                // Nothing in this adapter sets the flag back to false, so once set, the timer line
                // shows for that equipment object on every later draw.
                item.DisplayAndonTimer = true;
            }

            view.FindViewById<ImageView>(Resource.Id.SystemImageview).SetImageDrawable(drawable);
            view.FindViewById<TextView>(Resource.Id.listtopic).Text = item.Name;
            view.FindViewById<TextView>(Resource.Id.soOrganisationTextview).Text = _viewModel.OrganisationString + ": " + item.Organisation;
            // An empty OpenJobs is stored back on the item as "0", so the row reads the label, ":
            // " and 0.
            if (item.OpenJobs == "")
                item.OpenJobs = item.OpenJobs + "0";
            view.FindViewById<TextView>(Resource.Id.soStatusDescriptionTextview).Text = _viewModel.OpenJobsString + ": " + item.OpenJobs;

            // The countdown runs from a fixed 10 minutes.
            var idealCycleTime = 10;
            if (item.DisplayAndonTimer)
            {

                // A duration of -1 shows an empty counter.
                if (item.ProblemDuration == -1)
                {
                    item.ProblemTimeCounter = "";
                }
                else if (Java.Lang.Math.Floor(idealCycleTime - item.ProblemDuration) > 0)
                {
                    // The remaining time is floor(10 − duration), so 3 minutes gives "7 min". At
                    // 10 minutes or more the value is not above zero, and the counter reads "0
                    // min".
                    item.ProblemTimeCounter = Java.Lang.Math.Floor(idealCycleTime - item.ProblemDuration) + " min";
                }
                else
                {
                    item.ProblemTimeCounter = "0 min";
                }
                view.FindViewById<TextView>(Resource.Id.soAndonTimeCounterTextview).Text = item.ProblemTimeCounter;
                view.FindViewById<TextView>(Resource.Id.soAndonTimeCounterTextview).Visibility = ViewStates.Visible;

            }
            else
            {
                // Hidden when the timer flag is false, which a recycled row that showed a timer
                // needs.
                view.FindViewById<TextView>(Resource.Id.soAndonTimeCounterTextview).Visibility = ViewStates.Gone;
                
            }



        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _groups[groupPosition].ToJavaObject();
        }

        /// <summary>
        /// Returns the organisation itself rather than the Java wrapper that GetGroup builds, for
        /// callers that need its fields.
        /// </summary>
        public jalriRel.Datamodel.GaltaZoOrganisation GetGroupAsRealObject(int position)
        {
            return _groups[position];
        }

        /// <summary>
        /// Returns the equipment object itself rather than the Java wrapper that GetChild builds.
        /// </summary>
        public jalriRel.datamodel.GaltaZoEquipment GetAssetAsRealobject(int position, int childPosition)
        {
            return _groups[position].Assets[childPosition];
        }

        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        public override int GroupCount => _groups.Count;
        public override bool HasStableIds => true;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return _groups[groupPosition].Assets[childPosition].ToJavaObject();
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }
        /// <summary>
        /// Unlike the job adapter, this indexes _groups directly, so groupPosition must be in
        /// range.
        /// </summary>
        public override int GetChildrenCount(int groupPosition)
        {
            return _groups[groupPosition].Assets.Count;
        }
    }
}
