/*
 * Holds panel and equipment data for one equipment node, plus whether it is spliced and a makeup
 * length. Both constructors start with IsSpliced true, and the parameterless one chains to the
 * other with no owner.
 */
namespace Calrerel.Stratus.Works.Revit.Models
{
    using Calrerel.Stratus.Works.Revit.Base;

    public class SourceInformationNode : SourceInformationBase
    {
        public string ElementId { get; set; }
        public bool IsSpliced { get; set; }
        public string EquipmentSizeLabel { get; set; }
        public string PanelType { get; set; }
        public string Voltage { get; set; }
        public string PanelAicRating { get; set; }
        public string PanelFeedLocation { get; set; }
        public double TotalWireMakeupLength { get; set; }

        public SourceInformationNode() : this(null)
        {
            this.IsSpliced = true;
        }

        public SourceInformationNode(EquipmentNode node)
        {
            this.Owner = node;
            // New nodes start at a makeup length of 10, including ones made with no owner.
            this.TotalWireMakeupLength = 10;
            this.IsSpliced = true;
        }
    }
}
