/*
 * Holds one measurement reading as text; only Id, Value and Unit bind to JSON keys, while Type,
 * Time, CreatedBy and Total carry no name attribute.
 */
using Newtonsoft.Json;

namespace jalriRel.datamodel
{
    public class GaltaZoMeasurementValue
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("unit")]
        public string Unit { get; set; }

        public string Type { get; set; }

        public string Time { get; set; }

        public string CreatedBy { get; set; }

        public string Total { get; set; }
    }
}
