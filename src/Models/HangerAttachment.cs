/*
 * Wraps a Revit hanger family instance as an attachment model: it reads rod positions, tier lines,
 * the lock state, attached connectables and three lists of seismic supports from the element and
 * its extensible storage, and keeps them in memory. Instances come from GetHangerAttachment, which
 * reuses an entry in the shared AttachmentDict or builds one through the private constructor, or
 * from the public constructor, which takes prepared geometry and writes connectables, cutoff
 * elements and point loads into storage. Most mutating methods change the in-memory collection and
 * the matching AttachmentExtensibleStorage record together, and parameter writes go through
 * SetParameterValueWithRetry, so Revit needs an open transaction on the document. Elevation
 * changes, strut flips and moves apply the same offset to the seismic support elements.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Geometry;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class HangerAttachment : IAttachment
    {
        /// <summary>
        /// Failure texts for the load result parameter; IsOverloaded looks for the anchor/rod and
        /// lower-attachment texts as substrings.
        /// </summary>
        public static readonly string AnchorZoneFailure = "Anchor zone failure";
        public static readonly string AnchorOrRodFailure = "Anchor/Rod failure";
        public static readonly string LowerAttachmentFailure = "Lower attachment failure";
        public static readonly string NothingSupported = "Nothing Supported";

        /// <summary>
        /// Result of GetConnectablesTierLocation: where a tier's connectables sit relative to this
        /// hanger, with Both meaning at least one above and at least one below.
        /// </summary>
        public enum ConnectablesTierLocation
        {
            Above,
            Below,
            Both
        }

        /// <summary>
        /// Returns the cached attachment for element.UniqueId when AttachmentDict holds a
        /// HangerAttachment under that key, otherwise builds a new one. element must not be null,
        /// since its UniqueId is read before anything else.
        /// </summary>
        public static HangerAttachment GetHangerAttachment(Element element,
            IDictCollection dictCollection, ISystemMappingManager systemMappingManager,
            IFabricationPartHelper fabricationPartHelper, IProjectSettings projectSettings)
        {
            HangerAttachment hangerAttachment = null;

            // A null dictCollection skips the cache entirely, so every call then builds a fresh
            // instance.
            if (dictCollection != null && dictCollection.AttachmentDict.ContainsKey(element.UniqueId))
            {
                // The as cast yields null when the cached entry is some other IAttachment, which
                // sends control to the constructor below.
                hangerAttachment = dictCollection.AttachmentDict[element.UniqueId] as HangerAttachment;
            }

            if (hangerAttachment == null)
            {
                // When the key already holds a non-hanger entry, the constructor's ContainsKey
                // check leaves that entry in place, so the new instance is returned but not
                // cached.
                hangerAttachment = new HangerAttachment(element, dictCollection,
                    systemMappingManager, fabricationPartHelper, projectSettings);
            }

            return hangerAttachment;
        }

        /// <summary>
        /// Builds the model from the element alone: geometry comes from the family instance and its
        /// parameters, links come from extensible storage.
        /// </summary>
        private HangerAttachment(Element element, IDictCollection dictCollection,
            ISystemMappingManager systemMappingManager, IFabricationPartHelper fabricationPartHelper,
            IProjectSettings projectSettings)
        {
            // Both values stay zero when the element is not a point-located family instance, which
            // puts the attachment point at the origin.
            XYZ attachmentPoint = XYZ.Zero;
            Direction = XYZ.Zero;

            ElementLocation previousLocation = AttachmentExtensibleStorage.GetPreviousLocation(element);

            if (element.Location is LocationPoint && element is FamilyInstance)
            {
                attachmentPoint = (element.Location as LocationPoint).Point;
                // Direction is the Y basis of the instance transform, so it follows the family's
                // rotation in plan.
                Direction = (element as FamilyInstance).GetTransform().BasisY;
            }

            AttachmentPoint = new Point(attachmentPoint.X, attachmentPoint.Y, attachmentPoint.Z);

            DictCollection = dictCollection;
            Element = element;
            ElementId = element.Id;
            IsHanger = true;
            IsLocked = false;

            // Locked is read as an integer flag; only the value 1 counts as locked, any other
            // value or a missing parameter leaves IsLocked false.
            Parameter lockedParameter = element.LookupParameterAssert("Locked", false);

            if (lockedParameter != null)
            {
                int lParamValue = lockedParameter.AsInteger();

                IsLocked = lParamValue.Equals(1) ? true : false;
            }

            // Starts as a single hanger; the two-rod and trapeze family cases below clear this
            // flag.
            IsSingleHanger = true;

            UniqueId = element.UniqueId;

            // Empty default for when there is no dictCollection, so later calls such as
            // AddConnectable and GetConnectablesTierLocation always have a dictionary to work
            // with.
            ConnectablesByTierDict = new Dictionary<int, List<IConnectable>>();

            if (dictCollection != null)
            {
                // Registration happens before GetAllConnectables runs, so during that call the
                // shared dictionary already holds this instance under its UniqueId.
                if (!dictCollection.AttachmentDict.ContainsKey(UniqueId))
                {
                    dictCollection.AttachmentDict.Add(UniqueId, this);
                }

                // Replaces the empty default with the tiers and connectables recorded in the
                // element's storage.
                ConnectablesByTierDict = AttachmentExtensibleStorage.GetAllConnectables(element,
                    dictCollection, systemMappingManager, fabricationPartHelper, projectSettings);
            }

            // Each tier is a horizontal line at the tier's elevation joining the two rod
            // positions; the switch below fills it by family name.
            TierList = new List<Line>();
            double anchorSpacing = 0.0;

            FamilyInstance familyInstance = element as FamilyInstance;

            if (familyInstance != null && familyInstance.Symbol != null && familyInstance.Symbol.Family != null)
            {
                string familyTypeName = familyInstance.Symbol.Family.Name;

                switch (familyTypeName)
                {
                    // Single-rod case: one tier at Attachment 1 Elevation, drawn as a short line
                    // centred on the rod so the tier still has a length.
                    case "DEWALT SVS":
                        {
                            Parameter firstAttachmentElevation = element.LookupParameterAssert("Attachment 1 Elevation", false);
                            // The elevation parameter is an offset added to the insertion point's
                            // Z; a missing parameter makes this line throw.
                            XYZ location = new XYZ(attachmentPoint.X, attachmentPoint.Y, attachmentPoint.Z + firstAttachmentElevation.AsDouble());
                            // The endpoints sit 1/12 of a foot (one inch in Revit's internal feet)
                            // either side of the centre along Direction.PerpVector(XYZ.BasisZ).
                            // Example: centre (0,0,10) with that vector (1,0,0) gives (-1/12,0,10)
                            // and (1/12,0,10).
                            XYZ rodPoint1 = location - Direction.PerpVector(XYZ.BasisZ) * (1.0 / 12.0);
                            XYZ rodPoint2 = location + Direction.PerpVector(XYZ.BasisZ) * (1.0 / 12.0);

                            // For a single rod the rod location is the tier centre, not either
                            // endpoint; RodLocation2UV stays null.
                            RodLocation1UV = new UV(location.X, location.Y);
                            TierList.Add(rodPoint1.CreateLineBounded(rodPoint2));
                            break;
                        }
                    // Two-rod single-tier cases: the rods sit half the calculated span either side
                    // of the centre, and each endpoint becomes a rod location.
                    case "DEWALT DVS":
                    case "DEWALT DST":
                    case "DEWALT SST":
                        {
                            IsSingleHanger = false;
                            IsDoubleRodSingleHanger = true;
                            anchorSpacing = element.LookupParameter("Calculated Support Span", false).AsDouble();

                            Parameter firstAttachmentElevation = element.LookupParameterAssert("Attachment 1 Elevation", false);
                            XYZ location = new XYZ(attachmentPoint.X, attachmentPoint.Y, attachmentPoint.Z + firstAttachmentElevation.AsDouble());
                            XYZ rodPoint1 = location - Direction.PerpVector(XYZ.BasisZ) * (anchorSpacing / 2.0);
                            XYZ rodPoint2 = location + Direction.PerpVector(XYZ.BasisZ) * (anchorSpacing / 2.0);

                            RodLocation1UV = new UV(rodPoint1.X, rodPoint1.Y);
                            RodLocation2UV = new UV(rodPoint2.X, rodPoint2.Y);
                            TierList.Add(rodPoint1.CreateLineBounded(rodPoint2));

                            break;
                        }
                    // Trapeze cases: up to five tiers share the same span, each at its own
                    // attachment elevation parameter.
                    case "DEWALT RT-01":
                    case "DEWALT RT-02":
                    case "DEWALT RT-03":
                    case "DEWALT RT-04":
                    case "DEWALT RT-05":
                        {
                            IsSingleHanger = false;
                            anchorSpacing = element.LookupParameterAssert("Support Span", false).AsDouble();

                            // Tier numbers run 1 to 5 and stop at the first tier whose elevation
                            // parameter is missing, so a three-tier family yields three lines and
                            // never looks past tier 4.
                            for (int tierNumber = 1; tierNumber <= 5; tierNumber++)
                            {
                                Parameter elevationParameter = element.LookupParameter(ParameterName.GetAttachmentElevationParameterName(tierNumber), false);

                                if (elevationParameter == null)
                                {
                                    break;
                                }

                                XYZ location = new XYZ(attachmentPoint.X, attachmentPoint.Y, attachmentPoint.Z + elevationParameter.AsDouble());
                                XYZ rodPoint1 = location - Direction.PerpVector(XYZ.BasisZ) * (anchorSpacing / 2.0);
                                XYZ rodPoint2 = location + Direction.PerpVector(XYZ.BasisZ) * (anchorSpacing / 2.0);

                                // Rod locations come from the first tier only; later tiers have
                                // the same XY and would give the same values.
                                if (RodLocation1UV == null)
                                {
                                    RodLocation1UV = new UV(rodPoint1.X, rodPoint1.Y);
                                    RodLocation2UV = new UV(rodPoint2.X, rodPoint2.Y);
                                }

                                TierList.Add(rodPoint1.CreateLineBounded(rodPoint2));
                            }

                            break;
                        }
                }

                // The strap-hanger flag is set apart from the switch and only for the two strap
                // family names; those families also go through the two-rod case above.
                if (new string[] { "DEWALT DST", "DEWALT SST" }.Contains(familyInstance.Symbol.Family.Name))
                {
                    IsRectangularStrapHanger = true;
                }
            }

            // Takes XY from the insertion point and Z from tier 1's line origin. TierList needs at
            // least one line here, because First throws on an empty list, which happens for
            // families that match no case.
            Location = new XYZ(attachmentPoint.X, attachmentPoint.Y, TierList.First().Origin.Z);

            // Cutoff elements are read from storage; UpdateReferenceElevations treats the first
            // two, when they are levels, as the references for anchors 1 and 2.
            CutoffElevationElements = AttachmentExtensibleStorage.GetAllCutoffElevationElements(Element.Document, Element);

            //  Seismic Supports
            LongitudinalSeismicSupports = new List<SeismicSupport>();

            // Each stored seismic element is wrapped with this attachment as its owner; the three
            // lists are kept apart because later methods handle each kind by its own storage call.
            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllLongitudinalSeismicSupports(Element.Document, Element))
            {
                LongitudinalSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }

            SplayedSeismicSupports = new List<SeismicSupport>();

            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllSplayedSeismicSupports(Element.Document, Element))
            {
                SplayedSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }

            TransverseSeismicSupports = new List<SeismicSupport>();

            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllTransverseSeismicSupports(Element.Document, Element))
            {
                TransverseSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }
        }

        /// <summary>
        /// Builds an attachment from geometry and links worked out by the caller, then writes the
        /// connectables, cutoff elements and point loads to the element's storage. tierList must
        /// not be empty, and this path does not add the instance to dictCollection.
        /// </summary>
        public HangerAttachment(Element element, XYZ attachmentPoint, List<Line> tierList, IDictCollection dictCollection,
            List<Element> cutoffElevationElements, Dictionary<int, List<IConnectable>> connectablesDict,
            Dictionary<int, List<PointLoad>> pointLoadsByTierDict, bool isSingleHanger, IProjectSettings projectSettings)
        {
            AttachmentPoint = new Point(attachmentPoint.X, attachmentPoint.Y, attachmentPoint.Z);
            DictCollection = dictCollection;
            Element = element;
            ElementId = element.Id;
            IsHanger = true;
            IsLocked = false;

            Parameter lockedParameter = element.LookupParameterAssert("Locked", false);

            if (lockedParameter != null)
            {
                int lParamValue = lockedParameter.AsInteger();

                IsLocked = lParamValue.Equals(1) ? true : false;
            }

            // Trusts the caller's flag; unlike the private constructor, no family name is checked,
            // so IsDoubleRodSingleHanger and IsRectangularStrapHanger stay false.
            IsSingleHanger = isSingleHanger;

            Location = new XYZ(attachmentPoint.X, attachmentPoint.Y, tierList.First().Origin.Z);
            TierList = tierList;
            UniqueId = element.UniqueId;

            // A single hanger's rod is at the attachment point; otherwise the rods are the two
            // ends of the first tier line.
            if (isSingleHanger)
            {
                RodLocation1UV = new UV(attachmentPoint.X, attachmentPoint.Y);
            }
            else
            {
                Line tierLine = tierList.First();
                RodLocation1UV = new UV(tierLine.Origin.X, tierLine.Origin.Y);
                // Direction times Length gives the vector from start to end. Example: a tier from
                // (0,0,10) to (2,0,10) gives RodLocation1UV (0,0) and RodLocation2UV (2,0).
                XYZ offsetVector = tierLine.Direction.Normalize() * tierLine.Length;
                RodLocation2UV = RodLocation1UV + new UV(offsetVector.X, offsetVector.Y);
            }

            ElementLocation previousLocation = AttachmentExtensibleStorage.GetPreviousLocation(element);

            // Starts empty and fills through AddConnectable, so each entry is written to storage
            // as well as kept in memory.
            ConnectablesByTierDict = new Dictionary<int, List<IConnectable>>();

            foreach (KeyValuePair<int, List<IConnectable>> kvp in connectablesDict)
            {
                foreach (IConnectable connectable in kvp.Value)
                {
                    AddConnectable(connectable, kvp.Key);
                }
            }

            CutoffElevationElements = cutoffElevationElements;

            // Storage writes happen during construction, so building an instance this way changes
            // the element and needs a writable document.
            AttachmentExtensibleStorage.AddCutoffElevationElements(element, cutoffElevationElements);

            AttachmentExtensibleStorage.SetAllPointLoads(element, pointLoadsByTierDict);

            //  Seismic Supports
            LongitudinalSeismicSupports = new List<SeismicSupport>();

            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllLongitudinalSeismicSupports(Element.Document, Element))
            {
                LongitudinalSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }

            SplayedSeismicSupports = new List<SeismicSupport>();

            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllSplayedSeismicSupports(Element.Document, Element))
            {
                SplayedSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }

            TransverseSeismicSupports = new List<SeismicSupport>();

            foreach (Element seismicSupportElement in AttachmentExtensibleStorage.GetAllTransverseSeismicSupports(Element.Document, Element))
            {
                TransverseSeismicSupports.Add(new SeismicSupport(seismicSupportElement, this, projectSettings));
            }

            // Direction is the instance transform's Y basis, or zero when the element is not a
            // point-located family instance.
            Direction = XYZ.Zero;

            if (element.Location is LocationPoint && element is FamilyInstance)
            {
                Direction = (element as FamilyInstance).GetTransform().BasisY;
            }
        }

        /// <summary>
        /// Creates the tier list on first use and appends without a duplicate check, so adding the
        /// same connectable twice stores it twice in memory and passes it to storage twice.
        /// </summary>
        public void AddConnectable(IConnectable connectable, int tierId)
        {
            if (!ConnectablesByTierDict.ContainsKey(tierId))
            {
                ConnectablesByTierDict.Add(tierId, new List<IConnectable>());
            }

            ConnectablesByTierDict[tierId].Add(connectable);
            AttachmentExtensibleStorage.AddConnectable(Element, connectable, tierId);
        }

        /// <summary>
        /// Writes the element list to storage first, then appends to the in-memory list; the other
        /// two Add methods follow the same order for their own kind.
        /// </summary>
        public void AddLongitudinalSeismicSupports(List<SeismicSupport> seismicSupports)
        {
            AttachmentExtensibleStorage.AddLongitudinalSeismicSupportElements(Element, seismicSupports.Select(x => x.Element).ToList());

            foreach (SeismicSupport seismicSupport in seismicSupports)
            {
                LongitudinalSeismicSupports.Add(seismicSupport);
            }
        }

        public void AddSplayedSeismicSupports(List<SeismicSupport> seismicSupports)
        {
            AttachmentExtensibleStorage.AddSplayedSeismicSupportElements(Element, seismicSupports.Select(x => x.Element).ToList());

            foreach (SeismicSupport seismicSupport in seismicSupports)
            {
                SplayedSeismicSupports.Add(seismicSupport);
            }
        }

        public void AddTransverseSeismicSupports(List<SeismicSupport> seismicSupports)
        {
            AttachmentExtensibleStorage.AddTransverseSeismicSupportElements(Element, seismicSupports.Select(x => x.Element).ToList());

            foreach (SeismicSupport seismicSupport in seismicSupports)
            {
                TransverseSeismicSupports.Add(seismicSupport);
            }
        }

        /// <summary>
        /// Writes the combined prefab summary to the Seismic Supports parameter; families without
        /// that parameter are left alone.
        /// </summary>
        public void SetSeismicSupportParameterValue()
        {
            Parameter seismicSupportParameter = Element.LookupParameter("Seismic Supports", false);

            if (seismicSupportParameter != null)
            {
                string parameterValue = GetFormattedSeismicSupportsString(LongitudinalSeismicSupports, SplayedSeismicSupports, TransverseSeismicSupports);
                seismicSupportParameter.SetParameterValueWithRetry(parameterValue, numberOfRetries: 4);
            }
        }

        public Point AttachmentPoint { get; private set; }

        /// <summary>
        /// tierIndex is 1-based: it picks the tier's elevation parameter and TierList[tierIndex -
        /// 1]. The offset is added to the hanger parameter and to every seismic support, whatever
        /// tier those supports belong to.
        /// </summary>
        public void ChangeTierElevation(int tierIndex, double elevationChange)
        {
            Parameter elevationParameter = null;

            // Tier 1 prefers Attachment 1 Elevation and falls back to the generated parameter
            // name, which covers families that name the first tier either way.
            if (tierIndex.Equals(1))
            {
                elevationParameter = Element.LookupParameter("Attachment 1 Elevation", false);

                if (elevationParameter == null)
                {
                    elevationParameter = Element.LookupParameter(ParameterName.GetAttachmentElevationParameterName(tierIndex), false);
                }
            }
            else
            {
                elevationParameter = Element.LookupParameter(ParameterName.GetAttachmentElevationParameterName(tierIndex), false);
            }

            // A tier with no elevation parameter under either name makes this line throw before
            // anything is changed.
            elevationParameter.SetParameterValueWithRetry(elevationParameter.AsDouble() + elevationChange, numberOfRetries: 4);

            // Each support keeps its own Attachment 1 Elevation, so it is shifted by the same
            // amount to stay level with the hanger tier.
            foreach (SeismicSupport seismicSupport in LongitudinalSeismicSupports)
            {
                Parameter supportElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);

                supportElevationParameter.SetParameterValueWithRetry(supportElevationParameter.AsDouble() + elevationChange, numberOfRetries: 4);
            }

            foreach (SeismicSupport seismicSupport in TransverseSeismicSupports)
            {
                Parameter supportElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);

                supportElevationParameter.SetParameterValueWithRetry(supportElevationParameter.AsDouble() + elevationChange, numberOfRetries: 4);
            }

            foreach (SeismicSupport seismicSupport in SplayedSeismicSupports)
            {
                Parameter supportElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);

                supportElevationParameter.SetParameterValueWithRetry(supportElevationParameter.AsDouble() + elevationChange, numberOfRetries: 4);
            }

            //
            // Update the tier list line
            //
            XYZ newOrigin = (TierList[tierIndex - 1].Origin + XYZ.BasisZ * elevationChange);
            // The tier line is rebuilt with the same direction and length from an origin raised by
            // elevationChange. Example: a change of 0.5 moves a tier at Z 10 to Z 10.5. A null
            // result keeps the old line.
            Line newLine = newOrigin.CreateLineBounded(newOrigin + TierList[tierIndex - 1].Direction * TierList[tierIndex - 1].Length, true);

            if (newLine != null)
            {
                TierList[tierIndex - 1] = newLine;
            }
        }

        /// <summary>
        /// Built fresh from the element on each read, so it always reflects the element's present
        /// position.
        /// </summary>
        public ElementLocation CurrentLocation
        {
            get
            {
                return new ElementLocation(Element);
            }
        }

        /// <summary>
        /// Collects the Prefab ID of every support, transverse first, then longitudinal, then
        /// splayed, and joins the distinct IDs with commas, adding the count in brackets when an ID
        /// repeats. Empty input gives an empty string.
        /// </summary>
        public static string GetFormattedSeismicSupportsString(List<SeismicSupport> longitudinalSeismicSupports, 
            List<SeismicSupport> splayedSeismicSupports, List<SeismicSupport> transverseSeismicSupports)
        {
            // Gather all Prefab IDs
            List<string> prefabIds = new List<string>();

            foreach (SeismicSupport seismicSupport in transverseSeismicSupports)
            {
                // LookupParameterAssert is used here with no second argument, unlike the calls
                // elsewhere that pass false.
                Parameter prefabIdParameter = seismicSupport.Element.LookupParameterAssert("Prefab ID");
                prefabIds.Add(prefabIdParameter.AsString());
            }

            foreach (SeismicSupport seismicSupport in longitudinalSeismicSupports)
            {
                Parameter prefabIdParameter = seismicSupport.Element.LookupParameterAssert("Prefab ID");
                prefabIds.Add(prefabIdParameter.AsString());
            }

            foreach (SeismicSupport seismicSupport in splayedSeismicSupports)
            {
                Parameter prefabIdParameter = seismicSupport.Element.LookupParameterAssert("Prefab ID");
                prefabIds.Add(prefabIdParameter.AsString());
            }

            // Construct string
            string latString = "";

            // Counts occurrences per prefab ID; entries come out in the dictionary's enumeration
            // order.
            Dictionary<string, int> occurances = new Dictionary<string, int>();

            foreach (var element in prefabIds)
            {
                if (!occurances.ContainsKey(element))
                {
                    occurances[element] = 0;
                }

                occurances[element]++;
            }

            if (occurances.Count > 0)
            {
                bool first = true;

                // Example: IDs A, B, A give counts A=2 and B=1, which produce "A[2],B". The first
                // flag keeps a comma from leading the string.
                foreach (KeyValuePair<string, int> kvp in occurances)
                {
                    if (first)
                    {
                        first = false;
                    }
                    else
                    {
                        latString += ",";
                    }

                    if (kvp.Value > 1)
                    {
                        latString += string.Format("{0}[{1}]", kvp.Key, kvp.Value);
                    }
                    else
                    {
                        latString += kvp.Key;
                    }
                }
            }

            return latString;
        }

        /// <summary>
        /// True only when the load result parameter holds text containing the anchor/rod or
        /// lower-attachment failure text; anchor zone failure on its own, an empty value or a
        /// missing parameter give false.
        /// </summary>
        public bool IsOverloaded()
        {
            if (Element != null)
            {
                Parameter parameter = Element.LookupParameter("Load Result DEWALT", true);

                if (parameter != null)
                {
                    string failureString = parameter.AsString();

                    if (!string.IsNullOrEmpty(failureString))
                    {
                        // Test for broken rod/anchor
                        if (failureString.Contains(AnchorOrRodFailure) || failureString.Contains(LowerAttachmentFailure))
                        {
                            return true;
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// True when any of the three seismic lists holds at least one support.
        /// </summary>
        public bool IsSeismic
        {
            get
            {
                return LongitudinalSeismicSupports.Any() || SplayedSeismicSupports.Any() || TransverseSeismicSupports.Any();
            }
        }

        public bool IsSingleHanger { get; private set; }

        public bool IsDoubleRodSingleHanger { get; set; }

        public bool IsRectangularStrapHanger { get; set; }

        /// <summary>
        /// Moves the hanger, shifts its tier lines by the same vector and drags its seismic
        /// supports along, then saves the new position as PreviousLocation.
        /// </summary>
        public void Move(XYZ xyTranslation, ICollection<ElementId> modifiedElementIds)
        {
            Element.Location.Move(xyTranslation);

            for (int i = 0; i < TierList.Count; i++)
            {
                XYZ newOrigin = TierList[i].Origin + xyTranslation;
                // Rebuilds each tier line at the shifted origin with unchanged direction and
                // length; a null result keeps the old line.
                Line newLine = newOrigin.CreateLineBounded(newOrigin + TierList[i].Direction * TierList[i].Length, true);

                if (newLine != null)
                {
                    TierList[i] = newLine;
                }
            }

            foreach (SeismicSupport seismic in LongitudinalSeismicSupports)
            {
                // Supports whose ids are in modifiedElementIds are skipped, so an element the
                // caller reports as already changed is not shifted a second time.
                if (!modifiedElementIds.Contains(seismic.Element.Id))
                {
                    seismic.Element.Location.Move(xyTranslation);
                }
            }

            foreach (SeismicSupport seismic in TransverseSeismicSupports)
            {
                if (!modifiedElementIds.Contains(seismic.Element.Id))
                {
                    seismic.Element.Location.Move(xyTranslation);
                }
            }

            foreach (SeismicSupport seismic in SplayedSeismicSupports)
            {
                if (!modifiedElementIds.Contains(seismic.Element.Id))
                {
                    seismic.Element.Location.Move(xyTranslation);
                }
            }

            // Persists the post-move position to storage through the PreviousLocation setter.
            PreviousLocation = CurrentLocation;
        }

        public Dictionary<int, List<IConnectable>> ConnectablesByTierDict { get; set; }

        public List<Element> CutoffElevationElements { get; set; }

        /// <summary>
        /// Deletes every seismic support and then the hanger. A locked support goes to
        /// postLockFailureFunction instead of being deleted, but when that callback is null, locked
        /// supports are deleted too.
        /// </summary>
        public void Delete(Action<ElementId> postLockFailureFunction)
        {
            foreach (SeismicSupport seismicSupport in LongitudinalSeismicSupports)
            {
                if (seismicSupport.IsLocked && postLockFailureFunction != null)
                {
                    postLockFailureFunction(seismicSupport.Element.Id);
                }
                else
                {
                    seismicSupport.Element.Document.Delete(seismicSupport.Element.Id);
                }
            }

            foreach (SeismicSupport seismicSupport in SplayedSeismicSupports)
            {
                if (seismicSupport.IsLocked && postLockFailureFunction != null)
                {
                    postLockFailureFunction(seismicSupport.Element.Id);
                }
                else
                {
                    seismicSupport.Element.Document.Delete(seismicSupport.Element.Id);
                }
            }

            foreach (SeismicSupport seismicSupport in TransverseSeismicSupports)
            {
                if (seismicSupport.IsLocked && postLockFailureFunction != null)
                {
                    postLockFailureFunction(seismicSupport.Element.Id);
                }
                else
                {
                    seismicSupport.Element.Document.Delete(seismicSupport.Element.Id);
                }
            }

            // The hanger is deleted last, after the supports tied to it have been handled.
            Element.Document.Delete(Element.Id);
        }

        public IDictCollection DictCollection { get; set; }

        public XYZ Direction { get; private set; }

        public ElementId ElementId { get; private set; }

        public Element Element { get; private set; }

        public bool IsHanger { get; private set; }

        public bool IsLocked { get; private set; }

        public XYZ Location { get; private set; }

        public UV RodLocation1UV { get; private set; }

        public UV RodLocation2UV { get; private set; }

        public List<SeismicSupport> LongitudinalSeismicSupports { get; set; }

        /// <summary>
        /// Not cached in a field: every get and set goes straight to the element's extensible
        /// storage.
        /// </summary>
        public ElementLocation PreviousLocation
        {
            get
            {
                return AttachmentExtensibleStorage.GetPreviousLocation(Element);
            }
            set
            {
                AttachmentExtensibleStorage.SetPreviousLocation(Element, value);
            }
        }

        /// <summary>
        /// Clears every tier of connectables in memory and in storage. When asked, it first tells
        /// each connectable to drop this attachment, passing false so the connectable does not call
        /// back into this instance while its dictionary is being enumerated.
        /// </summary>
        public void RemoveAllConnectables(bool isRemoveAttachmentFromConnectables)
        {
            //
            // Remove this instances unique id and itself from all associated IConnectables
            //
            if (isRemoveAttachmentFromConnectables)
            {
                foreach (int tierId in ConnectablesByTierDict.Keys)
                {
                    foreach (IConnectable connectable in ConnectablesByTierDict[tierId])
                    {
                        ((ConnectableBase)connectable).RemoveAttachment(UniqueId, isRemoveConnectableFromAttachment: false);
                    }
                }
            }

            ConnectablesByTierDict.Clear();
            AttachmentExtensibleStorage.RemoveAllConnectables(Element);
        }

        /// <summary>
        /// Removes only the first connectable with the given UniqueId, searching tiers in key
        /// order, and returns right after; an unknown id changes nothing.
        /// </summary>
        public void RemoveConnectable(string connectableUniqueId, bool isRemoveAttachmentFromConnectable)
        {
            foreach (int tierId in ConnectablesByTierDict.Keys)
            {
                IConnectable connectable = ConnectablesByTierDict[tierId]
                    .Where(c => c.UniqueId == connectableUniqueId).FirstOrDefault();

                if (connectable != null)
                {
                    if (isRemoveAttachmentFromConnectable && connectable is ConnectableBase)
                    {
                        (connectable as ConnectableBase).RemoveAttachment(UniqueId, isRemoveConnectableFromAttachment: false);
                    }

                    // The in-memory and stored entries are both removed before returning; the
                    // reverse call to the connectable passes false so it does not come back here.
                    ConnectablesByTierDict[tierId].Remove(connectable);
                    AttachmentExtensibleStorage.RemoveConnectable(Element, connectableUniqueId);

                    return;
                }
            }
        }

        /// <summary>
        /// Looks for the id in all three lists and removes each match from memory and storage, so
        /// an id listed under more than one kind is removed from each.
        /// </summary>
        public void RemoveSeismicSupport(string seismicSupportUniqueId)
        {
            SeismicSupport seismicSupport = LongitudinalSeismicSupports.Find(new Predicate<SeismicSupport>(delegate (SeismicSupport s) 
            { return s.UniqueId.Equals(seismicSupportUniqueId); }));

            if (seismicSupport != null)
            {
                LongitudinalSeismicSupports.Remove(seismicSupport);
                AttachmentExtensibleStorage.RemoveLongitudinalSeismicSupport(Element, seismicSupport.UniqueId);
            }

            seismicSupport = SplayedSeismicSupports.Find(new Predicate<SeismicSupport>(delegate (SeismicSupport s) 
            { return s.UniqueId.Equals(seismicSupportUniqueId); }));

            if (seismicSupport != null)
            {
                SplayedSeismicSupports.Remove(seismicSupport);
                AttachmentExtensibleStorage.RemoveSplayedSeismicSupport(Element, seismicSupport.UniqueId);
            }

            seismicSupport = TransverseSeismicSupports.Find(new Predicate<SeismicSupport>(delegate (SeismicSupport s) 
            { return s.UniqueId.Equals(seismicSupportUniqueId); }));

            if (seismicSupport != null)
            {
                TransverseSeismicSupports.Remove(seismicSupport);
                AttachmentExtensibleStorage.RemoveTransverseSeismicSupport(Element, seismicSupport.UniqueId);
            }
        }

        /// <summary>
        /// Empties all three seismic lists and their storage records, then clears the Seismic
        /// Supports parameter to an empty string.
        /// </summary>
        public void RemoveAllSeismicSupports()
        {
            // Items are gathered into l and removed after each loop, because removing from a List
            // during its own foreach throws.
            List<SeismicSupport> l = new List<SeismicSupport>();

            foreach (SeismicSupport s in LongitudinalSeismicSupports)
            {
                l.Add(s);
                AttachmentExtensibleStorage.RemoveLongitudinalSeismicSupport(Element, s.UniqueId);
            }

            l.ForEach(delegate (SeismicSupport x) { LongitudinalSeismicSupports.Remove(x); });
            l.Clear();

            foreach (SeismicSupport s in SplayedSeismicSupports)
            {
                l.Add(s);
                AttachmentExtensibleStorage.RemoveSplayedSeismicSupport(Element, s.UniqueId);
            }

            l.ForEach(delegate (SeismicSupport x) { SplayedSeismicSupports.Remove(x); });
            l.Clear();

            foreach (SeismicSupport s in TransverseSeismicSupports)
            {
                l.Add(s);
                AttachmentExtensibleStorage.RemoveTransverseSeismicSupport(Element, s.UniqueId);
            }

            l.ForEach(delegate (SeismicSupport x) { TransverseSeismicSupports.Remove(x); });

            // LookupParameterAssert is used here, so a family without the Seismic Supports
            // parameter is not skipped quietly as it is in SetSeismicSupportParameterValue.
            Parameter seismicSupportParameter = Element.LookupParameterAssert("Seismic Supports", false);

            seismicSupportParameter.SetParameterValueWithRetry(string.Empty, numberOfRetries: 4);
        }

        public List<Line> TierList { get; private set; }

        /// <summary>
        /// Flips a tier's strut between sitting under and over its connectables by moving the
        /// tier's elevation by the tallest connectable's outer size and setting its facing-down
        /// flag. Tiers with no connectables, or connectables on Both sides, are left untouched.
        /// </summary>
        public void ToggleStrutOrientation(int tierId, double hangerVerticalProximity, out bool warning)
        {
            warning = false;

            //
            // Determine if flipped up or down
            //
            if (ConnectablesByTierDict.ContainsKey(tierId))
            {
                // The tallest entry by Height plus twice WrapThickness sets the shift. Example:
                // heights 0.5 and 0.4 with wrap 0.05 give 0.6 and 0.5, so maxHeight is 0.6.
                IConnectable connectable = ConnectablesByTierDict[tierId]
                    .OrderByDescending(c => c.Height + c.WrapThickness * 2.0).First();

                double maxHeight = connectable.Height + connectable.WrapThickness * 2.0;

                ConnectablesTierLocation connectablesTierLocation = GetConnectablesTierLocation(tierId);

                switch (connectablesTierLocation)
                {
                    // Connectables above the strut: the tier rises by maxHeight to their tops and
                    // is marked facing down (1).
                    case ConnectablesTierLocation.Above:
                        {
                            Parameter hangerElevationParameter = Element.LookupParameterAssert(ParameterName.GetAttachmentElevationParameterName(tierId), false);
                            double oldElevationValue = hangerElevationParameter.AsDouble();
                            double newElevationValue = hangerElevationParameter.AsDouble() + maxHeight;

                            hangerElevationParameter.SetParameterValueWithRetry(newElevationValue, numberOfRetries: 4);

                            Parameter facingDownParameter = Element.LookupParameterAssert(ParameterName.GetAttachmentFacingDownParameterName(tierId), false);
                            facingDownParameter.SetParameterValueWithRetry(1, numberOfRetries: 4);

                            // Only supports on this tier move, each by the same maxHeight, so they
                            // stay level with the tier.
                            foreach (SeismicSupport seismicSupport in LongitudinalSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() + maxHeight, numberOfRetries: 4);
                            }

                            foreach (SeismicSupport seismicSupport in TransverseSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() + maxHeight, numberOfRetries: 4);
                            }

                            foreach (SeismicSupport seismicSupport in SplayedSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() + maxHeight, numberOfRetries: 4);
                            }

                            // Warns when a connectable's top does not land within
                            // hangerVerticalProximity of the new elevation. Example: old 8.0, new
                            // 8.6, a connectable sized 0.5 gives |8.5 - 8.6| = 0.1, which warns
                            // for a proximity below 0.1. The return comes after the parameters are
                            // already written.
                            foreach (IConnectable otherConnectable in ConnectablesByTierDict[tierId])
                            {
                                if (Math.Abs(oldElevationValue + otherConnectable.Height + otherConnectable.WrapThickness * 2.0 - newElevationValue) > hangerVerticalProximity)
                                {
                                    warning = true;
                                    return;
                                }
                            }

                            break;
                        }
                    // Connectables below the strut: the tier drops by maxHeight and the
                    // facing-down flag is set to 0.
                    case ConnectablesTierLocation.Below:
                        {
                            Parameter hangerElevationParameter = Element.LookupParameterAssert(ParameterName.GetAttachmentElevationParameterName(tierId), false);
                            double oldElevationValue = hangerElevationParameter.AsDouble();
                            double newElevationValue = hangerElevationParameter.AsDouble() - maxHeight;

                            hangerElevationParameter.SetParameterValueWithRetry(newElevationValue, numberOfRetries: 4);

                            Parameter facingDownParameter = Element.LookupParameterAssert(ParameterName.GetAttachmentFacingDownParameterName(tierId), false);
                            facingDownParameter.SetParameterValueWithRetry(0, numberOfRetries: 4);

                            foreach (SeismicSupport seismicSupport in LongitudinalSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() - maxHeight, numberOfRetries: 4);
                            }

                            foreach (SeismicSupport seismicSupport in TransverseSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() - maxHeight, numberOfRetries: 4);
                            }

                            foreach (SeismicSupport seismicSupport in SplayedSeismicSupports.Where(s => s.TierID.Equals(tierId)))
                            {
                                Parameter supporElevationParameter = seismicSupport.Element.LookupParameterAssert("Attachment 1 Elevation", false);
                                supporElevationParameter.SetParameterValueWithRetry(supporElevationParameter.AsDouble() - maxHeight, numberOfRetries: 4);
                            }

                            foreach (IConnectable otherConnectable in ConnectablesByTierDict[tierId])
                            {
                                // Mirrors the Above check: the connectable's bottom, old elevation
                                // minus its size, is compared with the new elevation.
                                if (Math.Abs(oldElevationValue - (otherConnectable.Height + otherConnectable.WrapThickness * 2.0) - newElevationValue) > hangerVerticalProximity)
                                {
                                    warning = true;
                                    return;
                                }
                            }

                            break;
                        }
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Classifies a tier by asking each ConnectableBase whether it sits above this hanger.
        /// Connectables of other types are ignored, and a missing tier or a tier with no
        /// ConnectableBase entries returns Above.
        /// </summary>
        public ConnectablesTierLocation GetConnectablesTierLocation(int tierId)
        {
            ConnectablesTierLocation tierLocation = ConnectablesTierLocation.Above;

            if (ConnectablesByTierDict.ContainsKey(tierId))
            {
                bool isAboveHangerFound = ConnectablesByTierDict[tierId]
                    .Where(c => c is ConnectableBase)
                    .Cast<ConnectableBase>()
                    .Where(c => c.GetIsAboveHangerAttachment(this))
                    .Any();

                bool isBelowHangerFound = ConnectablesByTierDict[tierId]
                    .Where(c => c is ConnectableBase)
                    .Cast<ConnectableBase>()
                    .Where(c => !c.GetIsAboveHangerAttachment(this))
                    .Any();

                if (isAboveHangerFound && isBelowHangerFound)
                {
                    tierLocation = ConnectablesTierLocation.Both;
                }
                else if (isAboveHangerFound)
                {
                    tierLocation = ConnectablesTierLocation.Above;
                }
                else if (isBelowHangerFound)
                {
                    tierLocation = ConnectablesTierLocation.Below;
                }
            }

            return tierLocation;
        }

        /// <summary>
        /// Returns twice the tier's strut Profile Height when the strut set on the hanger type for
        /// that tier is marked Double Strut; otherwise 0. Only multi-tier hangers, neither single
        /// nor double-rod single, are checked.
        /// </summary>
        public double GetDoubleStrutProfileHeight(int tierID)
        {
            double profileHeight = 0.0;

            if (!IsSingleHanger && !IsDoubleRodSingleHanger)
            {
                Element attachmentType = Element.Document.GetElement(Element.GetTypeId());

                if (attachmentType != null)
                {
                    Parameter tierParameter = attachmentType.LookupParameter(ParameterName.GetAttachmentParameterName(tierID), false);

                    if (tierParameter != null)
                    {
                        // The tier parameter on the hanger type points to the strut element; an
                        // invalid id or missing element yields 0.
                        ElementId tierElementId = tierParameter.AsElementId();

                        if (tierElementId != ElementId.InvalidElementId)
                        {
                            Element tierElement = Element.Document.GetElement(tierElementId);

                            if (tierElement != null)
                            {
                                if (tierElement.LookupParameterAssert("Double Strut", false).AsInteger().Equals(1))
                                {
                                    profileHeight = tierElement.LookupParameterAssert("Profile Height", false).AsDouble() * 2.0;
                                }
                            }
                        }
                    }
                }
            }

            return profileHeight;
        }

        /// <summary>
        /// Reads Support Diameter from the rod element that the hanger type assigns to the
        /// support's side, or 0 when any link is missing or the support type is not handled.
        /// </summary>
        public double GetSupportDiameter(SeismicSupport.SupportTypes supportType)
        {
            double supportDiameter = 0.0;

            Element attachmentType = Element.Document.GetElement(Element.GetTypeId());

            if (attachmentType != null)
            {
                string supportParameterName = string.Empty;

                switch (supportType)
                {
                    // Longitudinal front, back and left positions and the left transverse support
                    // use rod 1.
                    case SeismicSupport.SupportTypes.BackLeftLongitudinal:
                    case SeismicSupport.SupportTypes.BackLongitudinal:
                    case SeismicSupport.SupportTypes.FrontLeftLongitudinal:
                    case SeismicSupport.SupportTypes.FrontLongitudinal:
                    case SeismicSupport.SupportTypes.LeftTransverse:
                        supportParameterName = "Support 1";
                        break;
                    // Right-side supports use rod 2, except on a single hanger, which has only one
                    // rod and so maps to Support 1.
                    case SeismicSupport.SupportTypes.BackRightLongitudinal:
                    case SeismicSupport.SupportTypes.FrontRightLongitudinal:
                    case SeismicSupport.SupportTypes.RightTransverse:
                        supportParameterName = "Support 2";

                        if (IsSingleHanger)
                        {
                            supportParameterName = "Support 1";
                        }
                        break;
                    default:
                        return supportDiameter;
                }

                Parameter supportParameter = attachmentType.LookupParameter(supportParameterName, false);

                if (supportParameter != null)
                {
                    ElementId supportElementId = supportParameter.AsElementId();

                    if (supportElementId != ElementId.InvalidElementId)
                    {
                        Element supportElement = Element.Document.GetElement(supportElementId);

                        if (supportElement != null)
                        {
                            Parameter supportDiameterParameter = supportElement.LookupParameter("Support Diameter", false);

                            if (supportDiameterParameter != null)
                            {
                                supportDiameter = supportDiameterParameter.AsDouble();
                            }
                        }
                    }
                }
            }

            return supportDiameter;
        }

        public List<SeismicSupport> SplayedSeismicSupports { get; set; }

        public List<SeismicSupport> TransverseSeismicSupports { get; set; }

        public string UniqueId { get; private set; }

        /// <summary>
        /// Rewrites anchor cutoff elevations relative to the host level and passes the adjustments
        /// to every seismic support. Nothing happens unless the document is modifiable and
        /// levelCutoffAdjustments is not null; adjustments are keyed by level UniqueId.
        /// </summary>
        public void UpdateReferenceElevations(Dictionary<string, double> levelCutoffAdjustments)
        {
            if (Element != null && Element.Document != null && Element.Document.IsModifiable && levelCutoffAdjustments != null)
            {
                FamilyInstance attachmentInstance = Element as FamilyInstance;

                // The anchor parameters are only touched when the hanger is hosted on a Level, but
                // the seismic supports below are updated either way.
                if (attachmentInstance != null
                    && attachmentInstance.Host is Level)
                {
                    Level hostLevel = attachmentInstance.Host as Level;

                    //
                    // Cutoff Elevation (Anchor 1 Elevation)
                    //
                    if (CutoffElevationElements.Count > 0)
                    {
                        Level firstCutoffLevel = CutoffElevationElements[0] as Level;

                        if (firstCutoffLevel != null && levelCutoffAdjustments.ContainsKey(firstCutoffLevel.UniqueId))
                        {
                            //
                            // Get LMS Cut Off elevation parameter for anchors 1 if parameter exists
                            //
                            Parameter cutOffElevationParameter = Element.LookupParameter("Anchor 1 Elevation", false);

                            if (cutOffElevationParameter != null)
                            {
                                //
                                // Set the level's Cut Off Elevation
                                //
                                double cutOffElevation = levelCutoffAdjustments[firstCutoffLevel.UniqueId] - hostLevel.ProjectElevation;

                                // Writes only when the parameter has no value or holds a different
                                // number, which avoids a parameter change when nothing moved.
                                if (!cutOffElevationParameter.HasValue || cutOffElevationParameter.AsDouble() != cutOffElevation)
                                {
                                    cutOffElevationParameter.SetParameterValueWithRetry(cutOffElevation, numberOfRetries: 4);
                                }
                            }
                        }

                        // The second cutoff element, when it is a level, drives Anchor 2 Elevation
                        // the same way.
                        if (CutoffElevationElements.Count > 1)
                        {
                            Level secondCutoffLevel = CutoffElevationElements[1] as Level;

                            if (secondCutoffLevel != null && levelCutoffAdjustments.ContainsKey(secondCutoffLevel.UniqueId))
                            {
                                //
                                // Get LMS Cut Off elevation parameter for anchors 2 if parameter exists
                                //
                                Parameter cutOffElevationParameter = Element.LookupParameter("Anchor 2 Elevation", false);

                                if (cutOffElevationParameter != null)
                                {
                                    //
                                    // Set the level's Cut Off Elevation
                                    //
                                    double cutOffElevation = levelCutoffAdjustments[secondCutoffLevel.UniqueId] - hostLevel.ProjectElevation;

                                    if (!cutOffElevationParameter.HasValue || cutOffElevationParameter.AsDouble() != cutOffElevation)
                                    {
                                        cutOffElevationParameter.SetParameterValueWithRetry(cutOffElevation, numberOfRetries: 4);
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (SeismicSupport seismicSupport in TransverseSeismicSupports)
                {
                    seismicSupport.UpdateReferenceElevations(levelCutoffAdjustments);
                }

                foreach (SeismicSupport seismicSupport in LongitudinalSeismicSupports)
                {
                    seismicSupport.UpdateReferenceElevations(levelCutoffAdjustments);
                }

                foreach (SeismicSupport seismicSupport in SplayedSeismicSupports)
                {
                    seismicSupport.UpdateReferenceElevations(levelCutoffAdjustments);
                }
            }
        }

        /// <summary>
        /// True when the family name, upper-cased, starts with the trapeze prefix; a non-family
        /// element or a missing symbol or family gives false.
        /// </summary>
        private bool IsTrapeze()
        {
            FamilyInstance familyInstance = Element as FamilyInstance;

            if (familyInstance != null && familyInstance.Symbol != null && familyInstance.Symbol.Family != null)
            {
                string familyTypeName = familyInstance.Symbol.Family.Name;

                if (!string.IsNullOrEmpty(familyTypeName) && familyTypeName.ToUpper()
                    .StartsWith("DEWALT RT"))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
