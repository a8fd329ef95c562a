// Plain stand-in for the phone: the device logic of stubs/Device, which the tests call too. It
// starts the app on the Android stand-in (AndroidHost), plays the user's touches and keys, answers
// pickers and the push service, and reads the screen back as text.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Support.V4.View;
using Android.Support.V4.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;

namespace Device
{
    public sealed class Phone
    {
        private readonly string _dataDir;
        private readonly List<View> _rows = new List<View>();
        private Dictionary<int, string> _names;
        private int _toastsSeen;
        private int _notificationsSeen;
        private int _faultsSeen;

        public Phone(string dataDir)
        {
            _dataDir = dataDir;
        }

        /// <summary>Starts the app as its launcher icon does and returns the first screen.</summary>
        public string Start()
        {
            var app = typeof(FenreRa.App).Assembly;
            _names = typeof(FenreRa.Resource.Id).GetFields(BindingFlags.Public | BindingFlags.Static)
                .ToDictionary(f => (int)f.GetValue(null), f => f.Name);
            _names[Android.Resource.Id.Content] = "content";
            _toastsSeen = _notificationsSeen = _faultsSeen = 0;
            AndroidHost.Start(app, _dataDir);
            return Settle();
        }

        /// <summary>Sets the text of the view (a date "yyyy-MM-dd" or a time "HH:mm" for the pickers).</summary>
        public string Type(string id, string text) => Act(() =>
        {
            switch (Find(id))
            {
                case TextView view:
                    view.Text = text;
                    break;
                case DatePicker picker:
                    picker.DateTime = DateTime.ParseExact(text, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    break;
                case TimePicker picker:
                    var time = TimeSpan.ParseExact(text, @"h\:mm", CultureInfo.InvariantCulture);
                    picker.Hour = time.Hours;
                    picker.Minute = time.Minutes;
                    break;
                default:
                    throw new InvalidOperationException(id + " takes no text.");
            }
        });

        /// <summary>Taps the view, or the item at the position of a list, grid, spinner or pager.</summary>
        public string Tap(string id, params int[] at) => Act(() =>
        {
            var view = Find(id);
            switch (view)
            {
                case ExpandableListView list when at.Length == 2:
                    list.PerformChildClick(at[0], at[1]);
                    break;
                case ExpandableListView list when at.Length == 1:
                    list.PerformGroupClick(at[0]);
                    break;
                // A spinner tap picks the item at once through SetSelection, unlike a real phone,
                // where tapping a spinner first opens its drop-down list and the item is chosen
                // from there.
                case Spinner spinner when at.Length == 1:
                    spinner.SetSelection(at[0]);
                    break;
                case AdapterView list when at.Length == 1:
                    // The row handed to the click listener is a new view made by the adapter, not
                    // the row shown on the screen, unlike a real tap, which passes the row view
                    // the user touched.
                    list.PerformItemClick(list.Adapter.GetView(at[0], null, list), at[0], list.Adapter.GetItemId(at[0]));
                    break;
                case ViewPager pager when at.Length == 1:
                    pager.CurrentItem = at[0];
                    break;
                case SwipeRefreshLayout swipe:
                    // The refresh starts directly and any positions given are ignored, unlike a
                    // real phone, where a refresh comes only from a pull-down swipe on the list.
                    swipe.PerformRefresh();
                    break;
                case CheckBox box:
                    box.Checked = !box.Checked;
                    box.PerformClick();
                    break;
                default:
                    // A view that takes no taps passes the tap on to the nearest one around it that does.
                    for (var tapped = view; tapped != null && !tapped.PerformClick(); tapped = tapped.Parent)
                    {
                    }

                    break;
            }
        });

        /// <summary>Scrolls the list down to its last row.</summary>
        public string Scroll(string id) => Act(() => ((AbsListView)Find(id)).PerformScroll());

        /// <summary>Answers the open dialog: taps the button with this text, or the item at this position.</summary>
        public string Dialog(string buttonOrItem) => Act(() =>
        {
            var dialog = AndroidHost.Dialogs.LastOrDefault() ?? throw new InvalidOperationException("No dialog is open.");
            var isItem = int.TryParse(buttonOrItem, out var position);
            if (dialog is ListPopupWindow popup && isItem)
            {
                popup.PerformItemClick(position);
            }
            else if (isItem)
            {
                var list = All(Root(dialog)).OfType<AdapterView>().FirstOrDefault() ?? throw new InvalidOperationException("The dialog has no items.");
                // As with a list tap, the listener gets a new row view from the adapter rather
                // than the one shown in the dialog.
                list.PerformItemClick(list.Adapter.GetView(position, null, list), position, list.Adapter.GetItemId(position));
            }
            else
            {
                var button = Visible(Root(dialog)).OfType<Button>().FirstOrDefault(b => string.Equals(b.Text, buttonOrItem, StringComparison.OrdinalIgnoreCase))
                    ?? throw new InvalidOperationException("The dialog has no button " + buttonOrItem + ".");
                button.PerformClick();
            }
        });

        /// <summary>The Back key.</summary>
        public string Back()
        {
            AndroidHost.Back();
            return Settle();
        }

        /// <summary>Answers the open picker or camera request with this file.</summary>
        public string Pick(string path)
        {
            var request = AndroidHost.Requests.LastOrDefault() ?? throw new InvalidOperationException("No picker is open.");
            AndroidHost.Answer(request, System.IO.Path.GetFullPath(path));
            return Settle();
        }

        /// <summary>A message from the push service: a RECEIVE broadcast with these extras.</summary>
        public string Push(IDictionary<string, string> extras) => Act(() =>
        {
            var intent = new Intent("com.google.android.c2dm.intent.RECEIVE");
            foreach (var extra in extras)
            {
                intent.PutExtra(extra.Key, extra.Value);
            }

            AndroidHost.Application.SendBroadcast(intent);
        });

        /// <summary>Taps the n-th notification shown (counted from 1).</summary>
        public string Notification(int n)
        {
            var notification = AndroidHost.Notifications.ElementAtOrDefault(n - 1) ?? throw new InvalidOperationException("No notification " + n + ".");
            notification.ContentIntent?.Send();
            return Settle();
        }

        /// <summary>
        /// The screen: the top activity (over those under it, nearest first), each visible view with
        /// its id, type and text, list rows as their item views' texts, then open dialogs, requests
        /// to other apps (a picker, a viewer) and new toasts, notifications and crashes.
        /// </summary>
        public string Screen()
        {
            var screen = new StringBuilder();
            if (AndroidHost.Running)
            {
                AndroidHost.Run(() =>
                {
                    _rows.Clear();
                    var top = AndroidHost.Top;
                    var under = AndroidHost.Activities.Reverse().Skip(1).Select(a => a.GetType().Name).ToList();
                    screen.AppendLine("== " + (top?.GetType().Name ?? "(no screen)") + (under.Count > 0 ? " (over " + string.Join(", ", under) + ")" : ""));
                    if (top != null)
                    {
                        Print(screen, top.Window.DecorView, 1);
                    }

                    foreach (var dialog in AndroidHost.Dialogs)
                    {
                        screen.AppendLine("-- dialog");
                        if (dialog is ListPopupWindow popup)
                        {
                            PrintRows(screen, popup.Adapter, null, 1);
                        }
                        else
                        {
                            Print(screen, Root(dialog), 1);
                        }
                    }
                });
            }
            else
            {
                screen.AppendLine("== (the app has ended)");
            }

            foreach (var request in AndroidHost.Requests)
            {
                screen.AppendLine("-- request: " + string.Join(" ", new object[] { request.Intent.Action, request.Intent.Data, request.Intent.Type }.Where(x => x != null)));
            }

            foreach (var toast in AndroidHost.Toasts.Skip(_toastsSeen))
            {
                screen.AppendLine("-- toast: " + toast);
            }

            var notifications = AndroidHost.Notifications;
            for (var i = _notificationsSeen; i < notifications.Count; i++)
            {
                screen.AppendLine("-- notification " + (i + 1) + ": " + notifications[i].ContentTitle + ": " + notifications[i].ContentText);
            }

            foreach (var fault in AndroidHost.Faults.Skip(_faultsSeen))
            {
                screen.AppendLine("-- crash: " + fault.GetType().Name + ": " + fault.Message);
            }

            _toastsSeen = AndroidHost.Toasts.Count;
            _notificationsSeen = notifications.Count;
            _faultsSeen = AndroidHost.Faults.Count;
            return screen.ToString().TrimEnd();
        }

        private string Act(Action action)
        {
            AndroidHost.Run(action);
            return Settle();
        }

        private string Settle()
        {
            AndroidHost.WaitIdle();
            return Screen();
        }

        /// <summary>The view with this id name: in the newest dialog first, then on the screen, then in the rows shown last.</summary>
        private View Find(string name)
        {
            var id = _names.FirstOrDefault(n => n.Value == name).Key;
            var roots = AndroidHost.Dialogs.Reverse().Select(Root).Where(r => r != null).Append(AndroidHost.Top?.Window.DecorView);
            return roots.SelectMany(Visible).Concat(_rows.SelectMany(Visible)).Concat(roots.SelectMany(All))
                .FirstOrDefault(v => v.Id == id && id != 0) ?? throw new InvalidOperationException("No view " + name + " on the screen.");
        }

        private static View Root(Java.Lang.Object dialog) => dialog switch
        {
            Dialog d => d.Window.DecorView,
            PopupWindow p => p.ContentView,
            _ => null,
        };

        /// <summary>A picture shown by an image view, as its size in pixels (a recycled one cannot be drawn).</summary>
        private static string Picture(View view) =>
            view is ImageView { ImageBitmap: Bitmap bitmap } ? (bitmap.IsRecycled ? "picture recycled" : "picture " + bitmap.Width + "x" + bitmap.Height) : "";

        /// <summary>The visible views under this one; of a pager only its current page.</summary>
        private static IEnumerable<View> Visible(View view)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                yield break;
            }

