/*
 * Builds the app's Android dialogs from inflated layouts and turns the user's choices into results
 * for callers. Every builder follows the same pattern: inflate a layout, fill its text views and
 * button labels, attach click handlers, then create and show an AlertDialog whose variable the
 * handlers capture so they can dismiss it. Dialogs that return data hand back the Task of a
 * TaskCompletionSource, and a button or list click completes it, so callers await the user's
 * choice without blocking. The two dropdown dialogs return dictionaries keyed by the KeyUser,
 * KeyTeam, KeyMessage and KeyLogisticType names. The logistics popup calls a LogisticsController
 * built on the shared credentials handler to respond to requests and to advance their state.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;

using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using jalriRel.Controller.view;
using jalriRel.controller.view;
using jalriRel.datamodel;
using jalriRel.dataproxy;
using FenreRa.dataproxy;

namespace FenreRa.UI.Components
{
    /// <summary>
    /// Implements IDialogService on top of one Android Context. Every dialog, inflater and popup
    /// window is created against that context, so an instance is bound to the lifetime of the
    /// context it was given.
    /// </summary>
    public class DialogCreator : IDialogService
    {

        private const int DialogbuttonWidth = 170;
        private const int DialogbuttonMargin = 4;
        private readonly Context _context;
        /// <summary>
        /// Created once per DialogCreator and passed to each LogisticsController that
        /// CreateLogisticDialogAsync builds, so all logistics calls made from these dialogs share
        /// it.
        /// </summary>
        private readonly CredentialsHandlerAndroid _credentialsHandler;

        /// <summary>
        /// Dictionary keys for the results of CreateDropDownListDialog and
        /// CreateLogisticsDropdownDialog. Each getter returns its own name, so callers read the
        /// results through these properties and need no literals.
        /// </summary>
        public string KeyTeam { get { return "KeyTeam"; } }
        public string KeyUser { get { return "KeyUser"; } }
        public string KeyMessage { get { return "KeyMessage"; } }
        public string KeyLogisticType { get { return "KeyLogisticType"; } }

        /// <summary>
        /// Stores the context and builds the credentials handler from it. No dialog is created or
        /// shown here.
        /// </summary>
        public DialogCreator(Context context)
        {
            _context = context;

            _credentialsHandler = new CredentialsHandlerAndroid(_context);

        }

        /// <summary>
        /// Shows a one-button dialog and returns at once, without waiting for the user. The click
        /// runs method first and dismisses afterwards, so the dialog stays visible while method
        /// runs, and its int result is discarded.
        /// </summary>
        public void CreateSingleButtonDialog(string title, string message, string buttonText, Func<int> method)
        {
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.dialog_layout_single_button, null);
            var messageView = dialogView.FindViewById<TextView>(Resource.Id.dialogMessage);
            var button1 = dialogView.FindViewById<Button>(Resource.Id.dialog_Button2);
            button1.Text = buttonText;
            var titleView = dialogView.FindViewById<TextView>(Resource.Id.errorTextView);
            titleView.Text = title;

            // Declared before the handler so the lambda can capture it. It is only assigned after
            // Create, and the null-conditional Dismiss keeps the handler from failing if it ever
            // runs before that assignment.
            Dialog dialog = null;
            button1.Click += (a, b) =>
            {
                method();
                dialog?.Dismiss();
            };

            messageView.Text = message;
            myDialog.SetView(dialogView);

            dialog = myDialog.Create();
            // RequestFeature has to be called before the dialog's content is installed, which Show
            // does, so the window is configured between Create and Show. The transparent
            // background leaves only the inflated layout visible, without the default dialog panel
            // behind it.
            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            dialog.Show();
        }

        /// <summary>
        /// Works like the single-button dialog but with two labelled buttons: btn1Title and method
        /// go to the view with id dialog_Button3, and btn2Title and method2 go to dialog_Button2.
        /// Each click runs its callback and then dismisses. Nothing reports which button was
        /// pressed except the callbacks themselves.
        /// </summary>
        public void CreateTwoButtonDialog(string title, string message, string btn1Title, string btn2Title, Func<int> method, Func<int> method2)
        {
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.FromContext(_context).Inflate(Resource.Layout.dialog_layout_two_buttons, null);
            var messageView = dialogView.FindViewById<TextView>(Resource.Id.dialogMessage);
            var button1 = dialogView.FindViewById<Button>(Resource.Id.dialog_Button3);
            var button2 = dialogView.FindViewById<Button>(Resource.Id.dialog_Button2);
            button1.Text = btn1Title;
            button2.Text = btn2Title;
            var titleView = dialogView.FindViewById<TextView>(Resource.Id.errorTextView);
            titleView.Text = title;

            Dialog dialog = null;

            button2.Click += (sender, args) =>
            {
                method2();
                dialog?.Dismiss();
            };

            button1.Click += (sender, args) =>
            {
                method();
                dialog?.Dismiss();
            };

            messageView.Text = message;
            myDialog.SetView(dialogView);

            dialog = myDialog.Create();
            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            dialog.Show();
        }

        /// <summary>
        /// Unlike the other methods, this creates and shows nothing. It returns a builder with the
        /// title and the caller's layout already set, and the caller adds any buttons and then
        /// calls Create or Show.
        /// </summary>
        public Android.App.AlertDialog.Builder CreatePopup(string title, View layout)
        {
            AlertDialog.Builder myDialog = new AlertDialog.Builder(_context);
            myDialog.SetTitle(title);
            myDialog.SetView(layout);
            
            return myDialog;
        }

        /// <summary>
        /// Shows a text-entry dialog and returns a task that completes when a button is pressed.
        /// The ok button completes it with the EditText's current text and the cancel button
        /// completes it with null. An empty entry yields an empty string rather than null, so a
        /// null check alone separates cancel from empty input, as the respond handler in
        /// CreateLogisticDialogAsync does.
        /// </summary>
        public Task<string> CreateDialogWithEditTextAndTwoButtons(string title, string message, string okButtonText, string cancelButtonText, string hintText)
        {
            var tcs = new TaskCompletionSource<string>();
            Dialog dialog = null;
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.From(_context).Inflate(Resource.Layout.dialog_layout_with_edittext, null);
            dialogView.FindViewById<TextView>(Resource.Id.errorTextView).Text = title;
            dialogView.FindViewById<TextView>(Resource.Id.dialogMessage).Text = message;
            var descriptionEditText = dialogView.FindViewById<EditText>(Resource.Id.description_edittext);
            // The hint is set on the TextInputLayout that wraps the EditText, not on the EditText
            // itself, so the wrapper displays it.
            dialogView.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.inputLayout).Hint =
                hintText;
            dialogView.FindViewById<Button>(Resource.Id.dialog_Button2).Text = okButtonText;
            dialogView.FindViewById<Button>(Resource.Id.dialog_Button3).Text = cancelButtonText;

            dialogView.FindViewById<Button>(Resource.Id.dialog_Button2).Click += (sender, args) =>
            {
                tcs.SetResult(descriptionEditText.Text);
                dialog?.Dismiss();
            };

            dialogView.FindViewById<Button>(Resource.Id.dialog_Button3).Click += (sender, args) =>
            {
                tcs.SetResult(null);
                dialog?.Dismiss();
            };

            myDialog.SetView(dialogView);

            // Show on the builder creates and shows the dialog in one call and returns it. That
            // returned dialog is what the click handlers above dismiss.
            dialog = myDialog.Show();

            return tcs.Task;
        }

        /// <summary>
        /// Lets the user pick either a team or a user from two anchored dropdown lists and type a
        /// message, and returns a task that completes with the KeyUser, KeyTeam and KeyMessage
        /// entries. userNames and teamNames supply only the visible labels. The ids are read from
        /// DataStorage.Storage.Users and DataStorage.Storage.Teams at the same position, so each
        /// names list must follow the order of its storage list and be no longer than it.
        /// </summary>
        public Task<Dictionary<string, string>> CreateDropDownListDialog(string title, List<string> userNames, List<string> teamNames, string selectTeamString,
            string selectUserString, string okButtonString, string cancelButtonString, string hintString)
        {
            // At most one of these is non-null at a time, because picking a team clears the user
            // and picking a user clears the team.
            string selectedUserId = null;
            string selectedTeamId = null;
            var result = new Dictionary<string, string>();
            var tcs = new TaskCompletionSource<Dictionary<string, string>>();

            Dialog dialog = null;
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.From(_context).Inflate(Resource.Layout.dialog_layout_with_dropdown_list, null);
            var okButton = dialogView.FindViewById<Button>(Resource.Id.dialog_Button2);
            var cancelButton = dialogView.FindViewById<Button>(Resource.Id.dialog_Button3);
            var usersButton = dialogView.FindViewById<Button>(Resource.Id.users_spinner);
            var teamsButton = dialogView.FindViewById<Button>(Resource.Id.teams_spinner);
            var messageEditText = dialogView.FindViewById<EditText>(Resource.Id.message_edittext);
            var titleView = dialogView.FindViewById<TextView>(Resource.Id.errorTextView);
            
            dialogView.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.inputLayout).Hint =
                hintString;
            okButton.Text = okButtonString;
            cancelButton.Text = cancelButtonString;
            usersButton.Text = selectUserString;
            teamsButton.Text = selectTeamString;
            titleView.Text = title;

            // The display width in pixels sizes both dropdowns, so each list spans the full screen
            // whatever the width of the button it hangs from.
            var dis = new DisplayMetrics();
            _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetMetrics(dis);
            var screenWidth = dis.WidthPixels;

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 5);
            layoutParams.LeftMargin = 10;
            layoutParams.RightMargin = 10;
            layoutParams.Gravity = GravityFlags.Center;
            layoutParams.Width = screenWidth - layoutParams.LeftMargin - layoutParams.RightMargin;
            var view = new View(_context) {LayoutParameters = layoutParams};

            // A ListPopupWindow anchored to the team button serves as the team picker. Modal is
            // set so the list keeps input focus while it is open.
            var teamsDropDown = new ListPopupWindow(_context);

            teamsDropDown.AnchorView = teamsButton;
            // Example: tapping position 2 shows teamNames[2] on the button, resets the user button
            // to its prompt, takes the id of DataStorage.Storage.Teams[2] and drops any user
            // chosen earlier.
            teamsDropDown.ItemClick += (sender, e) =>
            {
                teamsButton.Text = teamNames[e.Position];
                usersButton.Text = selectUserString;
                selectedTeamId = DataStorage.Storage.Teams[e.Position].Id;
                selectedUserId = null;
                
                teamsDropDown.Dismiss();
            };
            teamsDropDown.SetAdapter(new ArrayAdapter(_context, Resource.Layout.drop_down_list_item, teamNames));
            teamsDropDown.Width = screenWidth;
            teamsDropDown.Modal = true;
            // Toggles the list: a click while it is hidden shows it, and a click while it is
            // showing closes it.
            teamsButton.Click += (a, b) =>
            {
                if (teamsDropDown.IsShowing == false)
                {
                    teamsDropDown.Show();
                    return;
                }

                teamsDropDown.Dismiss();
            };

            var users = new ListPopupWindow(_context);

            users.AnchorView = usersButton;
            users.Width = screenWidth;
            users.Modal = true;
            
            // Mirrors the team handler: it takes the label from userNames and the id from
            // DataStorage.Storage.Users at the tapped position, then clears any chosen team and
            // resets the team button to its prompt.
            users.ItemClick += (sender, e) =>
            {
                usersButton.Text = userNames[e.Position];
                teamsButton.Text = selectTeamString;
                selectedUserId = DataStorage.Storage.Users[e.Position].user_id;
                selectedTeamId = null;
                
                users.Dismiss();
            };

            users.SetAdapter(new ArrayAdapter(_context, Resource.Layout.drop_down_list_item, userNames));

            // Same show-or-close toggle as the team button.
            usersButton.Click += (a, b) =>
            {
                if (users.IsShowing == false)
                {
                    users.Show();
                    return;
                }

                users.Dismiss();
            };

            // Does nothing until a team or a user has been picked, so the dialog stays open on an
            // empty choice. The dictionary then holds all three keys, and the id that was not
            // picked is stored as null; for example, after choosing a user, KeyTeam maps to null.
            okButton.Click += (sender, args) =>
            {
                if (selectedUserId != null || selectedTeamId != null)
                {
                    result.Add(KeyUser, selectedUserId);
                    result.Add(KeyTeam, selectedTeamId);
                    result.Add(KeyMessage, messageEditText.Text);

                    tcs.SetResult(result);
                    
                    dialog?.Dismiss();
                }
            };

            cancelButton.Click += (sender, args) =>
            {
                dialog?.Dismiss();
            };

            myDialog.SetView(dialogView);

            dialog = myDialog.Show();
            
            return tcs.Task;
        }

        /// <summary>
        /// Shows one logistics request with its labels and lets the user respond to it or move it
        /// to its next state. The returned task completes only when the close button is pressed.
        /// Its result is true if, while the popup was open, a response was sent or a state change
        /// was attempted, which tells the caller whether to reload. The label strings are shown as
        /// given, and item supplies the values.
        /// </summary>
        public Task<bool> CreateLogisticDialogAsync(GaltaZoLogistic item, Action nextStateButtonClick, string titleString, string priorityString,
            string recipientString, string senderString, string statusString, string dateString, string timeString,
            string messageString, string respondString, string sendResponseString, string responseSent, string okButtonString,
            string cancelButtonString, string closeButtonString)
        {
            var tcs = new TaskCompletionSource<bool>();

            Dialog dialog = null;
            var myDialog = new AlertDialog.Builder(_context);
            // One controller per popup, shared by the respond and next-state handlers and built on
            // the credentials handler from the constructor.
            var logisticsController = new LogisticsController(_credentialsHandler);
            // Captured by the handlers below and read only when the close button completes the
            // task.
            bool shouldRefresh = false;
            View popupView = LayoutInflater.From(_context).Inflate(Resource.Layout.layout_logistics_popup, null, false);

            var okButton = popupView.FindViewById<Button>(Resource.Id.okButton);
            okButton.Text = closeButtonString;

            var respondButton = popupView.FindViewById<Button>(Resource.Id.respondButton);
            var nextStateButton = popupView.FindViewById<Button>(Resource.Id.nextStateButton);
            // DateCreated is parsed by the current culture's rules. The date and time labels below
            // are both formatted from this one value, the time in 24-hour form.
            var fromDateTime = DateTime.Parse(item.DateCreated);
            popupView.FindViewById<TextView>(Resource.Id.priority_textview).Text = priorityString;
            popupView.FindViewById<TextView>(Resource.Id.to_textview).Text = recipientString;
            popupView.FindViewById<TextView>(Resource.Id.sender_textview).Text = senderString;
            popupView.FindViewById<TextView>(Resource.Id.status_textview).Text = statusString;
            popupView.FindViewById<TextView>(Resource.Id.date_textview).Text = dateString;
            popupView.FindViewById<TextView>(Resource.Id.time_textview).Text = timeString;
            popupView.FindViewById<TextView>(Resource.Id.dialogMessage).Text = messageString;
            popupView.FindViewById<TextView>(Resource.Id.errorTextView).Text = titleString;
            popupView.FindViewById<TextView>(Resource.Id.priority_content_textview).Text = item.Priority;
            popupView.FindViewById<TextView>(Resource.Id.to_content_textview).Text = item.Target;
            popupView.FindViewById<TextView>(Resource.Id.sender_content_textview).Text = item.Sender;
            popupView.FindViewById<TextView>(Resource.Id.message_content_textview).Text = item.Message;
            popupView.FindViewById<TextView>(Resource.Id.status_content_textview).Text = item.State;
            popupView.FindViewById<TextView>(Resource.Id.date_content_textview).Text =
                fromDateTime.ToString("yyyy-MM-dd");
            popupView.FindViewById<TextView>(Resource.Id.time_content_textview).Text = fromDateTime.ToString("HH:mm");
            // The button's label is the name of the state the request would move to next.
            nextStateButton.Text = item.NextState;

            // The last state has no next one: empty in a list row, null when read by id.
            if (string.IsNullOrEmpty(item.NextState))
            {
                respondButton.Visibility = ViewStates.Gone;
                nextStateButton.Visibility = ViewStates.Gone;
            }

            // Dismisses before completing the task, so code awaiting the result resumes after the
            // popup is gone. shouldRefresh is read at click time, so it includes the effect of
            // every earlier respond or next-state click.
            okButton.Click += (a, b) =>
            {
                dialog.Dismiss();
                tcs.SetResult(shouldRefresh);
            };

            // Opens the text-entry dialog over this popup, with messageString reused as the
            // field's hint. A null result means cancel, and nothing is sent. Exceptions from the
            // dialog or from the network call are caught and ignored, so after a failure no toast
            // appears and shouldRefresh keeps its previous value.
            respondButton.Click += async (a, b) =>
            {
                try
                {
                    var result = await CreateDialogWithEditTextAndTwoButtons(respondString, sendResponseString, okButtonString,
                        cancelButtonString, messageString);

                    if (result != null)
                    {
                        await logisticsController.RespondToLogisticsReqAsync(item.Id, result);

                        Toast.MakeText(_context, responseSent, ToastLength.Short).Show();

                        shouldRefresh = true;
                    }
                }
                catch (Exception)
                {
                }
            };

            // Disables and greys the button while the update runs, so a second tap cannot send the
            // same change again, then re-reads the request so the status label and button show the
            // new state. item is reassigned inside this closure, so the next tap uses the
            // refreshed NextStateId and repeated taps advance the request one state at a time.
            nextStateButton.Click += async (a, b) =>
            {
                nextStateButton.Enabled = false;
                // The Color constructor takes red, green, blue and alpha, so this is partly
                // transparent black, which makes the label look disabled.
                nextStateButton.SetTextColor(new Android.Graphics.Color(0, 0, 0, 89));
                try
                {
                    await logisticsController.UpdateLogisticsCallStatusAsync(item.Id, item.NextStateId);
                    // Fetches the list for the request's own equipment, or for the selected
                    // equipment when the request has no EquipmentId.
                    var list = await logisticsController.GetLogisticsAsync(item.EquipmentId ?? DataStorage.Storage.SelectedEquipment.Id, "1", "15");
                    // A request older than the first page is read again by its id.
                    item = list.Find(x => x.Id == item.Id) ?? await logisticsController.GetLogisticsReqByIdAsync(item.Id);

                    popupView.FindViewById<TextView>(Resource.Id.status_content_textview).Text = item.State;
                    // The last state has no next one: empty in a list row, null when read by id.
                    if (string.IsNullOrEmpty(item.NextState))
                    {
                        nextStateButton.Visibility = ViewStates.Gone;
                        respondButton.Visibility = ViewStates.Gone;
                    }

                    nextStateButton.Text = item.NextState;
                }
                catch (Exception)
                {
                }
                // These run after the catch, so the button is enabled again and shouldRefresh is
                // set even when the update or the reload failed.
                nextStateButton.Enabled = true;
                nextStateButton.SetTextColor(Android.Graphics.Color.Black);
                shouldRefresh = true;
            };

            myDialog.SetView(popupView);

            dialog = myDialog.Create();

            dialog.Show();

            return tcs.Task;
        }

        /// <summary>
        /// Shows a fault report read-only with a single close button. Unlike most of the builders,
        /// it returns nothing to await. Labels come from the string parameters and values from
        /// item, with the fault duration turned into a days-and-hours text.
        /// </summary>
        public void CreateFaultReportDialog(GaltaZoFaultReport item, string titleString, string projectNoString, string faultGroupString,
            string faultTypeString, string faultLocationString, string faultReasonString, string faultConsequenceString,
            string dateString, string timeString, string createdByString, string durationString, string notesString, string closeButtonString)
        {
            Dialog dialog = null;
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.From(_context)
                .Inflate(Resource.Layout.dialog_layout_fault_popup, null);
            // The title line shows the report id after the given title, separated by a space.
            dialogView.FindViewById<TextView>(Resource.Id.errorTextView).Text = titleString + " " + item.Id;

            var okButton = dialogView.FindViewById<Button>(Resource.Id.okButton);
            okButton.Text = closeButtonString;

            dialogView.FindViewById<TextView>(Resource.Id.project_no_label).Text = projectNoString;
            dialogView.FindViewById<TextView>(Resource.Id.fault_group_label).Text = faultGroupString;
            dialogView.FindViewById<TextView>(Resource.Id.fault_type_label).Text = faultTypeString;
            dialogView.FindViewById<TextView>(Resource.Id.fault_location_label).Text = faultLocationString;
            dialogView.FindViewById<TextView>(Resource.Id.fault_reason_label).Text = faultReasonString;
            dialogView.FindViewById<TextView>(Resource.Id.fault_consequence_label).Text = faultConsequenceString;
            dialogView.FindViewById<TextView>(Resource.Id.date_label).Text = dateString;
            dialogView.FindViewById<TextView>(Resource.Id.time_label).Text = timeString;
            dialogView.FindViewById<TextView>(Resource.Id.created_by_label).Text = createdByString;
            dialogView.FindViewById<TextView>(Resource.Id.duration_label).Text = durationString;
            dialogView.FindViewById<TextView>(Resource.Id.notes_label).Text = notesString;

            dialogView.FindViewById<TextView>(Resource.Id.fault_number_value).Text = "";
            dialogView.FindViewById<TextView>(Resource.Id.fault_group_value).Text = item.FaultGroup;
            dialogView.FindViewById<TextView>(Resource.Id.fault_type_value).Text = item.FaultType;
            dialogView.FindViewById<TextView>(Resource.Id.fault_location_value).Text = item.FaultLocation;
            dialogView.FindViewById<TextView>(Resource.Id.fault_reason_value).Text = item.FaultReason;
            dialogView.FindViewById<TextView>(Resource.Id.fault_consequense_value).Text = item.FaultConsequence;

            // FaultDuration is read as a count of minutes. Only digits and a decimal point are
            // accepted, and the int cast drops the fraction, so "90.7" gives 90.
            string duration;
            var minutes = 0;
            if (item.FaultDuration != null)
            {
                minutes = (int)double.Parse(item.FaultDuration, System.Globalization.NumberStyles.AllowDecimalPoint, System.Globalization.NumberFormatInfo.InvariantInfo);
            }

            // Worked example: 1500 minutes gives 1500 / 60 = 25 hours, so days = 25 / 24 = 1 and
            // hours = 25 % 24 = 1, shown as "1d  1 h" because single-digit hours get a leading
            // space. A value from 1 to 59 minutes gives "0d  0 h", because leftover minutes are
            // not shown.
            if (minutes > 0)
            {
                var hours = minutes / 60 % 24;
                var days = minutes / 60 / 24;
                var hoursString = "";
                if (hours < 10)
                {
                    hoursString += " " + hours;
                }
                else
                {
                    hoursString += hours;
                }

                duration = days + "d " + hoursString + " h";
            }
            else
            {
                // A null FaultDuration, or one under a whole minute, leaves minutes at 0 and shows
                // 00:00 in place of the days-and-hours form.
                duration = "00:00";
            }

            // FaultTime is parsed by the current culture. The date and time values are both
            // formatted from it, the time in 24-hour form.
            var faultReportDateTimeCreated_time = DateTime.Parse(item.FaultTime);

            dialogView.FindViewById<TextView>(Resource.Id.date_value).Text =
                faultReportDateTimeCreated_time.ToString("yyyy-MM-dd");
            dialogView.FindViewById<TextView>(Resource.Id.time_value).Text =
                faultReportDateTimeCreated_time.ToString("HH:mm");
            dialogView.FindViewById<TextView>(Resource.Id.created_by_value).Text =
                item.ReportedBy;
            dialogView.FindViewById<TextView>(Resource.Id.duration_value).Text =
                duration;

            dialogView.FindViewById<TextView>(Resource.Id.notes_value).Text =
                item.Notes;

            // Close only dismisses the dialog; nothing is reported back to the caller.
            okButton.Click += (a, b) =>
            {
                dialog?.Dismiss();
            };

            myDialog.SetView(dialogView);

            dialog = myDialog.Create();

            dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));

            dialog.Show();
        }

        /// <summary>
        /// Shows the language list and returns a task that completes with the entry the adapter
        /// holds at the tapped position. The dialog has no buttons, so tapping an item is its only
        /// way to produce a result.
        /// </summary>
        public Task<string> CreateLanguageDialogAsync(string title, List<string> languages)
        {
            var tcs = new TaskCompletionSource<string>();

            var myDialog = new AlertDialog.Builder(_context);
            var dialogView = LayoutInflater.From(_context).Inflate(Resource.Layout.dialog_layout_choose_language, null);

            var languageList = dialogView.FindViewById<ListView>(Resource.Id.dialog_ListView);

            // The same adapter instance feeds the list and is indexed in the click handler, so the
            // result is read from it by row position.
            var adapter = new ArrayLanguageAdapter(_context, languages);
            languageList.Adapter = adapter;

            var header = dialogView.FindViewById<TextView>(Resource.Id.errorTextView);
            header.Text = title;

            Dialog language_dialog = null;
            languageList.ItemClick += (sender, args) =>
            {
                tcs.SetResult(adapter[args.Position]);
                language_dialog?.Dismiss();
            };

            myDialog.SetView(dialogView);
            language_dialog = myDialog.Create();
            language_dialog.Window.RequestFeature(WindowFeatures.NoTitle);
            language_dialog.Window.SetBackgroundDrawable(new ColorDrawable(Android.Graphics.Color.Transparent));
            language_dialog.Show();

            return tcs.Task;
        }


        /// <summary>
        /// Logistics variant of the dropdown dialog. The team and user lists are built from the
        /// given collections, and a spinner picks a request type from types. The returned
        /// dictionary adds KeyLogisticType, which holds the key of the chosen type, while the
        /// spinner itself shows the values.
        /// </summary>
        public Task<Dictionary<string,string>> CreateLogisticsDropdownDialog(string title, string teamString, string userString, string messageHint, string okButtonString, string cancelButtonString, ObservableCollection<GaltaZoTeam> teams,
            ObservableCollection<GaltaZoUser> users, Dictionary<string, string> types)
        {
            string selectedUserId = null;
            string selectedTeamId = null;
            var result = new Dictionary<string, string>();
            var tcs = new TaskCompletionSource<Dictionary<string, string>>();

            Dialog dialog = null;
            var myDialog = new AlertDialog.Builder(_context);

            var dialogView = LayoutInflater.From(_context).Inflate(Resource.Layout.dialog_layout_logistics, null);
            var okButton = dialogView.FindViewById<Button>(Resource.Id.dialog_Button2);
            var cancelButton = dialogView.FindViewById<Button>(Resource.Id.dialog_Button3);
            var usersButton = dialogView.FindViewById<Button>(Resource.Id.users_spinner);
            var teamsButton = dialogView.FindViewById<Button>(Resource.Id.teams_spinner);
            var messageEditText = dialogView.FindViewById<EditText>(Resource.Id.message_edittext);
            var titleView = dialogView.FindViewById<TextView>(Resource.Id.errorTextView);
            var typeSpinner = dialogView.FindViewById<Spinner>(Resource.Id.spinner_Type);

            dialogView.FindViewById<Android.Support.Design.Widget.TextInputLayout>(Resource.Id.inputLayout).Hint =
                messageHint;
            okButton.Text = okButtonString;
            cancelButton.Text = cancelButtonString;
            usersButton.Text = userString;
            teamsButton.Text = teamString;
            titleView.Text = title;

            var dis = new DisplayMetrics();
            _context.GetSystemService(Context.WindowService).JavaCast<IWindowManager>().DefaultDisplay.GetMetrics(dis);
            var screenWidth = dis.WidthPixels;

            var layoutParams = new LinearLayout.LayoutParams(ViewGroup.LayoutParams.MatchParent, 5);
            layoutParams.LeftMargin = 10;
            layoutParams.RightMargin = 10;
            layoutParams.Gravity = GravityFlags.Center;
            layoutParams.Width = screenWidth - layoutParams.LeftMargin - layoutParams.RightMargin;
            var view = new View(_context) { LayoutParameters = layoutParams };

            var teamsDropDown = new ListPopupWindow(_context);

            teamsDropDown.AnchorView = teamsButton;
            teamsDropDown.ItemClick += (sender, e) =>
            {
                // The label comes from teams but the id from DataStorage.Storage.Teams at the same
                // position, so both collections must list the teams in the same order.
                teamsButton.Text = teams[e.Position].Name;
                usersButton.Text = userString;
                selectedTeamId = DataStorage.Storage.Teams[e.Position].Id;
                selectedUserId = null;

                teamsDropDown.Dismiss();
            };

            teamsDropDown.SetAdapter(new ArrayAdapter(_context, Resource.Layout.drop_down_list_item,
                teams.Select(x => x.Name).ToList()));
            teamsDropDown.Width = screenWidth;
            teamsDropDown.Modal = true;
            teamsButton.Click += (a, b) =>
            {
                if (teamsDropDown.IsShowing == false)
                {
                    teamsDropDown.Show();
                    return;
                }

                teamsDropDown.Dismiss();
            };


            var usersDropDown = new ListPopupWindow(_context);

            usersDropDown.AnchorView = usersButton;
            usersDropDown.Width = screenWidth;
            usersDropDown.Modal = true;
            // FirstName labels the button, while the id is read from DataStorage.Storage.Users at
            // the same position, so that list must follow the order of users.
            usersDropDown.ItemClick += (sender, e) =>
            {
                usersButton.Text = users[e.Position].FirstName;
                teamsButton.Text = teamString;

                selectedUserId = DataStorage.Storage.Users[e.Position].user_id;
                selectedTeamId = null;

                usersDropDown.Dismiss();
            };

            usersDropDown.SetAdapter(new ArrayAdapter(_context, Resource.Layout.drop_down_list_item,
                users.Select(x => x.FirstName).ToList()));

            // The spinner shows types.Values in the dictionary's enumeration order. The ok handler
            // maps the selected position back through types.Keys, which a Dictionary enumerates in
            // the matching order as long as it is not modified in between.
            typeSpinner.SetBackgroundDrawable(_context.Resources.GetDrawable(Resource.Drawable.spinner_background));
            typeSpinner.SetPadding(0, 5, 0, 0);
            typeSpinner.Adapter = new ArrayAdapter(_context, Resource.Layout.drop_down_list_item,
                types.Values.ToList());

            usersButton.Click += (a, b) =>
            {
                if (usersDropDown.IsShowing == false)
                {
                    usersDropDown.Show();
                    return;
                }

                usersDropDown.Dismiss();
            };

            // As in CreateDropDownListDialog, nothing happens until a team or a user is picked.
            // The result then holds four keys, and the id that was not picked is null.
            okButton.Click += (sender, args) =>
            {
                if (selectedUserId != null || selectedTeamId != null)
                {
                    result.Add(KeyUser, selectedUserId);
                    result.Add(KeyTeam, selectedTeamId);
                    result.Add(KeyMessage, messageEditText.Text);
                    // Example: if types maps "1" to "Pickup" and "2" to "Delivery" and the spinner
                    // shows Delivery, pos is 1 and KeyLogisticType is set to "2".
                    var pos = typeSpinner.SelectedItemPosition;
                    var key = types.Keys.ToList()[pos];
                    result.Add(KeyLogisticType, key);
                    tcs.SetResult(result);

                    dialog?.Dismiss();
                }
            };

            cancelButton.Click += (sender, args) =>
            {
                dialog?.Dismiss();
            };

            myDialog.SetView(dialogView);

            dialog = myDialog.Show();

            return tcs.Task;
        }
    }
}
