/*
 * Holds a timestamp and lists of notification items grouped under string keys.
 */
using System;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class JobData
    {
        public DateTime Time { get; set; }

        public Dictionary<string, List<NotificationItem>> Modifications { get; set; }
    }
}
