/*
 * Wraps a Revit conduit, a conduit fitting, or a flex pipe of one category as a connectable for
 * the system graph. The constructor reads the element's size, length and bend values into
 * ParameterDict once, at construction. It picks a branch by element kind, can swap parameter names
 * through the system mapping, and sets FittingType to Straight, Bend or Union only when the needed
 * parameters are found. The overriding properties read ParameterDict back by key and return 0 for
 * any key that is absent. GetConnectorManager feeds both the cached GetConnectionPoints and
 * UpdateConnections, which links this instance to others in a UniqueId-keyed dictionary and
 * reconciles tap flags on both sides.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;

using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;

using System.Collections.Generic;

using Point = Calrerel.Stratus.Works.Revit.Geometry.Point;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitConnectable : ConnectableBase
    {
        /// <summary>
        /// Defaults are set first, so a null element yields an instance with empty strings, an
        /// Unknown fitting type, an empty ParameterDict and no Attachments assigned here. Element
        /// must be assigned before the fitting branch runs, because GetAngleParameterName inspects
        /// Element.
        /// </summary>
        public ConduitConnectable(Element element, IDictCollection dictCollection = null, ISystemMappingManager systemMappingManager = null, IFabricationPartHelper fabricationPartHelper = null, IProjectSettings projectSettings = null, bool needPreviousLocation = true)
        {
            Description = string.Empty;
            DictCollection = dictCollection;
            Element = element;
            FamilyName = string.Empty;
            FittingType = FittingType.Unknown;
            IsTap = false;
            ParameterDict = new Dictionary<string, object>();
            UniqueId = string.Empty;

            if (element != null)
            {
                // needPreviousLocation only gates this extensible storage call; nothing else in
                // construction depends on it.
                if (needPreviousLocation)
                {
                    ConnectableExtensibleStorage.GetPreviousLocation(element);
                }

                Description = element.Name;
                UniqueId = element.UniqueId;

                // Straight conduit. Default parameter names can be replaced by mapped names, but
                // values are stored under the class constants, so the properties below read the
                // same keys whatever the project calls its parameters.
                if (element is Conduit)
                {
                    FamilyName = Description;

                    string diameterTradeSizeParameterName = DiameterTradeSizeParameterName;
                    string lengthParameterName = LengthParameterName;
                    string outsideDiameterParameterName = OutsideDiameterParameterName;

                    // Each mapping whose Field equals one of the constant names redirects the
                    // lookup to its Parameter. For example, a mapping with Field "Length" and
                    // Parameter "Cut Length" makes the lookup read "Cut Length", while the value
                    // is still stored under "Length". Here the Nominal Diameter field redirects
                    // the trade-size lookup.
                    if (systemMappingManager != null)
                    {
                        SystemMapping systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(NominalDiameterParameterName))
                                {
                                    diameterTradeSizeParameterName = parameterMapping.Parameter;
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

                    // Offset is optional and independent of the size check below; when it is
                    // absent the Offset property returns 0.
                    Parameter offsetParameter = ParameterHelper.LookupParameter(element, "Offset", false);
                    if (offsetParameter != null)
                    {
                        ParameterDict.Add("Offset", offsetParameter.AsDouble());
                    }

                    Parameter diameterTradeSizeParameter = ParameterHelper.LookupParameter(element, diameterTradeSizeParameterName, false);
                    Parameter lengthParameter = ParameterHelper.LookupParameter(element, lengthParameterName, false);
                    Parameter outsideDiameterParameter = ParameterHelper.LookupParameter(element, outsideDiameterParameterName, false);

                    // All three parameters must resolve, or no size, length or outside diameter is
                    // stored and FittingType stays Unknown.
                    if (diameterTradeSizeParameter != null &&
                        lengthParameter != null &&
                        outsideDiameterParameter != null)
                    {
                        ParameterDict.Add(NominalDiameterParameterName, diameterTradeSizeParameter.AsDouble());

                        double length = lengthParameter.AsDouble();
                        // A zero length falls back to
                        // CalculateCenterlineLengthUsingConnectionPoints. The comparison is exact,
                        // so only a stored 0 triggers the fallback, not a tiny nonzero value.
                        if (length.Equals(0))
                        {
                            length = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, length);

                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        FittingType = FittingType.Straight;
                    }
                }
                else if (element.Category != null && element.Category.Id.IntegerValue.Equals((int)BuiltInCategory.OST_ConduitFitting) && element is FamilyInstance)
                {
                    // FamilyName joins the family name and the type name, so family "Elbow" with
                    // type "Standard" gives "Elbow : Standard".
                    FamilyName = (element as FamilyInstance).Symbol.Family.Name + " : " + Description;

                    // The angle name starts as "Bend Angle" when the fitting has that parameter,
                    // otherwise "Angle", and a mapping below can still override it.
                    string angleParameterName = GetAngleParameterName();
                    string bendRadiusParameterName = BendRadiusParameterName;
                    string conduitLengthParameterName = ConduitLengthParameterName;
                    string diameterTradeSizeParameterName = NominalDiameterParameterName;
                    string outsideDiameterParameterName = FittingOutsideDiameterParameterName;

                    // Mapped fields are matched against the public constant names. The Outside
                    // Diameter field redirects the lookup that defaults to the fitting outside
                    // diameter name.
                    if (systemMappingManager != null)
                    {
                        SystemMapping systemMapping = systemMappingManager.GetSystemMappingForElement(element);
                        if (systemMapping != null)
                        {
                            foreach (var parameterMapping in systemMapping.ParameterMappings)
                            {
                                if (parameterMapping.Field.Equals(AngleParameterName))
                                {
                                    angleParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(BendRadiusParameterName))
                                {
                                    bendRadiusParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(ConduitLengthParameterName))
                                {
                                    conduitLengthParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(NominalDiameterParameterName))
                                {
                                    diameterTradeSizeParameterName = parameterMapping.Parameter;
                                }
                                else if (parameterMapping.Field.Equals(OutsideDiameterParameterName))
                                {
                                    outsideDiameterParameterName = parameterMapping.Parameter;
                                }
                            }
                        }
                    }

                    Parameter angleParameter = ParameterHelper.LookupParameter(element, angleParameterName, false);
                    // If the first angle lookup finds nothing, it is retried with the other flag
                    // value of LookupParameter before giving up.
                    if (angleParameter == null)
                    {
                        angleParameter = ParameterHelper.LookupParameter(element, angleParameterName, true);
                    }

                    Parameter bendRadiusParameter = ParameterHelper.LookupParameter(element, bendRadiusParameterName, false);
                    Parameter conduitLengthParameter = ParameterHelper.LookupParameter(element, conduitLengthParameterName, false);
                    Parameter tradeSizeParameter = ParameterHelper.LookupParameter(element, diameterTradeSizeParameterName, false);
                    Parameter outsideDiameterParameter = ParameterHelper.LookupParameter(element, outsideDiameterParameterName, false);

                    // A bend needs angle, bend radius, trade size and outside diameter. Conduit
                    // length is optional and counts as 0 when missing.
                    if (angleParameter != null && bendRadiusParameter != null && tradeSizeParameter != null && outsideDiameterParameter != null)
                    {
                        double angle = angleParameter != null ? angleParameter.AsDouble() : 0;
                        ParameterDict.Add(AngleParameterName, angle);

                        double bendRadius = bendRadiusParameter.AsDouble();
                        ParameterDict.Add(BendRadiusParameterName, bendRadius);

                        double conduitLength = 0;
                        if (conduitLengthParameter != null)
                        {
                            conduitLength = conduitLengthParameter.AsDouble();
                        }
                        ParameterDict.Add(ConduitLengthParameterName, conduitLength);

                        ParameterDict.Add(NominalDiameterParameterName, tradeSizeParameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());

                        // The centreline length is the arc length plus the straight conduit at
                        // both ends. In Revit's internal radians and feet, a 90° bend (1.5708) of
                        // radius 1.0 with 0.25 of conduit gives 1.5708 + 0.5 = 2.0708.
                        double length = angle * bendRadius + 2 * conduitLength;
                        if (length.Equals(0))
                        {
                            length = CalculateCenterlineLengthUsingConnectionPoints();
                        }
                        ParameterDict.Add(LengthParameterName, length);

                        FittingType = FittingType.Bend;
                    }
                    else if (tradeSizeParameter != null && outsideDiameterParameter != null)
                    {
                        // Without bend data but with both diameters, the fitting counts as a union
                        // whose length comes only from the connection points. If even the
                        // diameters are missing, nothing is stored and FittingType stays Unknown.
                        ParameterDict.Add(NominalDiameterParameterName, tradeSizeParameter.AsDouble());
                        ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                        ParameterDict.Add(LengthParameterName, CalculateCenterlineLengthUsingConnectionPoints());

                        FittingType = FittingType.Union;
                    }
                }
                else if (element is Autodesk.Revit.DB.Plumbing.FlexPipe && element.Category != null)
                {
                    // Flex elements are read only when their category id equals this value; other
                    // categories keep the defaults.
                    if (element.Category.Id.IntegerValue.Equals(-2008050))
                    {
                        FamilyName = Description;

                        // A single "Diameter" parameter supplies both the nominal and the outside
                        // diameter. No system mapping is consulted, and a zero length is stored as
                        // it is, without the connection-point fallback.
                        string nominalDiameterParameterName = "Diameter";
                        string lengthParameterName = LengthParameterName;
                        string outsideDiameterParameterName = "Diameter";

                        Parameter offsetParameter = ParameterHelper.LookupParameter(element, "Offset", false);
                        if (offsetParameter != null)
                        {
                            ParameterDict.Add("Offset", offsetParameter.AsDouble());
                        }

                        Parameter nominalDiameterParameter = ParameterHelper.LookupParameter(element, nominalDiameterParameterName, false);
                        Parameter lengthParameter = ParameterHelper.LookupParameter(element, lengthParameterName, false);
                        Parameter outsideDiameterParameter = ParameterHelper.LookupParameter(element, outsideDiameterParameterName, false);

                        if (nominalDiameterParameter != null &&
                            lengthParameter != null &&
                            outsideDiameterParameter != null)
                        {
                            ParameterDict.Add(NominalDiameterParameterName, nominalDiameterParameter.AsDouble());

                            double length = lengthParameter.AsDouble();
                            ParameterDict.Add(LengthParameterName, length);

                            ParameterDict.Add(OutsideDiameterParameterName, outsideDiameterParameter.AsDouble());
                            FittingType = FittingType.Straight;
                        }
                    }
                }

                // This runs for every element, including those that matched no branch. The value
                // is stored only when it is a non-empty string.
                Parameter materialSpecificationParameter = ParameterHelper.LookupParameter(element, "Material Specification DEWALT", true);
                if (materialSpecificationParameter != null)
                {
                    if (materialSpecificationParameter.HasValue &&
                        !string.IsNullOrEmpty(materialSpecificationParameter.AsString()))
                    {
                        ParameterDict.Add("Material Specification DEWALT", materialSpecificationParameter.AsString());
                    }
                }

                // Attachments defaults to an empty list and is filled only when a dictionary
                // collection is supplied.
                Attachments = new List<IAttachment>();
                if (dictCollection != null)
                {
                    // The instance registers itself under its UniqueId before attachments are
                    // loaded. If an instance is already registered under that id, that one stays
                    // and this one is not added.
                    if (!dictCollection.ConnectableDict.ContainsKey(UniqueId))
                    {
                        dictCollection.ConnectableDict.Add(UniqueId, this);
                    }

                    Attachments = ConnectableExtensibleStorage.GetAllAttachments(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                }
            }
        }

        /// <summary>
        /// Reads Element, so it relies on the constructor assigning Element before calling it.
        /// </summary>
        private string GetAngleParameterName()
        {
            string parameterName = AngleParameterName;

            if (ParameterHelper.ParameterExists(Element, "Bend Angle"))
            {
                parameterName = "Bend Angle";
            }

            return parameterName;
        }

        /// <summary>
        /// Built on the first call and cached in connectionPointList, so later calls return the
        /// same list even if the model has changed. Only End connectors are included, which leaves
        /// out Curve connectors. With no connector manager the cache holds an empty list.
        /// </summary>
        public override List<Point> GetConnectionPoints()
        {
            if (connectionPointList == null)
            {
                connectionPointList = new List<Point>();
                ConnectorManager connectorManager = GetConnectorManager();
                if (connectorManager != null)
                {
                    foreach (Connector connector in connectorManager.Connectors)
                    {
                        if (connector.ConnectorType == ConnectorType.End)
                        {
                            connectionPointList.Add(new Point(connector.Origin.X, connector.Origin.Y, connector.Origin.Z));
                        }
                    }
                }
            }

            return connectionPointList;
        }

        /// <summary>
        /// Tries a Conduit first, then a family instance with an MEP model, then any other MEPCurve
        /// such as a flex pipe. Anything else gets null, which both callers here treat as having no
        /// connectors.
        /// </summary>
        internal override ConnectorManager GetConnectorManager()
        {
            ConnectorManager connectorManager = null;

            Conduit conduit = this.Element as Conduit;
            if (conduit != null)
            {
                connectorManager = conduit.ConnectorManager;
            }
            else
            {
                FamilyInstance fi = this.Element as FamilyInstance;
                if (fi != null && fi.MEPModel != null)
                {
                    connectorManager = fi.MEPModel.ConnectorManager;
                }
                else
                {
                    MEPCurve cond = Element as MEPCurve;
                    if (cond != null)
                    {
                        connectorManager = cond.ConnectorManager;
                    }
                }
            }

            return connectorManager;
        }

        public const string AngleParameterName = "Angle";
        public const string BendRadiusParameterName = "Bend Radius";
        public const string ConduitLengthParameterName = "Conduit Length";
        private const string DiameterTradeSizeParameterName = "Diameter(Trade Size)";
        private const string FittingOutsideDiameterParameterName = "Fitting Outside Diameter";
        public const string LengthParameterName = "Length";
        public const string NominalDiameterParameterName = "Nominal Diameter";
        public const string OutsideDiameterParameterName = "Outside Diameter";
        /// <summary>
        /// Cache for GetConnectionPoints; null means it has not been computed yet.
        /// </summary>
        private List<Point> connectionPointList;

        /// <summary>
        /// Only bends store an angle, so straights, unions and unrecognised elements report 0.
        /// </summary>
        public override double BendAngle
        {
            get
            {
                if (ParameterDict.ContainsKey(AngleParameterName))
                {
                    return (double)ParameterDict[AngleParameterName];
                }

                return 0;
            }
        }

        public override double BendRadius
        {
            get
            {
                if (ParameterDict.ContainsKey(BendRadiusParameterName))
                {
                    return (double)ParameterDict[BendRadiusParameterName];
                }

                return 0;
            }
        }

        /// <summary>
        /// The section is circular, so the height equals the outside diameter that Width reports.
        /// </summary>
        public override double Height
        {
            get
            {
                return Width;
            }
        }

        /// <summary>
        /// Returns 0 when no branch stored a length, for example a fitting that lacks both
        /// diameters.
        /// </summary>
        public override double Length
        {
            get
            {
                if (ParameterDict.ContainsKey(LengthParameterName))
                {
                    return (double)ParameterDict[LengthParameterName];
                }

                return 0;
            }
        }

        public override SystemType SystemType
        {
            get
            {
                return SystemType.Conduit;
            }
        }

        /// <summary>
        /// Reads the nominal diameter key, which holds the trade-size or diameter parameter value
        /// depending on the branch.
        /// </summary>
        public override double TradeSize
        {
            get
            {
                if (ParameterDict.ContainsKey(NominalDiameterParameterName))
                {
                    return (double)ParameterDict[NominalDiameterParameterName];
                }

                return 0;
            }
        }

        /// <summary>
        /// Only straight conduits and flex elements look up Offset, so fittings report 0.
        /// </summary>
        public override double Offset
        {
            get
            {
                if (ParameterDict.ContainsKey("Offset"))
                {
                    return (double)ParameterDict["Offset"];
                }

                return 0;
            }
        }

        /// <summary>
        /// For each connected connector, every referenced connector owned by another element in
        /// connectables yields a Connection from this instance to that one, placed at the midpoint
        /// of the two origins. The type is Tap when this side's connector is a Curve connector and
        /// Standard otherwise. For example, origins (0,0,0) and (0,0,0.02) give the point
        /// (0,0,0.01).
        /// </summary>
        public override void UpdateConnections(Dictionary<string, ConnectableBase> connectables)
        {
            ConnectorManager connectorManager = GetConnectorManager();

            if (connectorManager != null)
            {
                foreach (Connector connector in connectorManager.Connectors)
                {
                    if (SystemGraphHelper.IsConnectorConnected(connector))
                    {
                        foreach (Connector connectedConnector in connector.AllRefs)
                        {
                            string uniqueId = connectedConnector.Owner.UniqueId;
                            // References back to this element are skipped, as are owners missing
                            // from connectables, so elements outside the analysed set create no
                            // connection.
                            if (uniqueId != this.Element.UniqueId && connectables.ContainsKey(uniqueId))
                            {
                                ConnectableBase connectable = connectables[uniqueId];

                                if (connectable != null)
                                {
                                    Connection connection = new Connection
                                    {
                                        Connectable1 = this,
                                        Connectable2 = connectable,
                                        ConnectionType = (connector.ConnectorType == ConnectorType.Curve) ? ConnectionType.Tap : ConnectionType.Standard,
                                        Point = new Geometry.Point((connector.Origin.X + connectedConnector.Origin.X) / 2, (connector.Origin.Y + connectedConnector.Origin.Y) / 2, (connector.Origin.Z + connectedConnector.Origin.Z) / 2)
                                    };

                                    Connections.Add(connection);

                                    // This is necessary because connectors have no way of identifying whether a connector belongs to a main or tap pipe
                                    foreach (Connection conn in connectable.Connections)
                                    {
                                        // Only the first of the other connectable's connections
                                        // that points back here is examined. If either side is
                                        // already Tap, both become Tap. A branch whose End
                                        // connector meets a main's Curve connector is Standard on
                                        // its own side until the main's Tap connection is found.
                                        // If the other side has not built its connections yet,
                                        // nothing changes here; its own later call makes the match
                                        // instead.
                                        if (conn.Connectable2 != null && conn.Connectable2.UniqueId == UniqueId)
                                        {
                                            if (conn.ConnectionType == ConnectionType.Tap)
                                            {
                                                connection.ConnectionType = ConnectionType.Tap;
                                                break;
                                            }
                                            else if (connection.ConnectionType == ConnectionType.Tap)
                                            {
                                                conn.ConnectionType = ConnectionType.Tap;
                                                break;
                                            }
                                            // A matching connection that is Standard on both sides
                                            // needs no change, so the search stops here too.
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

        /// <summary>
        /// A constant label, so every instance is described as a circular section whatever its
        /// element kind.
        /// </summary>
        public override string GetSectionType()
        {
            return "Circular Pipe";
        }

        /// <summary>
        /// The outside diameter, or 0 when the branch never stored one.
        /// </summary>
        public override double Width
        {
            get
            {
                if (ParameterDict.ContainsKey(OutsideDiameterParameterName))
                {
                    return (double)ParameterDict[OutsideDiameterParameterName];
                }

                return 0;
            }
        }

        /// <summary>
        /// No wrap thickness is read for conduits.
        /// </summary>
        public override double WrapThickness
        {
            get
            {
                return 0;
            }
        }
    }
}
