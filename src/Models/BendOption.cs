/*
 * Groups the bend lines of one numbered option; BendLines is null until assigned.
 */
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class BendOption
    {
        public string OptionNumber { get; set; }
        public List<BendLine> BendLines { get; set; }
    }
}
