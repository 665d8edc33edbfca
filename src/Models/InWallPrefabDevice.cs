/*
 * Builds a prefab in-wall device type in a Revit document from a per-position configuration.
 * Callers fill a dictionary of bracket positions through the Add and Update methods, which hold
 * each position's box, mud ring, extension ring and its devices with covers. They also set the
 * device and bracket names, then call CreateAndLoadFamilyType. That method opens one transaction
 * and makes sure the host family and each referenced component type exist in the document. Missing
 * types are created from the family's "Default" type and workbook data. It then duplicates the
 * default "In Wall Device" type under the device name and writes each component's element id into
 * the matching position parameter. The document and settings view model are static and are set by
 * CreateAndLoadFamilyType, so the private helpers depend on that call having run and share these
 * values across instances.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Linq;
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Calrerel.Stratus.Works.Revit.Data;
using System.Xml.Linq;
using Calrerel.Stratus.Works.Revit.Data.Types;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Enums;


namespace Calrerel.Stratus.Works.Revit.Models
{
    public class InWallPrefabDevice
    {
        /// <summary>
        /// Keyed by bracket position number, which is also the positionNumber of the stored value;
        /// the Add and Update methods create an entry on first use, so callers need not add a
        /// bracket before setting its parts.
        /// </summary>
        private Dictionary<string, BracketPositionData> bracketPositionDictionary = new Dictionary<string, BracketPositionData>();
        /// <summary>
        /// Static, so one value is shared by all instances; CreateAndLoadFamilyType replaces it on
        /// each call and the private helpers read it from here.
        /// </summary>
        private static DeviceSettingsVM _deviceSettingsVM;
        /// <summary>
        /// Static like the view model and set by CreateAndLoadFamilyType; helpers such as
        /// GetDeviceComponentElement and IsFamilyLoaded read it instead of taking a document
        /// argument.
        /// </summary>
        private static Document _document;
        private string prefabDeviceName { get; set; }
        private string bracketName { get; set; }

        public void ClearBracketPositionDictionary()
        {
            if (bracketPositionDictionary.Count > 0)
            {
                bracketPositionDictionary.Clear();
            }
        }

        /// <summary>
        /// Returns true when no position has been added, or after all were cleared or removed.
        /// </summary>
        public bool bracketPositionDictionaryIsEmpty()
        {
            if (bracketPositionDictionary.Count > 0)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// An entry at the same position is replaced by the new object, so whatever the earlier
        /// object held is dropped rather than merged.
        /// </summary>
        public void AddBracketPositionData(BracketPositionData bracketPositionData)
        {
            if (bracketPositionDictionary.ContainsKey(bracketPositionData.positionNumber))
            {
                bracketPositionDictionary[bracketPositionData.positionNumber] = bracketPositionData;
            }
            else
            {
                bracketPositionDictionary.Add(bracketPositionData.positionNumber, bracketPositionData);
            }
        }
        /// <summary>
        /// Does nothing when the position is absent.
        /// </summary>
        public void RemoveBracketPositionData(string position)
        {
            if (bracketPositionDictionary.ContainsKey(position))
            {
                bracketPositionDictionary.Remove(position);
            }
        }

        /// <summary>
        /// When the bracket is new, an entry holding only the position number is created first, so
        /// a device can be added before a box or rings are chosen.
        /// </summary>
        public void AddDevicePositionData(string bracketPosition, DevicePositionData devicePositionData)
        {
            if (bracketPositionDictionary.ContainsKey(bracketPosition))
            {
                bracketPositionDictionary[bracketPosition].AddDevicePositionData(devicePositionData);
            }
            else
            {
                var bracketData = new BracketPositionData { positionNumber = bracketPosition };
                bracketData.AddDevicePositionData(devicePositionData);
                bracketPositionDictionary.Add(bracketData.positionNumber, bracketData);
            }

        }

        /// <summary>
        /// Like the ring updates below, creates the bracket entry when missing instead of failing.
        /// </summary>
        public void UpdateBoxData(string positionNumber, string boxName)
        {
            if (bracketPositionDictionary.ContainsKey(positionNumber))
            {
                bracketPositionDictionary[positionNumber].SetBoxType(boxName);
            }
            else
            {
                var bracketData = new BracketPositionData { positionNumber = positionNumber };
                bracketData.SetBoxType(boxName);
                bracketPositionDictionary.Add(bracketData.positionNumber, bracketData);
            }
        }

        public void UpdateMudRingData(string positionNumber, string mudRingName)
        {
            if (bracketPositionDictionary.ContainsKey(positionNumber))
            {
                bracketPositionDictionary[positionNumber].SetMudRingtype(mudRingName);
            }
            else
            {
                var bracketData = new BracketPositionData { positionNumber = positionNumber };
                bracketData.SetMudRingtype(mudRingName);
                bracketPositionDictionary.Add(bracketData.positionNumber, bracketData);
            }
        }
        public void UpdateExtensionRingData(string positionNumber, string extensionRing)
        {
            if (bracketPositionDictionary.ContainsKey(positionNumber))
            {
                bracketPositionDictionary[positionNumber].SetExtensionRingType(extensionRing);
            }
            else
            {
                var bracketData = new BracketPositionData { positionNumber = positionNumber };
                bracketData.SetExtensionRingType(extensionRing);
                bracketPositionDictionary.Add(bracketData.positionNumber, bracketData);
            }
        }
        /// <summary>
        /// Both this name and the bracket name must be non-empty before CreateAndLoadFamilyType
        /// builds anything.
        /// </summary>
        public void UpdatePrefabeDeviceName(string DeviceName)
        {
            this.prefabDeviceName = DeviceName;
        }

        public void UpdateBracketName(string BracketName)
        {
            this.bracketName = BracketName;
        }

        public void CreateAndLoadFamilyType(Document document)
        {
            // Stored statically for the private helpers used below.
            _document = document;
            _deviceSettingsVM = new DeviceSettingsVM();
            // All family loading, type creation and parameter writes below share this transaction
            // and are committed together at the end.
            Transaction t = new Transaction(document, "Create and Load In-Wall Device Components");
            t.Start();
            var revitVersion = document.Application.VersionNumber;
            // Without both names nothing is built; the message is shown and the transaction is
            // still committed with no changes.
            if (!string.IsNullOrEmpty(prefabDeviceName) && !string.IsNullOrEmpty(bracketName))
            {
                // Reuses a loaded family with the host's name, otherwise loads it from its local
                // path.
                var hostFamily = GetHostFamily(revitVersion, GetHostFamilyFileType());
                // Each GetDeviceComponentElement call ensures the component's family type exists
                // in the document; this must happen before SetTypeParameters, which only looks
                // types up by family and type name.
                var bracketComponent = _deviceSettingsVM.GetDeviceComponent(bracketName);
                //load bracket
                var bracketElement = GetDeviceComponentElement(bracketComponent);

                // Iterate through the bracket positions in the dictionary
                foreach (var bracketPosition in bracketPositionDictionary)
                {
                    // Check if MudRingName is not null or empty and add the mud ring
                    if (!string.IsNullOrEmpty(bracketPosition.Value.MudRingName))
                    {
                        // Mud and extension rings are only ensured when a name is set.
                        var mudRingComponent = _deviceSettingsVM.GetDeviceComponent(bracketPosition.Value.MudRingName);
                        var mudRingElement = GetDeviceComponentElement(mudRingComponent);

                    }

                    // Check if ExtensionRingName is not null or empty and add the extension ring
                    if (!string.IsNullOrEmpty(bracketPosition.Value.ExtensionRingName))
                    {
                        var extensionRingComponent = _deviceSettingsVM.GetDeviceComponent(bracketPosition.Value.ExtensionRingName);
                        var extensionRingElement = GetDeviceComponentElement(extensionRingComponent);
                    }
                    // Get the box component and element
                    var boxComponent = _deviceSettingsVM.GetDeviceComponent(bracketPosition.Value.BoxName);
                    // The box is processed even without a name check; if GetDeviceComponent yields
                    // null, GetDeviceComponentElement returns null without touching the document.
                    var boxElement = GetDeviceComponentElement(boxComponent);

                    // Iterate through the devices in each bracket position
                    foreach (var device in bracketPosition.Value.DeviceData)
                    {
                        var deviceComponent = _deviceSettingsVM.GetDeviceComponent(device.Value.DeviceName);
                        var deviceElement = GetDeviceComponentElement(deviceComponent);

                        var coverComponent = _deviceSettingsVM.GetDeviceComponent(device.Value.CoverName);
                        var coverElement = GetDeviceComponentElement(coverComponent);
                    }
                }

                // The new type is a duplicate of the default "In Wall Device" type named after the
                // prefab device; Revit's Duplicate rejects a name already used in that family.
                FamilySymbol familySymbol = FamilyHelper.GetDefaultFamilyType(_document, "In Wall Device") as FamilySymbol;

                string typeName = prefabDeviceName;
                FamilySymbol typedFamilySymbol = familySymbol.Duplicate(typeName) as FamilySymbol;
                SetTypeParameters(typedFamilySymbol);
            }
            else
            {
                MessageBox.Show("Make sure you have your device named and a bracket selected",
                           "Configuration Error", MessageBoxButton.OK);
            }
            t.Commit();
        }



        /// <summary>
        /// Parameters receive element ids, not names: each gets the IntegerValue of the family type
        /// found by family and type name. The bracket is written first, then each position's box
        /// and rings, then its devices and covers.
        /// </summary>
        private void SetTypeParameters(FamilySymbol familySymbol)
        {

            Parameter bracketParameter = familySymbol.get_Parameter(ParameterName.BracketParameter);
            var bracketComponent = _deviceSettingsVM.GetDeviceComponent(bracketName);
            // The bracket is looked up in the "Bracket" family by the component's type name, which
            // GetDeviceComponentElement created earlier if it was missing.
            var bracketElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Bracket", bracketComponent.FamilyTypeName);
            // IntegerValue turns the ElementId into the int stored in the parameter.
            int bracketId = bracketElement.Id.IntegerValue;
            ParameterHelper.SetParameterValueWithRetry(bracketParameter, bracketId);

            // Iterate over the dictionary
            foreach (var bracket in bracketPositionDictionary)
            {
                // Set parameters for the bracket position
                SetBracketPositionParameters(familySymbol, bracket);

                // Iterate over the device data within the bracket position
                foreach (var device in bracket.Value.DeviceData)
                {

                    SetDevicePositionParameters(familySymbol, device);
                }
            }
        }

        /// <summary>
        /// Returns the family type for a component, creating it first when the document lacks it. A
        /// new type is duplicated from the family's "Default" type and filled with Type Comments,
        /// Manufacturer and Cost, then with the matching workbook row. A null component returns
        /// null.
        /// </summary>
        private Element GetDeviceComponentElement(DeviceComponent deviceComponent)
        {
            if (deviceComponent == null)
            {
                return null;
            }
            var doesDeviceFamilyTypeExist = FamilyHelper.DoesFamilyTypeExist(_document, BuiltInCategory.OST_ElectricalFixtures, deviceComponent.Family, deviceComponent.FamilyTypeName);
            if (!doesDeviceFamilyTypeExist)
            {
                var receptacleFamily = FamilyHelper.Activate(_document, deviceComponent.Family, "Default");
                FamilySymbol receptacleSymbol = receptacleFamily.Duplicate(deviceComponent.FamilyTypeName) as FamilySymbol;

                //Seting Parameters
                //Type Comments
                Parameter typeCommentsParameter = ParameterHelper.LookupParameterAssert(receptacleSymbol, "Type Comments", false);
                // Type Comments receives the family name, not the part name.
                ParameterHelper.SetParameterValueWithRetry(typeCommentsParameter, deviceComponent.Family);

                //Manufacturer
                Parameter? manufacturerParameter = ParameterHelper.LookupParameter(receptacleSymbol, "Manufacturer", false);
                if (manufacturerParameter != null)
                {
                    // Manufacturer is written only when both the parameter and a catalog exist;
                    // otherwise it keeps the value copied from the Default type.
                    if (deviceComponent.Sheet != null && deviceComponent.Sheet.Catalog != null)
                    {
                        ParameterHelper.SetParameterValueWithRetry(manufacturerParameter, deviceComponent.Sheet.Catalog.Name);
                    }
                }

                //Cost
                Parameter? costParameter = ParameterHelper.LookupParameter(receptacleSymbol, "Cost", false);
                if (costParameter != null)
                {
                    ParameterHelper.SetParameterValueWithRetry(costParameter, deviceComponent.Cost);
                }

                // Without a sheet or catalog there is no workbook to read, so the new type keeps the
                // template's values.
                if (deviceComponent.Sheet == null || deviceComponent.Sheet.Catalog == null)
                {
                    return FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, deviceComponent.Family, deviceComponent.FamilyTypeName);
                }
                var resourceName = deviceComponent.Sheet.Catalog.Name;
                // The catalog name picks the embedded workbook, e.g. a catalog named "Boxes" reads
                // "Calrerel.Electrical.Data.Types.Boxes.xlsx"; the sheet is named after the
                // component type.
                string resource = "Calrerel.Electrical.Data.Types." + resourceName + ".xlsx";
                var Sheets = EmbeddedResource.GetResourceByName(resource);
                var fields = ExcelHelper.ExportSheetByName(Sheets, deviceComponent.ComponentType.ToString());
                var name = deviceComponent.Name;
                // Each row is read as a dictionary keyed by column header; Find returns the first
                // row whose "Part Number" text equals the component Name exactly, case included,
                // or null when none does.
                var model = fields.Find(x => ((IDictionary<string, object>)x)["Part Number"].ToString().Equals(name));

                // With no matching row, the new type keeps the three values set above plus those
                // of the Default type.
                if (model is not null)
                {
                    foreach (var parameter in model)
                    {
                        string param = string.Format("{0}", parameter.Key);

                        // Columns are matched to type parameters by header text; columns with no
                        // such parameter and read-only parameters are skipped, and each value is
                        // written in its string form.
                        Parameter? getParameter = ParameterHelper.LookupParameter(receptacleSymbol, param, false);

                        if (getParameter is not null && !getParameter.IsReadOnly)
                        {
                            ParameterHelper.SetParameterValueWithRetry(getParameter, parameter.Value.ToString());

                        }
                    }
                }
            }

            // Reached both for an existing type and after filling a new one; the lookup by family
            // and type name finds the duplicate just made.
            return FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, deviceComponent.Family, deviceComponent.FamilyTypeName);
        }

        /// <summary>
        /// Fills the box, mud ring and extension ring parameters for one position. With a box, each
        /// ring gets its own type, or "Device Blank" when unnamed; without a box all three get
        /// Device Blank, so rings are never set without a box. Positions other than "1" to "3" give
        /// null parameters.
        /// </summary>
        private void SetBracketPositionParameters(FamilySymbol familySymbol, KeyValuePair<string, BracketPositionData> bracketPositionData)
        {
            Parameter boxParameter = GetBoxParameter(familySymbol, bracketPositionData.Key);
            Parameter mudRingParameter = GetMudRingParameter(familySymbol, bracketPositionData.Key);
            Parameter extensionRingParameter = GetExtensionRingParameter(familySymbol, bracketPositionData.Key);
            // "None" is the sentinel for no box; null or empty names are treated the same way.
            if (!string.IsNullOrEmpty(bracketPositionData.Value.BoxName) && bracketPositionData.Value.BoxName != "None")
            {
                var boxComponent = _deviceSettingsVM.GetDeviceComponent(bracketPositionData.Value.BoxName);
                // Types are looked up in fixed family names ("Back Box", "Extension Ring", "Mud
                // Ring"), so the component's FamilyTypeName must exist in that family.
                var boxElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Back Box", boxComponent.FamilyTypeName);
                int boxId = boxElement.Id.IntegerValue;
                ParameterHelper.SetParameterValueWithRetry(boxParameter, boxId);
                //Extension Ring/ Mud Ring Set up
                if (!string.IsNullOrEmpty(bracketPositionData.Value.ExtensionRingName))
                {
                    var extensionRingComponent = _deviceSettingsVM.GetDeviceComponent(bracketPositionData.Value.ExtensionRingName);
                    var extensionRingElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Extension Ring", extensionRingComponent.FamilyTypeName);
                    int extensionRingId = extensionRingElement.Id.IntegerValue;
                    ParameterHelper.SetParameterValueWithRetry(extensionRingParameter, extensionRingId);

                }
                else
                {
                    var extensionRingBlankElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Blank", "Device Blank");
                    int extensionBlankId = extensionRingBlankElement.Id.IntegerValue;
                    ParameterHelper.SetParameterValueWithRetry(extensionRingParameter, extensionBlankId);
                }

                if (!string.IsNullOrEmpty(bracketPositionData.Value.MudRingName))
                {
                    var mudRingComponent = _deviceSettingsVM.GetDeviceComponent(bracketPositionData.Value.MudRingName);
                    var mudRingElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Mud Ring", mudRingComponent.FamilyTypeName);
                    int mudRingId = mudRingElement.Id.IntegerValue;
                    ParameterHelper.SetParameterValueWithRetry(mudRingParameter, mudRingId);
                }
                else
                {
                    var mudRingBlankElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Blank", "Device Blank");
                    int mudRingBlankId = mudRingBlankElement.Id.IntegerValue;
                    ParameterHelper.SetParameterValueWithRetry(mudRingParameter, mudRingBlankId);
                }

            }
            else
            {
                var boxBlankElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Blank", "Device Blank");
                int boxblankId = boxBlankElement.Id.IntegerValue;
                ParameterHelper.SetParameterValueWithRetry(boxParameter, boxblankId);

                //Extension Ring/ Mud Ring Set up
                ParameterHelper.SetParameterValueWithRetry(extensionRingParameter, boxblankId);

                ParameterHelper.SetParameterValueWithRetry(mudRingParameter, boxblankId);
            }
        }

        /// <summary>
        /// Maps position "1", "2" or "3" to its box parameter on the type; any other position, such
        /// as "4", yields null.
        /// </summary>
        private Parameter GetBoxParameter(FamilySymbol familySymbol, string position)
        {
            switch (position)
            {
                case "1":
                    return familySymbol.get_Parameter(ParameterName.FirstBoxParameter);
                case "2":
                    return familySymbol.get_Parameter(ParameterName.SecondBoxParameter);
                case "3":
                    return familySymbol.get_Parameter(ParameterName.ThirdBoxParameter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same position mapping as the box lookup, for mud ring parameters.
        /// </summary>
        private Parameter GetMudRingParameter(FamilySymbol familySymbol, string position)
        {
            switch (position)
            {
                case "1":
                    return familySymbol.get_Parameter(ParameterName.FirstMudRingParameter);
                case "2":
                    return familySymbol.get_Parameter(ParameterName.SecondMudRingParameter);
                case "3":
                    return familySymbol.get_Parameter(ParameterName.ThirdMudRingParameter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// Same position mapping, for extension ring parameters.
        /// </summary>
        private Parameter GetExtensionRingParameter(FamilySymbol familySymbol, string position)
        {
            switch (position)
            {
                case "1":
                    return familySymbol.get_Parameter(ParameterName.FirstExtensionRingParameter);
                case "2":
                    return familySymbol.get_Parameter(ParameterName.SecondExtensionRingParameter);
                case "3":
                    return familySymbol.get_Parameter(ParameterName.ThirdExtensionRingParameter);
                default:
                    return null;
            }
        }

        /// <summary>
        /// The slot is the text before the first '-' in the key, e.g. "2-1" selects the second
        /// device and cover parameters; a key without '-' is used whole. Devices whose keys share
        /// that prefix write the same two parameters, so the last one enumerated wins.
        /// </summary>
        private void SetDevicePositionParameters(FamilySymbol familySymbol, KeyValuePair<string, DevicePositionData> devicePositionData)
        {
            string position = devicePositionData.Key.Split('-')[0];
            Parameter devicePositionParameter;
            Parameter coverPositionParameter;
            switch (position)
            {
                case "1":
                    devicePositionParameter = familySymbol.get_Parameter(ParameterName.FirstDeviceParameter);// Logic for first device from left to right.
                    coverPositionParameter = familySymbol.get_Parameter(ParameterName.FirstCoverParameter);// Logic for first device cover
                    break;
                case "2":
                    devicePositionParameter = familySymbol.get_Parameter(ParameterName.SecondDeviceParameter);// Logic for second device from left to right.
                    coverPositionParameter = familySymbol.get_Parameter(ParameterName.SecondCoverParameter);// Logic for second device cover
                    break;
                case "3":
                    devicePositionParameter = familySymbol.get_Parameter(ParameterName.ThirdDeviceParameter);// Logic for third device from left to right.
                    coverPositionParameter = familySymbol.get_Parameter(ParameterName.ThirdCoverParameter);// Logic for third device cover
                    break;

                default:
                    devicePositionParameter = null;
                    coverPositionParameter = null;
                    break;
            }

            // One Device Blank id serves both a "None" device and a "None" cover.
            var blankReceptacleElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Blank", "Device Blank");
            int id = blankReceptacleElement.Id.IntegerValue;
            // Only the exact text "None" means empty; any other name is looked up as a component
            // and found in the "Receptacle" family.
            if (devicePositionData.Value.DeviceName == "None")
            {
                ParameterHelper.SetParameterValueWithRetry(devicePositionParameter, id);
            }
            else
            {
                var receptacleComponent = _deviceSettingsVM.GetDeviceComponent(devicePositionData.Value.DeviceName);
                var receptacleElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Receptacle", receptacleComponent.FamilyTypeName);
                int receptacleId = receptacleElement.Id.IntegerValue;
                ParameterHelper.SetParameterValueWithRetry(devicePositionParameter, receptacleId);
            }

            if (devicePositionData.Value.CoverName == "None")
            {
                ParameterHelper.SetParameterValueWithRetry(coverPositionParameter, id);

            }
            else
            {
                var coverComponent = _deviceSettingsVM.GetDeviceComponent(devicePositionData.Value.CoverName);
                var coverElement = FamilyHelper.GetFamilyType(_document, BuiltInCategory.OST_ElectricalFixtures, "Cover", coverComponent.FamilyTypeName);
                int coverId = coverElement.Id.IntegerValue;
                ParameterHelper.SetParameterValueWithRetry(coverPositionParameter, coverId);
            }
        }

        /// <summary>
        /// The position must already exist, since the indexer throws KeyNotFoundException
        /// otherwise. Adds device 1 with "None" device and cover, so SetDevicePositionParameters
        /// later writes Device Blank to both; e.g. position "2" gets full position "2-1".
        /// </summary>
        public void SetDevicePositionDataToBlank(string bracketPosition)
        {
            bracketPositionDictionary[bracketPosition].AddDevicePositionData(new DevicePositionData(
            deviceName: "None",
            coverName: "None",
             devicePosition: 1,
            fullPosition: bracketPosition + "-" + "1", // Combining bracketPosition and defaultDevicePosition with a separator
             useExtensionRing: false,
            mudRingLocation: 0,
            deviceDescription: String.Empty,
             wireConnections: null));
        }

        //Helper Functions

        private Family GetHostFamily(string revitVersion, FamilyFileType familyFileType)
        {
            // Returns the family already in the document when one has the expected name; otherwise
            // loads it, and null comes back if loading throws.
            bool isFamilyLoaded = IsFamilyLoaded(familyFileType, out Family family);
            if (!isFamilyLoaded)
            {
                family = LoadFamily(revitVersion, familyFileType);
            }
            return family;
        }

        private FamilyFileType GetHostFamilyFileType()
        {
            return FamilyFileType.ThreePositionHost;
        }

        private bool IsFamilyLoaded(FamilyFileType familyFileType, out Family family)
        {
            // Scans every Family element and stops at the first whose Name equals the expected
            // family name; family is set to null when none matches.
            var families = new FilteredElementCollector(_document).OfClass(typeof(Family)).ToElements();
            bool isFamilyLoaded = false;
            string familyName = FamilyFilePath.GetFamilyName(familyFileType);

            foreach (var elem in families)
            {
                if (elem.Name == familyName)
                {
                    isFamilyLoaded = true;
                    family = elem as Family;
                    return isFamilyLoaded;
                }
            }

            family = null;
            return isFamilyLoaded;
        }

        private Family LoadFamily(string revitVersion, FamilyFileType familyType)
        {
            Family family;
            // Any exception during loading is caught and reported as a null family.
            try
            {
                string path = FamilyFilePath.GetLocalPath(revitVersion, familyType);
                _document.LoadFamily(FamilyFilePath.GetLocalPath(revitVersion, familyType), new DeviceLoadOptions(), out family);
            }
            catch (Exception)
            {
                family = null;
            }
            return family;
        }

    }
}
