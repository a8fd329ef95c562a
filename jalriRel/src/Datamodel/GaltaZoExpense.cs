/*
 * Holds one expense record mapped from JSON by Newtonsoft, with every field kept as a string under
 * its JSON name. Only ListBackgroundColor raises PropertyChanged, so a binding sees colour changes
 * but not changes to the JSON-mapped fields. ListBackgroundColor has no JsonProperty attribute, so
 * it is not filled from the JSON fields above; it is set separately.
 */
using Newtonsoft.Json;
using System;
using System.ComponentModel;

namespace jalriRel.datamodel
{
    public class GaltaZoExpense : INotifyPropertyChanged
    {

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "serviceorder_id")]
        public string ServiceorderId { get; set; }

        [JsonProperty(PropertyName = "expense_type")]
        public string ExpenseType { get; set; }

        [JsonProperty(PropertyName = "description")]
        public string Description { get; set; }

        /// <summary>
        /// Amount, UnitPrice and Sum are all strings, and nothing here links them, so Sum is not
        /// recomputed when Amount or UnitPrice change.
        /// </summary>
        [JsonProperty(PropertyName = "amount")]
        public string Amount { get; set; }

        [JsonProperty(PropertyName = "unit_price")]
        public string UnitPrice { get; set; }

        [JsonProperty(PropertyName = "sum")]
        public string Sum { get; set; }

        [JsonProperty(PropertyName = "currency")]
        public string Currency { get; set; }

        [JsonProperty(PropertyName = "expense_date")]
        public string ExpenseDate { get; set; }

        [JsonProperty(PropertyName = "created")]
        public string Created { get; set; }

        [JsonProperty(PropertyName = "created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty(PropertyName = "modified")]
        public string Modified { get; set; }

        [JsonProperty(PropertyName = "modified_by")]
        public string ModifiedBy { get; set; }

        [JsonProperty(PropertyName = "creator_domain_id")]
        public string CreatorDomainId { get; set; }

        [JsonProperty(PropertyName = "expTypeName")]
        public string ExpTypeName { get; set; }

        [JsonProperty(PropertyName = "userName")]
        public string UserName { get; set; }
      
        [JsonProperty(PropertyName = "iconDelUrl")]
        public string IconDelUrl { get; set; }

        [JsonProperty(PropertyName = "iconEditUrl")]
        public string IconEditUrl { get; set; }

        /// <summary>
        /// Private backing property for ListBackgroundColor. Being private and unattributed,
        /// Newtonsoft's default settings leave it out of serialization; the public wrapper is
        /// written under its own name.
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
                // The equality check skips the notification when the same colour is assigned
                // again, so repeated assignments trigger no extra refreshes.
                if (value != MListBackgroundColor)
                {
                    MListBackgroundColor = value;
                    NotifyPropertyChanged("ListBackgroundColor");
                }
            }
        }


        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged with the given property name; with no subscribers the null check
        /// skips the call.
        /// </summary>
        private void NotifyPropertyChanged(String propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
