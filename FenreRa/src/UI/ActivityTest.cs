/*
 * Test screen that loads the Test layout, finds its expandable list and builds sample group names
 * plus a matching list of child lists.
 */
namespace FenreRa.UI
{
    using System.Collections.Generic;
    using Android.App;
    using Android.Content;
    using Android.Content.PM;
    using Android.Graphics;
    using Android.OS;
    using Android.Support.V7.Widget;
    using Android.Widget;
    using FenreRa.UI.Components;
    using jalriRel.Dataproxy;
    using OxyPlot;
    using OxyPlot.Axes;
    using OxyPlot.Series;

    // Main purpose of this activity is to start testing UI-elements
    [Activity(Label = "ActivityTest")]
    public class ActivityTest : BaseActivity
    {
        private OxyPlot.Xamarin.Android.PlotView _plotView1;

        private PlotModel MyModel { get; set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            this.SetContentView(Resource.Layout.Test);

            // as an example how to access to layout elements
            var listView = this.FindViewById<ExpandableListView>(Resource.Id.ticket_list);

            // ViewModel or someone else could populate the list
            var groupNames = new List<string>();
            groupNames.Add("Android");
            groupNames.Add("Example Site");
            groupNames.Add("MaintScope");
            // groupChildren[i] holds the children of groupNames[i]: Android gets testi1 and
            // testi2, Example Site gets testi6 and testi7, and MaintScope gets fdsfsd.
            var groupChildren = new List<List<string>>();
            var children = new List<string>();
            children.Add("testi1");
            children.Add("testi2");
            groupChildren.Add(children);
            // A new list is created for each group. Adding to the old one would change the list
            // already stored for the previous group.
            children = new List<string>();
            children.Add("testi6");
            children.Add("testi7");
            groupChildren.Add(children);
            children = new List<string>();
            children.Add("fdsfsd");
            groupChildren.Add(children);
        }
    }
}
