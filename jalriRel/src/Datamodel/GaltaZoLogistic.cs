/*
 * Models one logistics request and its reply thread as read from JSON, with text constants for the
 * priority, state and request-type ids that the JSON carries. Ids are held as strings, so
 * comparing StateId or TypeId with these constants matches only identical text, and "11" does not
 * match "011". Several properties carry no JSON name attribute, and nothing in this class sets
 * them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace jalriRel.datamodel
{
    public class GaltaZoLogistic
    {
        public const string PriorityIdNormal = "2";
        public const string PriorityIdHigh = "0";

        /// <summary>
        /// State ids are the kind of text StateId holds from status_id; they are not consecutive,
        /// so a range check cannot stand in for testing each value.
        /// </summary>
        public const string StateIdNew = "7";
        public const string StateIdChecked = "8";
        public const string StateIdStarted = "9";
        public const string StateIdCompleted = "11";
        public const string StateStringCompleted = "Valmis";

        public const string TypeIdHaku = "174";
        public const string TypeIdTuonti = "175";

        [JsonProperty(PropertyName = "id")]
        public string Id { get; set; }

        [JsonProperty(PropertyName = "equipment_id")]
        public string EquipmentId { get; set; }

        [JsonProperty(PropertyName = "sender")]
        public string Sender { get; set; }

        /// <summary>
        /// Target and ColorCode have no JSON name attribute, unlike the target user and team fields
        /// around them.
        /// </summary>
        public string Target { get; set; }

        [JsonProperty(PropertyName = "target_user")]
        public string TargetUser { get; set; }

        [JsonProperty(PropertyName = "target_team")]
        public string TargetTeam { get; set; }

        [JsonProperty(PropertyName = "target_team_id")]
        public string TargetTeamId { get; set; }

        [JsonProperty(PropertyName = "target_user_id")]
        public string TargetUserId { get; set; }

        public string ColorCode { get; set; }

        [JsonProperty(PropertyName = "message")]
        public string Message { get; set; }
        [JsonProperty(PropertyName = "request_type")]
        public string Type { get; set; }
        [JsonProperty(PropertyName = "request_type_id")]
        public string TypeId { get; set; }
        [JsonProperty(PropertyName = "created")]
        public string DateCreated { get; set; }
        [JsonProperty(PropertyName = "created_by")]
        public string CreateadBy { get; set; }
        [JsonProperty(PropertyName = "modified")]
        public string DateModified { get; set; }
        [JsonProperty(PropertyName = "modified_by")]
        public string ModifiedBy { get; set; }
        /// <summary>
        /// Null unless the JSON supplies responses, since the constructor creates nothing;
        /// ResponsesCount is a separate string and is not derived from this list here.
        /// </summary>
        [JsonProperty(PropertyName = "responses")]
        public List<Response> Responses { get; set; }

        public string ResponsesCount { get; set; }

        [JsonProperty(PropertyName = "status")]
        public string State { get; set; }
        [JsonProperty(PropertyName = "status_id")]
        public string StateId { get; set; }

        /// <summary>
        /// NextState, NextStateId and Total have no JSON name attribute and are filled only by
        /// outside assignment.
        /// </summary>
        public string NextState { get; set; }
        public string NextStateId { get; set; }

        /// <summary>
        /// Priority has no JSON name, while PriorityId binds to the logreq_color_code key rather
        /// than to a priority key.
        /// </summary>
        public string Priority { get; set; }
        [JsonProperty(PropertyName = "logreq_color_code")]
        public string PriorityId { get; set; }
        public string Total { get; set; }

        public GaltaZoLogistic()
        {
        }

        /// <summary>
        /// One reply in a request's thread; its timestamp stays as the JSON string.
        /// </summary>
        public class Response
        {
            [JsonProperty(PropertyName = "user_id")]
            public string UserId { get; set; }
            [JsonProperty(PropertyName = "user")]
            public string User { get; set; }
            [JsonProperty(PropertyName = "message")]
            public string Message { get; set; }
            [JsonProperty(PropertyName = "created")]
            public string Created { get; set; }
        }
    }
}
