/*
 * Checks a Revit element's mapped parameter values against the spreadsheet-sourced data for one
 * equipment connector, and records each mismatch as a readable warning on that connector. It also
 * links equipment nodes by reading each node's Revit "Supply From" parameter, creating or
 * re-pointing the node's first in-connector and attaching it to the supplying node's
 * out-connectors. A depth-first search runs over a flat list of node-pair connections, passing
 * through J-Box names to find the non-J-Box nodes they join. Reconciliation and supply linking
 * both work on the shared `_project` node and connector dictionaries and the current `_document`.
 * The class also holds static extensible-storage schema settings and a static flag.
 */
#nullable disable
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExtensibleStorage;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;

namespace Calrerel.Stratus.Works.Revit.Models;

/// <summary>
/// Reconciliation warnings, supply-from connections read from Revit and the junction search.
/// </summary>
public partial class SchematicControl : INotifyPropertyChanged
{
    #region Reconciliation

    /// <summary>
    /// Each check runs only when the mapped parameter is found on the element, so an unmapped or
    /// absent parameter never yields a warning. The found value is compared with the spreadsheet
    /// connector, and the warning text quotes both sides. For wire and ground fields there is a
    /// second comparison: when the Revit connector carries at least one wire, its own values are
    /// compared with the spreadsheet. Those messages start with the parameter name so they can be
    /// told apart from the first kind. All warnings go into `connector.ReconcileWarnings` through
    /// the duplicate-skipping helper.
    /// </summary>
    private void CheckForWarningsConnector(Element element, EquipmentConnector connector,
                                           SourceInformationConnector siExcelConnector,
                                           SourceInformationConnector siRevitConnector,
                                           Schedules.Feeder.WorksheetMap worksheetMap)
    {
        // Any null argument ends the method with no warnings added, so a missing worksheet map or
        // missing source information shows up as a clean connector.
        if (element == null || connector == null || siExcelConnector == null || siRevitConnector == null || worksheetMap == null)
            return;

        // check Run ID
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.RunIDMapping.ParameterName, out string value))
            if (!connector.RunIDs.Contains(value))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Run ID does not match:  Revit='{value}' Excel='{siExcelConnector.RunID}'");

        // check Origin
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentOriginMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.FromName))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Origin does not match:  Revit='{value}' Excel='{siExcelConnector.FromName}'");

        // check Origin Location
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.OriginLocationMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.FromLocation))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Origin Location does not match:  Revit='{value}' Excel='{siExcelConnector.FromLocation}'");

        // check Destination
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentDestinationMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.ToName))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Destination does not match:  Revit='{value}' Excel='{siExcelConnector.ToName}'");

        // check Destination Location
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.DestinationLocationMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.ToLocation))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Destination Location does not match:  Revit='{value}' Excel='{siExcelConnector.ToLocation}'");

        // check Equipment Size
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.EquipmentSizeMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.EquipmentSizeLabel))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Equipment Size does not match:  Revit='{value}' Excel='{siExcelConnector.EquipmentSizeLabel}'");

        // check Panel Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelTypeMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.PanelType))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel Type does not match:  Revit='{value}' Excel='{siExcelConnector.PanelType}'");

        // check Voltage
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.VoltageMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Voltage))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Voltage does not match:  Revit='{value}' Excel='{siExcelConnector.Voltage}'");

        // check Panel AIC Rating
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelAicRatingMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.PanelAicRating))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel AIC Rating does not match:  Revit='{value}' Excel='{siExcelConnector.PanelAicRating}'");

        // check Panel Feed Location
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.PanelFeedLocationMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.PanelFeedLocation))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Panel Feed Location does not match:  Revit='{value}' Excel='{siExcelConnector.PanelFeedLocation}'");

        // check Feeder Tag
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.FeederTagMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.FeederTag))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Feeder Tag does not match:  Revit='{value}' Excel='{siExcelConnector.FeederTag}'");

        // check Feeder Sets
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.FeederSetsMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.FeederSets.ToString()))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Feeder Sets does not match:  Revit='{value}' Excel='{siExcelConnector.FeederSets.ToString()}'");

        // check Carrier Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.CarrierTypeMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.CarrierTypeString))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Type does not match:  Revit='{siRevitConnector.CarrierType.ToString()}' Excel='{siExcelConnector.CarrierTypeString}'");

        // check Carrier Size
        // Note: this test could produce a false warning if the Revit wire has originated from an RVT's EE Notes,
        // because in that case it's possible that the values will be about equal, but not exactly equal
        Filters.ConduitFilter conduitFilter = new(true, true, WorksApplication.SettingsViewModel.GlobalSettings.CategoryFlexPipe);
        // Records whether the carrier size was already checked from geometry, so the
        // parameter-based fallback below runs only when it was not.
        bool bCarrierSizeParameterWasFound = false;
        // Element geometry is used only when the size mapping has a target and the element passes
        // the conduit filter. Otherwise the text parameter is used.
        if (worksheetMap.CarrierSizeMapping.HasTarget && conduitFilter.AllowElement(element))
        {
            // Reads the nominal diameter from the element itself, not from a mapped parameter.
            WireWorksConduitConnectable wwConduit = new WireWorksConduitConnectable(element);
            double dETNominalDiameter = wwConduit.NominalDiameter;
            double dExcelValue = siExcelConnector.CarrierSize;
            // Both sides are rounded to three decimals as text before comparing. For example,
            // 2.9984 becomes "2.998" and 3.0 becomes "3.000", which differ and raise a warning. By
            // contrast, 3.0004 and 3.0 both become "3.000" and match.
            if (dETNominalDiameter.ToString("F3") != dExcelValue.ToString("F3"))
            {
                // Debug, Revit may use 2.998 and mapped parameter may be 3.000
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Size does not match:  Revit='{dETNominalDiameter.ToString("F3")}' Excel='{dExcelValue.ToString("F3")}'");
            }
            // The flag is set whether or not a mismatch was found, because the geometry check
            // counts as done either way.
            bCarrierSizeParameterWasFound = true;
        }
        // This fallback runs for elements rejected by the conduit filter or when the size mapping
        // has no target.
        if (!bCarrierSizeParameterWasFound)
        {
            // The parameter text goes through the same three-decimal text comparison as the
            // geometry path.
            if (ParameterHelper.LookupParameterValue(element, worksheetMap.CarrierSizeMapping.ParameterName, out value))
            {
                // A value that does not parse leaves `dResult` at 0, so it is reported as "0.000"
                // against the spreadsheet size.
                double.TryParse(value, out double dResult);
                // The parsed value is scaled by 12 before formatting. For example, "0.25" becomes
                // 3.0, then "3.000", which matches a spreadsheet size of 3.
                dResult = dResult * 12.0;
                value = dResult.ToString("F3");
                // The message quotes the scaled value, not the raw parameter text, so the two
                // numbers in the warning share the same units and precision.
                if (value != siExcelConnector.CarrierSize.ToString("F3"))
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Size does not match:  Revit='{value}' Excel='{siExcelConnector.CarrierSize.ToString("F3")}'");
            }
        }

        // check Carrier Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.CarrierTypeMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.CarrierTypeString))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Carrier Type does not match:  Revit='{value}' Excel='{siExcelConnector.CarrierTypeString}'");

        // check Wire Database
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireDatabaseMapping.ParameterName, out value))
        {
            // First comparison: the element's mapped parameter text against the spreadsheet label.
            if (!StringsAreEqual(value, siExcelConnector.WireDatabaseLabel))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Database does not match:  Revit='{value}' Excel='{siExcelConnector.WireDatabaseLabel}'");
            // Second comparison, against the Revit connector's own wire data. It is skipped when
            // that connector has no wires, so an empty Revit connector never flags wire fields.
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                // This uses plain `!=` on the labels, not `StringsAreEqual`, so it can flag
                // differences that the first comparison treats as equal.
                if (siRevitConnector.WireDatabaseLabel != siExcelConnector.WireDatabaseLabel)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireDatabaseMapping.ParameterName} - Wire Database does not match: Revit='{siRevitConnector.WireDatabaseLabel}' Excel='{siExcelConnector.WireDatabaseLabel}'");
            }
        }

        // check Wire Quantity
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireQuantityMapping.ParameterName, out value))
        {
            // The spreadsheet quantity is turned to text before comparing. For example, a
            // parameter "3" matches a quantity of 3, but "3.0" would not.
            if (!StringsAreEqual(value, siExcelConnector.WireQuantity.ToString()))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Quantity does not match:  Revit='{value}' Excel='{siExcelConnector.WireQuantity.ToString()}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                // Compares the Revit connector's quantity with the spreadsheet quantity directly,
                // without a text conversion.
                if (siRevitConnector.WireQuantity != siExcelConnector.WireQuantity)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireQuantityMapping.ParameterName} - Wire Quantity does not match:  Revit={siRevitConnector.WireQuantity} Excel={siExcelConnector.WireQuantity}");
            }
        }

        // check Wire Size
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireSizeMapping.ParameterName, out value))
        {
            // Same two-step pattern as the wire database: parameter text first, then the Revit
            // connector's label when it has wires.
            if (!StringsAreEqual(value, siExcelConnector.WireSizeLabel))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Size does not match:  Revit='{value}' Excel='{siExcelConnector.WireSizeLabel}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.WireSizeLabel != siExcelConnector.WireSizeLabel)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireSizeMapping.ParameterName} - Wire Size does not match:  Revit={siRevitConnector.WireSizeLabel} Excel={siExcelConnector.WireSizeLabel}");
            }
        }

        // check Wire Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireTypeMapping.ParameterName, out value))
        {
            // The wire type is compared as parameter text, then against the Revit connector's
            // value.
            if (!StringsAreEqual(value, siExcelConnector.WireType))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Type does not match:  Revit='{value}' Excel='{siExcelConnector.WireType}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.WireType != siExcelConnector.WireType)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireTypeMapping.ParameterName} - Wire Type does not match:  Revit={siRevitConnector.WireType} Excel={siExcelConnector.WireType}");
            }
        }

        // check Wire Insulation
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.WireInsulationMapping.ParameterName, out value))
        {
            // The wire insulation follows the same parameter-then-connector order.
            if (!StringsAreEqual(value, siExcelConnector.WireInsulation))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Wire Insulation does not match:  Revit='{value}' Excel='{siExcelConnector.WireInsulation}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.WireInsulation != siExcelConnector.WireInsulation)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.WireInsulationMapping.ParameterName} - Wire Insulation does not match:  Revit={siRevitConnector.WireInsulation} Excel={siExcelConnector.WireInsulation}");
            }
        }

        // check Ground Quantity
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundQuantityMapping.ParameterName, out value))
        {
            // The ground quantity, like the wire quantity, is compared as text against the
            // spreadsheet number's `ToString()`.
            if (!StringsAreEqual(value, siExcelConnector.GroundQuantity.ToString()))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Quantity does not match:  Revit='{value}' Excel='{siExcelConnector.GroundQuantity.ToString()}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.GroundQuantity != siExcelConnector.GroundQuantity)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundQuantityMapping.ParameterName} - Ground Quantity does not match:  Revit={siRevitConnector.GroundQuantity} Excel={siExcelConnector.GroundQuantity}");
            }
        }

        // check Ground Size
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundSizeMapping.ParameterName, out value))
        {
            // Ground size labels are checked the same way as wire size labels.
            if (!StringsAreEqual(value, siExcelConnector.GroundSizeLabel))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Size does not match:  Revit='{value}' Excel='{siExcelConnector.GroundSizeLabel}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.GroundSizeLabel != siExcelConnector.GroundSizeLabel)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundSizeMapping.ParameterName} - Ground Size does not match:  Revit={siRevitConnector.GroundSizeLabel} Excel={siExcelConnector.GroundSizeLabel}");
            }
        }

        // check Ground Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundTypeMapping.ParameterName, out value))
        {
            // The ground type is compared with the parameter text, then with the Revit connector
            // when wires exist.
            if (!StringsAreEqual(value, siExcelConnector.GroundType))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Type does not match:  Revit='{value}' Excel='{siExcelConnector.GroundType}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.GroundType != siExcelConnector.GroundType)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundTypeMapping.ParameterName} - Ground Type does not match:  Revit={siRevitConnector.GroundType} Excel={siExcelConnector.GroundType}");
            }
        }

        // check Ground Insulation
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.GroundInsulationMapping.ParameterName, out value))
        {
            // Ground insulation is the last of the wire and ground checks that use the Revit
            // connector's own values.
            if (!StringsAreEqual(value, siExcelConnector.GroundInsulation))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Ground Insulation does not match:  Revit='{value}' Excel='{siExcelConnector.GroundInsulation}'");
            if (siRevitConnector != null && siRevitConnector.Wires.Count > 0)
            {
                if (siRevitConnector.GroundInsulation != siExcelConnector.GroundInsulation)
                    AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"{worksheetMap.GroundInsulationMapping.ParameterName} - Ground Insulation does not match:  Revit='{siRevitConnector.GroundInsulation}' Excel='{siExcelConnector.GroundInsulation}'");
            }
        }

        // check Installation Type
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.InstallationTypeMapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.InstallationType))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Installation Type does not match:  Revit='{value}' Excel='{siExcelConnector.InstallationType}'");

        // check Custom 1
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom1Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom1))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 1 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom1}'");

        // check Custom 2
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom2Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom2))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 2 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom2}'");

        // check Custom 3
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom3Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom3))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 3 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom3}'");

        // check Custom 4
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom4Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom4))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 4 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom4}'");

        // check Custom 5
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom5Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom5))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 5 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom5}'");

        // check Custom 6
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom6Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom6))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 6 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom6}'");

        // check Custom 7
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom7Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom7))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 7 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom7}'");

        // check Custom 8
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom8Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom8))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 8 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom8}'");

        // check Custom 9
        if (ParameterHelper.LookupParameterValue(element, worksheetMap.Custom9Mapping.ParameterName, out value))
            if (!StringsAreEqual(value, siExcelConnector.Custom9))
                AddWarningToListWithoutDuplicates(connector.ReconcileWarnings, $"Custom 9 does not match:  Revit='{value}' Excel='{siExcelConnector.Custom9}'");
    }
    /// <summary>
    /// The duplicate test compares the whole message text. Because each message embeds both values,
    /// running reconciliation again adds nothing new for the same mismatch, but a changed value
    /// produces a separate entry.
    /// </summary>
    void AddWarningToListWithoutDuplicates(ObservableCollection<string> list, string value)
    {
        // Skipping the add avoids raising another CollectionChanged notification on the observable
        // list for a warning already shown.
        if (list.Contains(value))
            return;

        list.Add(value);
    }

    #endregion // #region Reconciliation

    #region Utility Methods

    /// <summary>
    /// For each equipment node, the first Revit source entry that resolves to an element in the
    /// document drives the Supply From linking for that node. The document index is passed through
    /// so any connector created there is tagged with its source. When `_project` or `_document` is
    /// null, nothing is linked.
    /// </summary>
    void UpdateSupplyConnectionsFromRevit(int iSourceDocumentIndex)
    {
        if (_project == null || _document == null)
            return;

        // find one and update any with Revit Supply From information
        foreach (EquipmentNode en in _project.AllEquipmentNodes.Values)
        {
            // Source entries without any unique id are skipped, because there is nothing to look
            // up.
            foreach (SourceInformationBase siBase in en.RevitSourceInformation.Where(x => x.UniqueIds.Any()))
            {
                try
                {
                    // Only the first unique id of the entry is tried. A deleted or foreign element
                    // gives null, and the next entry is tried instead.
                    Element element = _document.GetElement(siBase.UniqueIds[0]);
                    if (element == null)
                        continue;

                    // After one successful update the break stops further entries for this node,
                    // so a node is linked from at most one element.
                    UpdateSupplyConnectionsFromRevitForEquipmentNode(iSourceDocumentIndex, element, en);
                    break;
                }
                catch (Exception ex)
                {
                    // An exception is logged and the loop moves on to the node's next source
                    // entry. That entry may then run the update again for the same node.
                    Application.LogManager.Logger.Error(ex, "There was a problem connecting nodes based on Supply From values in Revit.");
                }
            }
        }
    }
    /// <summary>
    /// Reads the element's "Supply From" text and treats it as the key of the supplying equipment
    /// node. The method ensures the node has an in-connector whose Origin is that supplier, then
    /// makes sure the supplier's out-connectors include it. It ends early without changes when the
    /// parameter is absent or empty.
    /// </summary>
    void UpdateSupplyConnectionsFromRevitForEquipmentNode(int iSourceDocumentIndex, Element element, EquipmentNode node)
    {
        if (element == null || node == null)
            return;

        // The parameter is looked up by its literal display name, not through the worksheet
        // mappings.
        Parameter? parameter = ParameterHelper.LookupParameter(element, "Supply From");
        if (parameter != null)
        {
            // A parameter that exists but has no value, or an empty string, leaves the node's
            // connectors untouched.
            if (parameter.HasValue && !string.IsNullOrEmpty(parameter.AsString()))
            {
                string sSupplyFrom = parameter.AsString();

                // find Origin node
                EquipmentNode enSupplyFrom = null;
                // When the key is not found, `enSupplyFrom` stays null, and that null is still
                // written into the connector's Origin below.
                if (_project.AllEquipmentNodes.ContainsKey(sSupplyFrom))
                    enSupplyFrom = _project.AllEquipmentNodes[sSupplyFrom];

                // create InConnector on element that is missing one
                if (node.InConnectors == null || node.InConnectors.Count == 0)
                {
                    // The new connector gets a freshly generated GUID name, so it cannot collide
                    // with the key of any connector already registered.
                    node.InConnectors = new List<EquipmentConnector> { new EquipmentConnector(_project)
                                                                       {
                                                                           // The name doubles as the key in
                                                                           // `AllEquipmentConnectors` and as the value matched
                                                                           // against out-connector names further down.
                                                                           Name = Guid.NewGuid().ToString(),
                                                                           Origin = enSupplyFrom,
                                                                           Destination = node
                                                                       }};
                    // The indexer assigns rather than adds, so registration never throws on an
                    // existing key.
                    _project.AllEquipmentConnectors[node.InConnectors[0].Name] = node.InConnectors[0];
                    // Tags the created connector as coming from Revit and from the given source
                    // document, matching how the caller identifies documents.
                    SourceInformationConnector siConnector = new(node.InConnectors[0])
                    {
                        SourceType = SourceType.Revit,
                        SourceDocumentIndex = iSourceDocumentIndex
                    };
                    // Appends this source-information entry to the new connector's own list.
                    node.InConnectors[0].SourceInformation.Add(siConnector);
                }
                else
                {
                    // An existing node keeps its connector. Only the first in-connector's Origin
                    // is replaced, even with null when the supplier was not found.
                    node.InConnectors[0].Origin = enSupplyFrom;
                }

                // Without a supplier node there are no out-connectors to update, so the
                // in-connector is left with a null Origin and is not attached anywhere.
                if (enSupplyFrom == null)
                    return;

                // find existing Supply From connector if it exists and update it
                bool bFoundExistingConnection = false;
                // This position is recorded when a match is found, but the steps below rely only
                // on the flag.
                int iIndex = -1;
                // Checks every pair of supplier out-connector and node in-connector by name. The
                // break leaves only the inner loop, and once set the flag stays true.
                foreach (EquipmentConnector ecoNodeSupplyFrom in enSupplyFrom.OutConnectors)
                {
                    foreach (EquipmentConnector eco in node.InConnectors)
                    {
                        if (ecoNodeSupplyFrom.Name == eco.Name)
                        {
                            bFoundExistingConnection = true;
                            iIndex = node.InConnectors.IndexOf(eco);
                            break;
                        }
                    }
                }
                // When no out connector of the supplying node is one of this node's in connectors,
                // the first in connector, whose Origin was set above, is hooked up.
                if (!bFoundExistingConnection)
                {
                    // hook up out connector
                    enSupplyFrom.OutConnectors.Add(node.InConnectors[0]);
                }
            }
        }
    }

    #region Junction connection search

    /// <summary>
    /// One undirected link between two named nodes, used as the input of the J-Box search.
    /// </summary>
    class Connection
    {
        /// <summary>
        /// Both flags start false. The search methods below do not read them.
        /// </summary>
        public bool Added { get; set; } = false;
        public bool Junction { get; set; } = false;
        /// <summary>
        /// `Node1` and `Node2` are the two endpoints. The link is matched from either side, so
        /// their order does not matter.
        /// </summary>
        public string Node1 { get; set; }
        public string Node2 { get; set; }
        /// <summary>
        /// The element and graph travel with the pair, but the search reads only the node names.
        /// </summary>
        public Element Element { get; set; }
        public SystemGraph SystemGraph { get; set; }
    }

    /// <summary>
    /// Linear scan returning every link that touches `fromNode` at either end. An empty list means
    /// the node is isolated.
    /// </summary>
    static List<Connection> GetDirectConnectionsList(string fromNode, List<Connection> junctionConnections)
    {
        List<Connection> directConnections = new List<Connection>();
        foreach (Connection conn in junctionConnections)
        {
            // A link whose two ends are both `fromNode` is returned too. The caller then sees the
            // node itself as the neighbour and skips it as already visited.
            if (conn.Node1 == fromNode || conn.Node2 == fromNode)
                directConnections.Add(conn);
        }
        return directConnections;
    }

    /// <summary>
    /// Depth-first walk. Non-J-Box neighbours are collected and not walked further, while J-Box
    /// neighbours are walked into. The shared visited list stops cycles through J-Boxes, since each
    /// node is marked before its links are read. Collected nodes are not marked visited, so one can
    /// appear more than once. For example, with links A-J1, J1-B, J1-J2 and J2-B, a search from A
    /// returns [B, B].
    /// </summary>
    static List<string> RecursiveSearchForNodeConnections(string fromNode, List<Connection> junctionConnections, ref List<string> visitedNodes)
    {
        // Marking the start first keeps it out of its own result and stops a J-Box from being
        // re-entered through a loop.
        visitedNodes.Add(fromNode);
        List<string> connected = new List<string>();
        List<Connection> directConnections = GetDirectConnectionsList(fromNode, junctionConnections);
        foreach (Connection connection in directConnections)
        {
            // Picks the far end of the link relative to the node being expanded.
            string nextNode = connection.Node1 == fromNode ? connection.Node2 : connection.Node1;

            if (!visitedNodes.Contains(nextNode))
            {
                // `Project.IsJBoxName` decides the role of each node by its name alone.
                if (!Project.IsJBoxName(nextNode))
                {
                    // Add non-J-Box to the result
                    connected.Add(nextNode);
                }
                else
                {
                    // Continue recursion for J-Box
                    List<string> results = RecursiveSearchForNodeConnections(nextNode, junctionConnections, ref visitedNodes);
                    // An empty sub-result, such as a dead-end J-Box, adds nothing.
                    if (results.Count > 0)
                    {
                        connected.AddRange(results);
                    }
                }
            }
        }
        return connected;
    }

    /// <summary>
    /// Starts each search with a fresh visited list, so separate calls do not affect each other.
    /// The result lists the non-J-Box nodes reachable from `fromNode` through any chain of J-Boxes.
    /// </summary>
    static List<string> GetConnectedNodesList(string fromNode, List<Connection> junctionConnections)
    {
        List<string> visitedNodes = new List<string>();
        List<string> connectedNodes = RecursiveSearchForNodeConnections(fromNode, junctionConnections, ref visitedNodes);
        return connectedNodes;
    }

    #endregion // #region Junction connection search

    /// <summary>
    /// Extensible-storage schemas are identified by GUID, so this value must stay the same for data
    /// stored under it to be found again.
    /// </summary>
    static Guid _ElectricalSystemProjectSchemaGuid = new Guid("93AEEE0D-D1D2-4D49-89E8-5FCBC94BDA24");
    /// <summary>
    /// Name of the string field within that schema.
    /// </summary>
    static string _ElectricalSystemProjectSchemaJSONField = "JSON";
    /// <summary>
    /// Cached schema handle. It starts as null.
    /// </summary>
    static Schema _ElectricalSystemProjectSchema = null;

    /// <summary>
    /// Being static, this flag is shared by every SchematicControl instance, not held per control.
    /// </summary>
    static bool bInRecursiveUpdateCall = false;
    #endregion // #region Utility Methods
}
