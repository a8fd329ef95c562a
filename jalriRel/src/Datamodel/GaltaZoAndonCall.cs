/*
 * Holds one andon call read from JSON, along with a few values the view binds to that raise change
 * notifications. Json.NET fills the call and its nested Response list by the JsonProperty names.
 * It uses the parameterless constructor, which also creates the empty responses list and the empty
 * history list. The properties backed by an M-prefixed private property go through
 * NotifyPropertyChanged only when the new value differs, so a bound view refreshes once per real
 * change. Assigning Items also recomputes NoHistory, which raises a second notification whenever
 * the list switches between empty and non-empty.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace jalriRel.datamodel
{
    /// <summary>
    /// One reply to an andon call, read from the "responses" array; every field, the creation time
    /// included, is kept as the raw string that was sent.
    /// </summary>
    public class Response
    {
        [JsonProperty("user_id")]
        public string UserId { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

    }

    /// <summary>
    /// The JSON fields are plain auto-properties that raise no event, so changing them after
    /// binding does not refresh a view; only Items, NoHistory, ProblemStartDate, ProblemStartTime,
    /// ProblemDuration, ProblemTimeCounter and StateImage notify.
    /// </summary>
    public class GaltaZoAndonCall : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("equipment_id")]
        public string EquipmentId { get; set; }

        [JsonProperty("equipment_name")]
        public string EquipmentName { get; set; }

        [JsonProperty("domain_id")]
        public string DomainId { get; set; }

        [JsonProperty("andon_color_code")]
        public string AndonColorCode { get; set; }

        [JsonProperty("andon_status_desc")]
        public string AndonStatusDesc { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        [JsonProperty("target_team_id")]
        public string TargetTeamId { get; set; }

        [JsonProperty("target_user_id")]
        public string TargetUserId { get; set; }

        [JsonProperty("sender")]
        public string Sender { get; set; } //can be user, team or public

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("problem_id")]
        public string ProblemId { get; set; }

        [JsonProperty("txtfld1")]
        public string Txtfld1 { get; set; } //name of person who has picked the andon

        [JsonProperty("target_team")]
        public string TargetTeam { get; set; }

        [JsonProperty("target_user")]
        public string TargetUser { get; set; }

        [JsonProperty("created_date")]
        public string CreatedDate { get; set; }

        /// <summary>
        /// Kept as the string sent; nothing in this class parses it as a number.
        /// </summary>
        [JsonProperty("total")]
        public string Total { get; set; }

        [JsonProperty("responses")]
        public List<Response> Responses { get; set; }

        public bool IsOpen { get; set; } //is related to the dropdown animation state

        /// <summary>
        /// This and the properties after it carry no JsonProperty name and are filled by callers
        /// rather than mapped from a named key.
        /// </summary>
        public string ListBackgroundColor { get; set; }

        /// <summary>
        /// Held separately from Responses; nothing here keeps it in step with Responses.Count.
        /// </summary>
        public string AmountOfResponses { get; set; }

        /// <summary>
        /// A separate list from Items; nothing in this class fills it or raises a notification for
        /// it.
        /// </summary>
        public List<GaltaZoAndonCall> LastTwoAndons { get; set; }

        public string FaultReportId { get; set; } //used to retrieve fault report when createing job 


        /// <summary>
        /// Json.NET uses this constructor, so a call read from JSON always starts with non-null
        /// Responses and history lists even when the "responses" key is missing.
        /// </summary>
        public GaltaZoAndonCall()
        {
            Responses = new List<Response>();
            MPreviousAndons = new List<GaltaZoAndonCall>();
        }

        /// <summary>
        /// Builds a one-line debug summary by plain concatenation, where a null field adds nothing.
        /// It is a separate method and not an override of object.ToString, so it must be called by
        /// this name.
        /// </summary>
        public string Tostring()
        {
            return "ID: " + Id + " EQID: " + EquipmentId + " EQNAME: " + EquipmentName + " DOMID: " + DomainId + " ANDONCOLORCODE: " + AndonColorCode + " ANDONSTATUSDESC: " + AndonStatusDesc + " MSG: " + Message + " TARGETTEAM: " + TargetTeam + " TARGETUSER: " + TargetUser + " SENDER: " + Sender + " CREATED: " + Created + " CReATEDBY: " + CreatedBy + " AMOUNTOFRESPONSES: " + AmountOfResponses;
        }

        /// <summary>
        /// Copies each argument as given, and Responses keeps the caller's list reference. Unlike
        /// the parameterless constructor, it does not create the history list, so Items is null and
        /// NoHistory is false until Items is assigned.
        /// </summary>
        public GaltaZoAndonCall(string id, string equipmentId, string equipmentName, string domainId, string andonColorCode, string andonStatusDesc, string message, string targetTeamId, string targetUserId,
            string sender, string created, string createdBy, string problemId, string txtfld1, string targetTeam, string targetUser, string createdDate, List<Response> responses, string amountOfResponses)
        {
            Id = id;
            EquipmentId = equipmentId;
            EquipmentName = equipmentName;
            DomainId = domainId;
            AndonColorCode = andonColorCode;
            AndonStatusDesc = andonStatusDesc;
            Message = message;
            TargetTeamId = targetTeamId;
            TargetUserId = targetUserId;
            Sender = sender;
            Created = created;
            CreatedBy = createdBy;
            ProblemId = problemId;
            Txtfld1 = txtfld1;
            TargetTeam = targetTeam;
            TargetUser = targetUser;
            CreatedDate = createdDate;
            Responses = responses;
            AmountOfResponses = amountOfResponses;
        }

        //RECENT ANDON CALLS USED TO DISPLAY RECENT HISTORY ON CALLDETAILSONLY

        private List<GaltaZoAndonCall> MPreviousAndons { get; set; }

        public List<GaltaZoAndonCall> Items
        {
            get
            {
                return MPreviousAndons;
            }

            set
            {
                // The comparison is by reference, so assigning the same list instance again after
                // adding to it does nothing and raises no event.
                if (value != MPreviousAndons)
                {
                    MPreviousAndons = value;
                    NotifyPropertyChanged("Items");
                    // Reads Count on the list just stored, so the assigned value must not be null;
                    // an empty list sets NoHistory to true, and any other list sets it to false.
                    if (Items.Count == 0)
                    {
                        NoHistory = true;
                    }
                    else
                    {
                        NoHistory = false;
                    }
                }
            }
        }

        private bool MNoHistory { get; set; }

        /// <summary>
        /// Derived from Items by its setter, but it is also publicly settable, so a direct
        /// assignment can disagree with the list until Items is next replaced.
        /// </summary>
        public bool NoHistory
        {
            get
            {
                return MNoHistory;
            }

            set
            {
                if (value != MNoHistory)
                {
                    MNoHistory = value;
                    NotifyPropertyChanged("NoHistory");
                }
            }
        }

        private string MProblemStartDate { get; set; }

        public string ProblemStartDate
        {
            get
            {
                return MProblemStartDate;
            }

            set
            {
                if (value != MProblemStartDate)
                {
                    MProblemStartDate = value;
                    NotifyPropertyChanged("ProblemStartDate");
                }
            }
        }

        private string MProblemStartTime { get; set; }

        public string ProblemStartTime
        {
            get
            {
                return MProblemStartTime;
            }

            set
            {
                if (value != MProblemStartTime)
                {
                    MProblemStartTime = value;
                    NotifyPropertyChanged("ProblemStartTime");
                }
            }
        }

        private double MProblemDuration { get; set; }

        /// <summary>
        /// Uses != on doubles, so assigning NaN always counts as a change and raises the event on
        /// every assignment.
        /// </summary>
        public double ProblemDuration
        {
            get
            {
                return MProblemDuration;
            }

            set
            {
                if (value != MProblemDuration)
                {
                    MProblemDuration = value;
                    NotifyPropertyChanged("ProblemDuration");
                }
            }
        }

        private string MProblemTimeCounter { get; set; }

        public string ProblemTimeCounter
        {
            get
            {
                return MProblemTimeCounter;
            }

            set
            {
                if (value != MProblemTimeCounter)
                {
                    MProblemTimeCounter = value;
                    NotifyPropertyChanged("ProblemTimeCounter");
                }
            }
        }

        private string MStateImage { get; set; }

        public string StateImage
        {
            get
            {
                return MStateImage;
            }

            set
            {
                if (value != MStateImage)
                {
                    MStateImage = value;
                    NotifyPropertyChanged("StateImage");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given name, which must match the public property name
        /// exactly for a binding to refresh.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {

            // Copying the delegate to a local first means a handler removed on another thread
            // between the null check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

    }
}