            yield return view;
            foreach (var child in Children(view, true).SelectMany(Visible))
            {
                yield return child;
            }
        }

        private static IEnumerable<View> All(View view)
        {
            return view == null ? Enumerable.Empty<View>() : new[] { view }.Concat(Children(view, false).SelectMany(All));
        }

        private static IEnumerable<View> Children(View view, bool currentPageOnly)
        {
            if (currentPageOnly && view is ViewPager pager && pager.Adapter is Android.Support.V4.App.FragmentPagerAdapter pages)
            {
                return pages.Count > 0 && pages.GetItem(pager.CurrentItem).View is View page ? new[] { page } : new View[0];
            }

            return view is ViewGroup group ? Enumerable.Range(0, group.ChildCount).Select(group.GetChildAt) : new View[0];
        }

        private void Print(StringBuilder screen, View view, int depth)
        {
            if (view == null || view.Visibility != ViewStates.Visible)
            {
                return;
            }

            var line = Describe(view);
            if (line != null)
            {
                screen.Append(' ', depth * 2).AppendLine(line);
                depth++;
            }

            switch (view)
            {
                case ViewPager pager when pager.Adapter != null:
                    var titles = Enumerable.Range(0, pager.Adapter.Count).Select(i => (i == pager.CurrentItem ? "*" : "") + pager.Adapter.GetPageTitleFormatted(i));
                    screen.Append(' ', depth * 2).AppendLine("tabs: " + string.Join(" | ", titles));
                    break;
                case ExpandableListView list when list.ExpandableListAdapter != null:
                    var groups = list.ExpandableListAdapter;
                    for (var g = 0; g < groups.GroupCount; g++)
                    {
                        PrintRow(screen, "[" + g + "]", groups.GetGroupView(g, list.IsGroupExpanded(g), null, list), depth);
                        for (var c = 0; list.IsGroupExpanded(g) && c < groups.GetChildrenCount(g); c++)
                        {
                            PrintRow(screen, "  [" + g + "." + c + "]", groups.GetChildView(g, c, c == groups.GetChildrenCount(g) - 1, null, list), depth);
                        }
                    }

                    return;
                case AdapterView list:
                    PrintRows(screen, list.Adapter, list as Spinner, depth);
                    return;
            }

            foreach (var child in Children(view, true))
            {
                Print(screen, child, depth);
            }
        }

