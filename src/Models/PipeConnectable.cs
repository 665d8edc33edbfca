/*
 * Wraps a Revit pipe, a pipe fitting family instance or a fabrication part as a connectable. It
 * classifies the element into a FittingType and copies the sizes that type needs into
 * ParameterDict under fixed key names. The constructor resolves each parameter name through an
 * optional system mapping, then reads values from Revit parameters or fabrication dimensions. It
 * picks the first branch whose required values exist and whose end connector count matches, then
 * adds insulation data, registers the instance in the shared dictionary collection and loads
 * attachments. The overridden properties only read back from ParameterDict and return 0.0 for any
 * key the chosen branch did not store, while UpdateConnections later links this instance to others
 * through a caller-supplied map keyed by unique id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Circular pipe connectable. Every size it reports comes from ParameterDict, which is filled
    /// once in the constructor, so a property returns the value captured at construction and not a
    /// live Revit value.
    /// </summary>
    public class PipeConnectable : ConnectableBase
    {
        /// <summary>
        /// These are static fields rather than constants, and each one is both the default Revit
        /// name looked up and the key written to ParameterDict. Reassigning one at run time
        /// therefore changes both for every instance built afterwards.
        /// </summary>
        public static string OutsideDiameterParameterName = "Outside Diameter";
        public static string OutsideDiameter1ParameterName = "Outside Diameter 1";
        public static string OutsideDiameter2ParameterName = "Outside Diameter 2";
        /// <summary>
        /// Only the fabrication part branch looks this name up; a matching dimension there is what
        /// selects the Tap type.
        /// </summary>
        public static string TapDiameter1ParameterName = "Tap Diameter #1";

        /// <summary>
        /// These serve as default lookup names and as ParameterDict keys; BendAngle and BendRadius
        /// read the Angle and Center Radius keys back.
        /// </summary>
        private const string AngleParameterName = "Angle";
        private const string Angle1ParameterName = "Angle 1";
        private const string Angle2ParameterName = "Angle 2";
        private const string CenterRadiusParameterName = "Center Radius";

        /// <summary>
        /// Cache of end connector origins, null until GetConnectionPoints first runs. The Cap
        /// branches append a copy of the single point, so a cap reports two points afterwards.
        /// </summary>
        private List<Point> connectionPointList;
        /// <summary>
        /// Looked up only for fabrication parts, where it is converted into a center radius and
        /// never stored under its own name.
        /// </summary>
        private const string InnerRadiusParameterName = "Inner Radius";
        private const string LengthParameterName = "Length";
        //---------------------------------------------------------------
        public const string NominalDiameterParameterName = "Nominal Diameter";
        /// <summary>
        /// The numbered nominal diameters are stored by the fitting branches that have several
        /// ends. TradeSize falls back to Nominal Diameter 1 when the unnumbered key is absent;
        /// diameters 2, 3 and 4 are stored but no property in this class reads them.
        /// </summary>
        public const string NominalDiameter1ParameterName = "Nominal Diameter 1";
        public const string NominalDiameter2ParameterName = "Nominal Diameter 2";
        public const string NominalDiameter3ParameterName = "Nominal Diameter 3";
        public const string NominalDiameter4ParameterName = "Nominal Diameter 4";

        /// <summary>
        /// Every optional dependency may be null. Without a mapping manager the default names are
        /// used, without a fabrication helper fabrication parts stay Unknown, and without a
        /// dictionary collection the instance is not registered and gets an empty attachment list.
        /// </summary>
        public PipeConnectable(Element element, IDictCollection dictCollection = null,
            ISystemMappingManager systemMappingManager = null, IFabricationPartHelper fabricationPartHelper = null, IProjectSettings projectSettings = null)
        {
            Description = string.Empty;
            DictCollection = dictCollection;
            Element = element;
            FamilyName = string.Empty;
            // FittingType starts as Unknown and only a matching branch below changes it;
            // insulation entries are added only when it changed.
            FittingType = FittingType.Unknown;
            IsTap = false;
            // ParameterDict keys are always the default names, never mapped names, so the property
            // getters can read them however the lookup names were remapped.
            ParameterDict = new Dictionary<string, object>();
            UniqueId = string.Empty;

            // With a null element none of the work below runs, and Attachments is not assigned by
            // this constructor.
            if (element != null)
            {
                ConnectableExtensibleStorage.GetPreviousLocation(element);

                // Description is the element name. For pipes it also becomes FamilyName, and for
                // fittings it forms the second half of FamilyName.
                Description = element.Name;
                UniqueId = element.UniqueId;

                //Pipe
                if (element is Pipe)
                {
                    FamilyName = Description;
                    // Local copies start at the default names, and a system mapping can replace
                    // each one with the project's own parameter name before the values are looked
                    // up.
                    var nominalDiameterParameterName = NominalDiameterParameterName;
                    var lengthParameterName = LengthParameterName;
                    var outsideDiameterParameterName = OutsideDiameterParameterName;
                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            // Mappings are checked in order, and a later entry for the same field
                            // overwrites an earlier one. Fields other than these three are ignored
                            // for pipes.
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(NominalDiameterParameterName))
                                {
                                    nominalDiameterParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                {
                                    lengthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(OutsideDiameterParameterName))
                                {
                                    outsideDiameterParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    // Offset is read only for pipes and is never remapped. Without it, the Offset
                    // property returns 0.0.
                    var offsetParameter = ParameterHelper.LookupParameter(element, "Offset");
                    if (offsetParameter != null)
                    {
                        ParameterDict.Add("Offset", offsetParameter.AsDouble());
                    }

                    var nominalDiameterParameter = ParameterHelper.LookupParameter(element, nominalDiameterParameterName);
                    var lengthParameter = ParameterHelper.LookupParameter(element, lengthParameterName);
                    var outsideDiameterParameter = ParameterHelper.LookupParameter(element, outsideDiameterParameterName);

                    // All three values must exist; otherwise the pipe stays Unknown and gets no
                    // size, length or insulation entries.
                    if (nominalDiameterParameter != null && lengthParameter != null && outsideDiameterParameter != null)
                    {
                        ParameterDict.Add(NominalDiameterParameterName, nominalDiameterParameter.AsDouble());
                        var length = lengthParameter.AsDouble();
                        // A zero length parameter falls back to a length computed from the cached
                        // connection points. The comparison is exact, so any non-zero value,
                        // however small, is kept as is.
                        if (length.Equals(0d))
                        {
                            length = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, length);
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Straight;
                    }

                    // Insulation keys are added only for classified elements, so an Unknown
                    // element reports a WrapThickness of 0.0.
                    if (FittingType != FittingType.Unknown)
                    {
                        AddInsulationParameters(element);
                    }
                }

                //Pipe Fitting
                else if (element.Category != null &&
                         element.Category.Id.IntegerValue == -2008049 &&
                         element is FamilyInstance)
                {
                    // FamilyName joins the family name and the type name with " : ". For example,
                    // family "Elbow" with type "Standard" gives "Elbow : Standard", and the Tap
                    // branch below searches this combined string.
                    FamilyName = (element as FamilyInstance).Symbol.Family.Name + " : " + Description;
                    var angleParameterName = AngleParameterName;
                    var angle1ParameterName = Angle1ParameterName;
                    var angle2ParameterName = Angle2ParameterName;
                    var centerRadiusParameterName = CenterRadiusParameterName;
                    var nominalDiameterParameterName = NominalDiameterParameterName;
                    var nominalDiameter1ParameterName = NominalDiameter1ParameterName;
                    var nominalDiameter2ParameterName = NominalDiameter2ParameterName;
                    var nominalDiameter3ParameterName = NominalDiameter3ParameterName;
                    var nominalDiameter4ParameterName = NominalDiameter4ParameterName;
                    var outsideDiameterParameterName = OutsideDiameterParameterName;
                    var outsideDiameter1ParameterName = OutsideDiameter1ParameterName;
                    var outsideDiameter2ParameterName = OutsideDiameter2ParameterName;

                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            // Mapping works the same way as for pipes, with the last entry
                            // winning, but covers the angle, radius and diameter fields a fitting
                            // can use. Length is not mapped here, since every fitting branch
                            // computes its length.
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                {
                                    angleParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(Angle1ParameterName))
                                {
                                    angle1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(Angle2ParameterName))
                                {
                                    angle2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(CenterRadiusParameterName))
                                {
                                    centerRadiusParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameterParameterName))
                                {
                                    nominalDiameterParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter1ParameterName))
                                {
                                    nominalDiameter1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter2ParameterName))
                                {
                                    nominalDiameter2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter3ParameterName))
                                {
                                    nominalDiameter3ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter4ParameterName))
                                {
                                    nominalDiameter4ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(OutsideDiameterParameterName))
                                {
                                    outsideDiameterParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(OutsideDiameter1ParameterName))
                                {
                                    outsideDiameter1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(OutsideDiameter2ParameterName))
                                {
                                    outsideDiameter2ParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    // Each lookup result may be null, and each branch below tests only the ones it
                    // needs.
                    var angleParameter = ParameterHelper.LookupParameter(element, angleParameterName);
                    var angle1Parameter = ParameterHelper.LookupParameter(element, angle1ParameterName);
                    var angle2Parameter = ParameterHelper.LookupParameter(element, angle2ParameterName);
                    var centerRadiusParameter = ParameterHelper.LookupParameter(element, centerRadiusParameterName);
                    var nominalDiameterParameter = ParameterHelper.LookupParameter(element, nominalDiameterParameterName);
                    var nominalDiameter1Parameter = ParameterHelper.LookupParameter(element, nominalDiameter1ParameterName);
                    var nominalDiameter2Parameter = ParameterHelper.LookupParameter(element, nominalDiameter2ParameterName);
                    var nominalDiameter3Parameter = ParameterHelper.LookupParameter(element, nominalDiameter3ParameterName);
                    var nominalDiameter4Parameter = ParameterHelper.LookupParameter(element, nominalDiameter4ParameterName);
                    var outsideDiameterParameter = ParameterHelper.LookupParameter(element, outsideDiameterParameterName);
                    var outsideDiameter1Parameter = ParameterHelper.LookupParameter(element, outsideDiameter1ParameterName);
                    var outsideDiameter2Parameter = ParameterHelper.LookupParameter(element, outsideDiameter2ParameterName);
                    // Calling GetConnectionPoints here fills connectionPointList, which the Cap
                    // branch then indexes directly. The count includes only End connectors, so
                    // curve connectors do not affect which branch matches.
                    var connectionPointCount = GetConnectionPoints().Count; 

                    // Branches are tried in order and the first match wins. For two end points the
                    // order is Elbow, Transition, Tap, then Union, so a two-ended fitting with
                    // Angle, Center Radius, both numbered nominal diameters and Outside Diameter
                    // becomes an Elbow even if it also has numbered outside diameters.
                    if (nominalDiameterParameter != null && outsideDiameterParameter != null &&
                        connectionPointCount.Equals(1))
                    {
                        // Cap length is computed while the cached list still holds its single
                        // point, before that point is duplicated below.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, nominalDiameterParameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Cap;
                        // Repeating the one end point gives the cached list two identical points.
                        // Because this is the shared cache, every later GetConnectionPoints call
                        // returns both.
                        connectionPointList.Add(connectionPointList[0]);
                    }
                    else if (angle1Parameter != null && angle2Parameter != null && nominalDiameter1Parameter != null && nominalDiameter2Parameter != null &&
                             nominalDiameter3Parameter != null && nominalDiameter4Parameter != null && outsideDiameterParameter != null && connectionPointCount.Equals(4))
                    {
                        // A cross needs four end points, both angles and four numbered nominal
                        // diameters. Only the plain Outside Diameter is stored, so Width reads it
                        // directly.
                        ParameterDict.Add(Angle1ParameterName, angle1Parameter.AsDouble());
                        ParameterDict.Add(Angle2ParameterName, angle2Parameter.AsDouble());
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, nominalDiameter1Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter2ParameterName, nominalDiameter2Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter3ParameterName, nominalDiameter3Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter4ParameterName, nominalDiameter4Parameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Cross;
                    }
                    else if (angleParameter != null && centerRadiusParameter != null && nominalDiameter1Parameter != null && nominalDiameter2Parameter != null &&
                             outsideDiameterParameter != null && connectionPointCount.Equals(2))
                    {
                        // Angle times center radius gives the bend centerline arc length when the
                        // angle is in radians. For example, angle 1.5708 with radius 2.0 gives
                        // about 3.1416; if either value is zero, the product is zero and the
                        // connection point length is used instead.
                        var angle = angleParameter.AsDouble();
                        ParameterDict.Add(AngleParameterName, angle);
                        var radius = centerRadiusParameter.AsDouble();
                        ParameterDict.Add(CenterRadiusParameterName, radius);
                        var calculatedLength = angle * radius;
                        if (calculatedLength.Equals(0d))
                        {
                            calculatedLength = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, calculatedLength);
                        ParameterDict.Add(NominalDiameter1ParameterName, nominalDiameter1Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter2ParameterName, nominalDiameter2Parameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Elbow;
                    }
                    else if (nominalDiameter1Parameter != null && nominalDiameter2Parameter != null && nominalDiameter3Parameter != null &&
                             outsideDiameterParameter != null && connectionPointCount.Equals(3))
                    {
                        // The junction angle comes from the element only when the Angle parameter
                        // exists and has a value. Otherwise the fixed value π/2 is stored, so a
                        // junction without its own angle still gets a non-zero BendAngle.
                        if(angleParameter != null && angleParameter.HasValue)
                        {
                            ParameterDict.Add(AngleParameterName, angleParameter.AsDouble());
                        }
                        else
                        {
                            ParameterDict.Add(AngleParameterName, 1.57079632679489661923d);
                        }
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, nominalDiameter1Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter2ParameterName, nominalDiameter2Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter3ParameterName, nominalDiameter3Parameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Junction;
                    }
                    else if (nominalDiameter1Parameter != null && nominalDiameter2Parameter != null && outsideDiameter1Parameter != null &&
                             outsideDiameter2Parameter != null && connectionPointCount.Equals(2))
                    {
                        // Transitions store both numbered outside diameters instead of the plain
                        // one, and Width then reports the larger of the two.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, nominalDiameter1Parameter.AsDouble());
                        ParameterDict.Add(NominalDiameter2ParameterName, nominalDiameter2Parameter.AsDouble());
                        ParameterDict.Add(OutsideDiameter1ParameterName, outsideDiameter1Parameter.AsDouble());
                        ParameterDict.Add(OutsideDiameter2ParameterName, outsideDiameter2Parameter.AsDouble());
                        FittingType = FittingType.Transition;
                    }
                    // ReSharper disable once StringLiteralTypo
                    else if ((FamilyName.Contains("Tap") || FamilyName.Contains("olet")) &&
                             nominalDiameterParameter != null && nominalDiameter2Parameter != null && outsideDiameterParameter != null && connectionPointCount.Equals(2))
                    {
                        // This branch is reached only by two-ended fittings whose combined
                        // FamilyName contains "Tap" or "olet" (ordinal, case-sensitive) and that
                        // matched neither Elbow nor Transition. Nominal Diameter 2 is required but
                        // not stored, and IsTap is set alongside the type.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, nominalDiameterParameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Tap;
                        IsTap = true;
                    }
                    else if (nominalDiameterParameter != null && outsideDiameterParameter != null && connectionPointCount.Equals(2))
                    {
                        // This is the fallback for any two-ended fitting with the plain nominal
                        // and outside diameters. A fitting that matches no branch stays Unknown
                        // and has no size keys.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, nominalDiameterParameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Union;
                    }

                    if (FittingType != FittingType.Unknown)
                    {
                        AddInsulationParameters(element);
                    }
                }

                //Fabrication Part
                else if (element is FabricationPart &&
                         fabricationPartHelper != null)
                {
                    // Fabrication parts are read from their fabrication dimensions rather than
                    // Revit parameters. They use the same mapping scheme, extended with Inner
                    // Radius, Length and Tap Diameter #1; outside diameters are not mapped because
                    // they come from the helper.
                    var angleParameterName = AngleParameterName;
                    var angle1ParameterName = Angle1ParameterName;
                    var angle2ParameterName = Angle2ParameterName;
                    var centerRadiusParameterName = CenterRadiusParameterName;
                    var innerRadiusParameterName = InnerRadiusParameterName;
                    var lengthParameterName = LengthParameterName;
                    var nominalDiameterParameterName = NominalDiameterParameterName;
                    var nominalDiameter1ParameterName = NominalDiameter1ParameterName;
                    var nominalDiameter2ParameterName = NominalDiameter2ParameterName;
                    var nominalDiameter3ParameterName = NominalDiameter3ParameterName;
                    var nominalDiameter4ParameterName = NominalDiameter4ParameterName;
                    var tapDiameter1ParameterName = TapDiameter1ParameterName;

                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                {
                                    angleParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(Angle1ParameterName))
                                {
                                    angle1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(Angle2ParameterName))
                                {
                                    angle2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(CenterRadiusParameterName))
                                {
                                    centerRadiusParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(InnerRadiusParameterName))
                                {
                                    innerRadiusParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                {
                                    lengthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameterParameterName))
                                {
                                    nominalDiameterParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter1ParameterName))
                                {
                                    nominalDiameter1ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter2ParameterName))
                                {
                                    nominalDiameter2ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter3ParameterName))
                                {
                                    nominalDiameter3ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameter4ParameterName))
                                {
                                    nominalDiameter4ParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(TapDiameter1ParameterName))
                                {
                                    tapDiameter1ParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    var fabricationPart = element as FabricationPart;
                    // Each definition is the first dimension whose name exactly equals the
                    // resolved name (case-sensitive), or null when no dimension does.
                    var dimensions = fabricationPart.GetDimensions();
                    var angleDefinition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(angleParameterName));
                    var angle1Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(angle1ParameterName));
                    var angle2Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(angle2ParameterName));
                    var centerRadiusDefinition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(centerRadiusParameterName));
                    var innerRadiusDefinition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(innerRadiusParameterName));
                    var nominalDiameterDefinition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(nominalDiameterParameterName));
                    var nominalDiameter1Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(nominalDiameter1ParameterName));
                    var nominalDiameter2Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(nominalDiameter2ParameterName));
                    var nominalDiameter3Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(nominalDiameter3ParameterName));
                    var nominalDiameter4Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(nominalDiameter4ParameterName));
                    var lengthDefinition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(lengthParameterName));
                    var tapDiameter1Definition =
                        dimensions.FirstOrDefault(d => d.Name.Equals(tapDiameter1ParameterName));
                    // As with fittings, this call fills the cache that the Cap branch indexes and
                    // counts only End connectors.
                    var connectionPointCount = GetConnectionPoints().Count; 

                    // The branch order here is Cap, Cross, Elbow, Junction, Straight, Transition,
                    // Tap, Union. Unlike fittings, Straight is a possible outcome and requires
                    // IsAStraight, and outside diameters always come from GetPipeOutsideDiameter
                    // rather than from a dimension.
                    if (nominalDiameterDefinition != null && connectionPointCount.Equals(1))
                    {
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, fabricationPart.GetDimensionValue(nominalDiameterDefinition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Cap;
                        // The single end point is duplicated here just as for fitting caps, after
                        // the length has been taken.
                        connectionPointList.Add(connectionPointList[0]);
                    }
                    else if (angle1Definition != null && angle2Definition != null && nominalDiameter1Definition != null && nominalDiameter2Definition != null &&
                             nominalDiameter3Definition != null && nominalDiameter4Definition != null && connectionPointCount.Equals(4))
                    {
                        // Fabrication crosses take both angles and four nominal diameters from
                        // dimensions, and the single outside diameter from the helper.
                        ParameterDict.Add(Angle1ParameterName, fabricationPart.GetDimensionValue(angle1Definition));
                        ParameterDict.Add(Angle2ParameterName, fabricationPart.GetDimensionValue(angle2Definition));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, fabricationPart.GetDimensionValue(nominalDiameter1Definition));
                        ParameterDict.Add(NominalDiameter2ParameterName, fabricationPart.GetDimensionValue(nominalDiameter2Definition));
                        ParameterDict.Add(NominalDiameter3ParameterName, fabricationPart.GetDimensionValue(nominalDiameter3Definition));
                        ParameterDict.Add(NominalDiameter4ParameterName, fabricationPart.GetDimensionValue(nominalDiameter4Definition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Cross;
                    }
                    else if ( (centerRadiusDefinition != null || innerRadiusDefinition != null)&&
                        nominalDiameter1Definition != null && nominalDiameter2Definition != null && angleDefinition != null && connectionPointCount.Equals(2))
                    {
                        // The angle dimension is required here. Nominal Diameter 1 is read before
                        // the radius because an inner radius is converted using it.
                        var angle = fabricationPart.GetDimensionValue(angleDefinition);
                        ParameterDict.Add(AngleParameterName, angle);
                        var nominalDiameter = fabricationPart.GetDimensionValue(nominalDiameter1Definition);
                        ParameterDict.Add(NominalDiameter1ParameterName, nominalDiameter);
                        double radius;
                        if (centerRadiusDefinition != null)
                        {
                            radius = fabricationPart.GetDimensionValue(centerRadiusDefinition);
                        }
                        else // innerRadiusDefinition != null
                        {
                            // An inner radius is moved to the centerline by adding half the
                            // nominal diameter; for example, inner radius 3.0 with nominal
                            // diameter 2.0 gives a center radius of 4.0. A center radius dimension
                            // takes precedence when both exist.
                            radius = fabricationPart.GetDimensionValue(innerRadiusDefinition)
                                     + nominalDiameter / 2.0;
                        }
                        
                        ParameterDict.Add(CenterRadiusParameterName, radius);
                        
                        // The same arc length rule and zero fallback as the fitting elbow apply,
                        // using the possibly converted radius.
                        var calculatedLength = angle * radius;
                        if (calculatedLength.Equals(0d))
                        {
                            calculatedLength = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, calculatedLength);
                        ParameterDict.Add(NominalDiameter2ParameterName, fabricationPart.GetDimensionValue(nominalDiameter2Definition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Elbow;
                    }
                    else if (angleDefinition != null && nominalDiameter1Definition != null && nominalDiameter2Definition != null &&
                             nominalDiameter3Definition != null && connectionPointCount.Equals(3))
                    {
                        // Unlike the fitting junction, a fabrication junction must have its angle
                        // dimension, and there is no π/2 default.
                        ParameterDict.Add(AngleParameterName, fabricationPart.GetDimensionValue(angleDefinition));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, fabricationPart.GetDimensionValue(nominalDiameter1Definition));
                        ParameterDict.Add(NominalDiameter2ParameterName, fabricationPart.GetDimensionValue(nominalDiameter2Definition));
                        ParameterDict.Add(NominalDiameter3ParameterName, fabricationPart.GetDimensionValue(nominalDiameter3Definition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Junction;
                    }
                    else if (nominalDiameterDefinition != null && lengthDefinition != null && connectionPointCount.Equals(2) && fabricationPart.IsAStraight())
                    {
                        // Straight length comes from the Length dimension, and the connection
                        // point length is used only when that value is exactly zero.
                        var length = fabricationPart.GetDimensionValue(lengthDefinition);
                        if (length.Equals(0d))
                        {
                            length = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, length);
                        ParameterDict.Add(NominalDiameterParameterName, fabricationPart.GetDimensionValue(nominalDiameterDefinition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Straight;
                    }
                    else if (nominalDiameter1Definition != null && nominalDiameter2Definition != null && connectionPointCount.Equals(2))
                    {
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameter1ParameterName, fabricationPart.GetDimensionValue(nominalDiameter1Definition));
                        ParameterDict.Add(NominalDiameter2ParameterName, fabricationPart.GetDimensionValue(nominalDiameter2Definition));
                        // Both outside diameter keys get the same helper value, so Width for a
                        // fabrication transition equals that single value.
                        ParameterDict.Add(OutsideDiameter1ParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        ParameterDict.Add(OutsideDiameter2ParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Transition;
                    }
                    else if (nominalDiameterDefinition != null && tapDiameter1Definition != null && connectionPointCount.Equals(2))
                    {
                        // A part counts as a tap only if it has a dimension under the resolved tap
                        // diameter name. The tap diameter value itself is not stored.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, fabricationPart.GetDimensionValue(nominalDiameterDefinition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Tap;
                        IsTap = true;
                    }
                    else if (nominalDiameterDefinition != null && connectionPointCount.Equals(2))
                    {
                        // This is the fallback for two-ended parts with a nominal diameter that
                        // matched no earlier branch, including parts with a Length dimension for
                        // which IsAStraight returned false.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(NominalDiameterParameterName, fabricationPart.GetDimensionValue(nominalDiameterDefinition));
                        ParameterDict.Add(OutsideDiameterParameterName, fabricationPartHelper.GetPipeOutsideDiameter(fabricationPart));
                        FittingType = FittingType.Union;
                    }

                    if (FittingType != FittingType.Unknown)
                    {
                        // Weight is stored only for classified fabrication parts, and no property
                        // in this class reads it.
                        ParameterDict.Add("Weight", fabricationPart.Weight);
                        AddInsulationParameters(element);
                    }
                }

                // This parameter is read for every element kind, Unknown ones included. It is
                // stored only as a non-empty string, under the same name as the parameter.
                var materialSpecificationParameter =
                    ParameterHelper.LookupParameter(element, "Material Specification DEWALT", true);
                if (materialSpecificationParameter != null && materialSpecificationParameter.HasValue &&
                    !string.IsNullOrEmpty(materialSpecificationParameter.AsString()))
                {
                    ParameterDict.Add("Material Specification DEWALT",
                        materialSpecificationParameter.AsString());
                }
                // Attachments starts empty and stays empty when no dictionary collection is
                // supplied.
                Attachments = new List<IAttachment>();
                if (dictCollection != null)
                {
                    // Registration is keyed by UniqueId and the first instance registered wins; a
                    // later wrapper for the same element does not replace it. Registration happens
                    // before GetAllAttachments receives dictCollection, so the collection already
                    // contains this instance during that call.
                    if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
                    {
                        dictCollection.ConnectableDict.Add(UniqueId, this);
                    }

                    Attachments = ConnectableExtensibleStorage.GetAllAttachments(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                }
            }
        }
        //---------------------------------------------------------------
        private void AddInsulationParameters(Element element)
        {
            // Adds exactly one insulation type entry and one insulation thickness entry, reusing
            // DuctConnectable's key names. Because Dictionary.Add throws on an existing key, this
            // must run at most once per instance, and each constructor branch calls it once, after
            // classification.
            var insulationSpecificationParameter = ParameterHelper.LookupParameter(element,
                DuctConnectable.InsulationSpecificationParameterName);
            var insulationTypeParameter = ParameterHelper.LookupParameter(element,
                DuctConnectable.InsulationTypeParameterName);
            var insulationThickness = ParameterHelper.LookupParameter(element,
                DuctConnectable.InsulationThicknessParameterName);
            // The specification parameter takes precedence over the type parameter and is stored
            // under the insulation type key as its formatted value string. A type parameter is
            // stored with a prefix, so "Fiberglass" becomes "Insulation: Fiberglass", and missing
            // or valueless parameters give an empty string.
            if (insulationSpecificationParameter != null)
            {
                if (insulationSpecificationParameter.HasValue)
                {
                    ParameterDict.Add(DuctConnectable.InsulationTypeParameterName,
                        insulationSpecificationParameter.AsValueString());
                }
                else
                {
                    ParameterDict.Add(DuctConnectable.InsulationTypeParameterName, string.Empty);
                }
            }
            else if (insulationTypeParameter != null)
            {
                if (insulationTypeParameter.HasValue)
                {
                    ParameterDict.Add(DuctConnectable.InsulationTypeParameterName,
                        "Insulation: " + insulationTypeParameter.AsString());
                }
                else
                {
                    ParameterDict.Add(DuctConnectable.InsulationTypeParameterName, string.Empty);
                }
            }
            else
            {
                ParameterDict.Add(DuctConnectable.InsulationTypeParameterName, string.Empty);
            }

            // Thickness is stored whenever the parameter exists, even without a value, and 0.0
            // otherwise; WrapThickness returns it.
            if (insulationThickness != null)
            {
                ParameterDict.Add(DuctConnectable.InsulationThicknessParameterName,
                    insulationThickness.AsDouble());
            }
            else
            {
                ParameterDict.Add(DuctConnectable.InsulationThicknessParameterName, 0.0);
            }
        }

        /// <summary>
        /// Builds the list once from the End connectors' origins and then returns the same cached
        /// list instance, so a caller that modifies it changes what later calls see. Curve
        /// connectors are skipped, and an element without a connector manager yields an empty list
        /// that is also cached.
        /// </summary>
        public override List<Point> GetConnectionPoints()
        {
            if (connectionPointList == null)
            {
                connectionPointList = new List<Point>();
                var connectorManager = GetConnectorManager();
                if (connectorManager != null)
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        if (connector.ConnectorType == ConnectorType.End)
                        {
                            connectionPointList.Add(new Point(connector.Origin.X, connector.Origin.Y,
                                connector.Origin.Z));
                        }
                    }
                }
            }
            return connectionPointList;
        }

        /// <summary>
        /// Finds the connector manager by element kind: a pipe's own, a family instance's MEP
        /// model, or a fabrication part's. Any other element, or a family instance without an MEP
        /// model, gives null, which callers here treat as having no connectors.
        /// </summary>
        internal override ConnectorManager GetConnectorManager()
        {
            ConnectorManager connectorManager = null;
            var pipe = Element as Pipe;
            if (pipe != null)
            {
                connectorManager = pipe.ConnectorManager;
            }
            else
            {
                var familyInstance = Element as FamilyInstance;
                if (familyInstance?.MEPModel != null)
                {
                    connectorManager = familyInstance.MEPModel.ConnectorManager;
                }
                else
                {
                    var fabricationPart = Element as FabricationPart;
                    if (fabricationPart != null)
                    {
                        connectorManager = fabricationPart.ConnectorManager;
                    }
                }
            }
            return connectorManager;
        }

        public override string GetSectionType()
        {
            // This value is the same for every instance, whichever FittingType was chosen.
            return "Circular Pipe";
        }

        //---------------------------------------------------------------
        public override double BendAngle
        {
            get
            {
                // Only the elbow and junction branches store Angle. Crosses store Angle 1 and
                // Angle 2 instead, so they report 0.0 here.
                if (ParameterDict.ContainsKey(AngleParameterName))
                {
                    return (double) ParameterDict[AngleParameterName];
                }
                return 0.0;
            }
        }

        public override double BendRadius
        {
            get
            {
                // Center Radius is stored only by the elbow branches, so every other type reports
                // 0.0.
                if (ParameterDict.ContainsKey(CenterRadiusParameterName))
                {
                    return (double) ParameterDict[CenterRadiusParameterName];
                }
                return 0.0;
            }
        }

        /// <summary>
        /// A circular section has equal width and height, both taken from the outside diameter.
        /// </summary>
        public override double Height => Width;

        public override double Length
        {
            get
            {
                // Every classified branch stores a length, so 0.0 here means the element stayed
                // Unknown or its computed length was zero.
                if (ParameterDict.ContainsKey(LengthParameterName))
                {
                    return (double) ParameterDict[LengthParameterName];
                }
                return 0.0;
            }
        }

        public override SystemType SystemType => SystemType.Pipe;

        public override double TradeSize
        {
            get
            {
                // Caps, straights, taps and unions store Nominal Diameter. Crosses, elbows,
                // junctions and transitions store only numbered diameters, so Nominal Diameter 1
                // is used for them.
                if (ParameterDict.ContainsKey(NominalDiameterParameterName))
                {
                    return (double) ParameterDict[NominalDiameterParameterName];
                }

                if (ParameterDict.ContainsKey(NominalDiameter1ParameterName))
                {
                    return (double) ParameterDict[NominalDiameter1ParameterName];
                }

                return 0.0;
            }
        }

        public override double Offset
        {
            get
            {
                // Only the pipe branch stores Offset, so fittings and fabrication parts always
                // report 0.0.
                if (ParameterDict.ContainsKey("Offset"))
                {
                    return (double) ParameterDict["Offset"];
                }
                return 0.0;
            }
        }

        /// <summary>
        /// Appends one Connection for each connected reference to another element found in
        /// connectables. Connections is not cleared first, so each call adds entries again;
        /// references back to this element and owners missing from the map are skipped.
        /// </summary>
        public override void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            var connectorManager = GetConnectorManager();
            if (connectorManager != null)
            {
                foreach (Connector thisConnector in connectorManager.Connectors)
                {
                    if (SystemGraphHelper.IsConnectorConnected(thisConnector))
                    {
                        foreach (Connector otherConnector in thisConnector.AllRefs)
                        {
                            // Owner unique ids are used both to skip self references and to look
                            // up the other connectable, so the map must be keyed by UniqueId.
                            var connectedElementId = otherConnector.Owner.UniqueId;
                            if (connectedElementId != Element.UniqueId && connectables.ContainsKey(connectedElementId))
                            {
                                // A null entry in the map is treated like a missing one.
                                var connectedConnectable = connectables[connectedElementId];
                                if (connectedConnectable != null)
                                {
                                    // The connection is a tap when this side's connector is a
                                    // Curve connector, and a fitting connection otherwise. Its
                                    // point is the midpoint of the two origins, so (0,0,0) and
                                    // (2,4,6) give (1,2,3).
                                    var connection = new Connection
                                    {
                                        Connectable1 = this,
                                        Connectable2 = connectedConnectable,
                                        ConnectionType = thisConnector.ConnectorType == ConnectorType.Curve
                                            ? ConnectionType.Tap
                                            : ConnectionType.Fitting,
                                        Point = new Point((thisConnector.Origin.X + otherConnector.Origin.X) / 2.0,
                                            (thisConnector.Origin.Y + otherConnector.Origin.Y) / 2.0,
                                            (thisConnector.Origin.Z + otherConnector.Origin.Z) / 2.0)
                                    };
                                    Connections.Add(connection);
                                    // Reconciles with the first reverse connection the other
                                    // connectable already holds back to this one. If that side is
                                    // a tap, this one becomes a tap; if only this side is a tap,
                                    // the other is changed to a tap; otherwise both stay as they
                                    // are. A reverse connection exists only if the other
                                    // connectable's UpdateConnections ran first, so whichever side
                                    // runs second brings both into agreement.
                                    foreach (var connectedConnectableConnection in connectedConnectable.Connections)
                                    {
                                        // A connection with no second connectable cannot point
                                        // back here and is passed over.
                                        if (connectedConnectableConnection.Connectable2 != null)
                                        {
                                            if (connectedConnectableConnection.Connectable2.UniqueId == UniqueId)
                                            {
                                                if (connectedConnectableConnection.ConnectionType ==
                                                    ConnectionType.Tap)
                                                {
                                                    connection.ConnectionType = ConnectionType.Tap;
                                                    break;
                                                }
                                                if (connection.ConnectionType != ConnectionType.Tap)
                                                {
                                                    break;
                                                }
                                                connectedConnectableConnection.ConnectionType =
                                                    ConnectionType.Tap;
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

        public override double Width
        {
            get
            {
                // The plain outside diameter wins when present; otherwise the larger of the two
                // numbered ones is used, so 0.5 and 0.75 give 0.75. If only one numbered diameter
                // is stored, or none, the result is 0.0.
                if (ParameterDict.ContainsKey(OutsideDiameterParameterName))
                {
                    return (double) ParameterDict[OutsideDiameterParameterName];
                }

                if (ParameterDict.ContainsKey(OutsideDiameter1ParameterName) && ParameterDict.ContainsKey(OutsideDiameter2ParameterName))
                {
                    var outsideDiameter1 =
                        (double) ParameterDict[OutsideDiameter1ParameterName];
                    var outsideDiameter2 =
                        (double) ParameterDict[OutsideDiameter2ParameterName];
                    if (outsideDiameter2 > outsideDiameter1)
                    {
                        outsideDiameter1 = outsideDiameter2;
                    }
                    return outsideDiameter1;
                }
                return 0.0;
            }
        }

        public override double WrapThickness
        {
            get
            {
                // AddInsulationParameters always stores this key for classified elements, so 0.0
                // here means the element is Unknown or its thickness is zero.
                if (ParameterDict.ContainsKey(DuctConnectable
                    .InsulationThicknessParameterName))
                {
                    return (double) ParameterDict[DuctConnectable
                        .InsulationThicknessParameterName];
                }
                return 0.0;
            }
        }
    }
}
