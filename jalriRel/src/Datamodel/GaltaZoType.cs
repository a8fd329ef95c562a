/*
 * Maps one entry of a type table from JSON and turns its category text into a TypeCategory value.
 * When Json.NET reads "category" it calls the write-only Category setter. That setter compares the
 * text with the constant category strings and stores the matching enum member in CategoryType; the
 * raw text itself is not kept. Every other field stays as the string that was sent, including
 * numeric-looking ones such as sort_order, intparam and floatparam.
 */
using Newtonsoft.Json;

namespace jalriRel.Datamodel
{
    public class GaltaZoType
    {
        /// <summary>
        /// These are category strings as sent by the server. They must be constants to serve as
        /// case labels in the Category setter. Only ten of them have a case there; others, such as
        /// "faultlocation" or "eqtype", end up as Unknown.
        /// </summary>
        const string CategoryTaskType = "tasktype";
        const string CategoryPriority = "priority";
        const string CategoryWorkTimeType = "worktimetype";
        const string CategoryExpenseType = "expensetype";
        const string CategoryUnit = "unit";
        const string CategoryExtOrgType = "extorgtype";
        const string CategoryActType = "acttype";
        const string CategoryAddressType = "acttype";
        const string CategoryAndonCallType = "andon_call_type";
        const string CategoryAndonMsgType = "andon_msg_type";
        const string CategoryCommsType = "commstype";
        const string CategoryDesktopType = "desktop_type";
        const string CategoryEqType = "eqtype";
        const string CategoryEventType = "eventtype";
        const string CategoryFaultLocationType = "faultlocation";
        const string CategoryFaultRptConsequenceType = "faultrptconsequence";
        const string CategoryFaultRptGroupType = "faultrptgroup";
        const string CategoryFaultRptReasonType = "faultrptreason";
        const string CategoryFaultType = "faulttype";
        const string CategoryLogReqType = "logreqtype";
        const string CategoryFileType = "file_type";
        const string CategoryInputRuleType = "input_rule";
        const string CategoryInputype = "input_type";
        const string CategoryIntOrgtype = "intorgtype";
        const string CategoryLabelFaultstype = "label_faults";

        /// <summary>
        /// AddressType is listed here, but no case in the Category setter ever chooses it.
        /// </summary>
        public enum TypeCategory
        {
            TaskType,
            PriorityType,
            WorkTimeType,
            ExpenseType,
            UnitType,
            ExtOrgType,
            ActType,
            AddressType,
            FaultRptReason,
            FaultType,
            LogReq,
            Unknown
        }

        /// <summary>
        /// Holds the only record of the category. If the JSON has no "category" key, the setter
        /// never runs and this keeps the enum default TaskType, the first member.
        /// </summary>
        public TypeCategory CategoryType { get; set; }

        [JsonProperty("id")]
        public string Id { get; set; }

        /// <summary>
        /// Has no getter, so the category text cannot be read back from this object; only
        /// CategoryType is kept.
        /// </summary>
        [JsonProperty("category")]
        public string Category
        {
            set
            {
                // Matching is exact and case-sensitive: "worktimetype" gives WorkTimeType, but
                // "WorkTimeType" or " worktimetype" falls through to default. A null value also
                // reaches default.
                switch (value)
                {
                    case CategoryTaskType:
                        CategoryType = TypeCategory.TaskType;
                        break;
                    case CategoryPriority:
                        CategoryType = TypeCategory.PriorityType;
                        break;
                    case CategoryWorkTimeType:
                        CategoryType = TypeCategory.WorkTimeType;
                        break;
                    case CategoryExpenseType:
                        CategoryType = TypeCategory.ExpenseType;
                        break;
                    case CategoryUnit:
                        CategoryType = TypeCategory.UnitType;
                        break;
                    case CategoryExtOrgType:
                        CategoryType = TypeCategory.ExtOrgType;
                        break;
                    case CategoryActType:
                        CategoryType = TypeCategory.ActType;
                        break;
                    case CategoryFaultRptReasonType:
                        CategoryType = TypeCategory.FaultRptReason;
                        break;
                    case CategoryFaultType:
                        CategoryType = TypeCategory.FaultType;
                        break;
                    case CategoryLogReqType:
                        CategoryType = TypeCategory.LogReq;
                        break;
                    // Any category without a case, including null and empty text, is stored as
                    // Unknown rather than rejected.
                    default:
                        CategoryType = TypeCategory.Unknown;
                        break;
                }
            }
        }

        [JsonProperty("intparam")]
        public string IntParam { get; set; }

        [JsonProperty("strparam")]
        public string StrParam { get; set; }

        [JsonProperty("active")]
        public string Active { get; set; }

        [JsonProperty("domain_id")]
        public string DomainId { get; set; }

        [JsonProperty("types_id")]
        public string TypesId { get; set; }

        [JsonProperty("editable")]
        public string Editable { get; set; }

        [JsonProperty("sort_order")]
        public string SortOrder { get; set; }

        [JsonProperty("scope")]
        public string Scope { get; set; }

        [JsonProperty("type_name")]
        public string TypeName { get; set; }

        [JsonProperty("parent_type_id")]
        public string ParentTypeId { get; set; }

        [JsonProperty("colour_code")]
        public string ColourCode { get; set; }

        [JsonProperty("floatparam")]
        public string FloatParam { get; set; }

        [JsonProperty("typeDescription")]
        public string TypeDescription { get; set; }

    }
}