        private void PrintRows(StringBuilder screen, BaseAdapter adapter, Spinner spinner, int depth)
        {
            // Every item of the adapter is built and printed, unlike a real screen, which shows
            // only the rows that fit at the current scroll position.
            for (var i = 0; adapter != null && i < adapter.Count; i++)
            {
                PrintRow(screen, (spinner?.SelectedItemPosition == i ? "*" : "") + "[" + i + "]", adapter.GetView(i, null, null), depth);
            }
        }

        /// <summary>A row: the texts of its visible text views; rows with ids of their own print them too.</summary>
        private void PrintRow(StringBuilder screen, string label, View row, int depth)
        {
            _rows.Add(row);
            var texts = Visible(row).Select(v => (v as TextView)?.Text ?? Picture(v)).Where(t => t.Length > 0);
            screen.Append(' ', depth * 2).AppendLine(label + " " + string.Join(" | ", texts));
            foreach (var inner in Visible(row).Where(v => v != row && v.Id != 0 && v is Button))
            {
                screen.Append(' ', depth * 2 + 4).AppendLine(Describe(inner));
            }
        }

        /// <summary>A chart as text: its title, then the points of each series (slices, columns by category, a line's values).</summary>
        private static string Plot(OxyPlot.PlotModel model)
        {
            var categories = model.Axes.OfType<OxyPlot.Axes.CategoryAxis>().SelectMany(a => a.ItemsSource?.Cast<object>() ?? a.Labels).ToList();
            var series = model.Series.Select(s => s switch
            {
                OxyPlot.Series.PieSeries pie => string.Join(", ", pie.Slices.Select(x => x.Label + " " + x.Value.ToString(CultureInfo.InvariantCulture))),
                OxyPlot.Series.ColumnSeries columns => string.Join(", ", columns.ItemsSource.Cast<OxyPlot.Series.ColumnItem>()
                    .Select((c, i) => categories.ElementAtOrDefault(i) + " " + c.Value.ToString(CultureInfo.InvariantCulture))),
                OxyPlot.Series.LineSeries line => string.Join(" ", line.Points.Select(p => p.Y.ToString(CultureInfo.InvariantCulture))),
                _ => "",
            });
            return string.Join(": ", new[] { model.Title }.Concat(series).Where(t => !string.IsNullOrEmpty(t)));
        }

