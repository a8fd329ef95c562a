/*
 * Backs the fault report form for the selected equipment. It loads reasons and fault lists from
 * shared storage, proposes a start time, and converts between a duration in minutes and the hours
 * and minutes fields. The constructor builds the default start from the equipment's last andon
 * call and its problem start time, and falls back to now. SubmitButtonClick checks the hours and
 * minutes text and may first set the equipment back to normal. It then sends the duration in
 * minutes, and each index property picks the id at the same position in the matching id list in
 * storage.
 */
using System;
using System.Collections.Generic;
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
  public class CreateFaultReportViewModel
  {
    private readonly GaltaZoBackendCalls _backend;
    private readonly IDialogService _dialogService;
    private double _duration;
    public string TitleString { get { return AppResources.CreateFaultReport; } }
    public string EquipmentString { get { return AppResources.Asset; } }
    public string FaultLocationString { get { return AppResources.FaultLocation; } }
    public string FaultGroupString { get { return AppResources.FaultGroup; } }
    public string FaultReasonString { get { return AppResources.FaultReason; } }
    public string FaultConsequenceString { get { return AppResources.Consequence; } }
    public string FaultTypeString { get { return AppResources.FaultType; } }
    public string StartDateString { get { return AppResources.StartDateAndTime; } }
    public string DurationString { get { return AppResources.Duration; } }
    public string NotesString { get { return AppResources.Notes; } }
    public string ReportedByString { get { return AppResources.ReportedBy; } }
    public string SubmitButtonString { get { return AppResources.Submit; } }
    public string MinuteString { get { return AppResources.Minutes; } }
    public string HoursString { get { return AppResources.Hours; } }

    public string Notes { get; set; }
    public string ReportedBy { get; set; }
    public string Hours { get; set; }
    public string Minutes { get; set; }
    public string Date { get; set; }

    public double Duration
    {
      get { return _duration; }
      set
      {
        _duration = value;
        // Zero or negative values are stored but leave the fields and the reporter untouched.
        if (value <= 0)
          return;
        // For example, 135 minutes give Hours "2" and Minutes round((2.25 - 2) * 60) = "15"; a
        // positive duration also fills ReportedBy with the current user's name.
        Hours = Math.Floor(value / 60).ToString();
        var minutes = (value / 60 - Math.Floor(value / 60))*60;
        Minutes = Math.Round(minutes).ToString();
        ReportedBy = DataStorage.Storage.CurrentUser.UserName;
      }
    }

    public int FaultConsequenceIndex { get; set; }
    public int FaultGroupIndex { get; set; }
    public int FaultLocationIndex { get; set; }
    public int FaultTypeIndex { get; set; }
    public int FaultReasonIndex { get; set; }

    public DateTime StartDateValue { get; set; } 

    public List<string> FaultGroups { get; set; }
    public List<string> FaultTypes { get; set; }
    public List<string> FaultLocations { get; set; }
    public List<string> FaultConsequences { get; set; }
    public List<GaltaZoType> Reasons { get; set; }
    //Required dependecies are the dialogservice and credential handler
    //Used to keep "ui code" out of viewmodels, to make tests possible
    public CreateFaultReportViewModel(ICredentialsHandler credentialsHandler, IDialogService dialogService)
    {
      if (credentialsHandler == null)
      {
        throw new ArgumentNullException("credentialsHandler");
      }
      if (dialogService == null)
      {
        throw new ArgumentNullException("dialogService");
      }
      _dialogService = dialogService;
      _backend = new GaltaZoBackendCalls(credentialsHandler);
      Reasons = DataStorage.Storage.Types.Where(type => type.CategoryType == GaltaZoType.TypeCategory.FaultRptReason
                                                        && type.DomainId == DataStorage.Storage.CurrentUser.UserDomain).ToList();
      FaultGroups = new List<string>(DataStorage.Storage.FaultGroups);
      FaultTypes = new List<string>(DataStorage.Storage.FaultTypes);
      FaultLocations = new List<string>(DataStorage.Storage.FaultLocations);
      FaultConsequences = new List<string>(DataStorage.Storage.FaultConsequences);
      // Default date choice for Faultreport
      try
      {
          // Dots become colons so that a value such as "08.30.00" parses as 08:30:00.
          var time = DataStorage.Storage.SelectedEquipment.ProblemStartTime.Replace('.', ':');
          var startTime =
              TimeSpan.ParseExact(time, "hh\\:mm\\:ss",
                  System.Globalization.CultureInfo.InvariantCulture);
          // Only the first ten characters, the date part, of the call's creation text are used;
          // the start time is then added on top.
          var date = DataStorage.Storage.SelectedEquipment.LastAndonCall.CreatedDate;
          var dt =
              DateTime.ParseExact(date.Substring(0, "yyyy-MM-dd".Length), "yyyy-MM-dd",
                  System.Globalization.CultureInfo.InvariantCulture);
          StartDateValue = dt.Add(startTime);
      }
      catch (Exception)
      {
          // Any failure, including a missing equipment or andon call or a badly formed time, falls
          // back to the current moment.
          StartDateValue = DateTime.Now;
      }
    }

    public TimeSpan CalculateDuration(DateTime startDate, TimeSpan timeSpan)
    {
      try
      {
        var startdateandtime = startDate.Date.Add(timeSpan);
        var duration = DateTime.Now - startdateandtime;
        var newDuration = DateTime.Now - startdateandtime;
        // Hours include whole days: 1 day, 3 hours and 20 minutes give 1 * 24 + 3 = 27 hours and
        // Minutes "20".
        var hours = newDuration.Days * 24 + int.Parse(duration.ToString("hh"));
        Hours = hours.ToString();
        Minutes = duration.ToString("mm");
        return duration;
      }
      catch (Exception){}
      return new TimeSpan();
    }

    /// <summary>
    /// False when the duration is refused with the error dialog, so the form stays open.
    /// </summary>
    public async Task<bool> SubmitButtonClick(bool setEquipmentStateToNormal)
    {
      // Hours "1.5", "1,5" or "abc", or Minutes "x", raise the error; Hours "" with Minutes "45"
      // passes.
      string error = string.Empty;
      // Hours must not be null here, otherwise this throws. Hours or minutes that are no number
      // are refused the same way.
      if (Hours.Contains(".") || Hours.Contains(",") ||
          (Hours != "" && !double.TryParse(Hours, out _)) || (!string.IsNullOrEmpty(Minutes) && !double.TryParse(Minutes, out _)))
      {
        //Dont want decimal hours in backend,
        //so duration is broken down to minutes
        error += AppResources.ErrorInsertDuration;
      }
      if (!string.IsNullOrEmpty(error))
      {
        _dialogService.CreateSingleButtonDialog(
          AppResources.Error,
          error,
          AppResources.Close,() =>
          {
            return 0;
          });
        return false;
      }
      if (setEquipmentStateToNormal)
      {
        _backend.SetEquipmentState(GaltaZoEquipment.StateIdNormal, DataStorage.Storage.SelectedEquipment.Id, Notes, ReportedBy, "", "");
      }
      //Conversion from hours to minutes
      double durationInMinutes = ((!string.IsNullOrEmpty(Hours) ? double.Parse(Hours) * 60 : 0) +
                                (!string.IsNullOrEmpty(Minutes) ? double.Parse(Minutes) : 0));
      // For example, Hours "2" and Minutes "15" give 2 * 60 + 15 = 135 minutes, sent as text after
      // rounding to two decimals.
      await
      Task.Run(async () =>
      {
        // Each index selects the id at the same position in its storage list, and Reasons gives
        // the reason id; an index beyond a list throws, surfacing at this await.
        await _backend.SubmitFaultReportNew(
         DataStorage.Storage.SelectedEquipment.Id,
         DataStorage.Storage.FaultConsequenceIds[FaultConsequenceIndex],
         DataStorage.Storage.FaultGroupIds[FaultGroupIndex],
         DataStorage.Storage.FaultLocationIds[FaultLocationIndex],
         DataStorage.Storage.FaultTypeIds[FaultTypeIndex],
         Reasons[FaultReasonIndex].TypesId,
         Date,
         Math.Round(durationInMinutes,2).ToString(),
         Notes,
         ReportedBy,
         "null"
         );
      });
      // True once the report call has finished without throwing.
      return true;
    }
  }
}
