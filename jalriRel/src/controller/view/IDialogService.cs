/*
 * Contract for showing dialogs, where the caller supplies every title, label, hint and button
 * text. Results come back either as Func<int> handlers passed in, one per button, or as awaited
 * tasks carrying a string, a dictionary of string pairs, a bool, or a chosen language string.
 */
using System;
using System.Threading.Tasks;
using System.Collections.Generic;
using jalriRel.datamodel;
using System.Collections.ObjectModel;

namespace jalriRel.Controller.view
{
    public interface IDialogService
    {
        /// <summary>
        /// Get-only string keys, so callers can read them but not replace them.
        /// </summary>
        String KeyUser { get; }
        String KeyTeam { get; }
        String KeyLogisticType { get; }
        String KeyMessage { get; }

        /// <summary>
        /// The button dialogs return void and take their button handlers as Func&lt;int&gt;
        /// arguments, in button order, instead of returning a Task.
        /// </summary>
        void CreateSingleButtonDialog(String title, String message, String buttonText, Func<int> method);
        void CreateTwoButtonDialog(String title, String message, String btn1Title, String btn2Title, Func<int> method, Func<int> method2);
        Task<string> CreateDialogWithEditTextAndTwoButtons(string title, String message, String okButtonText, String cancelButtonText, String hintText);
        /// <summary>
        /// Takes team and user names as plain string lists, while CreateLogisticsDropdownDialog
        /// takes the model collections plus a types dictionary.
        /// </summary>
        Task<Dictionary<String, String>> CreateDropDownListDialog(String title, List<String> teamNames, List<String> userNames, String selectTeamString, String selectUserString, String okButtonString, String cancelButtonString, String hintString);
        Task<Dictionary<String, String>> CreateLogisticsDropdownDialog(String title, String selectTeamString, String selectUserString, String messageHint, String okButton, String cancelButton, ObservableCollection<GaltaZoTeam> teams, ObservableCollection<GaltaZoUser> users, Dictionary<String,String> types);
        /// <summary>
        /// Takes an Action, nextStateButtonClick, alongside its Task&lt;bool&gt; result, so this
        /// dialog both receives a callback and returns a value.
        /// </summary>
        Task<bool> CreateLogisticDialogAsync(GaltaZoLogistic item, Action nextStateButtonClick, string titleString, string priorityString, string recipientString, string senderString, string statusString, string dateString, string timeString, string messageString, string respondString, string sendResponseString, string responseSent, string okButtonString, string cancelButtonString, string closeButtonString);
        void CreateFaultReportDialog(GaltaZoFaultReport item, String titleString, string projectNoString, string faultGroupString, string faultTypeString, string faultLocationString, string faultReasonString, string faultConsequenceString, string dateString, string timeString, string createdByString, string durationString, string notesString, string closeButtonString);
        /// <summary>
        /// Offers the given language strings and yields a string result.
        /// </summary>
        Task<string> CreateLanguageDialogAsync(string title, List<string> languages);
    }
}
