/*
 * Builds a duct-specific connectable from a Revit element. It reads the element's sizes into the
 * string-keyed ParameterDict and classifies the element as a straight, cap, cross, elbow,
 * junction, tap, transition or union. The constructor takes one of three paths (plain duct,
 * duct-fitting family instance, fabrication part), resolves parameter names through an optional
 * system mapping, and uses the number of connection points to pick the fitting type before adding
 * insulation data. The size properties read their values back from ParameterDict, so any key the
 * constructor never wrote reads as 0. GetConnectorManager feeds GetConnectionPoints, GetDuctShape,
 * GetSectionType and UpdateConnections, which links this object to others in a dictionary keyed by
 * UniqueId.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    /// <summary>
    /// Every dimension is stored in ParameterDict under the default names below, even when the
    /// element's value was found under a mapped name. Because of this, the properties never need to
    /// know about system mappings.
    /// </summary>
    public class DuctConnectable : ConnectableBase
    {
        #region Parameter Names
        /// <summary>
        /// Default element parameter names. Each one serves three roles: the name looked up when no
        /// mapping applies, the ParameterDict key its value is stored under, and the Field a system
        /// mapping entry must equal to redirect the lookup to another parameter name.
        /// </summary>
        private readonly string AngleParameterName = "Angle";
        private readonly string CenterRadiusParameterName = "Center Radius";
        private readonly string HeightParameterName = "Height";
        private readonly string Height1ParameterName = "Height 1";
        private readonly string Height2ParameterName = "Height 2";
        private readonly string Height3ParameterName = "Height 3";
        private readonly string Height4ParameterName = "Height 4";
        private readonly string InnerRadiusParameterName = "Inner Radius";
        private readonly string LengthParameterName = "Length";
        private readonly string WidthParameterName = "Width";
        private readonly string Width1ParameterName = "Width 1";
        private readonly string Width2ParameterName = "Width 2";
        private readonly string Width3ParameterName = "Width 3";
        private readonly string Width4ParameterName = "Width 4";
        #region Duct Insulation Parameters
        /// <summary>
        /// Public so other code can read the insulation and lining entries that
        /// AddInsulationParameters writes into ParameterDict under exactly these keys.
        /// </summary>
        public static readonly string InsulationSpecificationParameterName = "Insulation Specification";
        public static readonly string InsulationTypeParameterName = "Insulation Type";
        public static readonly string InsulationThicknessParameterName = "Insulation Thickness";
        public static readonly string LiningTypeParameterName = "Lining Type";
        public static readonly string LiningThicknessParameterName = "Lining Thickness";
        #endregion
        #endregion

        /// <summary>
        /// Filled on first use by GetConnectionPoints and reused afterwards. For a cap, the single
        /// point is appended a second time, so the cached list then holds two entries.
        /// </summary>
        private List<Point> connectionPointList;

        /// <summary>
        /// A right angle in radians. A fabrication bend with no angle dimension gets this as its
        /// angle when its family string marks it as a square bend or elbow.
        /// </summary>
        private static readonly double HalfPI = Math.PI / 2;

        /// <summary>
        /// With a null element, only the defaults assigned just below apply: empty strings,
        /// FittingType.Unknown, no tap and an empty ParameterDict. Attachments and DuctShape are
        /// left unassigned in that case. The optional managers are used only to redirect parameter
        /// names, or are passed on when attachments are loaded.
        /// </summary>
        public DuctConnectable(Element element, IDictCollection dictCollection = null, ISystemMappingManager systemMappingManager = null,
            IFabricationPartHelper fabricationPartHelper = null, IProjectSettings projectSettings = null)
        {
            Description = string.Empty;
            DictCollection = dictCollection;
            Element = element;
            FamilyName = string.Empty;
            FittingType = FittingType.Unknown;
            IsTap = false;
            ParameterDict = new Dictionary<string, object>();
            UniqueId = string.Empty;
            // Everything inside this block, including registration in the dictionary collection
            // and the shape lookup, applies only to a non-null element.
            if (element != null)
            {
                ConnectableExtensibleStorage.GetPreviousLocation(element);
                Description = element.Name;
                UniqueId = element.UniqueId;


                // Plain duct path. A duct becomes Straight only when Height, Length and Width are
                // all found. Otherwise FittingType stays Unknown and no insulation keys are
                // written.
                if (element is Duct)
                {
                    FamilyName = Description;
                    string HeightName = HeightParameterName;
                    string LengthName = LengthParameterName;
                    string WidthName = WidthParameterName;
                    // Each mapping entry whose Field equals one of the three default names swaps
                    // in its Parameter as the name to look up. When two entries share a Field, the
                    // later one wins; entries matching none of the names are ignored.
                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(HeightParameterName))
                                    HeightName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                    LengthName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(WidthParameterName))
                                    WidthName = parameterMapping.Parameter;
                            }
                        }
                    }
                    // Offset is recorded only on this path, so the Offset property returns 0 for
                    // fittings and fabrication parts.
                    var offsetParameter = ParameterHelper.LookupParameter(element, "Offset");
                    if (offsetParameter != null)
                        ParameterDict.Add("Offset", offsetParameter.AsDouble());
                    var heightParameter = ParameterHelper.LookupParameter(element, HeightName);
                    var lengthParameter = ParameterHelper.LookupParameter(element, LengthName);
                    var widthParameter = ParameterHelper.LookupParameter(element, WidthName);
                    if (heightParameter != null && lengthParameter != null && widthParameter != null)
                    {
                        ParameterDict.Add(HeightParameterName, heightParameter.AsDouble());
                        var tempLength = lengthParameter.AsDouble();
                        // An exact zero stored length is replaced by the length derived from the
                        // connection points, so a duct reporting 0 still gets a usable Length.
                        if (tempLength.Equals(0))
                            tempLength = CalculateCenterlineLengthUsingConnectionPoints();
                        ParameterDict.Add(LengthParameterName, tempLength);
                        ParameterDict.Add(WidthParameterName, widthParameter.AsDouble());
                        FittingType = FittingType.Straight;
                    }
                    //getting the Insulation related objects
                    if (FittingType != FittingType.Unknown)
                    {
                        AddInsulationParameters(element);
                    }
                }
                else if (element.Category != null && element.Category.Id.IntegerValue == ((int)BuiltInCategory.OST_DuctFitting) && element is FamilyInstance)
                {
                    // The family name and the element's type name are joined, e.g. family "Elbow"
                    // with element name "Standard" gives "Elbow : Standard".
                    FamilyName = (element as FamilyInstance).Symbol.Family.Name + " : " + Description;
                    string angleName = AngleParameterName;
                    string centerRadiusName = CenterRadiusParameterName;
                    string heightName = HeightParameterName;
                    string height1Name = Height1ParameterName;
                    string height2Name = Height2ParameterName;
                    string height3Name = Height3ParameterName;
                    string height4Name = Height4ParameterName;
                    string widthName = WidthParameterName;
                    string width1Name = Width1ParameterName;
                    string width2Name = Width2ParameterName;
                    string width3Name = Width3ParameterName;
                    string width4Name = Width4ParameterName;
                    // Same name redirection as the duct path, here over twelve fitting names.
                    // Length is not among them because fitting length is computed below rather
                    // than read from a parameter.
                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                    angleName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(CenterRadiusParameterName))
                                    centerRadiusName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(HeightParameterName))
                                    heightName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height1ParameterName))
                                    height1Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height2ParameterName))
                                    height2Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height3ParameterName))
                                    height3Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height4ParameterName))
                                    height4Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(WidthParameterName))
                                    widthName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width1ParameterName))
                                    width1Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width2ParameterName))
                                    width2Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width3ParameterName))
                                    width3Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width4ParameterName))
                                    width4Name = parameterMapping.Parameter;
                            }
                        }
                    }

                    var angleParameter = ParameterHelper.LookupParameter(element, angleName);
                    var radiusParameter = ParameterHelper.LookupParameter(element, centerRadiusName);
                    var heightParameter = ParameterHelper.LookupParameter(element, heightName);
                    var height1Parameter = ParameterHelper.LookupParameter(element, height1Name);
                    var height2Parameter = ParameterHelper.LookupParameter(element, height2Name);
                    var height3Parameter = ParameterHelper.LookupParameter(element, height3Name);
                    var height4Parameter = ParameterHelper.LookupParameter(element, height4Name);
                    var widthParameter = ParameterHelper.LookupParameter(element, widthName);
                    var width1Parameter = ParameterHelper.LookupParameter(element, width1Name);
                    var width2Parameter = ParameterHelper.LookupParameter(element, width2Name);
                    var width3Parameter = ParameterHelper.LookupParameter(element, width3Name);
                    var width4Parameter = ParameterHelper.LookupParameter(element, width4Name);

                    // The count covers End connectors only. A part with two round plus two
                    // rectangular end connectors counts as two, so it is routed through the
                    // two-point branches rather than as a cross. This call also fills the cached
                    // list that the cap branch extends later.
                    var numberOfConnectionPoints = GetConnectionPoints().Count;

                    // Only a mechanical fitting whose part type is TapPerpendicular is marked as a
                    // tap. This flag is the only thing separating the Tap and Transition branches
                    // below, which otherwise test the same parameters.
                    var mepModel = (element as FamilyInstance);
                    if (mepModel != null)
                    {
                        if (mepModel.MEPModel != null)
                        {
                            MechanicalFitting mechanicalFitting = (mepModel.MEPModel as MechanicalFitting);
                            if (mechanicalFitting != null)
                            {
                                if (mechanicalFitting.PartType.Equals(Autodesk.Revit.DB.PartType.TapPerpendicular))
                                {
                                    IsTap = true;
                                }
                            }
                        }
                    }
                    // When a resolved parameter name contains this text, the value is doubled,
                    // treating it as a radius to be stored as a full size. Example: a height
                    // mapped to a parameter whose name contains "Radius" and reads 0.25 is stored
                    // under Height as 0.5.
                    string radiusIndication = "Radius";

                    // The branches are tried in order and the first match wins. A two-point
                    // fitting with Angle plus Height 1/2 and Width 1/2 becomes an Elbow before Tap
                    // or Transition is tested. Union is reached only when those four numbered
                    // sizes are not all present.
                    if (heightParameter != null && widthParameter != null && numberOfConnectionPoints.Equals(1))
                    {////Must be a cap
                        var heightValue = heightParameter.AsDouble();
                        if (heightName.Contains(radiusIndication))
                            heightValue = heightValue * 2;
                        ParameterDict.Add(HeightParameterName, heightValue);
                        var widthValue = widthParameter.AsDouble();
                        if (widthName.Contains(radiusIndication))
                            widthValue = widthValue * 2;
                        // For a cap, the length is derived from the connection points while the
                        // list still holds its single point.
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(WidthParameterName, widthValue);
                        FittingType = FittingType.Cap;
                        // The single point is duplicated after the length is computed, so the
                        // length uses one point while later readers of the point list see two
                        // entries.
                        connectionPointList.Add(connectionPointList[0]);
                    }
                    else if (height1Parameter != null && height2Parameter != null && height3Parameter != null && height4Parameter != null &&
                        width1Parameter != null && width2Parameter != null && width3Parameter != null && width4Parameter != null &&
                        numberOfConnectionPoints.Equals(4))
                    {//Cross
                        var heightValue = height1Parameter.AsDouble();
                        if (height1Name.Contains(radiusIndication))
                            heightValue = heightValue * 2;
                        ParameterDict.Add(Height1ParameterName, heightValue);
                        var height2Value = height2Parameter.AsDouble();
                        if (height2Name.Contains(radiusIndication))
                            height2Value = height2Value * 2;
                        ParameterDict.Add(Height2ParameterName, height2Value);
                        var height3Value = height3Parameter.AsDouble();
                        if (height3Name.Contains(radiusIndication))
                            height3Value = height3Value * 2;
                        ParameterDict.Add(Height3ParameterName, height3Value);
                        var height4Value = height4Parameter.AsDouble();
                        if (height4Name.Contains(radiusIndication))
                            height4Value = height4Value * 2;
                        ParameterDict.Add(Height4ParameterName, height4Value);
                        var width1Value = width1Parameter.AsDouble();
                        if (width1Name.Contains(radiusIndication))
                            width1Value = width1Value * 2;
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(Width1ParameterName, width1Value);
                        var width2Value = width2Parameter.AsDouble();
                        if (width2Name.Contains(radiusIndication))
                            width2Value = width2Value * 2;
                        ParameterDict.Add(Width2ParameterName, width2Value);
                        var width3Value = width3Parameter.AsDouble();
                        if (width3Name.Contains(radiusIndication))
                            width3Value = width3Value * 2;
                        ParameterDict.Add(Width3ParameterName, width3Value);
                        var width4Value = width4Parameter.AsDouble();
                        if (width4Name.Contains(radiusIndication))
                            width4Value = width4Value * 2;
                        ParameterDict.Add(Width4ParameterName, width4Value);
                        FittingType = FittingType.Cross;
                    }
                    else if (angleParameter != null && height1Parameter != null && height2Parameter != null && width1Parameter != null && width2Parameter != null &&
                        numberOfConnectionPoints.Equals(2))
                    {//Elbow
                        // The angle is stored as read; the Radius doubling rule is applied only to
                        // the heights and widths.
                        double angleValue = angleParameter.AsDouble();
                        double radiusValue = 0.0;
                        ParameterDict.Add(AngleParameterName, angleValue);
                        if (radiusParameter != null)
                        {
                            radiusValue = radiusParameter.AsDouble();
                            ParameterDict.Add(CenterRadiusParameterName, radiusValue);
                            // ParameterDict keeps the raw center radius for BendRadius, while
                            // radiusValue is reused to hold the arc length.
                            radiusValue = angleValue * radiusValue;
                        }
                        if (radiusValue.Equals(0))
                            radiusValue = CalculateCenterlineLengthUsingConnectionPoints();
                        ParameterDict.Add(LengthParameterName, radiusValue);
                        var height1Value = height1Parameter.AsDouble();
                        if (height1Name.Contains(radiusIndication))
                            height1Value = height1Value * 2;
                        ParameterDict.Add(Height1ParameterName, height1Value);
                        var height2Value = height2Parameter.AsDouble();
                        if (height2Name.Contains(radiusIndication))
                            height2Value = height2Value * 2;
                        ParameterDict.Add(Height2ParameterName, height2Value);
                        var width1Value = width1Parameter.AsDouble();
                        if (width1Name.Contains(radiusIndication))
                            width1Value = width1Value * 2;
                        ParameterDict.Add(Width1ParameterName, width1Value);
                        var width2Value = width2Parameter.AsDouble();
                        if (width2Name.Contains(radiusIndication))
                            width2Value = width2Value * 2;
                        ParameterDict.Add(Width2ParameterName, width2Value);
                        FittingType = FittingType.Elbow;
                    }
                    else if (height1Parameter != null && height2Parameter != null && height3Parameter != null &&
                        width1Parameter != null && width2Parameter != null && width3Parameter != null &&
                        numberOfConnectionPoints.Equals(3))
                    {//Junction
                        var height1Value = height1Parameter.AsDouble();
                        if (height1Name.Contains(radiusIndication))
                            height1Value = height1Value * 2;
                        ParameterDict.Add(Height1ParameterName, height1Value);
                        var height2Value = height2Parameter.AsDouble();
                        if (height2Name.Contains(radiusIndication))
                            height2Value = height2Value * 2;
                        ParameterDict.Add(Height2ParameterName, height2Value);
                        var height3Value = height3Parameter.AsDouble();
                        if (height3Name.Contains(radiusIndication))
                            height3Value = height3Value * 2;
                        ParameterDict.Add(Height3ParameterName, height3Value);
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        var width1Value = width1Parameter.AsDouble();
                        if (width1Name.Contains(radiusIndication))
                            width1Value = width1Value * 2;
                        ParameterDict.Add(Width1ParameterName, width1Value);
                        var width2Value = width2Parameter.AsDouble();
                        if (width2Name.Contains(radiusIndication))
                            width2Value = width2Value * 2;
                        ParameterDict.Add(Width2ParameterName, width2Value);
                        var width3Value = width3Parameter.AsDouble();
                        if (width3Name.Contains(radiusIndication))
                            width3Value = width3Value * 2;
                        ParameterDict.Add(Width3ParameterName, width3Value);
                        FittingType = FittingType.Junction;
                    }
                    else if (height1Parameter != null && height2Parameter != null && width1Parameter != null && width2Parameter != null &&
                        IsTap && numberOfConnectionPoints.Equals(2))
                    {//Tap
                        var height1Value = height1Parameter.AsDouble();
                        if (height1Name.Contains(radiusIndication))
                            height1Value = height1Value * 2;
                        ParameterDict.Add(Height1ParameterName, height1Value);
                        var height2Value = height2Parameter.AsDouble();
                        if (height2Name.Contains(radiusIndication))
                            height2Value = height2Value * 2;
                        ParameterDict.Add(Height2ParameterName, height2Value);
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        var width1Value = width1Parameter.AsDouble();
                        if (width1Name.Contains(radiusIndication))
                            width1Value = width1Value * 2;
                        ParameterDict.Add(Width1ParameterName, width1Value);
                        var width2Value = width2Parameter.AsDouble();
                        if (width2Name.Contains(radiusIndication))
                            width2Value = width2Value * 2;
                        ParameterDict.Add(Width2ParameterName, width2Value);
                        FittingType = FittingType.Tap;
                    }
                    else if (height1Parameter != null && height2Parameter != null && width1Parameter != null && width2Parameter != null &&
                        !IsTap && numberOfConnectionPoints.Equals(2))
                    {//Transition
                        var height1Value = height1Parameter.AsDouble();
                        if (height1Name.Contains(radiusIndication))
                            height1Value = height1Value * 2;
                        ParameterDict.Add(Height1ParameterName, height1Value);
                        var height2Value = height2Parameter.AsDouble();
                        if (height2Name.Contains(radiusIndication))
                            height2Value = height2Value * 2;
                        ParameterDict.Add(Height2ParameterName, height2Value);
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        var width1Value = width1Parameter.AsDouble();
                        if (width1Name.Contains(radiusIndication))
                            width1Value = width1Value * 2;
                        ParameterDict.Add(Width1ParameterName, width1Value);
                        var width2Value = width2Parameter.AsDouble();
                        if (width2Name.Contains(radiusIndication))
                            width2Value = width2Value * 2;
                        ParameterDict.Add(Width2ParameterName, width2Value);
                        FittingType = FittingType.Transition;
                    }
                    else if (heightParameter != null && widthParameter != null &&
                        numberOfConnectionPoints.Equals(2))
                    {//Union
                        var heightValue = heightParameter.AsDouble();
                        if (heightName.Contains(radiusIndication))
                            heightValue = heightValue * 2;
                        ParameterDict.Add(HeightParameterName, heightValue);
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        var widthValue = widthParameter.AsDouble();
                        if (widthName.Contains(radiusIndication))
                            widthValue = widthValue * 2;
                        ParameterDict.Add(WidthParameterName, widthValue);
                        FittingType = FittingType.Union;
                    }
                    //getting the Insulation related objects
                    if (FittingType != FittingType.Unknown)
                    {
                        // Insulation keys are added only once a fitting type is chosen.
                        // AddInsulationParameters uses Dictionary.Add, so calling it a second time
                        // on the same object would throw on the repeated keys.
                        AddInsulationParameters(element);
                    }
                }
                else if (element is FabricationPart)
                {
                    string angleName = AngleParameterName;
                    string centerRadiusName = CenterRadiusParameterName;
                    string heightName = HeightParameterName;
                    string height1Name = Height1ParameterName;
                    string height2Name = Height2ParameterName;
                    string height3Name = Height3ParameterName;
                    string height4Name = Height4ParameterName;
                    string innerRadiusName = InnerRadiusParameterName;
                    string lengthName = LengthParameterName;
                    string widthName = WidthParameterName;
                    string width1Name = Width1ParameterName;
                    string width2Name = Width2ParameterName;
                    string width3Name = Width3ParameterName;
                    string width4Name = Width4ParameterName;
                    // Besides the fitting names, this mapping can also redirect Inner Radius and
                    // Length, which only this path reads.
                    if (systemMappingManager != null)
                    {
                        var systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                    angleName = parameterMapping.Parameter;
                                if (parameterMapping.Field.Equals(CenterRadiusParameterName))
                                    centerRadiusName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(HeightParameterName))
                                    heightName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height1ParameterName))
                                    height1Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height2ParameterName))
                                    height2Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height3ParameterName))
                                    height3Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Height4ParameterName))
                                    height4Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(InnerRadiusParameterName))
                                    innerRadiusName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(LengthParameterName))
                                    lengthName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(WidthParameterName))
                                    widthName = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width1ParameterName))
                                    width1Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width2ParameterName))
                                    width2Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width3ParameterName))
                                    width3Name = parameterMapping.Parameter;
                                else if (parameterMapping.Field.Equals(Width4ParameterName))
                                    width4Name = parameterMapping.Parameter;
                            }
                        }
                    }

                    var fPart = element as FabricationPart;
                    // Each lookup takes the first dimension whose Name equals the resolved name,
                    // or null when none does. A null lookup simply fails the branch conditions
                    // that need it.
                    var dims = fPart.GetDimensions();

                    var angleLookup = dims.FirstOrDefault(d => d.Name.Equals(angleName));
                    var radiusLookup = dims.FirstOrDefault(d => d.Name.Equals(centerRadiusName));
                    var heightLookup = dims.FirstOrDefault(d => d.Name.Equals(heightName));
                    var height1Lookup = dims.FirstOrDefault(d => d.Name.Equals(height1Name));
                    var height2Lookup = dims.FirstOrDefault(d => d.Name.Equals(height2Name));
                    var height3Lookup = dims.FirstOrDefault(d => d.Name.Equals(height3Name));
                    var height4Lookup = dims.FirstOrDefault(d => d.Name.Equals(height4Name));
                    var innerRadiusLookup = dims.FirstOrDefault(d => d.Name.Equals(innerRadiusName));
                    var lengthLookup = dims.FirstOrDefault(d => d.Name.Equals(lengthName));
                    var widthLookup = dims.FirstOrDefault(d => d.Name.Equals(widthName));
                    var width1Lookup = dims.FirstOrDefault(d => d.Name.Equals(width1Name));
                    var width2Lookup = dims.FirstOrDefault(d => d.Name.Equals(width2Name));
                    var width3Lookup = dims.FirstOrDefault(d => d.Name.Equals(width3Name));
                    var width4Lookup = dims.FirstOrDefault(d => d.Name.Equals(width4Name));
                    var numberOfConnectionPoints = GetConnectionPoints().Count;
                    // Tap status comes from the fabrication part itself rather than from a
                    // mechanical fitting part type.
                    IsTap = fPart.IsATap();

                    // The display string of the part's Family parameter lets square bends and
                    // elbows that have no Angle dimension still be classified as bends below.
                    var fabricationPartType = ParameterHelper.LookupParameter(fPart, "Family").AsValueString();

                    // Same cap rule as for family fittings: one point plus Height and Width, with
                    // the single point duplicated after the length is taken.
                    if (heightLookup != null && widthLookup != null && numberOfConnectionPoints.Equals(1))
                    { //Must be a cap
                        ParameterDict.Add(HeightParameterName, fPart.GetDimensionValue(heightLookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(WidthParameterName, fPart.GetDimensionValue(widthLookup));
                        FittingType = FittingType.Cap;
                        connectionPointList.Add(connectionPointList[0]);
                    }
                    else if (height1Lookup != null && height2Lookup != null && height3Lookup != null && height4Lookup != null &&
                        width1Lookup != null && width2Lookup != null && width3Lookup != null && width4Lookup != null &&
                        numberOfConnectionPoints.Equals(4))
                    {//Cross
                        ParameterDict.Add(Height1ParameterName, fPart.GetDimensionValue(height1Lookup));
                        ParameterDict.Add(Height2ParameterName, fPart.GetDimensionValue(height2Lookup));
                        ParameterDict.Add(Height3ParameterName, fPart.GetDimensionValue(height3Lookup));
                        ParameterDict.Add(Height4ParameterName, fPart.GetDimensionValue(height4Lookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(Width1ParameterName, fPart.GetDimensionValue(width1Lookup));
                        ParameterDict.Add(Width2ParameterName, fPart.GetDimensionValue(width2Lookup));
                        ParameterDict.Add(Width3ParameterName, fPart.GetDimensionValue(width3Lookup));
                        ParameterDict.Add(Width4ParameterName, fPart.GetDimensionValue(width4Lookup));
                        FittingType = FittingType.Cross;
                    }
                    else if ((angleLookup != null || fabricationPartType.Contains("Square Bend") || fabricationPartType.Contains("Square Elbow")) &&
                        height1Lookup != null && height2Lookup != null && width1Lookup != null && width2Lookup != null &&
                        numberOfConnectionPoints.Equals(2))
                    {//Bend
                        double angleValue = HalfPI;
                        if (angleLookup != null)
                            angleValue = fPart.GetDimensionValue(angleLookup);
                        ParameterDict.Add(AngleParameterName, angleValue);
                        double radiusValue = 0.0;
                        // The length starts as angle times center radius, as on the fitting path;
                        // it stays 0 when there is no center radius dimension.
                        if (radiusLookup != null)
                        {
                            radiusValue = fPart.GetDimensionValue(radiusLookup);
                            ParameterDict.Add(CenterRadiusParameterName, radiusValue);
                            radiusValue = angleValue * radiusValue;
                        }
                        ParameterDict.Add(Height1ParameterName, fPart.GetDimensionValue(height1Lookup));
                        ParameterDict.Add(Height2ParameterName, fPart.GetDimensionValue(height2Lookup));
                        var maxWidth = Math.Max(fPart.GetDimensionValue(width1Lookup), fPart.GetDimensionValue(width2Lookup));
                        ParameterDict.Add(Width1ParameterName, fPart.GetDimensionValue(width1Lookup));
                        ParameterDict.Add(Width2ParameterName, fPart.GetDimensionValue(width2Lookup));
                        // When an inner radius exists, it overrides the center-radius length. The
                        // centerline radius is taken as the inner radius plus half the larger end
                        // width. Example: angle π/2, inner radius 0.5 and widths 1.0 and 1.2 give
                        // π/2 × (0.5 + 0.6) ≈ 1.73.
                        if (innerRadiusLookup != null)
                        {
                            ParameterDict.Add(InnerRadiusParameterName, fPart.GetDimensionValue(innerRadiusLookup));
                            radiusValue = angleValue * (fPart.GetDimensionValue(innerRadiusLookup) + maxWidth / 2);
                        }
                        // A zero result, including when neither radius dimension exists, falls
                        // back to the point-based length.
                        if (radiusValue.Equals(0))
                            radiusValue = CalculateCenterlineLengthUsingConnectionPoints();
                        ParameterDict.Add(LengthParameterName, radiusValue);
                        FittingType = FittingType.Elbow;
                    }
                    else if (height1Lookup != null && height2Lookup != null && height3Lookup != null &&
                        width1Lookup != null && width2Lookup != null && width3Lookup != null &&
                        numberOfConnectionPoints.Equals(3))
                    {//Junction
                        ParameterDict.Add(Height1ParameterName, fPart.GetDimensionValue(height1Lookup));
                        ParameterDict.Add(Height2ParameterName, fPart.GetDimensionValue(height2Lookup));
                        ParameterDict.Add(Height3ParameterName, fPart.GetDimensionValue(height3Lookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(Width1ParameterName, fPart.GetDimensionValue(width1Lookup));
                        ParameterDict.Add(Width2ParameterName, fPart.GetDimensionValue(width2Lookup));
                        ParameterDict.Add(Width3ParameterName, fPart.GetDimensionValue(width3Lookup));
                        FittingType = FittingType.Junction;
                    }
                    else if (heightLookup != null && lengthLookup != null && widthLookup != null &&
                        fPart.IsAStraight() && numberOfConnectionPoints.Equals(2))
                    { //Straight
                        ParameterDict.Add(HeightParameterName, fPart.GetDimensionValue(heightLookup));
                        //test for 0 length
                        var tempLength = fPart.GetDimensionValue(lengthLookup);
                        if (tempLength.Equals(0))
                            tempLength = CalculateCenterlineLengthUsingConnectionPoints();
                        ParameterDict.Add(LengthParameterName, tempLength);
                        ParameterDict.Add(WidthParameterName, fPart.GetDimensionValue(widthLookup));
                        FittingType = FittingType.Straight;
                    }
                    else if (height1Lookup != null && height2Lookup != null && width1Lookup != null && width2Lookup != null &&
                        IsTap && numberOfConnectionPoints.Equals(2))
                    {//Tap
                        ParameterDict.Add(Height1ParameterName, fPart.GetDimensionValue(height1Lookup));
                        ParameterDict.Add(Height2ParameterName, fPart.GetDimensionValue(height2Lookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(Width1ParameterName, fPart.GetDimensionValue(width1Lookup));
                        ParameterDict.Add(Width2ParameterName, fPart.GetDimensionValue(width2Lookup));
                        FittingType = FittingType.Tap;
                    }
                    else if (height1Lookup != null && height2Lookup != null && width1Lookup != null && width2Lookup != null &&
                        !IsTap && numberOfConnectionPoints.Equals(2))
                    {//Transition
                        ParameterDict.Add(Height1ParameterName, fPart.GetDimensionValue(height1Lookup));
                        ParameterDict.Add(Height2ParameterName, fPart.GetDimensionValue(height2Lookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(Width1ParameterName, fPart.GetDimensionValue(width1Lookup));
                        ParameterDict.Add(Width2ParameterName, fPart.GetDimensionValue(width2Lookup));
                        FittingType = FittingType.Transition;
                    }
                    else if (heightLookup != null && widthLookup != null && !fPart.IsAStraight() &&
                        numberOfConnectionPoints.Equals(2))
                    {//Union
                        ParameterDict.Add(HeightParameterName, fPart.GetDimensionValue(heightLookup));
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());
                        ParameterDict.Add(WidthParameterName, fPart.GetDimensionValue(widthLookup));
                        FittingType = FittingType.Union;
                    }

                    // Weight is stored only for classified fabrication parts; ducts and family
                    // fittings never get a Weight key.
                    if (FittingType != FittingType.Unknown)
                    {
                        ParameterDict.Add("Weight", fPart.Weight);
                        AddInsulationParameters(element);
                    }
                }

                // For every element kind, this material specification text is copied when its
                // parameter has a non-empty string value. The ParameterDict key is the parameter
                // name itself.
                var materialLookup = ParameterHelper.LookupParameter(element, "Material Specification DEWALT", true);

                if (materialLookup != null && materialLookup.HasValue && !string.IsNullOrEmpty(materialLookup.AsString()))
                    ParameterDict.Add("Material Specification DEWALT", materialLookup.AsString());
                // Attachments stays an empty list unless a dictionary collection is supplied.
                Attachments = new List<IAttachment>();
                if (dictCollection != null)
                {
                    // This object is registered under its UniqueId before attachments are read, so
                    // any lookup by that id during the read finds it. If the id is already
                    // registered, the earlier instance is kept.
                    if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
                        dictCollection.ConnectableDict.Add(UniqueId, this);
                    Attachments = ConnectableExtensibleStorage.GetAllAttachments(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                }
                // The shape is resolved last, from the connectors, for every non-null element,
                // even when FittingType is Unknown.
                DuctShape = GetDuctShape();
            }
        }


        /// <summary>
        /// Adds exactly five keys on every path: both thicknesses (0 when the parameter is missing)
        /// and both type strings. Because it uses Add, it must run at most once per object, and
        /// only when no other code has written these keys.
        /// </summary>
        private void AddInsulationParameters(Element element)
        {
            var insulationTemplate = ParameterHelper.LookupParameter(element, InsulationSpecificationParameterName);
            var insulationTypeParameter = ParameterHelper.LookupParameter(element, InsulationTypeParameterName);
            var insulationThicknessParameter = ParameterHelper.LookupParameter(element, InsulationThicknessParameterName);
            var liningTypeParameter = ParameterHelper.LookupParameter(element, LiningTypeParameterName);
            var liningThicknessParameter = ParameterHelper.LookupParameter(element, LiningThicknessParameterName);

            if (insulationThicknessParameter != null)
            {
                ParameterDict.Add(InsulationThicknessParameterName, insulationThicknessParameter.AsDouble());
            }
            else
            {
                double insulationThickness = 0;
                ParameterDict.Add(InsulationThicknessParameterName, insulationThickness);
            }

            if (liningThicknessParameter != null)
            {
                ParameterDict.Add(LiningThicknessParameterName, liningThicknessParameter.AsDouble());
            }
            else
            {
                double liningThickness = 0;
                ParameterDict.Add(LiningThicknessParameterName, liningThickness);
            }

            // When an insulation specification parameter exists, it takes priority over the
            // separate type parameters. Its display string goes to whichever layer has a positive
            // thickness, insulation checked first. Example: insulation thickness 0 and lining
            // thickness 0.08 put the specification in Lining Type and leave Insulation Type empty.
            if (insulationTemplate != null)
            {
                if (insulationTemplate.HasValue)
                {
                    if ((double)ParameterDict[InsulationThicknessParameterName] > 0)
                    {
                        ParameterDict.Add(InsulationTypeParameterName, insulationTemplate.AsValueString());
                        ParameterDict.Add(LiningTypeParameterName, string.Empty);
                    }
                    else if ((double)ParameterDict[LiningThicknessParameterName] > 0)
                    {
                        ParameterDict.Add(InsulationTypeParameterName, string.Empty);
                        ParameterDict.Add(LiningTypeParameterName, insulationTemplate.AsValueString());
                    }
                    else
                    {
                        ParameterDict.Add(InsulationTypeParameterName, string.Empty);
                        ParameterDict.Add(LiningTypeParameterName, string.Empty);
                    }
                }
                else
                {
                    ParameterDict.Add(InsulationTypeParameterName, string.Empty);
                    ParameterDict.Add(LiningTypeParameterName, string.Empty);
                }
            }
            else
            {
                // Without a specification parameter, each type string comes from its own parameter
                // with a fixed prefix, e.g. a lining type "Acoustic" becomes "Lining: Acoustic". A
                // missing or valueless parameter gives an empty string.
                if (insulationTypeParameter != null)
                {
                    if (insulationTypeParameter.HasValue)
                    {
                        ParameterDict.Add(InsulationTypeParameterName, "Insulation: " + insulationTypeParameter.AsString());
                    }
                    else
                    {
                        ParameterDict.Add(InsulationTypeParameterName, string.Empty);
                    }
                }
                else
                {
                    ParameterDict.Add(InsulationTypeParameterName, string.Empty);
                }

                if (liningTypeParameter != null)
                {
                    if (liningTypeParameter.HasValue)
                    {
                        ParameterDict.Add(LiningTypeParameterName, "Lining: " + liningTypeParameter.AsString());
                    }
                    else
                    {
                        ParameterDict.Add(LiningTypeParameterName, string.Empty);
                    }
                }
                else
                {
                    ParameterDict.Add(LiningTypeParameterName, string.Empty);
                }
            }
        }

        #region Public Properties
        /// <summary>
        /// Only elbows and fabrication bends store an angle, so every other fitting type reports 0.
        /// </summary>
        public override double BendAngle
        {
            get
            {
                if (ParameterDict.ContainsKey(AngleParameterName))
                    return (double)ParameterDict[AngleParameterName];
                return 0.0;
            }
        }
        /// <summary>
        /// Prefers the stored center radius. Otherwise it returns the inner radius plus half of
        /// Width, which for a fabrication bend is the larger of Width 1 and Width 2. Example: inner
        /// radius 0.5 with widths 1.0 and 1.2 gives 1.1.
        /// </summary>
        public override double BendRadius
        {
            get
            {
                if (ParameterDict.ContainsKey(CenterRadiusParameterName))
                    return (double)ParameterDict[CenterRadiusParameterName];
                else if (ParameterDict.ContainsKey(InnerRadiusParameterName))
                    return (double)ParameterDict[InnerRadiusParameterName] + (Width / 2);
                else
                    return 0.0;
            }
        }
        /// <summary>
        /// A single Height key wins. Otherwise the largest positive numbered height is returned.
        /// Example: Height 1 = 1.0 and Height 2 = 1.5 give 1.5; with no height keys at all the
        /// result is 0.
        /// </summary>
        public override double Height
        {
            get
            {
                if (ParameterDict.ContainsKey(HeightParameterName))
                    return (double)ParameterDict[HeightParameterName];
                else
                {
                    double height = 0;
                    if (ParameterDict.ContainsKey(Height1ParameterName) && (double)ParameterDict[Height1ParameterName] > height)
                        height = (double)ParameterDict[Height1ParameterName];
                    if (ParameterDict.ContainsKey(Height2ParameterName) && (double)ParameterDict[Height2ParameterName] > height)
                        height = (double)ParameterDict[Height2ParameterName];
                    if (ParameterDict.ContainsKey(Height3ParameterName) && (double)ParameterDict[Height3ParameterName] > height)
                        height = (double)ParameterDict[Height3ParameterName];
                    if (ParameterDict.ContainsKey(Height4ParameterName) && (double)ParameterDict[Height4ParameterName] > height)
                        height = (double)ParameterDict[Height4ParameterName];
                    return height;
                }
            }
        }
        /// <summary>
        /// Reads 0 when the constructor left FittingType as Unknown, because then no Length key was
        /// written.
        /// </summary>
        public override double Length
        {
            get
            {
                if (ParameterDict.ContainsKey(LengthParameterName))
                    return (double)ParameterDict[LengthParameterName];
                return 0.0;
            }
        }
        public override SystemType SystemType { get { return SystemType.Duct; } }
        public DuctShape DuctShape { get; private set; }
        /// <summary>
        /// Only round shapes report a trade size, taken from the single Width key. Round fittings
        /// that store only numbered widths therefore report 0.
        /// </summary>
        public override double TradeSize
        {
            get
            {
                double tradeSize = 0;
                if (DuctShape.Equals(DuctShape.Round))
                {
                    if (ParameterDict.ContainsKey(WidthParameterName))
                        tradeSize = (double)ParameterDict[WidthParameterName];
                }
                return tradeSize;
            }
        }

        /// <summary>
        /// Returns the shape of the first connector whose profile is round, rectangular or oval, in
        /// the connector manager's enumeration order. Unlike GetConnectionPoints, this includes
        /// curve connectors. The result is Unspecified when there is no manager or no such
        /// connector.
        /// </summary>
        private DuctShape GetDuctShape()
        {
            var ductShape = DuctShape.Unspecified;
            var connectorManager = GetConnectorManager();
            if (connectorManager != null)
            {
                foreach (Connector connector in connectorManager.Connectors)
                {
                    switch (connector.Shape)
                    {
                        case ConnectorProfileType.Round:
                            {
                                ductShape = DuctShape.Round;
                                break;
                            }
                        case ConnectorProfileType.Rectangular:
                            {
                                ductShape = DuctShape.Rectangular;
                                break;
                            }
                        case ConnectorProfileType.Oval:
                            {
                                ductShape = DuctShape.Oval;
                                break;
                            }
                    }
                    // Stops at the first recognized shape; a connector with any other profile
                    // leaves Unspecified and the loop moves on.
                    if (!ductShape.Equals(DuctShape.Unspecified))
                        break;
                }
            }
            return ductShape;
        }
        public override double Offset
        {
            get
            {
                if (ParameterDict.ContainsKey("Offset"))
                    return (double)ParameterDict["Offset"];
                return 0.0;
            }
        }
        /// <summary>
        /// Links this object to every other connectable it is joined to through a connector. For
        /// each connected connector it walks that connector's references and skips any whose owner
        /// is not in the supplied dictionary. Each call appends to Connections rather than
        /// rebuilding it.
        /// </summary>
        public override void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            var connectorManager = GetConnectorManager();
            if (connectorManager != null)
            {
                foreach (Connector c1 in connectorManager.Connectors)
                {
                    if (SystemGraphHelper.IsConnectorConnected(c1))
                    {
                        foreach (Connector refer1 in c1.AllRefs)
                        {
                            string otherUniqueId = refer1.Owner.UniqueId;
                            // References owned by this same element are skipped, so the object
                            // never links to itself.
                            if (!otherUniqueId.Equals(Element.UniqueId))
                            {
                                ConnectableBase connectable;
                                if (connectables.ContainsKey(otherUniqueId))
                                    connectable = connectables[otherUniqueId];
                                else
                                    connectable = null;
                                if (connectable != null)
                                {
                                    // A Curve-type connector on this side makes the link a Tap.
                                    // The point is the midpoint of the two connector origins, e.g.
                                    // (0,0,0) and (0.02,0,0) give (0.01,0,0).
                                    var connection = new Connection
                                    {
                                        Connectable1 = this,
                                        Connectable2 = connectable,
                                        ConnectionType = c1.ConnectorType == ConnectorType.Curve ? ConnectionType.Tap : ConnectionType.Connected,
                                        Point = new Point
                                          (
                                            (c1.Origin.X + refer1.Origin.X) / 2,
                                            (c1.Origin.Y + refer1.Origin.Y) / 2,
                                            (c1.Origin.Z + refer1.Origin.Z) / 2
                                          )
                                    };
                                    Connections.Add(connection);
                                    // Reconciles with the other object's link back to this one, so
                                    // that if either side recorded a tap, both end as Tap. Only
                                    // the first matching reverse link is considered. A reverse
                                    // link exists only if the other object ran UpdateConnections
                                    // earlier, so the second object of a pair to update does the
                                    // reconciliation.
                                    foreach (var otherConnection in connectable.Connections)
                                    {
                                        if (otherConnection.Connectable2 != null &&
                                            otherConnection.Connectable2.UniqueId.Equals(UniqueId))
                                        {
                                            if (otherConnection.ConnectionType.Equals(ConnectionType.Tap))
                                            {
                                                connection.ConnectionType = ConnectionType.Tap;
                                                break;
                                            }
                                            else
                                            {
                                                if (!connection.ConnectionType.Equals(ConnectionType.Tap))
                                                    break;
                                                else
                                                {
                                                    otherConnection.ConnectionType = ConnectionType.Tap;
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
        }
        /// <summary>
        /// Builds the list once from End connectors only and returns the same instance on every
        /// later call, so callers share it and can change it, as the cap branches do. With four end
        /// connectors of which two are round and two rectangular, only the two rectangular origins
        /// are kept. With no connector manager, an empty list is cached.
        /// </summary>
        public override List<Point> GetConnectionPoints()
        {
            if (connectionPointList == null)
            {
                connectionPointList = new List<Point>();
                ConnectorManager connectorManager = GetConnectorManager();
                if (connectorManager != null)
                {
                    // Curve connectors are left out, so an element that also has curve connectors
                    // still counts only its end connectors.
                    var connectors = connectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType.Equals(ConnectorType.End));
                    if (connectors.Count().Equals(4))
                    {
                        var round = connectors.Where(c => c.Shape.Equals(ConnectorProfileType.Round));
                        var rectangular = connectors.Where(c => c.Shape.Equals(ConnectorProfileType.Rectangular));
                        if (round.Count().Equals(2))
                        {
                            if (rectangular.Count().Equals(2))
                                connectors = rectangular;
                        }
                    }
                    foreach (Connector connector in connectors)
                    {
                        connectionPointList.Add(
                          new Point(
                            connector.Origin.X,
                            connector.Origin.Y,
                            connector.Origin.Z
                          )
                        );
                    }
                }
            }
            return connectionPointList;
        }

        /// <summary>
        /// Connectors are exposed directly on a duct or fabrication part, and through MEPModel on a
        /// family instance. A family instance without an MEPModel, or any other element type, gives
        /// null, which callers treat as having no connectors.
        /// </summary>
        internal override ConnectorManager GetConnectorManager()
        {
            ConnectorManager connectorManager = null;
            var duct = (Element as Duct);
            if (duct != null)
            {
                connectorManager = duct.ConnectorManager;
            }
            else
            {
                var famInst = (Element as FamilyInstance);
                if (famInst != null)
                {
                    if (famInst.MEPModel != null)
                    {
                        connectorManager = famInst.MEPModel.ConnectorManager;
                    }
                }
                else
                {
                    var fabPart = (Element as FabricationPart);
                    if (fabPart != null)
                    {
                        connectorManager = fabPart.ConnectorManager;
                    }
                }
            }
            return connectorManager;
        }

        /// <summary>
        /// Precedence across all End connectors is oval, then rectangular, then round, so a part
        /// with one round and one rectangular end reports "Rectangular Duct". Throws when there is
        /// no connector manager or no end connector of these three shapes.
        /// </summary>
        public override string GetSectionType()
        {
            var connectorManager = GetConnectorManager();
            if (connectorManager != null)
            {
                var connectorTypes = connectorManager.Connectors.Cast<Connector>().Where(c => c.ConnectorType.Equals(ConnectorType.End));
                if (connectorTypes.Any(c => c.Shape.Equals(ConnectorProfileType.Oval)))
                {
                    return "Flat Oval Duct";
                }
                if (connectorTypes.Any(c => c.Shape.Equals(ConnectorProfileType.Rectangular)))
                {
                    return "Rectangular Duct";
                }
                if (connectorTypes.Any(c => c.Shape.Equals(ConnectorProfileType.Round)))
                {
                    return "Circular Pipe";
                }
            }
            throw new InvalidOperationException("Unexpected section type.");
        }
        /// <summary>
        /// Same rule as Height: a single Width key wins, otherwise the largest positive numbered
        /// width, otherwise 0. Example: Width 1 = 1.0 and Width 2 = 1.2 give 1.2.
        /// </summary>
        public override double Width
        {
            get
            {
                if (ParameterDict.ContainsKey(WidthParameterName))
                    return (double)ParameterDict[WidthParameterName];
                else
                {
                    double width = 0;
                    if (ParameterDict.ContainsKey(Width1ParameterName) && (double)ParameterDict[Width1ParameterName] > width)
                        width = (double)ParameterDict[Width1ParameterName];
                    if (ParameterDict.ContainsKey(Width2ParameterName) && (double)ParameterDict[Width2ParameterName] > width)
                        width = (double)ParameterDict[Width2ParameterName];
                    if (ParameterDict.ContainsKey(Width3ParameterName) && (double)ParameterDict[Width3ParameterName] > width)
                        width = (double)ParameterDict[Width3ParameterName];
                    if (ParameterDict.ContainsKey(Width4ParameterName) && (double)ParameterDict[Width4ParameterName] > width)
                        width = (double)ParameterDict[Width4ParameterName];
                    return width;
                }
            }
        }
        /// <summary>
        /// Reports the insulation thickness only, not the lining. It is 0 when
        /// AddInsulationParameters never ran, that is, when FittingType stayed Unknown.
        /// </summary>
        public override double WrapThickness
        {
            get
            {
                if (ParameterDict.ContainsKey(InsulationThicknessParameterName))
                    return (double)ParameterDict[InsulationThicknessParameterName];
                return 0.0;
            }
        }
        #endregion

    }
}
