/*
 * Event data carrying one EquipmentConnector, set through its public setter.
 */
using System;
using Calrerel.Stratus.Works.Revit.Models;

namespace Calrerel.Stratus.Works.Revit.EventArguments
{
    public class EquipmentConnectorEventArgs :EventArgs
    {
        public EquipmentConnector EquipmentConnector { get; set; }
    }
}