        private string Describe(View view)
        {
            _names.TryGetValue(view.Id, out var name);
            var disabled = view.Enabled ? "" : " (disabled)";
            var hint = (view as TextView)?.Hint ?? (view.Parent as Android.Support.Design.Widget.TextInputLayout)?.Hint;
            hint = string.IsNullOrEmpty(hint) ? "" : " hint \"" + hint + "\"";
            var value = view switch
            {
                CheckBox box => (box.Checked ? " [x]" : " [ ]") + " \"" + box.Text + "\"",
                ImageView image when image.ImageBitmap != null => " " + Picture(image),
                TextView text => " \"" + text.Text + "\"",
                DatePicker date => " " + date.DateTime.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture),
                TimePicker time => " " + time.Hour.ToString("00") + ":" + time.Minute.ToString("00"),
                OxyPlot.Xamarin.Android.PlotView plot when plot.Model != null => " \"" + Plot(plot.Model) + "\"",
                _ => "",
            };
            if (view is ViewGroup && !(view is AdapterView || view is ViewPager || view is SwipeRefreshLayout || view is RecyclerView || view is DatePicker || view is TimePicker))
            {
                return null;
            }

            if (name == null)
            {
                return view is TextView t && t.Text.Length > 0 ? value.Trim() : null;
            }

            return name + " " + view.GetType().Name + value + hint + disabled;
        }
    }
}
