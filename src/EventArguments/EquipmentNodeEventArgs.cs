/*
 * Event data carrying one EquipmentNode, set through its public setter.
 */
using System;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.EventArguments
{
    public class EquipmentNodeEventArgs : EventArgs
    {
        public EquipmentNode EquipmentNode { get; set; }
    }
}
