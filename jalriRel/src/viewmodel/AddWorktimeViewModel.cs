/*
 * Backs the form that adds or edits a work time entry for the selected job. It holds the entered
 * date, hours, minutes, notes and chosen type, and sends them to the backend on submit. Assigning
 * WorkTime switches the model into edit mode. The view can then prefill its fields with
 * GetCreatedDate, GetTypeIndex and SeparateHoursAndMinutesFromString. The type list is filtered
 * from shared storage once, in the constructor, and TypeSpinnerIndex indexes into that filtered
 * list. After a successful submit, or on back, control returns to the job details page.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using jalriRel.Controller.view;
using jalriRel.dataproxy;
using jalriRel.datamodel;
using jalriRel.Datamodel;
using jalriRel.Dataproxy;
using jalriRel.navigation;
using jalriRel.Resources;

namespace jalriRel.Viewmodel
{
  public class AddWorktimeViewModel
  {
    private GaltaZoWorkTime _workTime;
    private readonly IDialogService _dialogService;
    private readonly GaltaZoBackendCalls _backend;
    /// <summary>
    /// Guards against double submission; it is turned back on when a submission ends, or after the
    /// missing duration dialog is closed.
    /// </summary>
    private bool _submitButtonEnabled = true;
    public string TitleString { get { return AppResources.AddWorktime; } }
    public string EditTitleString { get { return AppResources.EditWorktime; } }
    public string DateString { get { return AppResources.Date; } }
    public string TimeTypeString { get { return AppResources.Type; } }
    public string DurationString { get { return AppResources.Duration; } }
    public string NotesString { get { return AppResources.Notes; } }
    public string MinuteString { get { return AppResources.Minutes; } }
    public string HoursString { get { return AppResources.Hours; } }
    public string SubmitButtonString { get { return AppResources.Submit; } }

    public DateTime StartDateTime { get; set; }
    public string Hours { get; set; }
    public string Minutes { get; set; }
    public string Notes { get; set; }
    public int TypeSpinnerIndex { get; set; }
    public bool Edit { get; set; }
    public List<GaltaZoType> WorkTimeTypes { get; set; }

    //Setting an existing work time switches the view model to edit mode.
    public GaltaZoWorkTime WorkTime
    {
      get { return _workTime; }
      set
      {
        Edit = value != null;
        _workTime = value;
      }
    }

    public AddWorktimeViewModel(IDialogService dialogService, ICredentialsHandler credentialsHandler)
    {
      if (dialogService == null)
      {
        throw new ArgumentNullException("dialogService");
      }
      if (credentialsHandler == null)
      {
        throw new ArgumentNullException("credentialsHandler");
      }
      _dialogService = dialogService;
      _backend = new GaltaZoBackendCalls(credentialsHandler);
      // Keeps only work time types of the current user's domain, copied into a new list at
      // construction, so types added to storage later are not shown.
      WorkTimeTypes = new List<GaltaZoType>(DataStorage.Storage.Types.Where(type => type.CategoryType == GaltaZoType.TypeCategory.WorkTimeType
                                                                                     && type.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList());
    }

    //Validates the duration and sends the work time to backend,
    //after that job details are opened again.
    public async Task SubmitButtonClickAsync()
    {
      if (!_submitButtonEnabled)
      {
        return;
      }
      // Cleared before any await, so a second tap while the backend call runs returns at once.
      _submitButtonEnabled = false;
      string error = string.Empty;
      // Only a fully empty duration is caught here; text that is not a number is caught later as a
      // FormatException.
      if (string.IsNullOrEmpty(Hours) && string.IsNullOrEmpty(Minutes))
      {
        error += AppResources.InsertDuration;
      }
      if (string.IsNullOrEmpty(error))
      {
        try
        {
          if (string.IsNullOrEmpty(Notes))
          {
            Notes = "-";
          }
          //Duration is sent to backend in hours
          double durationInHours = (!string.IsNullOrEmpty(Hours) ? double.Parse(Hours) : 0) +
                                   (!string.IsNullOrEmpty(Minutes) ? double.Parse(Minutes) / 60 : 0);
          string date = StartDateTime.ToString("yyyy-MM-dd");
          // For example, Hours "1" and Minutes "30" give 1 + 30 / 60 = 1.5, sent as "1.5". Minutes
          // "20" alone give 0.333, rounded and sent as "0.33", always with a dot.
          await _backend.AddWorkTime(
            Edit,
            DataStorage.Storage.SelectedJob.Id,
            date,
            Math.Round(durationInHours, 2).ToString(CultureInfo.InvariantCulture),
            WorkTimeTypes[TypeSpinnerIndex].TypesId,
            "true",
            DataStorage.Storage.CurrentUser.UserId,
            Notes,
            WorkTime?.Id);
          MaintNavigator.Navigator().NavigateJobDetails(true);
        }
        catch (FormatException)
        {
          // A non-numeric hours or minutes value lands here; the finally block re-enables submit,
          // so this dialog's callback does not need to.
          _dialogService.CreateSingleButtonDialog(AppResources.Error, AppResources.InsertDuration, AppResources.Close, () => 0);
        }
        finally
        {
          _submitButtonEnabled = true;
        }
      }
      else
      {
        _dialogService.CreateSingleButtonDialog(
          AppResources.Error,
          error,
          AppResources.Close,
          () =>
          {
            // On this path the flag stays off until the user closes the dialog.
            _submitButtonEnabled = true;
            return 0;
          });
      }
    }

    public void OnBackPressed()
    {
      MaintNavigator.Navigator().NavigateJobDetails(true);
    }

    public DateTime GetCreatedDate()
    {
      // Needs WorkTime to be set, and its Created text must be exactly in year-month-day form, or
      // ParseExact throws.
      return DateTime.ParseExact(WorkTime.Created, "yyyy-MM-dd", null);
    }

    //Returns the index of the edited work time's type in the type list.
    public int GetTypeIndex()
    {
      // Needs WorkTime to be set; falls back to index 0 when the edited entry's type is not in the
      // filtered list.
      for (int i = 0; i < WorkTimeTypes.Count; i++)
      {
        if (WorkTime.TimeTypeId == WorkTimeTypes[i].TypesId)
        {
          return i;
        }
      }
      return 0;
    }

    //Splits decimal hours into whole hours and minutes.
    public Dictionary<string, string> SeparateHoursAndMinutesFromString(string str)
    {
      var result = new Dictionary<string, string>();
      if (str.Contains(",") || str.Contains("."))
      {
        var value = str.Replace(".", ",");
        var hours = value.Substring(0, value.IndexOf(",", StringComparison.Ordinal));
        var minutes = value.Substring(value.IndexOf(",", StringComparison.Ordinal) + 1);
        // The fraction digits are scaled by their count and turned into minutes: "1.5" gives hours
        // "1" and minutes 5 / 10 * 60 = "30", and "2.25" gives hours "2" and minutes 25 / 100 * 60
        // = "15".
        minutes = (double.Parse(minutes) / Math.Pow(10, minutes.Length) * 60).ToString();
        result.Add("hours", hours);
        result.Add("minutes", minutes);
      }
      else
      {
        result.Add("hours", str);
        result.Add("minutes", "0");
      }
      return result;
    }
  }
}
