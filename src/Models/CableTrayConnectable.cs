/*
 * Wraps a Revit cable tray segment or cable tray fitting as a connectable. The constructor reads
 * its dimensions once into ParameterDict under fixed key names, and the overridden size and bend
 * properties read them back from there. It maps each dimension to a Revit parameter name through
 * the optional system mapping and sorts fittings into a FittingType by words in the family name.
 * When a length is zero or has no parameter, it takes the length from the inherited centerline
 * calculation over connection points. GetConnectorManager supplies connectors to both
 * GetConnectionPoints, which caches end-connector origins on first call, and UpdateConnections,
 * which links this instance to already-built connectables and reconciles tap status with the
 * partner. The getters read only ParameterDict, so they return 0 for anything the constructor did
 * not store.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using System;
using System.Collections.Generic;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Represents a cable tray.
    /// </summary>
    public class CableTrayConnectable : ConnectableBase
    {
        /// <summary>
        /// The name of the parameter for bend angle.
        /// </summary>
        public const string AngleParameterName = "Angle";

        /// <summary>
        /// The name of the parameter for bend radius.
        /// </summary>
        public const string BendRadiusParameterName = "Bend Radius";

        /// <summary>
        /// The name of the parameter for height.
        /// </summary>
        public const string HeightParameterName = "Height";

        /// <summary>
        /// The name of the parameter for length.
        /// </summary>
        public const string LengthParameterName = "Length";

        /// <summary>
        /// The name of the parameter for rung space.
        /// </summary>
        public const string RungSpaceParameterName = "Rung Space";

        /// <summary>
        /// The name of the parameter for width.
        /// </summary>
        public const string WidthParameterName = "Width";

        /// <summary>
        /// List of connection points.
        /// </summary>
        private List<Point> connectionPointList;

        /// <summary>
        /// Initializes a new instance of the <see cref="CableTrayConnectable"/> class for a specified cable tray.
        /// </summary>
        /// <param name="element"><see cref="Element"/> for which to initialize.</param>
        /// <param name="dictCollection"><see cref="IDictCollection"/></param>
        /// <param name="systemMappingManager"><see cref="ISystemMappingManager"/>.</param>
        /// <param name="fabricationPartHelper"><see cref="IFabricationPartHelper"/></param>
        /// <param name="projectSettings"><see cref="IProjectSettings"/></param>
        public CableTrayConnectable(Element element, IDictCollection dictCollection = null, ISystemMappingManager systemMappingManager = null, IFabricationPartHelper fabricationPartHelper = null, IProjectSettings projectSettings = null)
        {
            // Defaults are set before the null check, so an instance built from a null element
            // still has empty strings, an Unknown fitting type and an empty, non-null
            // ParameterDict for the getters to query.
            this.Description = string.Empty;
            DictCollection = dictCollection;
            Element = element;
            this.FamilyName = string.Empty;
            this.FittingType = FittingType.Unknown;
            this.IsTap = false;
            // Every getter below looks its key up here. Values are doubles except the material
            // specification entry, which is a string. Keys are always the fixed names written in
            // this class, never the mapped Revit parameter names.
            this.ParameterDict = new Dictionary<string, object>();
            this.UniqueId = string.Empty;

            // With a null element nothing else is read: no dimensions are stored, no attachment
            // list is assigned and nothing is registered in dictCollection.
            if (element != null)
            {
                ConnectableExtensibleStorage.GetPreviousLocation(element);

                // Description holds the element's Revit name. For a straight tray it also becomes
                // FamilyName, and for a fitting it is appended after the family name.
                this.Description = element.Name;
                // UniqueId is the key used for registration in dictCollection and for matching a
                // partner's back-connection in UpdateConnections.
                this.UniqueId = element.UniqueId;

                // Straight segments are CableTray elements; fittings are family instances in the
                // cable tray fitting category and are handled by the next branch. Elements of any
                // other kind get no dimensions and stay Unknown.
                if (element is CableTray)
                {
                    this.FamilyName = this.Description;

                    // These locals start at the canonical names and may be replaced by mapped
                    // names. Lookups use the locals while ParameterDict keys stay canonical, so a
                    // mapping of Width to "Tray Width" reads "Tray Width" but stores the value
                    // under "Width".
                    string widthParameterName = WidthParameterName;
                    string heightParameterName = HeightParameterName;
                    string lengthParameterName = LengthParameterName;
                    string rungSpaceParameterName = RungSpaceParameterName;

                    // Check for parameter mappings
                    if (systemMappingManager != null)
                    {
                        // With no manager, or when the element has no mapping, the canonical names
                        // are used unchanged.
                        SystemMapping systemMapping = systemMappingManager.GetSystemMappingForElement(element);

                        if (systemMapping != null)
                        {
                            // Each matching mapping overwrites the local name, so if two mappings
                            // share a Field the later one in ParameterMappings wins. Fields other
                            // than these four leave every name unchanged.
                            foreach (ParameterMapping parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(WidthParameterName))
                                {
                                    widthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(HeightParameterName))
                                {
                                    heightParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                {
                                    lengthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(RungSpaceParameterName))
                                {
                                    rungSpaceParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    // Offset
                    Parameter parameterOffset = ParameterHelper.LookupParameter(element, "Offset");
                    // Offset is stored whenever the element has the parameter, whether or not the
                    // size parameters below are found. It always uses the literal name "Offset"
                    // with no mapping applied.
                    if (parameterOffset != null)
                    {
                        ParameterDict.Add("Offset", parameterOffset.AsDouble());
                    }

                    // These lookups use the possibly remapped names. Any of them can come back
                    // null when the element lacks that parameter.
                    Parameter parameterWidth = ParameterHelper.LookupParameter(element, widthParameterName);
                    Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                    Parameter parameterLength = ParameterHelper.LookupParameter(element, lengthParameterName);
                    Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                    // Width, Height and Length are all required. If any is missing, no size is
                    // stored for the segment, Rung Space is skipped too and FittingType stays
                    // Unknown; only the Offset added above remains.
                    if (parameterWidth != null && parameterHeight != null && parameterLength != null)
                    {
                        // Values are stored exactly as AsDouble returns them; no unit conversion
                        // happens in this class.
                        ParameterDict.Add(WidthParameterName, parameterWidth.AsDouble());
                        ParameterDict.Add(HeightParameterName, parameterHeight.AsDouble());

                        double length = parameterLength.AsDouble();
                        // A length of exactly 0 counts as not given and is replaced by the
                        // inherited centerline calculation from connection points. Any non-zero
                        // value, however small, is kept.
                        if (length.Equals(0))
                        {
                            length = CalculateCenterlineLengthUsingConnectionPoints();
                        }

                        ParameterDict.Add(LengthParameterName, length);

                        // Rung Space is optional and stored only when the parameter exists; no
                        // getter in this class reads it.
                        if (parameterRungSpace != null)
                        {
                            ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                        }

                        // Straight is set only after all required sizes are stored, so a Straight
                        // fitting type guarantees that the Width, Height and Length keys exist.
                        this.FittingType = FittingType.Straight;
                    }
                }
                else if (element.Category != null && (element.Category.Id.IntegerValue == (int)Autodesk.Revit.DB.BuiltInCategory.OST_CableTrayFitting) && element is FamilyInstance)
                {
                    // FamilyName joins the family name and the element name. For example, family
                    // "Channel Vertical Inside Bend" and type "Standard" give "Channel Vertical
                    // Inside Bend : Standard". The classification below searches this combined
                    // string, so words in either part count.
                    this.FamilyName = (element as FamilyInstance).Symbol.Family.Name + " : " + this.Description;

                    // As in the straight branch, these locals start at canonical names and may be
                    // overwritten by mappings. The numbered Height and Width names have no
                    // constants and are written as literals both here and as ParameterDict keys.
                    string angleParameterName = AngleParameterName;
                    string bendRadiusParameterName = BendRadiusParameterName;
                    string rungSpaceParameterName = RungSpaceParameterName;
                    string heightParameterName = HeightParameterName;
                    string height1ParameterName = "Height 1";
                    string height2ParameterName = "Height 2";
                    string lengthParameterName = LengthParameterName;
                    string widthParameterName = WidthParameterName;
                    string width1ParameterName = "Width 1";
                    string width2ParameterName = "Width 2";
                    string width3ParameterName = "Width 3";

                    // Check for parameter mappings
                    if (systemMappingManager != null)
                    {
                        // This is the same lookup as in the straight branch; a null manager or a
                        // null mapping keeps the defaults.
                        SystemMapping systemMapping = systemMappingManager.GetSystemMappingForElement(element);

                        if (systemMapping != null)
                        {
                            // The replace-by-Field rule applies to eleven recognised fields.
                            // Unrecognised fields are ignored, and a later mapping with the same
                            // Field overwrites an earlier one.
                            foreach (ParameterMapping parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                {
                                    angleParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(BendRadiusParameterName))
                                {
                                    bendRadiusParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(RungSpaceParameterName))
                                {
                                    rungSpaceParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(HeightParameterName))
                                {
                                    heightParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals("Height 1"))
                                {
                                    height1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals("Height 2"))
                                {
                                    height2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                {
                                    lengthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(WidthParameterName))
                                {
                                    widthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals("Width 1"))
                                {
                                    width1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals("Width 2"))
                                {
                                    width2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals("Width 3"))
                                {
                                    width3ParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    // Branches are tested in order and only the first match runs, so a name
                    // containing both "Vertical Inside Bend" and "Tee" is read as a vertical
                    // inside bend. The bend tests ignore case; the Tee, Cross, Reducer, Transition
                    // and Union tests below are case-sensitive.
                    if (this.FamilyName.Contains("Vertical", StringComparison.OrdinalIgnoreCase) && this.FamilyName.Contains("Inside", StringComparison.OrdinalIgnoreCase)
                        && (this.FamilyName.Contains("Bend", StringComparison.OrdinalIgnoreCase) || this.FamilyName.Contains("Elbow", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Angle and Rung Space are optional. Bend Radius, Height and Width are the
                        // required set for all three bend kinds.
                        Parameter parameterAngle = ParameterHelper.LookupParameter(element, angleParameterName);
                        Parameter parameterBendRadius = ParameterHelper.LookupParameter(element, bendRadiusParameterName);
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth = ParameterHelper.LookupParameter(element, widthParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterBendRadius != null && parameterHeight != null && parameterWidth != null)
                        {
                            double bendRadius = parameterBendRadius.AsDouble();
                            ParameterDict.Add(BendRadiusParameterName, bendRadius);
                            double height = parameterHeight.AsDouble();
                            ParameterDict.Add(HeightParameterName, height);
                            ParameterDict.Add(WidthParameterName, parameterWidth.AsDouble());
                            // 1.5707963267948966 is π/2, the quarter-turn default used when the
                            // family has no angle parameter. The length formula below uses the
                            // angle as radians.
                            double angle = 1.5707963267948966d;
                            if (parameterAngle != null)
                            {
                                angle = parameterAngle.AsDouble();
                            }
                            ParameterDict.Add(AngleParameterName, angle);

                            // This is the arc length at a radius of bend radius plus half the tray
                            // height. Example: angle π/2, bend radius 1.0 and height 0.5 give π/2
                            // × 1.25 ≈ 1.963.
                            double length = angle * (bendRadius + height / 2);
                            // The result is zero only when the angle is 0 or when bend radius plus
                            // half height is 0; in that case the connection-point calculation
                            // supplies the length.
                            if (length.Equals(0))
                            {
                                length = CalculateCenterlineLengthUsingConnectionPoints();
                            }

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            // FittingType is set only when the required parameters exist.
                            // Otherwise the bend keeps Unknown and stores no size entries.
                            this.FittingType = FittingType.VerticalInsideBend;
                        }
                    }
                    else if (this.FamilyName.Contains("Vertical", StringComparison.OrdinalIgnoreCase) && this.FamilyName.Contains("Outside", StringComparison.OrdinalIgnoreCase)
                        && (this.FamilyName.Contains("Bend", StringComparison.OrdinalIgnoreCase) || this.FamilyName.Contains("Elbow", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Outside bends are read exactly like inside bends, with height used for
                        // the arc radius; only the resulting FittingType differs.
                        Parameter parameterAngle = ParameterHelper.LookupParameter(element, angleParameterName);
                        Parameter parameterBendRadius = ParameterHelper.LookupParameter(element, bendRadiusParameterName);
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth = ParameterHelper.LookupParameter(element, widthParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterBendRadius != null && parameterHeight != null && parameterWidth != null)
                        {
                            double bendRadius = parameterBendRadius.AsDouble();
                            ParameterDict.Add(BendRadiusParameterName, bendRadius);
                            double height = parameterHeight.AsDouble();
                            ParameterDict.Add(HeightParameterName, height);
                            ParameterDict.Add(WidthParameterName, parameterWidth.AsDouble());
                            double angle = 1.5707963267948966d;
                            if (parameterAngle != null)
                            {
                                angle = parameterAngle.AsDouble();
                            }
                            ParameterDict.Add(AngleParameterName, angle);

                            // Example: angle π/4, bend radius 2.0 and height 0.4 give π/4 × 2.2 ≈
                            // 1.728.
                            double length = angle * (bendRadius + height / 2);
                            if (length.Equals(0))
                            {
                                length = CalculateCenterlineLengthUsingConnectionPoints();
                            }

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            this.FittingType = FittingType.VerticalOutsideBend;
                        }
                    }
                    else if (this.FamilyName.Contains("Horizontal", StringComparison.OrdinalIgnoreCase)
                        && (this.FamilyName.Contains("Bend", StringComparison.OrdinalIgnoreCase) || this.FamilyName.Contains("Elbow", StringComparison.OrdinalIgnoreCase)))
                    {
                        // Horizontal bends need no Inside or Outside word: any name with
                        // "Horizontal" plus "Bend" or "Elbow" that did not match a vertical test
                        // lands here.
                        Parameter parameterAngle = ParameterHelper.LookupParameter(element, angleParameterName);
                        Parameter parameterBendRadius = ParameterHelper.LookupParameter(element, bendRadiusParameterName);
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth = ParameterHelper.LookupParameter(element, widthParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterBendRadius != null && parameterHeight != null && parameterWidth != null)
                        {
                            double bendRadius = parameterBendRadius.AsDouble();
                            ParameterDict.Add(BendRadiusParameterName, bendRadius);
                            ParameterDict.Add(HeightParameterName, parameterHeight.AsDouble());
                            double width = parameterWidth.AsDouble();
                            ParameterDict.Add(WidthParameterName, width);
                            double angle = 1.5707963267948966d;
                            if (parameterAngle != null)
                            {
                                angle = parameterAngle.AsDouble();
                            }
                            ParameterDict.Add(AngleParameterName, angle);

                            // Half the width, not half the height, is added to the bend radius
                            // here. Example: angle π/2, radius 1.0 and width 2.0 give π/2 × 2.0 ≈
                            // 3.142.
                            double length = angle * (bendRadius + width / 2);
                            if (length.Equals(0))
                            {
                                length = CalculateCenterlineLengthUsingConnectionPoints();
                            }

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            this.FittingType = FittingType.HorizontalBend;
                        }
                    }
                    else if (this.FamilyName.Contains("Tee"))
                    {
                        // Tees require Height, Width 1 and Width 3. No plain Width key is stored,
                        // so the Width getter falls back to "Width 1" for tees.
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth1 = ParameterHelper.LookupParameter(element, width1ParameterName);
                        Parameter parameterWidth3 = ParameterHelper.LookupParameter(element, width3ParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterHeight != null && parameterWidth1 != null && parameterWidth3 != null)
                        {
                            ParameterDict.Add(HeightParameterName, parameterHeight.AsDouble());
                            ParameterDict.Add("Width 1", parameterWidth1.AsDouble());
                            ParameterDict.Add("Width 3", parameterWidth3.AsDouble());

                            // Tee length always comes from the connection-point calculation rather
                            // than from a parameter.
                            double length = CalculateCenterlineLengthUsingConnectionPoints();

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            this.FittingType = FittingType.Tee;
                        }
                    }
                    else if (this.FamilyName.Contains("Cross"))
                    {
                        // Crosses use the same required set as tees (Height, Width 1, Width 3) and
                        // differ only in the FittingType they record.
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth1 = ParameterHelper.LookupParameter(element, width1ParameterName);
                        Parameter parameterWidth3 = ParameterHelper.LookupParameter(element, width3ParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterHeight != null && parameterWidth1 != null && parameterWidth3 != null)
                        {
                            ParameterDict.Add(HeightParameterName, parameterHeight.AsDouble());
                            ParameterDict.Add("Width 1", parameterWidth1.AsDouble());
                            ParameterDict.Add("Width 3", parameterWidth3.AsDouble());

                            double length = CalculateCenterlineLengthUsingConnectionPoints();

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            this.FittingType = FittingType.Cross;
                        }
                    }
                    else if (this.FamilyName.Contains("Reducer") || this.FamilyName.Contains("Transition"))
                    {
                        // "Reducer" or "Transition" in the name selects this branch, and the
                        // heights and widths of both ends are required. No plain Height or Width
                        // key is stored, so the Height and Width getters return the first-end
                        // values.
                        Parameter parameterHeight1 = ParameterHelper.LookupParameter(element, height1ParameterName);
                        Parameter parameterHeight2 = ParameterHelper.LookupParameter(element, height2ParameterName);
                        Parameter parameterWidth1 = ParameterHelper.LookupParameter(element, width1ParameterName);
                        Parameter parameterWidth2 = ParameterHelper.LookupParameter(element, width2ParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterHeight1 != null && parameterHeight2 != null && parameterWidth1 != null && parameterWidth2 != null)
                        {
                            ParameterDict.Add("Height 1", parameterHeight1.AsDouble());
                            ParameterDict.Add("Height 2", parameterHeight2.AsDouble());
                            ParameterDict.Add("Width 1", parameterWidth1.AsDouble());
                            ParameterDict.Add("Width 2", parameterWidth2.AsDouble());

                            double length = CalculateCenterlineLengthUsingConnectionPoints();

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            // Both name words lead to FittingType.Transition.
                            this.FittingType = FittingType.Transition;
                        }
                    }
                    else if (this.FamilyName.Contains("Union"))
                    {
                        // Unions need only Height and Width, and their length is again taken from
                        // connection points.
                        Parameter parameterHeight = ParameterHelper.LookupParameter(element, heightParameterName);
                        Parameter parameterWidth = ParameterHelper.LookupParameter(element, widthParameterName);
                        Parameter parameterRungSpace = ParameterHelper.LookupParameter(element, rungSpaceParameterName);

                        if (parameterHeight != null && parameterWidth != null)
                        {
                            ParameterDict.Add(HeightParameterName, parameterHeight.AsDouble());
                            ParameterDict.Add(WidthParameterName, parameterWidth.AsDouble());

                            double length = CalculateCenterlineLengthUsingConnectionPoints();

                            ParameterDict.Add(LengthParameterName, length);

                            if (parameterRungSpace != null)
                            {
                                ParameterDict.Add(RungSpaceParameterName, parameterRungSpace.AsDouble());
                            }

                            this.FittingType = FittingType.Union;
                        }
                    }
                }

                // Material Specification DEWALT
                Parameter materialSpecificationDEWALT = ParameterHelper.LookupParameter(element, "Material Specification DEWALT", true);
                // This is read for any non-null element, whatever branch ran above, and stored
                // only when the parameter has a non-empty string value. It is the only string
                // entry in ParameterDict, so no double getter reads it.
                if (materialSpecificationDEWALT != null && materialSpecificationDEWALT.HasValue && !string.IsNullOrEmpty(materialSpecificationDEWALT.AsString()))
                {
                    ParameterDict.Add("Material Specification DEWALT", materialSpecificationDEWALT.AsString());
                }

                // After construction from a non-null element, Attachments is always non-null;
                // without a dictCollection it stays empty.
                Attachments = new List<IAttachment>();
                if (dictCollection != null)
                {
                    // Registration is first-wins: if the UniqueId is already present, the existing
                    // entry is kept and this instance is not added. It happens before
                    // GetAllAttachments, so dictCollection already holds this instance during that
                    // call.
                    if (!dictCollection.ConnectableDict.ContainsKey(this.UniqueId))
                    {
                        dictCollection.ConnectableDict.Add(this.UniqueId, this);
                    }

                    // The optional dependencies this constructor received are passed on unchanged.
                    Attachments = ConnectableExtensibleStorage.GetAllAttachments(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                }
            }
        }

        /// <summary>
        /// Gets the bend angle of the conductor.
        /// </summary>
        /// <value>The bend angle.</value>
        public override double BendAngle
        {
            get
            {
                // Only the three bend branches store an angle, so straights, tees, crosses,
                // transitions, unions and unclassified elements report 0.
                if (ParameterDict.ContainsKey(AngleParameterName))
                {
                    return (double)ParameterDict[AngleParameterName];
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the bend radius of the conductor.
        /// </summary>
        /// <value>The bend radius.</value>
        public override double BendRadius
        {
            get
            {
                // Bend radius is also stored only by the bend branches; any other element reports
                // 0 rather than throwing.
                if (ParameterDict.ContainsKey(BendRadiusParameterName))
                {
                    return (double)ParameterDict[BendRadiusParameterName];
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the connection points.
        /// </summary>
        /// <returns>The connection points for this cable tray.</returns>
        public override List<Point> GetConnectionPoints()
        {
            // The list is built on first call and then reused, so later calls return the same
            // instance and miss any connector changes made after that. If there is no connector
            // manager, an empty list is cached.
            if (this.connectionPointList == null)
            {
                this.connectionPointList = new List<Point>();
                ConnectorManager connectorManager = GetConnectorManager();

                if (connectorManager != null)
                {
                    // Loop through Connectors
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        // Only End connectors are collected; connectors of other types, such as
                        // Curve connectors, are skipped.
                        if (connector.ConnectorType == ConnectorType.End)
                        {
                            connectionPointList.Add(new Point(connector.Origin.X, connector.Origin.Y, connector.Origin.Z));
                        }
                    }
                }
            }

            return this.connectionPointList;
        }

        /// <summary>
        /// Gets the <see cref="ConnectorManager"/> for this cable tray.
        /// </summary>
        /// <returns>The <see cref="ConnectorManager"/> for this cable tray.</returns>
        internal override ConnectorManager GetConnectorManager()
        {
            ConnectorManager connectorManager = null;
            // A CableTray exposes its connectors directly, while a family instance exposes them
            // through its MEPModel, which can be null. Any other element type, or a null Element,
            // yields null, and both callers then treat the element as having no connectors.
            CableTray cableTray = Element as CableTray;
            if (cableTray != null)
            {
                connectorManager = cableTray.ConnectorManager;
            }
            else
            {
                FamilyInstance familyInstance = Element as FamilyInstance;
                if (familyInstance != null && familyInstance.MEPModel != null)
                {
                    connectorManager = familyInstance.MEPModel.ConnectorManager;
                }
            }

            return connectorManager;
        }

        /// <summary>
        /// Gets the section type.
        /// </summary>
        /// <returns>The section type.</returns>
        public override string GetSectionType() => "Cable Tray";

        /// <summary>
        /// Gets the height of the cable tray.
        /// </summary>
        /// <value>The height.</value>
        public override double Height
        {
            get
            {
                // Falls back to "Height 1", which only the transition branch stores, so
                // transitions report their first-end height. Returns 0 when neither key exists.
                if (ParameterDict.ContainsKey(HeightParameterName))
                {
                    return (double)ParameterDict[HeightParameterName];
                }

                if (ParameterDict.ContainsKey("Height 1"))
                {
                    return (double)ParameterDict["Height 1"];
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the length of the conductor.
        /// </summary>
        /// <value>The length.</value>
        public override double Length
        {
            get
            {
                // Every classified element stores a Length, so 0 here means the element was null,
                // was neither a tray nor a tray fitting, matched no branch or lacked a required
                // parameter.
                if (ParameterDict.ContainsKey(LengthParameterName))
                {
                    return (double)ParameterDict[LengthParameterName];
                }
                return 0;
            }
        }

        /// <summary>
        /// Gets the system type.
        /// </summary>
        /// <value>The system type.</value>
        public override Enums.SystemType SystemType => Enums.SystemType.CableTray;

        /// <summary>
        /// Gets the trade size of this cable tray.
        /// </summary>
        /// <returns>The trade size.</returns>
        public override double TradeSize => 0;

        /// <summary>
        /// Gets the offset.
        /// </summary>
        /// <returns>The offset.</returns>
        public override double Offset
        {
            get
            {
                // Only straight segments store Offset, so fittings always report 0.
                if (ParameterDict.ContainsKey("Offset"))
                {
                    return (double)ParameterDict["Offset"];
                }

                return 0;
            }
        }

        /// <summary>
        /// Updates the connections.
        /// </summary>
        /// <param name="connectables">The list of <see cref="ConnectableBase"/>.</param>
        public override void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            // Connections are appended without being cleared first, so each call adds one entry
            // per matching connected reference. The dictionary must be keyed by element UniqueId,
            // because that is what is compared with each reference owner's UniqueId.
            ConnectorManager connectorManager = GetConnectorManager();
            // Loop through connectors
            if (connectorManager != null)
            {
                foreach (Connector connector in connectorManager.Connectors)
                {
                    if (SystemGraphHelper.IsConnectorConnected(connector))
                    {
                        // Loop through all references
                        foreach (Connector connectorRef in connector.AllRefs)
                        {
                            // Get unique id of element
                            string refUniqueId = connectorRef.Owner.UniqueId;

                            // Ignore the this element
                            if (refUniqueId != Element.UniqueId)
                            {
                                // Check to see if the element is present in our list of ConnectableBase
                                if (connectables.ContainsKey(refUniqueId))
                                {
                                    // References back to this element are skipped, and so are
                                    // owners that are absent from connectables or mapped to null,
                                    // so only elements that are already wrapped produce a
                                    // Connection.
                                    ConnectableBase connectable2 = connectables[refUniqueId];

                                    if (connectable2 != null)
                                    {
                                        // Create connection
                                        Connection connection = new Connection
                                        {
                                            Connectable1 = this,
                                            Connectable2 = connectable2,
                                            ConnectionType = connector.ConnectorType == ConnectorType.Curve ? ConnectionType.Tap : ConnectionType.Terminating,
                                            Point = new Point((connector.Origin.X + connectorRef.Origin.X) / 2, (connector.Origin.Y + connectorRef.Origin.Y) / 2, (connector.Origin.Z + connectorRef.Origin.Z) / 2)
                                        };
                                        // The connection is a Tap when this side's connector is a
                                        // Curve connector and Terminating otherwise. Its point is
                                        // the midpoint of the two connector origins; for example,
                                        // (0,0,0) and (2,4,6) give (1,2,3).
                                        this.Connections.Add(connection);

                                        // Take care of tap connections
                                        foreach (Connection otherConnection in connectable2.Connections)
                                        {
                                            // This looks for the partner's connection that points
                                            // back to this instance by UniqueId. Tap wins in both
                                            // directions, so if either side records Tap both end
                                            // up Tap. A back-connection exists only if the
                                            // partner's Connections were already filled, so the
                                            // reconciliation happens on whichever side runs later.
                                            if (otherConnection.Connectable2 != null && otherConnection.Connectable2.UniqueId == UniqueId)
                                            {
                                                if (otherConnection.ConnectionType == ConnectionType.Tap)
                                                {
                                                    connection.ConnectionType = ConnectionType.Tap;
                                                }
                                                else if (connection.ConnectionType == ConnectionType.Tap)
                                                {
                                                    otherConnection.ConnectionType = ConnectionType.Tap;
                                                }

                                                // Stops at the first back-connection, so any further
                                                // connections from the partner to this instance are
                                                // left unchanged.
                                                break;
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Gets the width.
        /// </summary>
        /// <value>The width.</value>
        public override double Width
        {
            get
            {
                // Falls back to "Width 1", which tees, crosses and transitions store. Straights,
                // bends and unions store plain Width, and any other element reports 0.
                if (ParameterDict.ContainsKey(WidthParameterName))
                {
                    return (double)ParameterDict[WidthParameterName];
                }

                if (ParameterDict.ContainsKey("Width 1"))
                {
                    return (double)ParameterDict["Width 1"];
                }

                return 0;
            }
        }

        /// <summary>
        /// Gets the wrap thickness.
        /// </summary>
        /// <returns>The wrap thickness.</returns> 
        public override double WrapThickness
        {
            get
            {
                // Wrap thickness is a constant 0 for cable trays and does not depend on
                // ParameterDict.
                return 0;
            }
        }
    }
}
