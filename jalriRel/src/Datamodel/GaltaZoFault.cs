/*
 * Models a fault as read from JSON: display strings for group, type, location, reason and
 * consequence, each paired with its id, plus notes, a total and a list of GaltaZoFaultReason
 * entries. GaltaZoFaultReason has no JsonProperty attributes, so its members are matched by
 * property name, which Newtonsoft does without regard to case.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace jalriRel.datamodel
{
    public class GaltaZoFault
    {
        /// <summary>
        /// Total is a string like every other field; a caller that needs a number must parse it.
        /// </summary>
        [JsonProperty(PropertyName = "total")]
        public string Total { get; set; }

        [JsonProperty(PropertyName = "group")]
        public string Group { get; set; }

        [JsonProperty(PropertyName = "type")]
        public string Type { get; set; }

        [JsonProperty(PropertyName = "location")]
        public string Location { get; set; }

        [JsonProperty(PropertyName = "reason")]
        public string Reason { get; set; }

        [JsonProperty(PropertyName = "consequence")]
        public string Consequence { get; set; }

        [JsonProperty(PropertyName = "groupId")]
        public string GroupId { get; set; }

        [JsonProperty(PropertyName = "typeId")]
        public string TypeId { get; set; }

        [JsonProperty(PropertyName = "locationId")]
        public string LocationId { get; set; }

        [JsonProperty(PropertyName = "reasonId")]
        public string ReasonId { get; set; }

        [JsonProperty(PropertyName = "consequenceId")]
        public string ConsequenceId { get; set; }

        [JsonProperty(PropertyName = "created")]
        public string Created { get; set; }

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }

        [JsonProperty(PropertyName = "reasons")]
        public List<GaltaZoFaultReason> Reasons { get; set; }

        /// <summary>
        /// Reasons starts as an empty list, so code that reads or appends to it needs no null check
        /// when the JSON has no reasons field.
        /// </summary>
        public GaltaZoFault()
        {
            Reasons = new List<GaltaZoFaultReason> ();
        }
    }

    /// <summary>
    /// One reason entry, with the description held three times in DescriptionEn, DescriptionFi and
    /// DescriptionSv; nothing in this class chooses among them.
    /// </summary>
    public class GaltaZoFaultReason
    {
        public string Id { get; set; }

        public string Category { get; set; }

        /// <summary>
        /// Intparam, Strparam and Floatparam are all plain strings regardless of their names, so
        /// numeric use needs parsing.
        /// </summary>
        public string Intparam { get; set; }

        public string Strparam { get; set; }

        public string DomainId { get; set; }

        public string TypesId { get; set; }

        public string Editable { get; set; }

        public string Active { get; set; }

        public string SortOrder { get; set; }

        public string Scope { get; set; }

        public string TypeName { get; set; }

        public string Floatparam { get; set; }

        public string ParentTypeId { get; set; }

        public string DescriptionEn { get; set; }

        public string DescriptionFi { get; set; }

        public string DescriptionSv { get; set; }
    }
}
