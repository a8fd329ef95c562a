/*
 * Maps one node of a tree sent as JSON. Each node carries its attributes under "li_attr", its
 * nested nodes under "children" and its open and selected flags under "state". Because Children
 * has the same type, Json.NET builds the whole tree recursively in one pass.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace jalriRel.Datamodel
{
    public class GaltaZoTreeViewItem
    {
        
        public string Level { get; set; } //this one not sent by server

        /// <summary>
        /// Attributes.Level is the level string sent by the server, kept apart from the outer Level
        /// that callers set.
        /// </summary>
        [JsonProperty("li_attr")]
        public TreeItemAttributes Attributes { get; set; }

        /// <summary>
        /// Left null when the node has no "children" key, because nothing here creates an empty
        /// list.
        /// </summary>
        [JsonProperty("children")]
        public List<GaltaZoTreeViewItem> Children { get; set; }

        [JsonProperty("state")]
        public OpenedState State { get; set; }


        public class TreeItemAttributes
        {
            [JsonProperty("id")]
            public string Id { get; set; }

            [JsonProperty("did")]
            public string DId { get; set; }

            [JsonProperty("node_id")]
            public string NodeId { get; set; }

            [JsonProperty("node_type_id")]
            public string NodeTypeId { get; set; }

            [JsonProperty("name")]
            public string Name { get; set; }

            [JsonProperty("type")]
            public string Type { get; set; }

            [JsonProperty("class")]
            public string Class { get; set; }

            [JsonProperty("parent")]
            public string ParentId { get; set; }

            [JsonProperty("parent_type")]
            public string ParentType { get; set; }

            [JsonProperty("sub_type")]
            public string SubType { get; set; }

            [JsonProperty("level")]
            public string Level { get; set; }

            [JsonProperty("ext_domain")]
            public string ExtDomain { get; set; }

        }

        /// <summary>
        /// Both flags default to false when the matching key, or the whole "state" object, is
        /// missing.
        /// </summary>
        public class OpenedState
        {
            [JsonProperty("opened")]
            public Boolean Opened { get; set; }

            [JsonProperty("selected")]
            public Boolean Selected { get; set; }
        }
    }

   
}
