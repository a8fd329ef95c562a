/*
 * Plain holder for chart-like data: rows of string lists in Data, with parallel Categories and
 * Labels lists, plus type, text, name and node id.
 */
using System.Collections.Generic;

namespace jalriRel.datamodel
{
    public class FaultsOverviewObject
    {
        public List<List<string>> Data { get; set; }

        public List<string> Categories { get; set; }

        public List<string> Labels { get; set; }

        public string Type { get; set; }

        public string Text { get; set; }

        public string Name { get; set; }

        public string NodeId { get; set; }
    }
}
