/*
 * Describes a parameter by name and id, with a shared flag and shared GUID.
 */
using System;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class HostParameter
    {
        public bool IsShared { get; set; }
        public string Name { get; set; }
        public Guid SharedId { get; set; }
        public long Id { get; set; }
    }
}
