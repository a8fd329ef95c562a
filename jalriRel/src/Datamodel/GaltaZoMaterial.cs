/*
 * Models one material line attached to a service order, bound key by key from JSON, with quantity,
 * unit price and total all kept as text. TotalPrice is read as sent and is not computed from Qty
 * and UnitPrice here. Only the list background colour is observable: it raises PropertyChanged on
 * change, while each JSON-bound property is a plain auto-property that notifies nothing.
 */
using System.ComponentModel;
using Newtonsoft.Json;

namespace jalriRel.datamodel
{
    public class GaltaZoMaterial : INotifyPropertyChanged
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("domain_id")]
        public string DomainId { get; set; }

        /// <summary>
        /// serviceorder_id, sparepart_id and part_supplier_id point at other records by id text;
        /// nothing here checks that those records exist.
        /// </summary>
        [JsonProperty("serviceorder_id")]
        public string ServiceorderId { get; set; }

        [JsonProperty("sparepart_id")]
        public string SparepartId { get; set; }

        [JsonProperty("part_number")]
        public string PartNumber { get; set; }

        [JsonProperty("description")]
        public string Description { get; set; }

        [JsonProperty("qty")]
        public string Qty { get; set; }

        [JsonProperty("unit_price")]
        public string UnitPrice { get; set; }

        [JsonProperty("total_price")]
        public string TotalPrice { get; set; }

        [JsonProperty("currency")]
        public string Currency { get; set; }

        [JsonProperty("created")]
        public string Created { get; set; }

        [JsonProperty("created_by")]
        public string CreatedBy { get; set; }

        [JsonProperty("modified")]
        public string Modified { get; set; }

        [JsonProperty("modified_by")]
        public string ModifiedBy { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        [JsonProperty("part_supplier_id")]
        public string PartSupplierId { get; set; }

        [JsonProperty("creator_domain_id")]
        public string CreatorDomainId { get; set; }

        [JsonProperty("userName")]
        public string UserName { get; set; }

        [JsonProperty("partSupplierName")]
        public string PartSupplierName { get; set; }

        [JsonProperty("unitDesc")]
        public string UnitDesc { get; set; }

        [JsonProperty("iconDelUrl")]
        public string IconDelUrl { get; set; }

        [JsonProperty("iconEditUrl")]
        public string IconEditUrl { get; set; }

        /// <summary>
        /// Private and unattributed, so the colour is not serialized; set it through
        /// ListBackgroundColor so bindings are notified.
        /// </summary>
        private string MListBackgroundColor { get; set; }

        /// <summary>
        /// Stores and notifies only when the new text differs by ordinal comparison, so repeating
        /// the same colour raises nothing.
        /// </summary>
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

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Takes a local copy of the handler, so a concurrent unsubscribe cannot null it between
        /// the check and the call; with no subscribers, the change is simply stored.
        /// </summary>
        private void NotifyPropertyChanged(string propertyName)
        {
            var handler = PropertyChanged;
            if (null != handler)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
