/*
 * Holds one parameter read from an element: its integer id as text, its GUID text, its name and
 * its formatted value.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitParameter
    {
        public ConduitParameter(string id, string guid, string name, string value)
        {
            ID = id;
            GUID = guid;
            Name = name;
            Value = value;
        }

        public string ID { get; set; }

        public string GUID { get; set; }

        public string Name { get; set; }

        public string Value { get; set; }
    }
}
