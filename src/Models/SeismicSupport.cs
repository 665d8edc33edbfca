/*
 * Wraps a Revit seismic brace family instance. It reads the brace's elevation, lock and angle
 * parameters, takes its facing from the instance transform's Y axis, and takes its point location.
 * It then classifies the brace against the hanger it braces. Links to that hanger and to a cutoff
 * level are kept on the element through SeismicSupportExtensibleStorage; they are written when
 * none are saved and then read back. One constructor takes every value from its caller, and the
 * other two end in SeismicSupportShared, which sets the tier and SupportType. Later calls move or
 * rotate the brace, relink or unlink it, and push level elevation changes into its anchor
 * parameter.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.DB.Plumbing;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Filters;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class SeismicSupport
    {
        public enum SupportConfigs
        {
            None,
            PerpendicularCable,
            PerpendicularStrut,
            SplayedCable,
            SplayedStrut,
        }
        
        /// <summary>
        /// Front or Back says whether the brace's Direction runs with or against the hanger's
        /// Direction, and Left or Right gives the sign of its component along the transverse
        /// vector. Longitudinal, Transverse or Diagonal says which axis it lies on.
        /// SeismicSupportShared starts from Unknown and always replaces it.
        /// </summary>
        public enum SupportTypes
        {
            BackLeftDiagonal,
            BackLeftLongitudinal,
            BackLongitudinal,
            BackRightDiagonal,
            BackRightLongitudinal,
            FrontLeftDiagonal,
            FrontLeftLongitudinal,
            FrontLongitudinal,
            FrontRightDiagonal,
            FrontRightLongitudinal,
            LeftTransverse,
            RightTransverse,
            Unknown
        }

        public double AttachmentElevation { get; private set; }

        public Element CutoffElevationElement { get; private set; }

        /// <summary>
        /// This is the Y axis of the instance transform, or XYZ.Zero when the element is not a
        /// FamilyInstance; every support-type test compares this vector with the hanger's
        /// Direction.
        /// </summary>
        public XYZ Direction { get; private set; }
        

        public Element Element { get; private set; }

        public ElementId ElementId { get; private set; }

        public HangerAttachment Hanger { get; private set; }

        /// <summary>
        /// In the shared path this is true only when "Support 1 Compression" is exactly 0.0; the
        /// first constructor takes it from its caller.
        /// </summary>
        public bool IsCableSupport { get; private set; }

        /// <summary>
        /// True only when the "Locked" integer parameter is 1; any other value reads as unlocked.
        /// </summary>
        public bool IsLocked { get; private set; }

        /// <summary>
        /// This is the point of a LocationPoint, or XYZ.Zero for other location kinds; it is set at
        /// construction and not changed by Move or ToggleSide.
        /// </summary>
        public XYZ Location { get; private set; }

        /// <summary>
        /// One-based tier number: 1 for a single hanger, otherwise the matching tier line's index
        /// plus one.
        /// </summary>
        public int TierID { get; private set; }

        public SupportTypes SupportType { get; private set; }

        public string UniqueId { get; private set; }

        public double VerticalSupportAngle { get; private set; }



        /// <summary>
        /// Stores the caller's tier, type and cable flag without classifying, and always writes
        /// both storage links, replacing whatever the element held. hangerAttachment is
        /// dereferenced for its Element, so it must not be null; a null cutoff element saves an
        /// empty link.
        /// </summary>
        public SeismicSupport(Element cutoffElevationElement, Element element, HangerAttachment hangerAttachment, int tierID, SupportTypes type, bool isCableSupport)
        {
            Parameter parameter = ParameterHelper.LookupParameterAssert(element, "Attachment 1 Elevation");
            AttachmentElevation = parameter.AsDouble();
            CutoffElevationElement = cutoffElevationElement;
            Element = element;
            Direction = XYZ.Zero;
            if (element is FamilyInstance)
            {
                Direction = ((FamilyInstance)element).GetTransform().BasisY;
            }
            ElementId = element.Id;
            Hanger = hangerAttachment;
            IsCableSupport = isCableSupport;
            parameter = ParameterHelper.LookupParameterAssert(element, "Locked");
            IsLocked = parameter.AsInteger().Equals(1) ? true : false;
            Location = XYZ.Zero;
            if (element.Location is LocationPoint)
            {
                Location = ((LocationPoint)element.Location).Point;
            }
            TierID = tierID;
            SupportType = type;
            UniqueId = element.UniqueId;
            parameter = ParameterHelper.LookupParameterAssert(element, "Vertical Support Angle");
            VerticalSupportAngle = parameter.AsDouble();
            SeismicSupportExtensibleStorage.SetCutoffElevationElement(element, cutoffElevationElement);
            SeismicSupportExtensibleStorage.SetHangerElement(element, hangerAttachment.Element);
        }

        public SeismicSupport(Element element, HangerAttachment hangerAttachment, IProjectSettings projectSettings)
        {
            SeismicSupportShared(element, hangerAttachment, projectSettings);
        }

        /// <summary>
        /// Parameters and geometry are read first, then the storage links are set, then the cutoff
        /// is read back, and classification runs last because it needs Hanger, Direction and
        /// Location. Hanger is always the passed attachment, even when storage already names a
        /// different hanger element.
        /// </summary>
        private void SeismicSupportShared(Element element, HangerAttachment hangerAttachment, IProjectSettings projectSettings)
        {

            Parameter parameter = ParameterHelper.LookupParameterAssert(element, "Attachment 1 Elevation");
            AttachmentElevation = parameter.AsDouble();
            Element = element;
            ElementId = element.Id;
            Direction = XYZ.Zero;

            // Adds the host level's ProjectElevation for level-hosted instances: an attachment
            // value of 10 on a level at 20 gives 30, the figure matched against tier lines and
            // used to pick the cutoff level.
            double absoluteAttachmentElevation = AttachmentElevation;

            if (element is FamilyInstance)
            {
                FamilyInstance familyInstance = (FamilyInstance)element;

                Direction = familyInstance.GetTransform().BasisY;

                if (familyInstance.Host is Level)
                {
                    Level level = (Level)familyInstance.Host;

                    absoluteAttachmentElevation += level.ProjectElevation;
                }
            }
            Hanger = hangerAttachment;
            parameter = ParameterHelper.LookupParameterAssert(element, "Support 1 Compression");
            IsCableSupport = parameter.AsDouble().Equals(0.0);
            parameter = ParameterHelper.LookupParameterAssert(element, "Locked");
            IsLocked = parameter.AsInteger().Equals(1) ? true : false;
            Location = XYZ.Zero;
            if (element.Location is LocationPoint)
            {
                Location = ((LocationPoint)element.Location).Point;
            }
            Element hangerElement = SeismicSupportExtensibleStorage.GetHangerElement(element.Document, element);
            // With no saved hanger, the cutoff becomes the level above the absolute attachment
            // elevation and the passed hanger is saved; an existing link is left untouched.
            if (hangerElement == null)
            {
                LevelHelper levelHelper = new LevelHelper(element.Document, projectSettings);
                Level cutoffLevel = levelHelper.GetLevelAbove(absoluteAttachmentElevation);
                SeismicSupportExtensibleStorage.SetCutoffElevationElement(element, cutoffLevel);
                SeismicSupportExtensibleStorage.SetHangerElement(element, hangerAttachment.Element);
            }
            // Read back from storage rather than taken from cutoffLevel, so it reflects the saved
            // link; Store skips writing when the document is not modifiable.
            CutoffElevationElement = SeismicSupportExtensibleStorage.GetCutoffElevationElement(element.Document, element);
            SupportType = SupportTypes.Unknown;
            // Comes from PerpVector applied to the hanger's Direction and the Z axis; a positive
            // component along it means Right, anything else Left.
            XYZ transverseVector = Hanger.Direction.PerpVector(XYZ.BasisZ);
            // On a single hanger, only a brace facing along or against the hanger becomes Front or
            // Back Longitudinal here; any other facing stays Unknown for the tests below.
            if (Hanger.IsSingleHanger)
            {
                TierID = 1;
                if (Tolerance.AreVectorsEqual(Hanger.Direction, Direction))
                {
                    SupportType = SupportTypes.FrontLongitudinal;
                }
                else if (Tolerance.AreVectorsEqual(Hanger.Direction.Negate(), Direction))
                {
                    SupportType = SupportTypes.BackLongitudinal;
                }
            }
            else
            {
                // Takes the first tier line whose origin Z lies within Tolerance.Point of the
                // absolute elevation and adds one. Tiers at Z 10, 12 and 14 with an attachment at
                // 12 give index 1, so TierID 2. With no match, FirstOrDefault yields 0, so TierID
                // is 1, the same as a first-tier match.
                TierID = Hanger.TierList.Select((Line 
                value, int index) => new { value, index })
                .Where(pair => Math.Abs(pair.value.Origin.Z - absoluteAttachmentElevation) < Tolerance.Point)
                .Select(pair => pair.index).FirstOrDefault() + 1;
                // Unit vector from the hanger's attachment point to the brace location; for
                // longitudinal braces its side of the transverse vector decides Left or Right.
                XYZ directionVector = Location.Subtract(Hanger.AttachmentPoint.ToPoint()).Normalize();

                if (Tolerance.AreVectorsEqual(Hanger.Direction, Direction))
                {
                    // Dividing by the transverse length keeps the sign, and only the sign matters;
                    // a projection of exactly 0 falls to Left.
                    if ((directionVector.DotProduct(transverseVector) / transverseVector.GetLength()) > 0)
                    {
                        SupportType = SupportTypes.FrontRightLongitudinal;
                    }
                    else
                    {
                        SupportType = SupportTypes.FrontLeftLongitudinal;
                    }
                }
                else if (Tolerance.AreVectorsEqual(Hanger.Direction.Negate(), Direction))
                {
                    if ((directionVector.DotProduct(transverseVector) / transverseVector.GetLength()) > 0)
                    {
                        SupportType = SupportTypes.BackRightLongitudinal;
                    }
                    else
                    {
                        SupportType = SupportTypes.BackLeftLongitudinal;
                    }
                }
            }

            if (SupportType.Equals(SupportTypes.Unknown))
            {
                if (Tolerance.AreVectorsEqual(transverseVector, Direction))
                {
                    SupportType = SupportTypes.RightTransverse;
                }
                else if(Tolerance.AreVectorsEqual(transverseVector.Negate(), Direction))
                {
                    SupportType = SupportTypes.LeftTransverse;
                }
            }

            // Every facing not yet matched is a diagonal, so SupportType never leaves this block
            // Unknown. A positive component along the hanger's Direction means Front, and zero or
            // negative means Back; the transverse sign then picks Right or Left.
            if (SupportType.Equals(SupportTypes.Unknown))
            {
                if ((Direction.DotProduct(Hanger.Direction) / Hanger.Direction.GetLength()) > 0)
                {
                    if ((Direction.DotProduct(transverseVector) / transverseVector.GetLength()) > 0)
                    {
                        SupportType = SupportTypes.FrontRightDiagonal;
                    }
                    else
                    {
                        SupportType = SupportTypes.FrontLeftDiagonal;
                    }
                }
                else
                {
                    if ((Direction.DotProduct(transverseVector) / transverseVector.GetLength()) > 0)
                    {
                        SupportType = SupportTypes.BackRightDiagonal;
                    }
                    else
                    {
                        SupportType = SupportTypes.BackLeftDiagonal;
                    }
                }
            }

            UniqueId = element.UniqueId;
            parameter = ParameterHelper.LookupParameterAssert(element, "Vertical Support Angle");
            VerticalSupportAngle = parameter.AsDouble();
        }

       
        /// <summary>
        /// Builds the brace from its element alone. With no saved hanger, it stores a cutoff level
        /// and the nearest hanger from GetHangerElement, which reads Location and
        /// AttachmentElevation, so those must be set first. If a saved hanger then resolves,
        /// SeismicSupportShared re-reads everything and classifies. Otherwise Hanger,
        /// CutoffElevationElement and IsCableSupport stay unset, and TierID and SupportType keep
        /// their defaults.
        /// </summary>
        public SeismicSupport(Element element, IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            Parameter parameter = ParameterHelper.LookupParameterAssert(element, "Attachment 1 Elevation");
            AttachmentElevation = parameter.AsDouble();
            Element = element;
            ElementId = element.Id;
            Direction = XYZ.Zero;
            if (element is FamilyInstance)
            {
                 Direction = ((FamilyInstance)element).GetTransform().BasisY;
            }
            parameter = ParameterHelper.LookupParameterAssert(element, "Locked");
            IsLocked = parameter.AsInteger().Equals(1) ? true : false;
            Location = XYZ.Zero;
            if (element.Location is LocationPoint)
            {
                Location = ((LocationPoint)element.Location).Point;
            }
            UniqueId = element.UniqueId;
            Element hangerElement = SeismicSupportExtensibleStorage.GetHangerElement(element.Document, element);
            if (hangerElement == null)
            {
                LevelHelper levelHelper = new LevelHelper(element.Document, projectSettings);
                // Adds the host level elevation for level-hosted braces, as the shared path does.
                Level hostLevel = element is FamilyInstance ? ((FamilyInstance)element).Host as Level : null;
                Level cutoffLevel = levelHelper.GetLevelAbove(AttachmentElevation + (hostLevel != null ? hostLevel.ProjectElevation : 0.0));
                SeismicSupportExtensibleStorage.SetCutoffElevationElement(element, cutoffLevel);
                SeismicSupportExtensibleStorage.SetHangerElement(element, GetHangerElement(dictCollection, systemMappingManager, fabricationPartHelper, projectSettings));
            }
            hangerElement = SeismicSupportExtensibleStorage.GetHangerElement(element.Document, element);
            if (hangerElement != null)
            {
                HangerAttachment hangerAttachment = HangerAttachment.GetHangerAttachment(hangerElement, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                SeismicSupportShared(element, hangerAttachment, projectSettings);
            }
        }

        /// <summary>
        /// Moves the element in the model; the cached Location keeps its constructed value.
        /// </summary>
        public void Move(XYZ translation)
        {
            Element.Location.Move(translation);
        }

        /// <summary>
        /// With the flag set, the brace is removed from the hanger's own list and Hanger is
        /// cleared; without it, Hanger stays assigned. The saved link on the element is removed in
        /// both cases.
        /// </summary>
        public void RemoveHanger(bool isRemoveSeismicSupportFromHanger)
        {
            if (isRemoveSeismicSupportFromHanger)
            {
                Hanger.RemoveSeismicSupport(UniqueId);
                Hanger = null;
            }
            SeismicSupportExtensibleStorage.RemoveHanger(Element);
        }

        /// <summary>
        /// Saves the link, then files the brace in one hanger group by facing. Parallel within
        /// Tolerance.Vector is tested first and counts as longitudinal, perpendicular within 0.01
        /// counts as transverse, and anything else is splayed. TierID and SupportType are not
        /// recomputed; the hanger's parameter is refreshed after the brace is added.
        /// </summary>
        public void SetHangerAttachment(HangerAttachment hangerAttachment)
        {
            SeismicSupportExtensibleStorage.SetHangerElement(Element, hangerAttachment.Element);
            Hanger = hangerAttachment;
            if (Direction.IsParallelTo(hangerAttachment.Direction, Tolerance.Vector))
            {
                hangerAttachment.AddLongitudinalSeismicSupports(new List<SeismicSupport>() { this });
            }
            else if (Direction.IsPerpendicularTo(hangerAttachment.Direction, 0.01))
            {
                hangerAttachment.AddTransverseSeismicSupports(new List<SeismicSupport>() { this });
            }
            else
            {
                hangerAttachment.AddSplayedSeismicSupports(new List<SeismicSupport>() { this });
            }
            hangerAttachment.SetSeismicSupportParameterValue();
        }

        /// <summary>
        /// Turns the brace half a turn about a vertical line through the hanger's current location
        /// point, putting it on the opposite side. It does nothing unless both elements are valid
        /// and that point exists.
        /// </summary>
        public void ToggleSide()
        {
            if (Element != null && Element.IsValidObject &&
                Hanger != null && Hanger.Element != null &&
                Hanger.Element.IsValidObject && Hanger.CurrentLocation != null &&
                Hanger.CurrentLocation.Point != null)
            {
                Element.Location.Rotate(
                    Line.CreateUnbound(new XYZ(Hanger.CurrentLocation.Point.X,
                        Hanger.CurrentLocation.Point.Y, Hanger.CurrentLocation.Point.Z),
                        XYZ.BasisZ), Math.PI
                );
            }
        }

        /// <summary>
        /// Applies new cutoff level elevations, keyed by level UniqueId, to "Anchor 1 Elevation".
        /// This runs only in a modifiable document, for a level-hosted instance whose cutoff level
        /// is in the dictionary, and only when the parameter exists.
        /// </summary>
        public void UpdateReferenceElevations(Dictionary<string, double> levelCutoffAdjustments)
        {
            if (Element != null && Element.Document != null &&
                Element.Document.IsModifiable && levelCutoffAdjustments != null &&
                CutoffElevationElement is Level)
            {
                if (Element is FamilyInstance && ((FamilyInstance)Element).Host is Level)
                {
                    Level hostLevel = (Level)((FamilyInstance)Element).Host;
                    Level cutoffLevel = CutoffElevationElement as Level;
                    if (cutoffLevel != null && levelCutoffAdjustments.ContainsKey(cutoffLevel.UniqueId))
                    {
                        Parameter anchorParameter = ParameterHelper.LookupParameter(Element, "Anchor 1 Elevation", false);
                        if (anchorParameter != null)
                        {
                            // Makes the absolute elevation relative to the host level: an
                            // adjustment of 30 with a host level at 20 writes 10.
                            double newValue = levelCutoffAdjustments[cutoffLevel.UniqueId] - hostLevel.ProjectElevation;
                            if (!(anchorParameter.HasValue) || anchorParameter.AsDouble() != newValue)
                            {
                                ParameterHelper.SetParameterValueWithRetry(anchorParameter, newValue, 4);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Finds the hanger nearest in plan. The search box reaches 1/96 foot, an eighth of an
        /// inch, each way around the brace location raised by AttachmentElevation, and it keeps
        /// generic model instances that HangerFilter accepts. Each candidate's rod locations are
        /// measured in XY, and the smallest distance wins; ties keep the earlier candidate. The
        /// method returns null when nothing is found.
        /// </summary>
        private Element GetHangerElement(IDictCollection dictCollection, ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            Element result = null;
            XYZ minimumPoint = new XYZ(Location.X - (1.0 / 96), Location.Y - (1.0 / 96), Location.Z + AttachmentElevation - (1.0 / 96));
            XYZ maximumPoint = new XYZ(Location.X + (1.0 / 96), Location.Y + (1.0 / 96), Location.Z + AttachmentElevation + (1.0 / 96));
            Outline outline = new Outline(minimumPoint, maximumPoint);
            HangerFilter hangerFilter = new HangerFilter(true, true);
            IEnumerable<Element> elements = Element.Document.GetElements(Autodesk.Revit.DB.BuiltInCategory.OST_GenericModel, typeof(FamilyInstance), new BoundingBoxIntersectsFilter(outline), null, true).Where(e => hangerFilter.AllowElement(e));
            UV location = new UV(Location.X, Location.Y);
            double distance = Double.MaxValue;
            foreach (Element element in elements)
            {
                HangerAttachment hangerAttachment = HangerAttachment.GetHangerAttachment(element, dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
                double currentDistance = location.DistanceTo(hangerAttachment.RodLocation1UV);
                if (currentDistance < distance)
                {
                    result = element;
                    distance = currentDistance;
                }
                if (hangerAttachment.RodLocation2UV != null)
                {
                    currentDistance = location.DistanceTo(hangerAttachment.RodLocation2UV);
                    if (currentDistance < distance)
                    {
                        result = element;
                        distance = currentDistance;
                    }
                }
            }
            return result;
        }

    }
}
