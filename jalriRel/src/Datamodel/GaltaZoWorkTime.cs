/*
 * Holds one work time entry as read from JSON by Newtonsoft.Json. Each mapped value, dates and
 * durations included, is kept as a raw string under the JSON key named in its attribute. Only the
 * list background colour notifies listeners. Its setter stores the value in a private backing
 * property and raises PropertyChanged through the helper below, so a bound list row can be
 * restyled after loading while every other field stays plain data.
 */
using Newtonsoft.Json;
using System.ComponentModel;

namespace jalriRel.datamodel
{
    public class GaltaZoWorkTime : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("serviceorder_id")]
        public string ServiceorderId { get; set; }

        [JsonProperty("user_id")]
        public string UsersId { get; set; }

        [JsonProperty("activity_type")]
        public string ActivityType { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("duration")]
        public string Duration { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("completed_by")]
        public string CompletedBy { get; set; }

        [JsonProperty("completed")]
        public string Completed { get; set; }

        /// <summary>
        /// Maps the "time_type" key, which is a different key from "timeType" read into TimeType
        /// further down, so both values can arrive in the same object.
        /// </summary>
        [JsonProperty("time_type")]
        public string TimeTypeId { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }

        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [JsonProperty("chargeable")]
        public string Chargeable { get; set; }

        [JsonProperty("creator_domain_id")]
        public string CreatorDomainId { get; set; }

        [JsonProperty("owner_org_id")]
        public string OwnerOrgId { get; set; }

        [JsonProperty("equipment_id")]
        public string EquipmentId { get; set; }

        [JsonProperty("timeType")]
        public string TimeType { get; set; }

        [JsonProperty("user")]
        public string User { get; set; }

        [JsonProperty("iconDelUrl")]
        public string IconDelUrl { get; set; }

        [JsonProperty("iconEditUrl")]
        public string IconEditUrl { get; set; }

        [JsonProperty("work_date")]
        public string WorkDate { get; set; }

        /// <summary>
        /// Backing store for ListBackgroundColor; it is private and has no JSON attribute, so
        /// Newtonsoft.Json skips it by default.
        /// </summary>
        private string MListBackgroundColor { get; set; }

        public string ListBackgroundColor
        {
            get
            {
                return MListBackgroundColor;
            }
            set
            {
                // Assigning the same colour again raises no event, so repeated assignments cause
                // no redundant view updates.
                if (value != MListBackgroundColor)
                {
                    MListBackgroundColor = value;
                    NotifyPropertyChanged("ListBackgroundColor");
                }

            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void NotifyPropertyChanged(string propertyName)
        {
            // With no subscribers the event is null and nothing is raised.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
