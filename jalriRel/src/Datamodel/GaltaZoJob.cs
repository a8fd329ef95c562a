/*
 * Models one service job read from JSON by Newtonsoft, keeping every scalar as text with no
 * parsing of dates, ids or amounts. JSON keys bind to the M-prefixed properties and to the plain
 * properties further down. A second set of wrapper properties reads and writes the same M values
 * but also raises PropertyChanged, so UI bindings see an update only when code assigns through a
 * wrapper. Work times, materials and expenses arrive as observable collections, and the nested
 * ChartData shape describes chart series.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using Newtonsoft.Json;

using jalriRel.Datamodel;

namespace jalriRel.datamodel
{
    public class GaltaZoJob : INotifyPropertyChanged
    {
        /// <summary>
        /// The M-prefixed properties are the JSON targets; assigning one directly changes the value
        /// without any PropertyChanged, unlike the wrappers such as Name below.
        /// </summary>
        [JsonProperty("name")]
        public string MName { get; set; }
        [JsonProperty("description")]
        public string MDescription { get; set; }
        [JsonProperty("id")]
        public string MId { get; set; }
        [JsonProperty("so_number")]
        public string MSoNumber { get; set; }
        /// <summary>
        /// Status, task type and priority each come as an id and a description, and only the
        /// description gets a notifying wrapper, so changes to MStatus, MType or MPriority are
        /// never announced.
        /// </summary>
        [JsonProperty("status_id")]
        public string MStatus { get; set; }
        [JsonProperty("statusDesc")]
        public string MStatusDesc { get; set; }
        /// <summary>
        /// Dates stay as the strings sent in the JSON; nothing here parses or validates their
        /// format.
        /// </summary>
        [JsonProperty("created")]
        public string MDateCreated { get; set; }
        [JsonProperty("planned_start_date")]
        public string MPlannedStartDate { get; set; }
        [JsonProperty("planned_end_date")]
        public string MPlannedEndDate { get; set; }
        [JsonProperty("task_type_id")]
        public string MType { get; set; }
        [JsonProperty("typeDesc")]
        public string MTypeDesc { get; set; }
        [JsonProperty("equipment_id")]
        public string MEquipmentId { get; set; }
        [JsonProperty("eqName")]
        public string MEquipmentName { get; set; }
        [JsonProperty("priority")]
        public string MPriority { get; set; }
        [JsonProperty("priorityDesc")]
        public string MPriorityDesc { get; set; }
        [JsonProperty("customer_ref_no")]
        public string MCustomerRefNo { get; set; }
        /// <summary>
        /// These two colours carry no JSON name attribute and, unlike ListBackgroundColor, raise no
        /// change notification.
        /// </summary>
        public string MCompletedButtonColor { get; set; }
        public string MPausedButtonColor { get; set; }
        /// <summary>
        /// Newtonsoft writes each byte array as a base64 string, so every list entry is one base64
        /// value in the JSON.
        /// </summary>
        [JsonProperty("imgDataList")]
        public List<byte[]> ImgDataList { get; set; }
        /// <summary>
        /// The constructor does not create these three collections, so each stays null unless the
        /// JSON supplies it, and code adding a work time, material or expense must check for null
        /// or create the collection first.
        /// </summary>
        [JsonProperty("worktimes")]
        public ObservableCollection<GaltaZoWorkTime> Worktimes { get; set; }
        [JsonProperty("materialsList")]
        public ObservableCollection<GaltaZoMaterial> MaterialsList { get; set; }
        [JsonProperty("expensesList")]
        public ObservableCollection<GaltaZoExpense> ExpensesList { get; set; }
        [JsonProperty("domain_id")]
        public string DomainId { get; set; }
        [JsonProperty("organisation_id")]
        public string OrganisationId { get; set; }
        [JsonProperty("organisation_name")]
        public string Organisation { get; set; }
        [JsonProperty("users_id")]
        public string UsersId { get; set; }
        [JsonProperty("ordered_by")]
        public string OrderedBy { get; set; }
        [JsonProperty("fault_type_id")]
        public string FaultTypeId { get; set; }
        [JsonProperty("fault_location_id")]
        public string FaultLocationId { get; set; }
        [JsonProperty("deleted")]
        public string Deleted { get; set; }
        [JsonProperty("modified")]
        public string Modified { get; set; }
        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }
        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }
        [JsonProperty("due_date")]
        public string DueDate { get; set; }
        [JsonProperty("workflow_id")]
        public string WorkflowId { get; set; }
        [JsonProperty("assigned")]
        public string Assigned { get; set; }
        [JsonProperty("totalTime")]
        public string TotalTime { get; set; }
        [JsonProperty("href")]
        public string Href { get; set; }
        [JsonProperty("target")]
        public string Target { get; set; }
        [JsonProperty("expenses")]
        public string Expenses { get; set; }
        [JsonProperty("materials")]
        public string Materials { get; set; }
        [JsonProperty("orgName")]
        public string OrgName { get; set; }
        [JsonProperty("eqOrgName")]
        public string EqOrgName { get; set; }
        [JsonProperty("staff_initials")]
        public string StaffInitials { get; set; }
        [JsonProperty("fault_ref")]
        public string FaultRef { get; set; }
        /// <summary>
        /// Nested link shape whose properties are private; Newtonsoft reaches them only because
        /// each carries a JsonProperty attribute.
        /// </summary>
        public class Tasks
        {
            [JsonProperty("href")]
            private string Href { get; set; }

            [JsonProperty("target")]
            private string Target { get; set; }
        }

        [JsonProperty("docs")]
        public string Docs { get; set; }

        /// <summary>
        /// IsLast is the only boolean scalar on the job; every other value is text.
        /// </summary>
        [JsonProperty("isLast")]
        public bool IsLast { get; set; }

        /// <summary>
        /// ParentOrg has no JSON name attribute, and nothing in this class sets it.
        /// </summary>
        public GaltaZoOrganisation ParentOrg { get; set; }

        /// <summary>
        /// Only ImgDataList is created here, so images can be added at once; Newtonsoft fills this
        /// existing list from imgDataList, while a JSON null for that key replaces it with null.
        /// </summary>
        public GaltaZoJob()
        {
            ImgDataList = new List<byte[]>();
        }

        /// <summary>
        /// Every wrapper follows one rule: the setter compares with ordinal string equality and
        /// stores and notifies only when the text differs. Assigning "A" twice raises one event,
        /// and assigning null over null raises none.
        /// </summary>
        public string Name
        {
            get { return MName; }
            set
            {
                if (value != MName)
                {
                    MName = value;
                    NotifyPropertyChanged("Name");
                }
            }
        }

        public string Description
        {
            get { return MDescription; }
            set
            {
                if (value != MDescription)
                {
                    MDescription = value;
                    NotifyPropertyChanged("Description");
                }
            }
        }

        public string Id
        {
            get { return MId; }
            set
            {
                if (value != MId)
                {
                    MId = value;
                    NotifyPropertyChanged("Id");
                }
            }
        }

        public string SoNumber
        {
            get { return MSoNumber; }
            set
            {
                if (value != MSoNumber)
                {
                    MSoNumber = value;
                    NotifyPropertyChanged("SoNumber");
                }
            }
        }

        public string StatusDesc
        {
            get { return MStatusDesc; }
            set
            {
                if (value != MStatusDesc)
                {
                    MStatusDesc = value;
                    NotifyPropertyChanged("StatusDesc");
                }
            }
        }

        public string DateCreated
        {
            get { return MDateCreated; }
            set
            {
                if (value != MDateCreated)
                {
                    MDateCreated = value;
                    NotifyPropertyChanged("DateCreated");
                }
            }
        }

        public string TypeDesc
        {
            get { return MTypeDesc; }
            set
            {
                if (value != MTypeDesc)
                {
                    MTypeDesc = value;
                    NotifyPropertyChanged("TypeDesc");
                }
            }
        }

        public string EquipmentName
        {
            get { return MEquipmentName; }
            set
            {
                if (value != MEquipmentName)
                {
                    MEquipmentName = value;
                    NotifyPropertyChanged("EquipmentName");
                }
            }
        }

        public string PriorityDesc
        {
            get { return MPriorityDesc; }
            set
            {
                if (value != MPriorityDesc)
                {
                    MPriorityDesc = value;
                    NotifyPropertyChanged("PriorityDesc");
                }
            }
        }

        public string EquipmentId
        {
            get { return MEquipmentId; }
            set
            {
                if (value != MEquipmentId)
                {
                    MEquipmentId = value;
                    NotifyPropertyChanged("EquipmentId");
                }
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Copies the event into a local first, so a subscriber removed between the null check and
        /// the call cannot make the invocation throw. The name passed must match the wrapper's
        /// property name, or bindings will not refresh.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            PropertyChangedEventHandler handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Private and unattributed, so Newtonsoft neither reads nor writes it; the list colour
        /// lives only in memory.
        /// </summary>
        private string MListBackgroundColor { get; set; }

        public string ListBackgroundColor
        {
            get { return MListBackgroundColor; }
            set
            {
                if (value != MListBackgroundColor)
                {
                    MListBackgroundColor = value;
                    NotifyPropertyChanged("ListBackgroundColor");
                }
            }
        }

        /// <summary>
        /// Chart payload: Data holds rows of string cells, Colors and Type style the chart, and
        /// Items has no JSON name attribute.
        /// </summary>
        public class ChartData
        {
            [JsonProperty("data")]
            public List<List<string>> Data { get; set; }

            [JsonProperty("colors")]
            public List<string> Colors { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("text")]
            public string Text { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            public List<KeyValuePair<string, string>> Items { get; set; }

            /// <summary>
            /// All three lists start empty, so callers can add to them without null checks even
            /// when the JSON omits data or colors.
            /// </summary>
            public ChartData()
            {
                Data = new List<List<string>>();
                Colors = new List<string>();
                Items = new List<KeyValuePair<string, string>>();
            }
        }
    }        
}
