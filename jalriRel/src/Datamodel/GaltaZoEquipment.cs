/*
 * Holds one piece of equipment as loaded from JSON and shown on screens. Json.NET writes the JSON
 * values straight into the private M-members, so loading raises no PropertyChanged. Later changes
 * made through the public wrappers raise it for bound views. The readable State text is not
 * stored; it is worked out from the StateId string and the app's resource texts each time it is
 * read. Fields that do not come from JSON, such as colours, problem timing and andon counters,
 * start with the constructor's defaults and change only through their wrappers. The nested types
 * hold the apps and andon status payloads and raise no events.
 */
using jalriRel.Datamodel;
using jalriRel.Resources;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace jalriRel.datamodel
{
    /// <summary>
    /// Equipment record read from JSON and bound to screens; setters raise PropertyChanged only
    /// when the value actually changes, so rebinding the same value causes no redraw.
    /// </summary>
    public class GaltaZoEquipment : INotifyPropertyChanged
    {
        /// <summary>
        /// State ids arrive as strings in the "state" field; State maps these same literals to
        /// display text, so a new id needs a case there too.
        /// </summary>
        public const string StateIdFault = "0";
        /// <summary>
        /// A StateId equal to none of these four strings is not rejected. It is still stored, and
        /// State then reads it as the fixed fallback text.
        /// </summary>
        public const string StateIdNormal = "1";
        public const string StateIdAlarm = "2";
        public const string StateIdDisabled = "5";

        /// <summary>
        /// Backing members are private yet still filled by Json.NET because JsonProperty opts them
        /// in; the public wrappers carry no attribute, so each field is read once.
        /// </summary>
        [JsonProperty(PropertyName = "name")]
        private string MName { get; set; }

        [JsonProperty(PropertyName = "id")]
        private string MId { get; set; }

        /// <summary>
        /// Has no JsonProperty, so it is never filled from JSON; it only holds what State was last
        /// set to.
        /// </summary>
        private string MState { get; set; }

        /// <summary>
        /// The JSON "state" field ends up here, not in MState. State's getter reads this member
        /// through StateId, so this is the value that decides what the screen shows.
        /// </summary>
        [JsonProperty(PropertyName = "state")]
        private string MStateId { get; set; }

        /// <summary>
        /// The organisation name and id come from two separate JSON fields. Nothing in this class
        /// checks that the two belong together.
        /// </summary>
        [JsonProperty(PropertyName = "organisation_name")]
        private string MOrganisation { get; set; }

        [JsonProperty(PropertyName = "organisation_id")]
        private string MOrganisationId { get; set; }

        [JsonProperty(PropertyName = "eq_type")]
        private string MType { get; set; }

        /// <summary>
        /// Open jobs arrive as a string, not a number, so callers have to parse it themselves
        /// before doing any counting.
        /// </summary>
        [JsonProperty(PropertyName = "open_jobs")]
        private string MOpenJobs { get; set; }

        [JsonProperty(PropertyName = "install_date")]
        private string MInstallDate { get; set; }

        /// <summary>
        /// This block and the JSON-mapped properties that follow are plain auto-properties with no
        /// change check. Changing one after loading raises no PropertyChanged, so bound views keep
        /// showing the old value until something else makes them refresh.
        /// </summary>
        [JsonProperty(PropertyName = "domain_id")]
        public string DomainId { get; set; }

        [JsonProperty(PropertyName = "costcentre_id")]
        public string CostCenterid { get; set; }

        [JsonProperty(PropertyName = "inv_organisation_id")]
        public string InvOrganisationId { get; set; }

        [JsonProperty(PropertyName = "deleted")]
        public string Deleted { get; set; }

        [JsonProperty(PropertyName = "show_on_map")]
        public string ShowOnMap { get; set; }

        [JsonProperty(PropertyName = "created")]
        public string CreatedDate { get; set; }

        [JsonProperty(PropertyName = "modified")]
        public string ModifiedDate { get; set; }

        [JsonProperty(PropertyName = "created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty(PropertyName = "modified_by")]
        public string ModifiedBy { get; set; }

        [JsonProperty(PropertyName = "eq_number")]
        public string EqNumber { get; set; }

        [JsonProperty(PropertyName = "image")]
        public string Image { get; set; }

        [JsonProperty(PropertyName = "default_andon_recipient")]
        public string DefaultAndonRecipient { get; set; }

        [JsonProperty(PropertyName = "asset_tag")]
        public string AssetTag { get; set; }

        [JsonProperty(PropertyName = "logreq_status")]
        public string LogReqStatus { get; set; }

        [JsonProperty(PropertyName = "parent_eq_id")]
        public string ParentEqId { get; set; }

        [JsonProperty(PropertyName = "level")]
        public string Level { get; set; }

        [JsonProperty(PropertyName = "responsible_user")]
        public string ResponsibleUser { get; set; }

        [JsonProperty(PropertyName = "manufacturer_type")]
        public string ManufacturerType { get; set; }

        [JsonProperty(PropertyName = "eq_cust_txt_field1")]
        public string EqCustomTextField1 { get; set; }

        [JsonProperty(PropertyName = "eq_cust_txt_field2")]
        public string EqCustomTextField2 { get; set; }

        [JsonProperty(PropertyName = "image_overview")]
        public string ImageOverview { get; set; }

        [JsonProperty(PropertyName = "shape")]
        public string Shape { get; set; }

        [JsonProperty(PropertyName = "show_title")]
        public string ShowTitle { get; set; }

        [JsonProperty(PropertyName = "fa_icon")]
        public string FaIcon { get; set; }

        [JsonProperty(PropertyName = "inv_organisation_name")]
        public string InvOrganisationName { get; set; }

        [JsonProperty(PropertyName = "costcentre_name")]
        public string CostCentreName { get; set; }

        [JsonProperty(PropertyName = "eq_type_name")]
        public string EqTypeName { get; set; }

        /// <summary>
        /// The image, colour, problem-timing and counter members from here on have no JsonProperty.
        /// Loading never fills them; they hold only what is set through their public wrappers.
        /// </summary>
        private string MStateImage { get; set; }

        private string MFaultButtonColor { get; set; }

        private string MNormalButtonColor { get; set; }

        private string MAlarmButtonColor { get; set; }

        private string MListBackgroundColor { get; set; }

        private string MProblemStartDate { get; set; }

        private string MProblemStartTime { get; set; }

        /// <summary>
        /// -1 is the constructor's value for no running problem, since 0 would be a real duration.
        /// </summary>
        private double MProblemDuration { get; set; }

        private string MFaultReportAndonCallRef { get; set; }

        private string MProblemTimeCounter { get; set; }

        private string MUnsentReportsCount { get; set; }

        private string MAndonCallCount { get; set; }

        /// <summary>
        /// A list reference; changing its contents raises no notification, only assigning a new
        /// list does.
        /// </summary>
        private List<string> MAndonCallIds { get; set; }

        private string MUnsentReportAndonCallId { get; set; }

        private GaltaZoAndonCall MLastAndonCall { get; set; }

        /// <summary>
        /// Unlike the other M-members, this one is public and raises no notification. Replacing it,
        /// or changing its contents, does not tell bound views about the change.
        /// </summary>
        public AndonStatus MAndonStatus { get; set; }

        private bool MDisplayAndonTimer { get; set; }

        /// <summary>
        /// Apps, IsLast and ParentOrg are plain properties with no notification. Code that changes
        /// them must refresh any views that show them.
        /// </summary>
        public List<EqApplication> Apps { get; set; }

        public bool IsLast { get; set; }

        public Datamodel.GaltaZoOrganisation ParentOrg { get; set; }

        /// <summary>
        /// Lists and AndonStatus are created up front so bindings and callers can use them before
        /// any data arrives; JSON only overwrites them when present.
        /// </summary>
        public GaltaZoEquipment()
        {
            MAndonCallIds = new List<string>();
            Apps = new List<EqApplication>();
            MAndonStatus = new AndonStatus();
            // Because -1 is the marker for no running problem, ProblemDuration has to be checked
            // for -1 before it is used as a length of time.
            MProblemDuration = -1;
            // Empty strings are used instead of null so bound text shows as blank. Setting ""
            // again later raises nothing, but going from "" to null does raise an event.
            MProblemStartDate = "";
            MProblemStartTime = "";
            // Goes through the property, but false equals the default so no event is raised.
            DisplayAndonTimer = false;
        }
        
        public string Name
        {
            get { return MName; }
            set
            {
                // C# string != compares the text, not the object, so assigning an equal string
                // built elsewhere raises nothing. Going from null to any string, even "", counts
                // as a change and raises the event.
                if (value != MName)
                {
                    MName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Id
        {
            get
            {
                return MId;
            }
            set
            {
                if (value != MId)
                {
                    MId = value;
                    // The event name is a literal string. If the property is renamed, this text
                    // must be changed with it, or bindings stop hearing about updates; the same
                    // holds for every wrapper below.
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string InstallDate
        {
            get
            {
                return MInstallDate;
            }
            set
            {
                // The install date is kept as the raw string from JSON and is never parsed.
                // Comparison is by text, so two spellings of the same date count as a change.
                if (value != MInstallDate)
                {
                    MInstallDate = value;
                    NotifyPropertyChanged("InstallDate");
                }
            }
        }

        /// <summary>
        /// The getter is derived from StateId and ignores whatever was set, so a set here only
        /// raises the event; a StateId change raises it too.
        /// </summary>
        public string State
        {
            get
            {
                // The case labels are the const ids, so the match is exact and case-sensitive. For
                // example, StateId "2" gives AppResources.Alarm, "5" gives AppResources.Disabled,
                // and " 2" with a leading space falls to the default.
                switch (StateId)
                {
                    case StateIdAlarm:
                        {
                            return AppResources.Alarm;
                        }
                    case StateIdNormal:
                        {
                            return AppResources.Normal;
                        }                    
                    case StateIdFault:
                        {
                            return AppResources.Stop;
                        }
                    case StateIdDisabled:
                        {
                            return AppResources.Disabled;
                        }
                    default:
                        {
                            // Any id outside the four constants, including null, falls back to
                            // this fixed text rather than a resource.
                            return "Uknown";
                        }
                } 
            }
            set
            {
                // This compares against MState, which the getter never reads. Setting State to "X"
                // stores "X" and raises the event, but reading State afterwards still gives the
                // text mapped from StateId.
                if (value != MState)
                {
                    MState = value;
                    NotifyPropertyChanged("State");
                }
            }
        }

        public string StateId
        {
            get
            {
                return MStateId;
            }
            set
            {
                if (value != MStateId)
                {
                    MStateId = value;
                    NotifyPropertyChanged("StateId");
                    // State is raised as well because its text comes from StateId. Without this
                    // second event, a view bound to State would keep showing the old state after
                    // the id changes.
                    NotifyPropertyChanged("State");
                }
            }
        }

        public string StateImage
        {
            get
            {
                return MStateImage;
            }
            set
            {
                // The state image is a separate string and is not tied to StateId. Code that
                // changes the state must set the matching image itself.
                if (value != MStateImage)
                {
                    MStateImage = value;
                    NotifyPropertyChanged("StateImage");
                }
            }
        }

        public string Organisation
        {
            get
            {
                return MOrganisation;
            }
            set
            {
                if (value != MOrganisation)
                {
                    MOrganisation = value;
                    NotifyPropertyChanged("Organisation");
                }
            }
        }

        public string OrganisationId
        {
            get
            {
                return MOrganisationId;
            }
            set
            {
                if (value != MOrganisationId)
                {
                    MOrganisationId = value;
                    NotifyPropertyChanged("OrganisationId");
                }
            }
        }

        public string OpenJobs
        {
            get
            {
                return MOpenJobs;
            }
            set
            {
                if (value != MOpenJobs)
                {
                    MOpenJobs = value;
                    NotifyPropertyChanged("OpenJobs");
                }
            }
        }

        public string Type
        {
            get
            {
                return MType;
            }
            set
            {
                if (value != MType)
                {
                    MType = value;
                    NotifyPropertyChanged("Type");
                }
            }
        }

        /// <summary>
        /// The three button colours and the list background colour are set only from outside, never
        /// from JSON. They are kept as strings, so their format is whatever the setter passes in.
        /// </summary>
        public string NormalButtonColor
        {
            get
            {
                return MNormalButtonColor;
            }
            set
            {
                if (value != MNormalButtonColor)
                {
                    MNormalButtonColor = value;
                    NotifyPropertyChanged("NormalButtonColor");
                }
            }
        }

        public string AlarmButtonColor
        {
            get
            {
                return MAlarmButtonColor;
            }
            set
            {
                if (value != MAlarmButtonColor)
                {
                    MAlarmButtonColor = value;
                    NotifyPropertyChanged("AlarmButtonColor");
                }
            }
        }

        public string FaultButtonColor
        {
            get
            {
                return MFaultButtonColor;
            }
            set
            {
                if (value != MFaultButtonColor)
                {
                    MFaultButtonColor = value;
                    NotifyPropertyChanged("FaultButtonColor");
                }
            }
        }

        public string ListBackgroundColor
        {
            get
            {
                return MListBackgroundColor;
            }
            set
            {
                if (value != MListBackgroundColor)
                {
                    MListBackgroundColor = value;
                    NotifyPropertyChanged("ListBackgroundColor");
                }
            }
        }

        public string ProblemStartDate
        {
            // ProblemStartDate and ProblemStartTime are two separate strings, each raising its own
            // event. Setting both gives two notifications, not one.
            get { return MProblemStartDate; }
            set
            {
                if (value != MProblemStartDate)
                {
                    MProblemStartDate = value;
                    NotifyPropertyChanged("ProblemStartDate");
                }
            }
        }

        public string ProblemStartTime
        {
            get { return MProblemStartTime; }
            set
            {
                if (value != MProblemStartTime)
                {
                    MProblemStartTime = value;
                    NotifyPropertyChanged("ProblemStartTime");
                }
            }
        }

        /// <summary>
        /// Compared with !=, so setting the same double again raises nothing.
        /// </summary>
        public double ProblemDuration
        {
            get { return MProblemDuration; }
            set
            {
                // For doubles, a NaN is never equal to anything, including itself. So assigning
                // NaN raises the event every time, even when NaN is already stored.
                if (value != MProblemDuration)
                {
                    MProblemDuration = value;
                    NotifyPropertyChanged("ProblemDuration");
                }
            }
        }

        public string FaultReportAndonCallRef
        {
            get { return MFaultReportAndonCallRef; }
            set
            {
                if (value != MFaultReportAndonCallRef)
                {
                    MFaultReportAndonCallRef = value;
                    NotifyPropertyChanged("FaultReportAndonCallRef");
                }
            }
        }

        public string ProblemTimeCounter
        {
            get
            {
                return MProblemTimeCounter;
            }
            set
            {
                // The counter text is stored as given and raises an event on every change. A
                // caller that updates it often, for example every second, sends a notification for
                // each update.
                if ( value != MProblemTimeCounter)
                {
                    MProblemTimeCounter = value;
                    NotifyPropertyChanged("ProblemTimeCounter" );
                }
            }
        }

        public string AndonCallCount
        {
            get
            {
                return MAndonCallCount;
            }
            set
            {
                // The call and report counts are strings. Setting "3" when "03" is stored counts
                // as a change because the text differs.
                if (value != MAndonCallCount)
                {
                    MAndonCallCount = value;
                    NotifyPropertyChanged("AndonCallCount");
                }
            }
        }

        public string UnsentReportsCount
        {
            get
            {
                return MUnsentReportsCount;
            }
            set
            {
                if (value != MUnsentReportsCount)
                {
                    MUnsentReportsCount = value;
                    NotifyPropertyChanged("UnsentReportsCount");
                }
            }
        }

        public string UnsentReportAndonCallId
        {
            get
            {
                return MUnsentReportAndonCallId;
            }
            set
            {
                // This id and AndonCallIds are separate members. Nothing here keeps the unsent id
                // inside the list, so callers must keep the two in step.
                if (value != MUnsentReportAndonCallId)
                {
                    MUnsentReportAndonCallId = value;
                    NotifyPropertyChanged("UnsentReportAndonCallId");
                }
            }
        }

        /// <summary>
        /// Compared by reference: assigning a new list with the same ids still raises the event.
        /// </summary>
        public List<string> AndonCallIds
        {
            get
            {
                return MAndonCallIds;
            }
            set
            {
                // Adding to or removing from the current list leaves the reference unchanged, so
                // no event is raised. Assigning null when a list is held does raise one.
                if (value != MAndonCallIds)
                {
                    MAndonCallIds = value;
                    NotifyPropertyChanged("AndonCallIds");
                }
            }
        }

        /// <summary>
        /// Reference comparison as well; changing members of the same call object raises nothing
        /// here.
        /// </summary>
        public GaltaZoAndonCall LastAndonCall
        {
            get
            {
                return MLastAndonCall;
            }
            set
            {
                if (value != MLastAndonCall)
                {
                    MLastAndonCall = value;
                    NotifyPropertyChanged("LastAndonCall");
                }
            }
        }

        public bool DisplayAndonTimer
        {
            get
            {
                return MDisplayAndonTimer;
            }
            set
            {
                // The constructor starts this at false, so the first assignment of true is the
                // first change that views see.
                if (value != MDisplayAndonTimer)
                {
                    MDisplayAndonTimer = value;
                    NotifyPropertyChanged("DisplayAndonTimer");
                }
            }
        }

        /// <summary>
        /// Lower-case name, so this does not override Object.ToString and string formatting will
        /// not use it. It prints the raw MState, not the mapped State text.
        /// </summary>
        public string toString()
        {
            // Null members join as empty text, so a record that is missing fields still builds a
            // string instead of throwing.
            return "Name: " + MName + " Id: " + MId + " State: " + MState +
                " State Id: " + MStateId + "Org: + " + MOrganisation + " Org Id: " + MOrganisationId +
                " Type: " + MType + " Open jobs: " + MOpenJobs + " Image: " + MStateImage;
        }

        /// <summary>
        /// Only the public wrappers raise this event. Changes that come from JSON or from the plain
        /// auto-properties never reach subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The handler is read twice, so a subscriber removed between the check and the call can
        /// leave it null.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            // The event args carry only the property name, never the old or new value. A handler
            // has to read the property again to get the current value.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// A plain record for one entry of the Apps list. It raises no events, and every field, ids
        /// included, is a string taken as-is from the payload.
        /// </summary>
        public class EqApplication
        {
            // Datamodels for apps parsing
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "domain_id")]
            public string DomainId { get; set; }

            [JsonProperty(PropertyName = "domain_params_id")]
            public string DomainParamsId { get; set; }

            [JsonProperty(PropertyName = "types_id")]
            public string TypesId { get; set; }

            [JsonProperty(PropertyName = "node_type")]
            public string NodeType { get; set; }

            [JsonProperty(PropertyName = "param_name")]
            public string ParamName { get; set; }
        }

        /// <summary>
        /// Andon colour and responses for the equipment, replaced whole from JSON.
        /// </summary>
        public class AndonStatus
        {
            /// <summary>
            /// These fields are plain auto-properties. Changing them on the object already held in
            /// MAndonStatus raises no event on the equipment.
            /// </summary>
            [JsonProperty(PropertyName = "id")]
            public string Id { get; set; }

            [JsonProperty(PropertyName = "andon_color_code")]
            public string ColorCode { get; set; }

            [JsonProperty(PropertyName = "created")]
            public string DateCreated { get; set; }

            /// <summary>
            /// The list starts empty from the constructor. Json.NET then fills it from the
            /// payload's "responses" field when that field is present.
            /// </summary>
            [JsonProperty(PropertyName = "responses")]
            public List<Response> Responses { get; set; }

            /// <summary>
            /// Starts with an empty list so Responses can be walked even when the payload has none.
            /// </summary>
            public AndonStatus()
            {
                Responses = new List<Response>();
            }

            /// <summary>
            /// One reply to the andon status. The user id and the user name come from separate
            /// fields, and nothing here checks that they match.
            /// </summary>
            public class Response
            {
                [JsonProperty(PropertyName = "id")]
                public string Id { get; set; }

                [JsonProperty(PropertyName = "users_id")]
                public string UserId { get; set; }

                [JsonProperty(PropertyName = "user")]
                public string User { get; set; }

                [JsonProperty(PropertyName = "domain_id")]
                public string DomainId { get; set; }

                [JsonProperty(PropertyName = "created")]
                public string Created { get; set; }

                [JsonProperty(PropertyName = "message")]
                public string Message { get; set; }
            }
        }
    }
}
