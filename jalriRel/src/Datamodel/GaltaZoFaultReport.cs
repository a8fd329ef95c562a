/*
 * Holds one fault report mapped from JSON, carrying ids for the fault group, type, location,
 * reason and consequence. Five read-only properties turn those ids into display names: each finds
 * the id's position in an id list on DataStorage.Storage and reads the same position from the
 * matching name list. This relies on each id list and its name list being kept in the same order
 * and length. Any failed lookup yields an empty string. The name properties are public and not
 * ignored, so serializing a report writes them too.
 */
using jalriRel.dataproxy;
using Newtonsoft.Json;
using System;

namespace jalriRel.datamodel
{
    public class GaltaZoFaultReport
    {
        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }
        [JsonProperty(PropertyName = "domain_id")]
        public string DomainId { get; set; }
        [JsonProperty(PropertyName = "equipment_id")]
        public string EquipmentId { get; set; }
        [JsonProperty(PropertyName = "fault_type_id")]
        public string FaultTypeId { get; set; }
        [JsonProperty(PropertyName = "fault_loc_id")]
        public string FaultLocationId { get; set; }
        [JsonProperty(PropertyName = "andon_call_ref")]
        public string AndonCallRef { get; set; }
        [JsonProperty(PropertyName = "so_ref")]
        public string SoRef { get; set; }
        [JsonProperty(PropertyName = "reason_id")]
        public string ReasonId { get; set; }
        [JsonProperty(PropertyName = "fault_time")]
        public string FaultTime { get; set; }
        [JsonProperty(PropertyName = "notes")]
        public string Notes { get; set; }
        [JsonProperty(PropertyName = "reported_by")]
        public string ReportedBy { get; set; }
        [JsonProperty(PropertyName = "fault_duration")]
        public string FaultDuration { get; set; }
        /// <summary>
        /// The JSON fields created and modified map to CreatedDate and ModifiedDate here, not to
        /// Created and Modified.
        /// </summary>
        [JsonProperty(PropertyName = "created")]
        public string CreatedDate { get; set; }
        [JsonProperty(PropertyName = "modified")]
        public string ModifiedDate { get; set; }
        [JsonProperty(PropertyName = "created_by")]
        public string CreatedBy { get; set; }
        [JsonProperty(PropertyName = "modified_by")]
        public string ModifiedBy { get; set; }
        [JsonProperty(PropertyName = "fault_group_id")]
        public string FaultGroupId { get; set; }
        [JsonProperty(PropertyName = "consequence_id")]
        public string ConsequenceId { get; set; }
        [JsonProperty(PropertyName = "create_kaizen")]
        public string CreateKaizen { get; set; }
        [JsonProperty(PropertyName = "txtfld1")]
        public string TextField1 { get; set; }


        /// <summary>
        /// Example: with FaultGroupIds ["4","7"], names ["Electrical","Mechanical"] and
        /// FaultGroupId "7", IndexOf gives 1 and "Mechanical" is returned. An unknown or null id
        /// makes IndexOf return -1, the indexer then throws, and the catch returns an empty string.
        /// </summary>
        public string FaultGroup {
            get
            {
                // The catch also absorbs a null reference while storage is unset and an index past
                // the end when the name list is shorter than the id list, so the getter never
                // throws.
                try
                {
                    return DataStorage.Storage.FaultGroups[DataStorage.Storage.FaultGroupIds.IndexOf(FaultGroupId)];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same parallel-list lookup as FaultGroup, using FaultTypeIds and FaultTypes keyed by
        /// FaultTypeId.
        /// </summary>
        public string FaultType
        {
            get
            {
                try
                {
                    return DataStorage.Storage.FaultTypes[DataStorage.Storage.FaultTypeIds.IndexOf(FaultTypeId)];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same lookup over FaultLocationIds and FaultLocations; FaultLocationId comes from the
        /// JSON field fault_loc_id.
        /// </summary>
        public string FaultLocation
        {
            get
            {
                try
                {
                    return DataStorage.Storage.FaultLocations[DataStorage.Storage.FaultLocationIds.IndexOf(FaultLocationId)];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same lookup over FaultReasonIds and FaultReasons, keyed by ReasonId.
        /// </summary>
        public string FaultReason
        {
            get
            {
                try
                {
                    return DataStorage.Storage.FaultReasons[DataStorage.Storage.FaultReasonIds.IndexOf(ReasonId)];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }

        /// <summary>
        /// Same lookup over FaultConsequenceIds and FaultConsequences keyed by ConsequenceId; it
        /// too returns an empty string when the id is not found.
        /// </summary>
        public string FaultConsequence
        {
            get
            {
                try
                {
                    return DataStorage.Storage.FaultConsequences[DataStorage.Storage.FaultConsequenceIds.IndexOf(ConsequenceId)];
                }
                catch (Exception)
                {
                    return "";
                }
            }
        }
    }
}
