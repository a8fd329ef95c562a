/*
 * Shows organisations as expandable groups whose children are their jobs, and filters those jobs
 * by a search text. Two collections hold the groups: _groups is what the list shows, and
 * _originalGroups keeps every organisation added. AddAll fills both, and Filter rebuilds _groups
 * from the kept set. Group rows are indented by level and hidden for parent or unshown
 * organisations, or when the parent organisation is collapsed or has no jobs. Child rows alternate
 * background colours and list the job's fields with labels from the view model.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Android.Content;
using Android.Views;
using Android.Widget;
using jalriRel.datamodel;
using jalriRel.Datamodel;
using jalriRel.Viewmodel.FragmentViewmodels;

namespace FenreRa.UI.Components
{
    public class ArrayExpandableJobListAdapter : BaseExpandableListAdapter
    {
        private readonly MainMenuJobFragmentViewModel _viewModel;
        /// <summary>
        /// Kept for Filter and emptied only by Clear, so an empty search can restore every group
        /// added since the last Clear.
        /// </summary>
        private readonly ObservableCollection<GaltaZoOrganisation> _originalGroups;
        private readonly ObservableCollection<GaltaZoOrganisation> _groups;
        private readonly int[] _colors = { 0x30BBBBBB, 0x30FFFFFF };
        private LayoutInflater _inflater;

        public ArrayExpandableJobListAdapter(MainMenuJobFragmentViewModel viewModel, ObservableCollection<GaltaZoOrganisation> groups, Context context)
        {
            _viewModel = viewModel;
            // "backup copy" if we clear stuff out so that the groups can be refilled on user-search clear.
            _groups = new ObservableCollection<GaltaZoOrganisation>();
            _originalGroups = new ObservableCollection<GaltaZoOrganisation>();
            AddAll(groups);
            _inflater = LayoutInflater.FromContext(context);
        }

        /// <summary>
        /// Only the inflater is replaced; the activity argument is not stored.
        /// </summary>
        public void SetInflater(LayoutInflater inflater, Android.App.Activity activity)
        {
            _inflater = inflater;
        }

        public override View GetGroupView(int groupPosition, bool isExpanded, View convertView, ViewGroup parent)
        {
            // Views are recycled, so the visibilities below are set again on every path rather
            // than left to the layout defaults.
            var item = convertView; //re-use views
            GaltaZoOrganisation organisation = _groups[groupPosition];

            if (item == null)
                item = _inflater.Inflate(Resource.Layout.list_item, null);

            TextView orgNameTextview = item.FindViewById<TextView>(Resource.Id.listtopic);

            View greenActionBarView = item.FindViewById<View>(Resource.Id.action_bar_strip);

            ImageView jobsImageView = item.FindViewById<ImageView>(Resource.Id.imageView1);
            //add some padding for different levels in the tree.
            string paddingDisplay = "";
            // Each level adds five spaces, so Level "2" gives ten spaces before the name; a
            // non-null Level must parse as an integer.
            if (organisation.Level != null)
            {
                for (int i = 0; i < int.Parse(organisation.Level); i++)
                {
                    paddingDisplay = paddingDisplay + "     ";
                }
            }


            item.FindViewById<TextView>(Resource.Id.listtopic).Text = paddingDisplay + organisation.Name;

            //hide items that are labled as hiden in Galtazo.
            if (organisation.IsParent || !organisation.Show)
            {
                // Parent organisations and those with Show false are both hidden here, whatever
                // their expansion state, and the method returns before the icon is set.
                orgNameTextview.Visibility = ViewStates.Gone;
                greenActionBarView.Visibility = ViewStates.Gone;
                jobsImageView.Visibility = ViewStates.Gone;
                return item;
            }


            // Reset to visible because a recycled row may have come from a hidden organisation.
            orgNameTextview.Visibility = ViewStates.Visible;
            greenActionBarView.Visibility = ViewStates.Visible;
            jobsImageView.Visibility = ViewStates.Visible;
            //Hide not expanded Organisations and if they does not contain any jobs.
            if (organisation.ParentOrg != null &&
                organisation.SubType != "customer_root")
            {
                // Applies only to organisations that have a parent and are not of subtype
                // "customer_root". Such a row is hidden when its parent is collapsed or it has no
                // jobs, and the early return below skips the expand icon.
                orgNameTextview.Visibility = !organisation.ParentOrg.IsExpanded ||
                 organisation.Jobs.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
                greenActionBarView.Visibility = !organisation.ParentOrg.IsExpanded ||
                 organisation.Jobs.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
                jobsImageView.Visibility = !organisation.ParentOrg.IsExpanded ||
                 organisation.Jobs.Count == 0 ? ViewStates.Gone : ViewStates.Visible;
                if (!organisation.ParentOrg.IsExpanded || organisation.Jobs.Count == 0)
                    return item;
            }


            // The icon reflects whether this organisation itself is expanded, with one drawable
            // for expanded and the other for collapsed.
            jobsImageView.SetImageResource(organisation.IsExpanded
                ? Resource.Drawable.otviews_vaarape1_black_20x20
                : Resource.Drawable.otviews_vaarape2_black_20x20);


            return item;
        }

        public override View GetChildView(int groupPosition, int childPosition, bool isLastChild, View convertView, ViewGroup parent)
        {
            GaltaZoJob job = null;
            // For a group index past the end, convertView is handed back as is, which may be null.
            if (_groups.Count <= groupPosition) return convertView;

            // If the lookup throws a Java exception, job stays null and the view is still inflated
            // below.
            try
            {
                job = _groups[groupPosition].Jobs[childPosition];
            }
            catch (Java.Lang.Exception) { }

            View itemView = convertView ?? _inflater.Inflate(Resource.Layout.joblistitemlayout, parent, false);

            // A group with no jobs gets the bare view, with no colour or text set.
            if (_groups.Count <= 0 || _groups[groupPosition].Jobs.Count <= 0) return itemView;

            // The colour alternates by child position, as in the andon list: child 4 gives 4 % 2 =
            // 0, the first, darker colour.
            itemView.SetBackgroundColor(new Android.Graphics.Color(_colors[childPosition % _colors.Length]));

            InflateJobLayout(job, itemView);

            return itemView;
        }

        private void InflateJobLayout(GaltaZoJob item, View view)
        {
            // The number shows as "#" plus SoNumber and a trailing space; the other lines prefix a
            // view-model label and ": ".
            view.FindViewById<TextView>(Resource.Id.soNrTextview).Text = "#" + item.SoNumber + " ";
            view.FindViewById<TextView>(Resource.Id.soEquipmentNameTextview).Text = item.EquipmentName;
            view.FindViewById<TextView>(Resource.Id.soDescriptionTextview).Text = _viewModel.DescriptionString + ": " + item.MDescription;
            view.FindViewById<TextView>(Resource.Id.soStatusDescriptionTextview).Text = _viewModel.StatusString + ": " + item.MStatusDesc;
            view.FindViewById<TextView>(Resource.Id.soTypeDescTextview).Text = _viewModel.TypeString + ": " + item.MTypeDesc;
            view.FindViewById<TextView>(Resource.Id.soCreatedDateTextview).Text = _viewModel.CreatedString + ": " + item.DateCreated;
        }

        public override Java.Lang.Object GetGroup(int groupPosition)
        {
            return _groups[groupPosition].ToJavaObject();
        }
        public override long GetGroupId(int groupPosition)
        {
            return groupPosition;
        }

        public override bool IsChildSelectable(int groupPosition, int childPosition)
        {
            return true;
        }

        /// <summary>
        /// Counts the filtered _groups, so after Filter the group count follows the search result.
        /// </summary>
        public override int GroupCount => _groups.Count;
        public override bool HasStableIds => true;

        public override Java.Lang.Object GetChild(int groupPosition, int childPosition)
        {
            return _groups[groupPosition].Jobs[childPosition].ToJavaObject();
        }

        public override long GetChildId(int groupPosition, int childPosition)
        {
            return childPosition;
        }
        public override int GetChildrenCount(int groupPosition)
        {
            // Returns 0 for a group index past the end instead of indexing out of range.
            if (_groups.Count > groupPosition)
                return _groups[groupPosition].Jobs.Count;

            return 0;
        }

        /// <summary>
        /// Clears the backup as well, so a later empty search restores only groups added after this
        /// call.
        /// </summary>
        public void Clear()
        {
            _groups.Clear();
            _originalGroups.Clear();
        }

        public void AddAll(IEnumerable<GaltaZoOrganisation> list)
        {
            foreach (var item in list)
            {
                _groups.Add(item);
                _originalGroups.Add(item);
            }
        }

        /// <summary>
        /// Empties _groups and refills it without calling NotifyDataSetChanged; redrawing is left
        /// to the caller.
        /// </summary>
        public void Filter(string text)
        {
            // ToLower on both sides makes the name and MSoNumber match case-insensitive.
            var query = text.ToLower();
            _groups.Clear();
            // An empty query puts back the same organisation objects from _originalGroups, with
            // their levels, parents and expansion state.
            if (string.IsNullOrEmpty(query))
            {
                PopulateFilteredList(_originalGroups);
            }
            else
            {
                // For a non-empty query, each organisation is rebuilt from its name. It keeps only
                // the jobs whose Name or MSoNumber contains the query, so "ab" matches "Pump
                // AB-3". Organisations with no match are still added, with an empty job list.
                foreach (GaltaZoOrganisation groupParent in _originalGroups)
                {
                    GaltaZoOrganisation result =
                       new GaltaZoOrganisation(groupParent.Name);
                    List<GaltaZoJob> childList = groupParent.Jobs
                       .Where(child => child.Name.ToLower().Contains(query) || child.MSoNumber.ToLower().Contains(query)).ToList();
                    result.Jobs = childList;
                    _groups.Add(result);
                }
            }
        }

        /// <summary>
        /// Appends the given organisations to _groups in order without clearing it first.
        /// </summary>
        private void PopulateFilteredList(IEnumerable<GaltaZoOrganisation> list)
        {
            foreach (var item in list)
                _groups.Add(item);
        }
    }
}
