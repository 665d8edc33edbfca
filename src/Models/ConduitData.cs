/*
 * Captures a snapshot of an element's runtime type name, its bounding box and the parameter values
 * listed in the application's clean-up settings. The snapshot can later be matched to another
 * element by position. FindNearestConduitData compares bounding-box midpoints among snapshots of
 * the same type name and returns the closest one within a tolerance.
 */
using Autodesk.Revit.DB;

using Calrerel.Stratus.Works.Revit.Helpers;

using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Models
{
    public class ConduitData
    {
        public List<ConduitParameter> Parameters { get; set; }

        public XYZ BoundsMin { get; private set; }

        public XYZ BoundsMax { get; private set; }

        public string TypeName { get; set; }

        public ConduitData(Element element)
        {
            TypeName = element.GetType().Name;

            // When the bounding box is null, both bounds stay null and FindNearestConduitData
            // skips this snapshot.
            BoundingBoxXYZ boundingBox = element.get_BoundingBox(null);
            if (boundingBox != null)
            {
                BoundsMin = boundingBox.Min;
                BoundsMax = boundingBox.Max;
            }

            Parameters = new List<ConduitParameter>();
            ReadParameters(element);
        }

        private void ReadParameters(Element element)
        {
            foreach (SetupParameter p in WorksApplication.SettingsViewModel.RevitDependentSettings.AllCleanUpParameters)
            {
                // A 36-character ID is taken as a hyphenated GUID and matched only against shared
                // parameters. Any other ID is compared, as text, with the integer id of a
                // non-shared parameter. Only the first matching parameter per setting is recorded.
                bool isGuid = p.ID.Length == 36;
                Guid guid = Guid.Empty;
                if (isGuid)
                {
                    guid = new Guid(p.ID);
                }

                foreach (Parameter param in element.Parameters)
                {
                    if (isGuid && param.IsShared && param.GUID == guid || !isGuid && !param.IsShared && param.Id.IntegerValue.ToString() == p.ID)
                    {
                        string guidString = "";
                        if (param.IsShared)
                        {
                            guidString = param.GUID.ToString();
                        }

                        Parameters.Add(new ConduitParameter(param.Id.IntegerValue.ToString(), guidString, param.Definition.Name, ParameterHelper.GetParameterValue(param)));
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// For example, midpoints (0,0,0) and (0.1,0.2,0) are about 0.224 apart, within the default
        /// 0.25, so that snapshot is returned; at 0.3 apart the result is null. Distances are in
        /// Revit internal feet. An empty list, or one with no snapshot of the same type name and
        /// with bounds, also gives null.
        /// </summary>
        public static ConduitData FindNearestConduitData(List<ConduitData> conduitDataList, Element element, double tolerance = 0.25)
        {
            ConduitData nearestConduitData = null;

            BoundingBoxXYZ elementBounds = element.get_BoundingBox(null);
            XYZ midPoint = GetMidPoint(elementBounds.Min, elementBounds.Max);
            string elementType = element.GetType().Name;

            List<KeyValuePair<int, double>> nearestSizeIndexList = new List<KeyValuePair<int, double>>();
            for (int i = 0; i < conduitDataList.Count; i++)
            {
                ConduitData cd = conduitDataList[i];
                if (cd.TypeName == elementType && cd.BoundsMin != null && cd.BoundsMax != null)
                {
                    XYZ cdMidPoint = GetMidPoint(cd.BoundsMin, cd.BoundsMax);
                    XYZ pt = midPoint - cdMidPoint;
                    nearestSizeIndexList.Add(new KeyValuePair<int, double>(i, pt.GetLength()));
                }
            }

            if (nearestSizeIndexList.Count > 0)
            {
                // OrderBy is stable, so when two snapshots are equally close the one earlier in
                // the list wins.
                KeyValuePair<int, double> nearest = nearestSizeIndexList.OrderBy(x => x.Value).First();
                if (nearest.Value <= tolerance)
                {
                    nearestConduitData = conduitDataList[nearest.Key];
                }
            }

            return nearestConduitData;
        }

        private static XYZ GetMidPoint(XYZ a, XYZ b)
        {
            return new XYZ((a.X + b.X) / 2, (a.Y + b.Y) / 2, (a.Z + b.Z) / 2);
        }
    }
}
