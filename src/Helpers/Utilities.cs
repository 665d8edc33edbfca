using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Text.RegularExpressions;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.DB.Mechanical;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using DocumentFormat.OpenXml.Packaging;
using ExcelDataReader;
using Cell = DocumentFormat.OpenXml.Spreadsheet.Cell;
using CellValue = DocumentFormat.OpenXml.Spreadsheet.CellValue;
using CellValues = DocumentFormat.OpenXml.Spreadsheet.CellValues;
using InlineString = DocumentFormat.OpenXml.Spreadsheet.InlineString;
using Row = DocumentFormat.OpenXml.Spreadsheet.Row;
using Sheet = DocumentFormat.OpenXml.Spreadsheet.Sheet;
using SheetData = DocumentFormat.OpenXml.Spreadsheet.SheetData;
using Text = DocumentFormat.OpenXml.Spreadsheet.Text;
using TextBox = System.Windows.Controls.TextBox;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    /// <summary>
    /// Shared helpers of the conduit split, data manager, auto-number and bend sheet jobs. Lengths
    /// are in feet unless a name says inches or millimetres.
    /// </summary>
    public static class Utilities
    {
        #region Document and element access

        /// <summary>
        /// True when the conduit's type is drawn with fittings (bends and couplings as families).
        /// </summary>
        public static bool IsWithFitting(this Conduit conduit)
        {
            return (conduit.Document.GetElement(conduit.GetTypeId()) as ConduitType)?.IsWithFitting == true;
        }

        /// <summary>
        /// "Imperial" when the project formats lengths in feet or inches (the text carries ' or "),
        /// else "Metric". On success the value is also stored as GlobalSettings.ProjStandard, which
        /// is why most commands call this without reading the result.
        /// </summary>
        public static MethodResult<string> GetProjectStandard(Document doc)
        {
            var result = new MethodResult<string> { MethodName = nameof(GetProjectStandard) };
            try
            {
                string oneFoot = UnitFormatUtils.Format(doc.GetUnits(), SpecTypeId.Length, 1.0, false) ?? string.Empty;
                result.Value = (oneFoot.Contains("'") || oneFoot.Contains("\"")) ? "Imperial" : "Metric";
                result.Status = MethodResultStatus.Success;
                if (WorksApplication.SettingsViewModel?.GlobalSettings != null)
                {
                    WorksApplication.SettingsViewModel.GlobalSettings.ProjStandard = result.Value;
                }
            }
            catch (Exception ex)
            {
                result.Status = MethodResultStatus.FailedWithExceptions;
                result.ExceptionMessages.Add(new ExceptionMessage(ex));
                LogManager.Logger.Error(ex, "Error in GetProjectStandard-" + ex.Message + ".");
            }
            return result;
        }

        [DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);

        /// <summary>
        /// Gives the keyboard back to Revit's window after a click in the dockable pane, so the
        /// active view takes keys (e.g. Esc) again.
        /// </summary>
        public static void FocusActiveView(UIApplication uiapp, UIDocument uidoc)
        {
            if (uiapp == null || uidoc?.ActiveView == null)
            {
                return;
            }
            SetForegroundWindow(uiapp.MainWindowHandle);
        }

        /// <summary>
        /// The named parameter on the element. Only when no name is given is the element's built-in
        /// parameter returned, if one is given.
        /// </summary>
        public static Parameter GetParam(Element element, string name, BuiltInParameter builtInParameter = BuiltInParameter.INVALID)
        {
            if (element == null)
            {
                return null;
            }
            if (!string.IsNullOrEmpty(name))
            {
                return element.LookupParameter(name);
            }
            return builtInParameter != BuiltInParameter.INVALID ? element.get_Parameter(builtInParameter) : null;
        }

        /// <summary>
        /// The value as Revit displays it; empty when the parameter is missing. updateable is true
        /// only for a writable parameter.
        /// </summary>
        public static string GetParamValue(Element element, string name, out bool updateable)
        {
            var parameter = string.IsNullOrEmpty(name) ? null : element?.LookupParameter(name);
            updateable = parameter != null && !parameter.IsReadOnly;
            if (parameter == null || !parameter.HasValue)
            {
                return string.Empty;
            }
            return (parameter.StorageType == StorageType.String ? parameter.AsString() : parameter.AsValueString()) ?? string.Empty;
        }

        /// <summary>
        /// The fitting's PartType as an int, e.g. (int)PartType.Elbow; PartType.Undefined for
        /// anything that is not an MEP fitting.
        /// </summary>
        public static int GetPartType(this Element element)
        {
            if ((element as FamilyInstance)?.MEPModel is MechanicalFitting fitting)
            {
                return (int)fitting.PartType;
            }
            return (int)Autodesk.Revit.DB.PartType.Undefined;
        }

        /// <summary>
        /// One entry per end connector of the element: con is the element's own connector, conXyz
        /// its origin and conOwner the element joined to it (null when free). isOnlyUnused keeps
        /// only the free connectors.
        /// </summary>
        public static List<ConnectorInfo> GetAllConnectors(Document doc, Element element, bool isOnlyUnused = false)
        {
            var connectorInfos = new List<ConnectorInfo>();
            foreach (Connector connector in GetConnectors(element))
            {
                if (isOnlyUnused && connector.IsConnected)
                {
                    continue;
                }
                Element owner = null;
                if (connector.IsConnected)
                {
                    foreach (Connector connected in connector.AllRefs)
                    {
                        if (connected.ConnectorType != ConnectorType.Logical && connected.Owner != null && connected.Owner.Id != element.Id)
                        {
                            owner = connected.Owner;
                            break;
                        }
                    }
                }
                connectorInfos.Add(new ConnectorInfo { con = connector, conXyz = connector.Origin, conOwner = owner });
            }
            return connectorInfos;
        }

        /// <summary>
        /// The element's end connector nearest to point; null when it has none.
        /// </summary>
        public static Connector GetConnectorClosestTo(Element element, XYZ point)
        {
            return GetConnectors(element).OrderBy(c => c.Origin.DistanceTo(point)).FirstOrDefault();
        }

        /// <summary>
        /// Joins the connectors of the two elements that lie nearest to point.
        /// </summary>
        public static void Connect(XYZ point, Element element1, Element element2)
        {
            var connector1 = GetConnectorClosestTo(element1, point);
            var connector2 = GetConnectorClosestTo(element2, point);
            if (connector1 != null && connector2 != null && !connector1.IsConnectedTo(connector2))
            {
                connector1.ConnectTo(connector2);
            }
        }

        /// <summary>
        /// The run itself and its conduits, plus the conduit fittings joined to them when
        /// includeFittings is set. Ids are added to memberIds when one is given.
        /// </summary>
        public static List<ElementId> GetConduitRunMembers(Document doc, List<ElementId> memberIds, ConduitRun run, bool includeFittings = false)
        {
            var members = memberIds ?? new List<ElementId>();
            if (run == null)
            {
                return members;
            }
            var conduits = doc.GetElements(typeof(Conduit)).Cast<Conduit>().Where(c => c.RunId == run.Id).ToList();
            foreach (var id in new[] { run.Id }.Concat(conduits.Select(c => c.Id)))
            {
                if (!members.Contains(id)) members.Add(id);
            }
            if (includeFittings)
            {
                foreach (var fitting in doc.GetElements(BuiltInCategory.OST_ConduitFitting, typeof(FamilyInstance)))
                {
                    if (!members.Contains(fitting.Id) && GetAllConnectors(doc, fitting).Any(c => c.conOwner is Conduit conduit && conduit.RunId == run.Id))
                    {
                        members.Add(fitting.Id);
                    }
                }
            }
            return members;
        }

        /// <summary>
        /// Elements of the class and category, limited to the view unless viewId is invalid.
        /// </summary>
        public static IEnumerable<Element> GetElementsOfType(Document doc, Type type, BuiltInCategory category, ElementId viewId)
        {
            return doc.GetElements(category, type, null, viewId);
        }

        /// <summary>
        /// The conduits at the ends of the run: those with a connector not joined to another
        /// member. A run of one straight gives that straight once.
        /// </summary>
        public static List<Element> GetLastElementsInRun(Document doc, List<ElementId> memberIds)
        {
            var ends = new List<Element>();
            foreach (var id in memberIds)
            {
                if (doc.GetElement(id) is Conduit conduit
                    && GetAllConnectors(doc, conduit).Any(c => c.conOwner == null || !memberIds.Contains(c.conOwner.Id)))
                {
                    ends.Add(conduit);
                }
            }
            return ends;
        }

        /// <summary>
        /// The id of the first other conduit run reached from element, walking through fittings
        /// and devices but not back along run runId; -1 when there is none.
        /// </summary>
        public static int GetConnectedRunId(Document doc, Element element, int runId)
        {
            var visited = new HashSet<ElementId> { element.Id };
            var queue = new Queue<Element>();
            queue.Enqueue(element);
            while (queue.Count > 0)
            {
                foreach (var connectorInfo in GetAllConnectors(doc, queue.Dequeue()))
                {
                    var owner = connectorInfo.conOwner;
                    if (owner == null || !visited.Add(owner.Id))
                    {
                        continue;
                    }
                    if (owner is Conduit conduit)
                    {
                        if (conduit.RunId != ElementId.InvalidElementId && conduit.RunId.IntegerValue != runId)
                        {
                            return conduit.RunId.IntegerValue;
                        }
                    }
                    else
                    {
                        queue.Enqueue(owner);
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Sum of the members' elbow angles, each rounded to whole degrees.
        /// </summary>
        public static int GetAngleFromRun(Document doc, List<ElementId> memberIds)
        {
            double totalAngle = 0;
            foreach (var id in memberIds)
            {
                var member = doc.GetElement(id);
                if (member != null && GetPartType(member) == (int)PartType.Elbow)
                {
                    totalAngle += Math.Round(GetDoubleParam(member, ConduitConnectable.AngleParameterName) * 180 / Math.PI);
                }
            }
            return (int)totalAngle;
        }

        /// <summary>
        /// A point's location, the midpoint of a curve, else the bounding box centre; null when
        /// the element has none of these.
        /// </summary>
        public static void GetElementLocation(out XYZ location, Element element)
        {
            location = null;
            if (element?.Location is LocationPoint locationPoint)
            {
                location = locationPoint.Point;
            }
            else if (element?.Location is LocationCurve locationCurve)
            {
                location = (locationCurve.Curve.GetEndPoint(0) + locationCurve.Curve.GetEndPoint(1)) / 2.0;
            }
            else
            {
                location = GetBoundingBoxCenter(element);
            }
        }

        /// <summary>
        /// The centre of the element's bounding box, else its location.
        /// </summary>
        public static XYZ GetElementCenter(Element element)
        {
            var center = GetBoundingBoxCenter(element);
            if (center == null)
            {
                GetElementLocation(out center, element);
            }
            return center;
        }

        private static XYZ GetBoundingBoxCenter(Element element)
        {
            var box = element?.get_BoundingBox(null);
            return box == null ? null : (box.Min + box.Max) / 2.0;
        }

        private static IEnumerable<Connector> GetConnectors(Element element)
        {
            ConnectorManager manager = null;
            if (element is MEPCurve curve)
            {
                manager = curve.ConnectorManager;
            }
            else if (element is FamilyInstance familyInstance)
            {
                manager = familyInstance.MEPModel?.ConnectorManager;
            }
            if (manager == null)
            {
                return new List<Connector>();
            }
            // Curve (tap) and logical connectors are not ends.
            return manager.Connectors.Cast<Connector>()
                .Where(c => c.ConnectorType != ConnectorType.Curve && c.ConnectorType != ConnectorType.Logical)
                .ToList();
        }

        #endregion

        #region Fitting geometry

        /// <summary>
        /// An elbow's developed centre-line length: the arc (Bend Radius × Angle) plus the straight
        /// Conduit Length at each end. Without radius or angle, the distance between its ends.
        /// </summary>
        public static double GetElbowLength(Element elbow)
        {
            double radius = GetDoubleParam(elbow, ConduitConnectable.BendRadiusParameterName);
            double angle = GetDoubleParam(elbow, ConduitConnectable.AngleParameterName);
            if (radius <= 0 || angle <= 0)
            {
                var connectors = GetConnectors(elbow).ToList();
                return connectors.Count > 1 ? connectors[0].Origin.DistanceTo(connectors[1].Origin) : 0;
            }
            return radius * angle + 2 * GetSingleTangentLength(elbow);
        }

        /// <summary>
        /// The straight part at one end of an elbow (its Conduit Length), 0 when it has none.
        /// </summary>
        public static double GetSingleTangentLength(Element elbow)
        {
            return GetDoubleParam(elbow, ConduitConnectable.ConduitLengthParameterName);
        }

        /// <summary>
        /// Distance from an elbow's end to where the two end axes meet: the straight part plus
        /// Bend Radius × tan(Angle / 2). For example R = 1 ft, 90° and no straight give 1 ft.
        /// </summary>
        public static double GetTangentLength(Element elbow)
        {
            double radius = GetDoubleParam(elbow, ConduitConnectable.BendRadiusParameterName);
            double angle = GetDoubleParam(elbow, ConduitConnectable.AngleParameterName);
            return GetSingleTangentLength(elbow) + radius * Math.Abs(Math.Tan(angle / 2.0));
        }

        /// <summary>
        /// The Minimum Length of the bend offset table for the conduit's type and size; 0 when the
        /// table has no row for it.
        /// </summary>
        public static double GetConduitMinLength(Element conduit)
        {
            return FindBendOffset(conduit?.Document, conduit as MEPCurve)?.MinLength ?? 0;
        }

        /// <summary>
        /// The Offset of the bend offset table for the type and size of the conduit joined to the
        /// elbow: the bender's correction added to a bend mark. 0 when there is no row.
        /// </summary>
        public static double GetElbowAdjustedLength(Document doc, Element elbow)
        {
            var conduit = GetAllConnectors(doc, elbow).Select(c => c.conOwner).OfType<Conduit>().FirstOrDefault();
            return FindBendOffset(doc, conduit)?.Offset ?? 0;
        }

        private static BendOffset FindBendOffset(Document doc, MEPCurve conduit)
        {
            if (doc == null || conduit == null)
            {
                return null;
            }
            string typeName = doc.GetElement(conduit.GetTypeId())?.Name;
            return WorksApplication.SettingsViewModel?.GlobalSettings?.BendOffsets?
                .Find(x => x != null && x.FamilyType == typeName && Math.Abs(x.ConduitSize - conduit.Diameter) < 1e-6);
        }

        /// <summary>
        /// The elbow's plane at fittingEnd (the end the walk enters by). Its normal is entry
        /// direction × exit direction, negated when reverse is set (the walk from the run's other
        /// end), so one walk always sees the planes from the same side.
        /// </summary>
        public static Plane GetElbowPlane(Document doc, Element elbow, XYZ fittingEnd, bool reverse)
        {
            GetElbowEnds(elbow, fittingEnd, out Connector entry, out Connector exit);
            XYZ normal = entry.CoordinateSystem.BasisZ.Negate().CrossProduct(exit.CoordinateSystem.BasisZ);
            normal = normal.IsZeroLength() ? XYZ.BasisZ : normal.Normalize();
            return Plane.CreateByNormalAndOrigin(reverse ? normal.Negate() : normal, entry.Origin);
        }

        /// <summary>
        /// Whole degrees, in [0, 360), that the conduit turns about its axis (the entry direction
        /// at fittingEnd) between the plane of normal and this elbow's plane.
        /// </summary>
        public static double GetElbowRotation(Document doc, Element elbow, XYZ normal, XYZ fittingEnd, bool reverse)
        {
            GetElbowEnds(elbow, fittingEnd, out Connector entry, out _);
            XYZ axis = entry.CoordinateSystem.BasisZ.Negate();
            double angle = normal.AngleOnPlaneTo(GetElbowPlane(doc, elbow, fittingEnd, reverse).Normal, axis);
            return Math.Round(angle * 180 / Math.PI) % 360;
        }

        private static void GetElbowEnds(Element elbow, XYZ fittingEnd, out Connector entry, out Connector exit)
        {
            var connectors = GetConnectors(elbow).ToList();
            if (fittingEnd != null)
            {
                connectors = connectors.OrderBy(c => c.Origin.DistanceTo(fittingEnd)).ToList();
            }
            entry = connectors[0];
            exit = connectors[connectors.Count - 1];
        }

        /// <summary>
        /// The point dist along the line from start towards end, where len is their distance.
        /// </summary>
        public static XYZ GetEndPoint(double len, XYZ start, XYZ end, double dist)
        {
            if (len <= 0)
            {
                return start;
            }
            return start + (end - start) * (dist / len);
        }

        private static double GetDoubleParam(Element element, string name)
        {
            var parameter = GetParam(element, name);
            return parameter != null && parameter.HasValue ? parameter.AsDouble() : 0;
        }

        #endregion

        #region Units and text

        /// <summary>
        /// Rounds length down to a multiple of the split settings' Round Length, unless skip is set
        /// or no Round Length is set.
        /// </summary>
        public static double RoundDown(double length, bool skip)
        {
            double step = WorksApplication.SettingsViewModel.LocalSettings.RoundLengths;
            if (skip || step <= 0)
            {
                return length;
            }
            // The small allowance keeps an exact multiple from dropping a whole step.
            return Math.Floor(length / step + 1e-9) * step;
        }

        /// <summary>
        /// Inches text (current culture, e.g. "6.53") as an inch fraction rounded to the nearest
        /// step of rounding inches, e.g. 6 1/2" at 0.0625, 3/4" or 0". Text that is not a number
        /// is returned as it is.
        /// </summary>
        public static string ConvertToFraction(string inches, decimal rounding)
        {
            if (!double.TryParse(inches, NumberStyles.Float, CultureInfo.CurrentCulture, out double value))
            {
                return inches;
            }
            double step = rounding > 0 ? (double)rounding : 0.0625;
            // The denominator is the smallest power of two that makes the step whole, at most 64.
            int denominator = 1;
            while (denominator < 64 && Math.Abs(step * denominator - Math.Round(step * denominator)) > 1e-9)
            {
                denominator *= 2;
            }
            long units = (long)Math.Round(Math.Abs(value) / step, MidpointRounding.AwayFromZero);
            long sixtyFourths = (long)Math.Round(units * step * denominator) * (64 / denominator);
            return FormatInches(sixtyFourths, value < 0 && units > 0);
        }

        /// <summary>
        /// Feet-inch text normalised to F' I" (fraction to 1/16"), e.g. 66" gives 5' 6". Text that
        /// cannot be read is returned as it is, so the settings check reports it.
        /// </summary>
        public static string ProcessLength(string length)
        {
            double feet;
            try
            {
                feet = ImperialToDecimalFeet(length);
            }
            catch (FormatException)
            {
                return length;
            }
            long sixteenths = (long)Math.Round(Math.Abs(feet) * 12 * 16, MidpointRounding.AwayFromZero);
            string sign = feet < 0 && sixteenths > 0 ? "-" : string.Empty;
            return sign + (sixteenths / (12 * 16)) + "' " + FormatInches(sixteenths % (12 * 16) * 4, false);
        }

        private static string FormatInches(long sixtyFourths, bool negative)
        {
            long whole = sixtyFourths / 64, numerator = sixtyFourths % 64, denominator = 64;
            while (numerator > 0 && numerator % 2 == 0)
            {
                numerator /= 2;
                denominator /= 2;
            }
            string text = numerator == 0 ? whole.ToString() : (whole > 0 ? whole + " " : string.Empty) + numerator + "/" + denominator;
            return (negative ? "-" : string.Empty) + text + "\"";
        }

        private static readonly Regex ImperialPattern = new Regex(
            @"^(?<neg>-)?(?:(?<ft>\d+(?:\.\d+)?)\s*')?\s*-?\s*(?:(?<in>\d+(?:\.\d+)?)(?:(?:\s+|\s*-\s*)(?<num>\d+)\s*/\s*(?<den>\d+))?|(?<num>\d+)\s*/\s*(?<den>\d+))?\s*(?<inch>"")?$");

        /// <summary>
        /// Reads feet-inch text as decimal feet: 5' 6", 5'-6 1/2", 66", 1/2", -2' 3". A bare
        /// number is feet, as in Revit. Anything else throws a FormatException.
        /// </summary>
        public static double ImperialToDecimalFeet(string length)
        {
            var match = ImperialPattern.Match((length ?? string.Empty).Trim());
            bool hasFeet = match.Success && match.Groups["ft"].Success;
            bool hasInches = match.Success && (match.Groups["in"].Success || match.Groups["num"].Success);
            if (!hasFeet && !hasInches)
            {
                throw new FormatException("Not a feet-inch length: " + length);
            }
            double feet = hasFeet ? double.Parse(match.Groups["ft"].Value, CultureInfo.InvariantCulture) : 0;
            double inches = match.Groups["in"].Success ? double.Parse(match.Groups["in"].Value, CultureInfo.InvariantCulture) : 0;
            if (match.Groups["num"].Success)
            {
                double denominator = double.Parse(match.Groups["den"].Value, CultureInfo.InvariantCulture);
                if (denominator == 0)
                {
                    throw new FormatException("Zero denominator: " + length);
                }
                inches += double.Parse(match.Groups["num"].Value, CultureInfo.InvariantCulture) / denominator;
            }
            if (!hasFeet && !match.Groups["inch"].Success && !match.Groups["num"].Success)
            {
                // A bare number such as "10" is feet.
                feet = inches;
                inches = 0;
            }
            double total = feet + inches / 12.0;
            return match.Groups["neg"].Success ? -total : total;
        }

        /// <summary>
        /// Reads millimetre text such as "254mm" or a bare number. Anything else throws a
        /// FormatException.
        /// </summary>
        public static double MetricToDecimalMM(string length)
        {
            var match = Regex.Match((length ?? string.Empty).Trim(), @"^(?<value>-?\d+(?:\.\d+)?)\s*(mm)?$", RegexOptions.IgnoreCase);
            if (!match.Success)
            {
                throw new FormatException("Not a metric length: " + length);
            }
            return double.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Drops, as the user types, characters that cannot be part of a feet-inch length.
        /// </summary>
        public static void textValidate_in(TextBox textBox)
        {
            ValidateText(textBox, @"[^0-9'""/\-\. ]");
        }

        /// <summary>
        /// Drops, as the user types, characters that cannot be part of a millimetre length.
        /// </summary>
        public static void textValidate_mm(TextBox textBox)
        {
            ValidateText(textBox, @"[^0-9\.mM ]");
        }

        private static void ValidateText(TextBox textBox, string invalidCharacters)
        {
            if (textBox == null || textBox.Text == null)
            {
                return;
            }
            string cleaned = Regex.Replace(textBox.Text, invalidCharacters, string.Empty);
            if (cleaned != textBox.Text)
            {
                int caret = Math.Max(0, textBox.CaretIndex - (textBox.Text.Length - cleaned.Length));
                textBox.Text = cleaned;
                textBox.CaretIndex = Math.Min(caret, cleaned.Length);
            }
        }

        #endregion

        #region Tables

        /// <summary>
        /// Reads the first sheet of a feeder schedule (.csv, .xls or .xlsx) as text. Every sheet
        /// row is a DataRow, so Rows[0] is sheet row 1 and the header row is found by the caller;
        /// columns are named Column1, Column2... Returns null when the file cannot be read.
        /// </summary>
        public static DataTable LoadDataTable(string path)
        {
            try
            {
                List<List<string>> rows;
                using (var stream = File.Open(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    rows = string.Equals(Path.GetExtension(path), ".csv", StringComparison.OrdinalIgnoreCase)
                        ? ReadCsv(new StreamReader(stream, Encoding.UTF8, true).ReadToEnd())
                        : ReadExcel(stream);
                }
                var table = new DataTable(Path.GetFileNameWithoutExtension(path));
                int columnCount = rows.Count == 0 ? 0 : rows.Max(r => r.Count);
                for (int i = 0; i < columnCount; i++)
                {
                    table.Columns.Add();
                }
                foreach (var row in rows)
                {
                    table.Rows.Add(row.Concat(Enumerable.Repeat(string.Empty, columnCount - row.Count)).ToArray<object>());
                }
                return table;
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in LoadDataTable-" + ex.Message + ".");
                return null;
            }
        }

        /// <summary>
        /// Writes each update's NewValue into the first sheet at (RowIndex, ColumnIndex), both
        /// 0-based as in LoadDataTable's table. .csv and .xlsx can be written; .xls cannot.
        /// </summary>
        public static void UpdateDataTable(string path, List<FeederUpdate> updates)
        {
            if (updates == null || updates.Count == 0)
            {
                return;
            }
            try
            {
                string extension = Path.GetExtension(path).ToLowerInvariant();
                if (extension == ".csv")
                {
                    var rows = ReadCsv(File.ReadAllText(path));
                    foreach (var update in updates)
                    {
                        while (rows.Count <= update.RowIndex) rows.Add(new List<string>());
                        var row = rows[update.RowIndex];
                        while (row.Count <= update.ColumnIndex) row.Add(string.Empty);
                        row[update.ColumnIndex] = update.NewValue ?? string.Empty;
                    }
                    File.WriteAllLines(path, rows.Select(r => string.Join(",", r.Select(QuoteCsv))));
                }
                else if (extension == ".xlsx")
                {
                    UpdateWorkbook(path, updates);
                }
                else
                {
                    throw new NotSupportedException("Feeder schedule updates can only be written to .csv or .xlsx files, not " + extension + ".");
                }
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in UpdateDataTable-" + ex.Message + ".");
            }
        }

        private static List<List<string>> ReadExcel(Stream stream)
        {
            var rows = new List<List<string>>();
            using (var reader = ExcelReaderFactory.CreateReader(stream))
            {
                while (reader.Read())
                {
                    var row = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        row.Add(Convert.ToString(reader.GetValue(i), CultureInfo.CurrentCulture) ?? string.Empty);
                    }
                    rows.Add(row);
                }
            }
            return rows;
        }

        /// <summary>
        /// Splits csv text into rows of fields. Quoted fields may hold commas, line breaks and
        /// doubled quotes. A final line break does not start another row.
        /// </summary>
        private static List<List<string>> ReadCsv(string text)
        {
            var rows = new List<List<string>>();
            var row = new List<string>();
            var field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < text.Length && text[i + 1] == '"') { field.Append('"'); i++; }
                    else if (c == '"') quoted = false;
                    else field.Append(c);
                }
                else if (c == '"') quoted = true;
                else if (c == ',') { row.Add(field.ToString()); field.Clear(); }
                else if (c == '\r' || c == '\n')
                {
                    if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') i++;
                    row.Add(field.ToString());
                    field.Clear();
                    rows.Add(row);
                    row = new List<string>();
                }
                else field.Append(c);
            }
            if (field.Length > 0 || row.Count > 0)
            {
                row.Add(field.ToString());
                rows.Add(row);
            }
            return rows;
        }

        private static string QuoteCsv(string value)
        {
            return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) >= 0 ? "\"" + value.Replace("\"", "\"\"") + "\"" : value;
        }

        /// <summary>
        /// Sets cells of the workbook's first sheet, creating rows and cells in order where
        /// missing. Numbers are stored as numbers, other text as inline strings.
        /// </summary>
        private static void UpdateWorkbook(string path, List<FeederUpdate> updates)
        {
            using (var document = SpreadsheetDocument.Open(path, true))
            {
                var workbookPart = document.WorkbookPart;
                var sheet = workbookPart.Workbook.Sheets.Elements<Sheet>().First();
                var worksheetPart = (WorksheetPart)workbookPart.GetPartById(sheet.Id);
                var sheetData = worksheetPart.Worksheet.GetFirstChild<SheetData>();
                foreach (var update in updates)
                {
                    uint rowIndex = (uint)update.RowIndex + 1;
                    var row = sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value == rowIndex);
                    if (row == null)
                    {
                        row = new Row { RowIndex = rowIndex };
                        sheetData.InsertBefore(row, sheetData.Elements<Row>().FirstOrDefault(r => r.RowIndex != null && r.RowIndex.Value > rowIndex));
                    }
                    string reference = GetColumnName(update.ColumnIndex) + rowIndex;
                    var cell = row.Elements<Cell>().FirstOrDefault(c => c.CellReference?.Value == reference);
                    if (cell == null)
                    {
                        cell = new Cell { CellReference = reference };
                        row.InsertBefore(cell, row.Elements<Cell>().FirstOrDefault(c => c.CellReference != null && GetColumnIndex(c.CellReference.Value) > update.ColumnIndex));
                    }
                    string value = update.NewValue ?? string.Empty;
                    cell.CellFormula = null;
                    if (double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out _))
                    {
                        cell.InlineString = null;
                        cell.DataType = null;
                        cell.CellValue = new CellValue(value);
                    }
                    else
                    {
                        cell.CellValue = null;
                        cell.DataType = CellValues.InlineString;
                        cell.InlineString = new InlineString(new Text(value));
                    }
                }
                worksheetPart.Worksheet.Save();
            }
        }

        private static string GetColumnName(int columnIndex)
        {
            string name = string.Empty;
            for (int n = columnIndex + 1; n > 0; n = (n - 1) / 26)
            {
                name = (char)('A' + (n - 1) % 26) + name;
            }
            return name;
        }

        private static int GetColumnIndex(string cellReference)
        {
            int index = 0;
            foreach (char c in cellReference.TakeWhile(char.IsLetter))
            {
                index = index * 26 + (char.ToUpperInvariant(c) - 'A' + 1);
            }
            return index - 1;
        }

        #endregion
    }
}
