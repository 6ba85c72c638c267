/*
 * Plain data holders with no behaviour: one pairs a table name and model name with property name
 * mappings, the other holds a model name, PilotName and PilotIndex.
 */
using System.Collections.Generic;

namespace WebServices
{
    class PilotTableMapping
    {
        public string TableName { get; set; }
        public string ModelName { get; set; }
        public Dictionary<string, string> PropertyMappings{get;set;}
    }

    class PropertyMapping
    {
        public string ModelName { get; set; }
        public string PilotName { get; set; }
        public int PilotIndex { get; set; }
    }
}
