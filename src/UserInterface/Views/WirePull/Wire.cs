/*
 * Reads, edits and writes the wire list stored on conduit elements as one combined text parameter,
 * where each line is "Quantity;Database;ID;ReelTension[;WireType]". The public constructor builds
 * a parent object whose Wires list comes from the first selected element with a non-empty value;
 * before reading, it converts any older separate wire parameters into that combined form.
 * GetWiresFromWireParameterValue builds one child Wire per line and fills in material, gauge and
 * insulation from the global wire databases. Setting Database, Material, Gauge or Insulation
 * re-filters the dependent choice lists through one cascade method. ApplyToElements and
 * ElementsToApplyTo write the list back through ElementParameterUpdateManager, clear the older
 * parameters, and refresh the project's source information connectors. The Default* values and the
 * re-entry flag are static, so every instance shares them.
 */
using ADWin = Autodesk.Windows;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Base;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.ParameterDefinitions;
using Calrerel.Stratus.Works.Revit.Interfaces;
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using System.Collections.Generic;
using System.ComponentModel;
using System.Collections.ObjectModel;
using System.Linq;
using System;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
   /// <summary>
   /// One class plays two roles. An instance made by the public constructor is a parent that owns
   /// the Wires collection. An instance made by the private constructor, which
   /// GetWiresFromWireParameterValue uses, is a single entry whose Wires is null. The instance
   /// methods that read Wires must be called on a parent.
   /// </summary>
   public class Wire : INotifyPropertyChanged, IWire
   {
      /// <summary>
      /// These static defaults are shared by all instances. Of them, only DefaultDatabase and
      /// DefaultReelTension are assigned in this class, and only by the private constructor.
      /// </summary>
      internal static string DefaultDatabase { get; set; }
      internal static string DefaultMaterial { get; set; }
      internal static string DefaultGauge { get; set; }
      internal static string DefaultInsulation { get; set; }
      /// <summary>
      /// The private constructor sets this to "0" whenever it is null or empty, so it is never
      /// empty once any Wire has been built.
      /// </summary>
      internal static string DefaultReelTension { get; set; }

      /// <summary>
      /// Holds the type that is written as the fifth field of each serialized line. It is set from
      /// that field when one is present and parses.
      /// </summary>
      private WireType _wireType;
      /// <summary>
      /// Filled once in the private constructor with the distinct names of the global wire
      /// databases.
      /// </summary>
      private ObservableCollection<string> _Databases = new ObservableCollection<string>();
      private string _Database = "";
      /// <summary>
      /// Materials, Gauges, Insulations and IDs are the choice lists that the cascade method clears
      /// and refills. Each list holds distinct values only.
      /// </summary>
      private ObservableCollection<string> _Materials = new ObservableCollection<string>();
      private string _Material = "";
      private ObservableCollection<string> _Gauges = new ObservableCollection<string>();
      private string _Gauge = "";
      private ObservableCollection<string> _Insulations = new ObservableCollection<string>();
      private string _Insulation = "";
      private ObservableCollection<string> _IDs = new ObservableCollection<string>();
      private string _ID = "";
      /// <summary>
      /// Kept as text and parsed on every read of Quantity, so a value that does not parse gives a
      /// quantity of 0.
      /// </summary>
      private string _QuantityString = "1";
      /// <summary>
      /// Kept as text and parsed on every read of ReelTension. The default "0" gives a tension of
      /// 0.0.
      /// </summary>
      private string _ReelTensionString = "0";

      /// <summary>
      /// These older per-field parameter names are read by UpgradeWireParameters and cleared by the
      /// two apply methods after the combined parameter is written.
      /// </summary>
      private static readonly string WireDatabaseParameterName = "Wire Database (GTP)";
      private static readonly string WireMaterialParameterName = "Wire Material (GTP)";
      private static readonly string WireGaugeParameterName = "Wire Gauge (GTP)";
      private static readonly string WireNameParameterName = "Wire Name (GTP)";
      private static readonly string WireQuantityParameterName = "Wire Quantity (GTP)";
      private static readonly string WireReelTensionParameterName = "Wire Reel Tension (GTP)";

      /// <summary>
      /// Set for the whole run of the cascade method. When that method assigns Material, Gauge,
      /// Insulation or ID, those setters call back into it and return at once, so only the outer
      /// call rebuilds the lists. Because the flag is static, the guard covers every Wire instance,
      /// not just this one.
      /// </summary>
      private static bool RunningUpdateAvailableNames = false;         // Static to protect against nested recursion...

      /// <summary>
      /// Builds an entry-style instance. It leaves Wires null and fills Databases from
      /// WireDatabase.GlobalWireDatabases.
      /// </summary>
      private Wire()
      {
         // A null Wires marks this object as a single entry. The public constructor replaces it
         // with a real collection.
         Wires = null;
         foreach (WireDatabase wireDatabase in WireDatabase.GlobalWireDatabases)
         {
            // Databases that share a name appear only once in the choice list. The cascade method
            // later picks the first database with that name.
            if (!Databases.Contains(wireDatabase.Name))
            {
               Databases.Add(wireDatabase.Name);
            }
         }
         // Only the first instance built while DefaultDatabase is still empty seeds it, using the
         // first database name. Later instances leave it as it is.
         if (string.IsNullOrEmpty(DefaultDatabase) && Databases.Count > 0)
         {
            DefaultDatabase = Databases[0];
         }
         if (string.IsNullOrEmpty(DefaultReelTension))
         {
            DefaultReelTension = "0";
         }
      }

      /// <summary>
      /// Moves values from the older separate parameters into the combined wire parameter. This
      /// happens only when the element has the combined parameter, that parameter is empty, the
      /// older name parameter is not empty, and the element can be checked out. The older values
      /// are read and then blanked. Parameter.Set changes the document directly, so the caller must
      /// already have a Revit transaction open.
      /// </summary>
      public static void UpgradeWireParameters(Element element, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
      {
         // Determine if we have an old style wire parameter value... if we do, then upgrade if we can...
         //
         Parameter newWirePullParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
         // Elements without the combined parameter are left alone, because there is nowhere to
         // move the values to.
         if (newWirePullParameter != null)
         {
            // We have a new style definition found...
            //
            Parameter wireNameParameter = ParameterHelper.LookupParameter(element, WireNameParameterName);
            // An existing combined value is never overwritten. The upgrade only fills an empty
            // one.
            if (!newWirePullParameter.HasValue || string.IsNullOrEmpty(newWirePullParameter.AsString()))
            {
               // The older name parameter is the trigger. If it is empty, the other older fields
               // are not touched, even if they hold values.
               if (wireNameParameter != null && wireNameParameter.HasValue && !string.IsNullOrEmpty(wireNameParameter.AsString()))
               {
                  // But we don't have a new value for it... therefore, we will need to upgrade...
                  //
                  if (workSharingFailuresPreprocessor.CheckoutElement(element))
                  {
                     // The name is captured before the parameter is blanked, because it becomes
                     // the ID field of the combined string.
                     string wireName = wireNameParameter.AsString();
                     wireNameParameter.Set(string.Empty);

                     // Fields whose older parameter is missing or has no value stay as empty
                     // strings in the combined string. An empty quantity later parses to 0.
                     string quantity = "";
                     string database = "";
                     string reelTensionString = "";

                     // Database...
                     //
                     Parameter wireDatabaseParameter = ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
                     if (wireDatabaseParameter != null && wireDatabaseParameter.HasValue)
                     {
                        database = wireDatabaseParameter.AsString();
                        wireDatabaseParameter.Set(string.Empty);
                     }

                     // Material...
                     //
                     Parameter wireMaterialParameter = ParameterHelper.LookupParameter(element, WireMaterialParameterName);
                     // Material and gauge are blanked like the other older fields, but the
                     // combined string stores only the ID. GetWiresFromWireParameterValue looks
                     // material, gauge and insulation up again by ID.
                     if (wireMaterialParameter != null && wireMaterialParameter.HasValue)
                     {
                        string material = wireMaterialParameter.AsString();
                        wireMaterialParameter.Set(string.Empty);
                     }

                     // Gauge...
                     //
                     Parameter wireGaugeParameter = ParameterHelper.LookupParameter(element, WireGaugeParameterName);
                     if (wireGaugeParameter != null && wireGaugeParameter.HasValue)
                     {
                        string gauge = wireGaugeParameter.AsString();
                        wireGaugeParameter.Set(string.Empty);
                     }

                     // Quantity...
                     //
                     Parameter wireQuantityParameter = ParameterHelper.LookupParameter(element, WireQuantityParameterName);
                     if (wireQuantityParameter != null && wireQuantityParameter.HasValue)
                     {
                        // The older quantity is an integer parameter. It is converted to text and
                        // then reset to 0.
                        quantity = wireQuantityParameter.AsInteger().ToString();
                        wireQuantityParameter.Set(0);
                     }

                     // Reel Tension (Not to be confused with wire tension describing what the wire needs to pass or go through).  This is the
                     // amount of tension on the reel of wire, used for determining...
                     //
                     Parameter wireReelTensionParameter = ParameterHelper.LookupParameter(element, WireReelTensionParameterName);
                     if (wireReelTensionParameter != null && wireReelTensionParameter.HasValue)
                     {
                        // The tension is converted to text with the current culture's formatting.
                        // The ReelTension property also parses with the current culture.
                        reelTensionString = wireReelTensionParameter.AsDouble().ToString();
                        wireReelTensionParameter.Set(0.0);
                     }


                     // This is the same fallback the parser applies, so an upgraded line never has
                     // an empty database field.
                     if (string.IsNullOrEmpty(database))
                     {
                        database = ApplicationData.DEFAULT_WIRE_DATABASE;
                     }

                     // Produces four fields with no type. The parser accepts four fields and then
                     // uses its starting type. For example, quantity 3, an empty database, name
                     // "W12" and tension 0 give "3;" + DEFAULT_WIRE_DATABASE + ";W12;0".
                     string parameterValue = quantity + ";" + database + ";" + wireName + ";" + reelTensionString;
                     newWirePullParameter.Set(parameterValue);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Builds a parent whose Wires come from the selected conduit elements. Each element that has
      /// the combined parameter is upgraded first, then read. The search stops at the first element
      /// whose value gives at least one wire.
      /// </summary>
      public Wire(List<Element> conduitElements, WorkSharingFailuresPreprocessor workSharingFailuresPreprocessor)
         : this()
      {
         // Default to standing on our own...
         //
         Wires = new ObservableCollection<IWire>();

         if (conduitElements != null)
         {
            foreach (Element element in conduitElements)
            {
               // See if the new/revised style wire pull exists and if anything is defined...
               //
               Parameter wirePullParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
               if (wirePullParameter != null)
               {
                  // Upgrading before reading lets an element that holds only older values supply
                  // the list in this same pass, provided its checkout succeeds.
                  UpgradeWireParameters(element, workSharingFailuresPreprocessor);

                  // We have a new style definition entry found...
                  //
                  string wirePullParameterValue = wirePullParameter.HasValue ? wirePullParameter.AsString() : string.Empty;
                  if (!string.IsNullOrEmpty(wirePullParameterValue))
                  {
                     // We have a non-empty value... get all of the wires...
                     //
                     List<IWire> wires = GetWiresFromWireParameterValue(wirePullParameterValue);
                     // A value in which no line has four or five fields gives no wires, so the
                     // search moves on to the next element instead of stopping.
                     if (wires.Count > 0)
                     {
                        // Populate our wires list...
                        //
                        foreach (IWire wire in wires)
                        {
                           Wires.Add(wire);
                        }

                        // We are interested in just the first non-empty value found...
                        //
                        break;
                     }
                  }
               }
            }
         }
      }

       /// <summary>
       /// Splits the stored value on '\n' into lines and each line on ';' into fields. Only lines
       /// with exactly four or five fields become wires; other lines are skipped without error. An
       /// empty or null input returns an empty list.
       /// </summary>
       public static List<IWire> GetWiresFromWireParameterValue(string wireParameterValue)
      {
         List<IWire> wires = new List<IWire>();

         if (!string.IsNullOrEmpty(wireParameterValue))
         {
            string[] wireEntries = wireParameterValue.Split('\n');
            foreach (string wireEntry in wireEntries)
            {
               string[] parameters = wireEntry.Split(';');
               if (parameters.Length == 4 ||
                  parameters.Length == 5)
               {
                  // Parse out all of the parts...
                  //
                  string quantity = parameters[0];
                  // An empty database field falls back to the application default. This matches
                  // what UpgradeWireParameters writes.
                  string database = parameters[1];
                  if (string.IsNullOrEmpty(database))
                  {
                     database = ApplicationData.DEFAULT_WIRE_DATABASE;
                  }
                  string id = parameters[2];
                  string reelTension = parameters[3];


                  // The type starts as WireType.Wire so that four-field lines, including upgraded
                  // ones, get a type.
                  WireType wireType = WireType.Wire;


                  if (parameters.Length == 5)
                  {
                     // When the fifth field does not parse, Enum.TryParse writes the enum's
                     // default value to wireType instead of leaving the starting value.
                     Enum.TryParse(parameters[4], out wireType);
                  }

                  string material = "";
                  string gauge = "";
                  string insulation = "";

                  // Only the first database whose name matches is searched. If that database has
                  // no record for the ID, material, gauge and insulation stay empty.
                  foreach (WireDatabase wireDatabase in WireDatabase.GlobalWireDatabases)
                  {
                     // Find the wire database...
                     //
                     if (wireDatabase.Name == database)
                     {
                        WireRecord wireRecord = wireDatabase.GetRecordById(id);
                        if (wireRecord == null)
                        {
                           break;
                        }
                        material = wireRecord.Material;
                        gauge = wireRecord.Gauge;
                        insulation = wireRecord.Insulation;
                        break;
                     }
                  }

                  // Database is set first. Its setter runs the cascade, which fills Materials and
                  // picks default selections down to ID, so the later assignments have lists to
                  // narrow.
                  Wire wire = new Wire
                  {
                     Database = database
                  };

                  // QuantityString and ReelTensionString are stored exactly as read. Their numeric
                  // properties parse them on demand.
                  wire.QuantityString = quantity;
                  // Setting Material, then Gauge, then Insulation re-runs the cascade at each
                  // level. Each run can reset ID to the first matching entry, which is why ID is
                  // assigned after them.
                  wire.Material = material;
                  wire.Gauge = gauge;
                  wire.Insulation = insulation;
                  // The ID setter does not check the IDs list. So a stored ID that has no matching
                  // record is kept, even though its material, gauge and insulation are empty.
                  wire.ID = id;
                  wire.ReelTensionString = reelTension;
                  wire.WireType = wireType;

                  wires.Add(wire);
               }
            }
         }
         return wires;
      }

      /// <summary>
      /// Rebuilds the choice lists that depend on the property just changed. The order is
      /// Materials, then Gauges, then Insulations, then IDs. At each level the current selection is
      /// kept if it is still in the new list; otherwise the first item is chosen. For example, with
      /// records (Cu,12,A,id1), (Cu,10,A,id2) and (Al,12,B,id3), setting Database gives [Cu,Al]
      /// with Cu chosen, [12,10] with 12, [A] with A, and [id1] with id1. Then setting Gauge to 10
      /// rebuilds insulations as [A] and IDs as [id2], so ID changes from id1 to id2.
      /// </summary>
      private void UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation(string modifiedPropertyName)
      {
         if (RunningUpdateAvailableNames)
         {
            // Might be the result of a recursive call therefore ignore...
            //
            return;
         }

         // The assignments to the selection properties below call this method again. This flag
         // makes those inner calls return without doing anything.
         RunningUpdateAvailableNames = true;

         // Lookup the database...
         //
         WireDatabase wireDatabase = null;
         // An empty Database skips the lookup, so wireDatabase stays null and every list is
         // cleared.
         if (!string.IsNullOrEmpty(Database))
         {
            foreach (WireDatabase item in WireDatabase.GlobalWireDatabases)
            {
               if (item.Name == Database)
               {
                  wireDatabase = item;
                  break;
               }
            }
         }

         // A database name that no longer matches any global database also ends up here. Every
         // list and every selection is blanked.
         if (wireDatabase == null)
         {
            // We don't have a database... so we can't do anything...blank out stuff...
            //
            Materials.Clear(); Material = "";
            Gauges.Clear(); Gauge = "";
            Insulations.Clear(); Insulation = "";
            IDs.Clear(); ID = "";
         }
         else
         {
            // We have a database...
            //
            switch (modifiedPropertyName)
            {
               case "Database":
               {
                  // We will need to update the available materials items because we have a new database...
                  //
                  Materials.Clear();
                  foreach (WireRecord wireRecord in wireDatabase.WireRecords)
                  {
                     // Materials keeps the order in which each value first appears in the database
                     // records.
                     if (!Materials.Contains(wireRecord.Material))
                     {
                        Materials.Add(wireRecord.Material);
                     }
                  }

                  // Let's see if we have a selected material... if we do, then do nothing, otherwise, we will need to come up with a new default...
                  // which is the first in the list...
                  //
                  if (!string.IsNullOrEmpty(Material) && !Materials.Contains(Material))
                  {
                     // The currently selected material does not exist in the current database... therefore, whack the selected material...
                     //
                     Material = "";
                  }
                  // Runs after a selection that is no longer valid has been blanked, so a new
                  // database always gets its first material whenever it has any.
                  if (string.IsNullOrEmpty(Material) && Materials.Count > 0)
                  {
                     Material = Materials[0];
                  }
               }
               break;
               case "Material":
               case "Gauge":
               case "Insulation": break;
               default:
               {
                  return;
               }
            }

            // Update Gauges...
            //
            if (modifiedPropertyName == "Database" || modifiedPropertyName == "Material")
            {
               // Material or database has just been changed...clear the list, and see if the currently selected gauge is in the list..
               //
               Gauges.Clear();
               // Gauges are limited to records of the chosen material. An empty Material matches
               // only records whose material is empty.
               foreach (WireRecord wireRecord in wireDatabase.WireRecords)
               {
                  // Only add gauges for the selected material...
                  //
                  if (!Gauges.Contains(wireRecord.Gauge) && wireRecord.Material == Material)
                  {
                     // Need to skip all of the duplicates...
                     //
                     Gauges.Add(wireRecord.Gauge);
                  }
               }

               // See if we can find the currently selected gauge...
               //
               if (!string.IsNullOrEmpty(Gauge) && !Gauges.Contains(Gauge))
               {
                  // The gauge doesn't exist so whack it...
                  //
                  Gauge = "";
               }

               // If we don't have a default ... set it to the first one...
               //
               if (string.IsNullOrEmpty(Gauge) && Gauges.Count > 0)
               {
                  Gauge = Gauges[0];
               }
            }

            // A Gauge change starts here, so Materials and Gauges stay as they are and only the
            // levels below are rebuilt.
            if (modifiedPropertyName == "Database" || modifiedPropertyName == "Gauge" || modifiedPropertyName == "Material")
            {
               // Gauge has just been changed...clear the list, and see if the currently selected insulation is in the list..
               //
               Insulations.Clear();
               foreach (WireRecord wireRecord in wireDatabase.WireRecords)
               {
                  // Only add insulations for the selected gauge and material...
                  //
                  if (!Insulations.Contains(wireRecord.Insulation) && wireRecord.Material == Material && wireRecord.Gauge == Gauge)
                  {
                     // Need to skip all of the duplicates...
                     //
                     Insulations.Add(wireRecord.Insulation);
                  }
               }

               // See if we can find the currently selected insulation...
               //
               if (!string.IsNullOrEmpty(Insulation) && !Insulations.Contains(Insulation))
               {
                  // The insulation doesn't exist so whack it...
                  //
                  Insulation = "";
               }

               // If we don't have a default ... set it to the first one...
               //
               if (string.IsNullOrEmpty(Insulation) && Insulations.Count > 0)
               {
                  Insulation = Insulations[0];
               }
            }

            // An Insulation change rebuilds only IDs. ID is the last level, and changing it
            // triggers no further rebuilding.
            if (modifiedPropertyName == "Database" || modifiedPropertyName == "Insulation" || modifiedPropertyName == "Material" || modifiedPropertyName == "Gauge")
            {
               // Insulation has just been changed or Gauge...  Clear the list, and see if the currently selected ID is in the list..
               //
               IDs.Clear();

               foreach (WireRecord wireRecord in wireDatabase.WireRecords)
               {
                  // Only add IDs for the selected material, gauge and insulation...
                  //
                  if (!IDs.Contains(wireRecord.ID) && wireRecord.Material == Material && wireRecord.Gauge == Gauge && wireRecord.Insulation == Insulation)
                  {
                     // Need to skip all of the duplicates...
                     //
                     IDs.Add(wireRecord.ID);
                  }
               }

               // See if we can find the currently selected ID...
               //
               if (!string.IsNullOrEmpty(ID) && !IDs.Contains(ID))
               {
                  // The ID doesn't exist so whack it...
                  //
                  ID = "";
               }

               // If we don't have a default ... set it to the first one...
               //
               if (string.IsNullOrEmpty(ID) && IDs.Count > 0)
               {
                  ID = IDs[0];
               }
            }
         }

         // Cleared only at the end of a full pass, so the next outside change to a property can
         // run the cascade again.
         RunningUpdateAvailableNames = false;
      }

      /// <summary>
      /// Writes this parent's Wires to each element's combined parameter, blanks the older
      /// parameters and refreshes the project's connectors. Nothing is written directly: each
      /// change is queued with ElementParameterUpdateManager. Wires must be non-null, so call this
      /// on an instance built by the public constructor. Any exception is logged and shown in a
      /// message box.
      /// </summary>
      public void ApplyToElements(Document document, List<Element> conduitElements, bool bPreserveReelTensions)
      {
         // Sanity checks...
         //
         if (document != null && conduitElements != null && conduitElements.Count > 0)
         {
            try
            {
            // The project is fetched once before the loop. A null project only skips the connector
            // refresh below.
            Project projectManager = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project;
            // Get a list of all elements to update their respective source information connector objects in our project manager...
            List<SourceInformationConnector> sourceInformationConnectors = new List<SourceInformationConnector>();

            ElementParameterUpdateManager elementParameterUpdateManager = ElementParameterUpdateManager.Instance;
            // Loop through all the selected conduit and update the parameter with our data...
            //
            // Assemble the formatted string of wires...  Quantity;Database;ID;ReelTension;WireType
            //
            string combinedString = "";
            // The same combined text is used for every element unless reel tensions are being
            // preserved.
            foreach (IWire wire in Wires)
            {
               if (!string.IsNullOrEmpty(combinedString))
               {
                  combinedString += "\n";
               }
               // For example, quantity text "2", database "DB1", ID "A12", tension 0.5 and type
               // Wire give "2;DB1;A12;" + the FormatDouble text for 0.5 + ";Wire". Lines are
               // joined with "\n" and there is no trailing newline.
               combinedString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + DoubleHelper.FormatDouble(wire.ReelTension) + ";" + wire.WireType.ToString();
            }

            foreach (Element element in conduitElements)
            {
               // Update our new style WirePull data parameter...
               //
               Parameter wirePullParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
               if (wirePullParameter != null)
               {
                  // We have a new style definition entry found...
                  //   However, we need to preserve the existing reel tensions if they already exist...
                  //
                  string existingWireParameterValue = (wirePullParameter.HasValue) ? wirePullParameter.AsString() : string.Empty;

                  // Preserving only applies when the element already has a value. An empty
                  // parameter gets the plain combined text.
                  if (bPreserveReelTensions && !string.IsNullOrEmpty(existingWireParameterValue))
                  {
                     // Preserve the reel tension values from the existing parameter value...
                     //
                     string tempCombinedString = combinedString;

                     // The existing value is parsed only to read its tensions by position. Its
                     // other fields are replaced by the current selections.
                     List<IWire> wires = GetWiresFromWireParameterValue(existingWireParameterValue);
                     if (wires.Count > 0)
                     {
                        tempCombinedString = "";

                        // Matches by index. If there are new wires with tensions 0, 0 and 2, and
                        // the existing value has tensions 5 and 7, the result has 5, 7 and 2. The
                        // third wire keeps its own tension because the existing list has no third
                        // entry.
                        for (int index = 0; index < Wires.Count; index++)
                        {
                           Wire wire = Wires[index] as Wire;
                           if (!string.IsNullOrEmpty(tempCombinedString))
                           {
                              tempCombinedString += "\n";
                           }

                           string reelTensionString = DoubleHelper.FormatDouble(wire.ReelTension);
                           if (wires.Count > index)
                           {
                              reelTensionString = DoubleHelper.FormatDouble(wires[index].ReelTension);
                           }

                           tempCombinedString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + reelTensionString + ";" + wire.WireType.ToString();
                        }
                     }

                     // Queued only when CompareParameterValues returns false, so elements already
                     // holding this text get no update.
                     if (!ParameterHelper.CompareParameterValues(wirePullParameter, tempCombinedString))
                     {
                        elementParameterUpdateManager.AddUpdateData(element, wirePullParameter, tempCombinedString);
                     }
                  }
                  else
                  {
                     if (!ParameterHelper.CompareParameterValues(wirePullParameter, combinedString))
                     {
                        elementParameterUpdateManager.AddUpdateData(element, wirePullParameter, combinedString);
                     }
                  }
               }

               // Clear the old style data assignment...
               //
               // WARNING!!! Set with an empty string to clear the parameter... set the (try/catch) setter... the UI throws exceptions
               // when flushing parameter values as doubles when a non-numeric string is flushed.  This is easier than trying to
               // check that we have a numeric string because of foreign cultures where comma and period are always...always...always
               // something different.  Around we go...  So we will let the Revit API take care of that nonsense...
               //
               Parameter databaseParameter = ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
               // The older parameters are queued for blanking whenever they exist, even if they
               // are already blank.
               if (databaseParameter != null)
               {
                  elementParameterUpdateManager.AddUpdateData(element, databaseParameter, string.Empty);
               }

               Parameter materialParameter = ParameterHelper.LookupParameter(element, WireMaterialParameterName);
               if (materialParameter != null)
               {
                  elementParameterUpdateManager.AddUpdateData(element, materialParameter, string.Empty);
               }

               Parameter gaugeParameter = ParameterHelper.LookupParameter(element, WireGaugeParameterName);
               if (gaugeParameter != null)
               {
                  elementParameterUpdateManager.AddUpdateData(element, gaugeParameter, string.Empty);
               }

               Parameter nameParameter = ParameterHelper.LookupParameter(element, WireNameParameterName);
               if (nameParameter != null)
               {
                  elementParameterUpdateManager.AddUpdateData(element, nameParameter, string.Empty);
               }

               Parameter quantityParameter = ParameterHelper.LookupParameter(element, WireQuantityParameterName);
               if (quantityParameter != null)
               {
                  // Quantity and reel tension are cleared with the number 0.0 rather than an empty
                  // string.
                  elementParameterUpdateManager.AddUpdateData(element, quantityParameter, 0.0);
               }

               Parameter reelTensionParameter = ParameterHelper.LookupParameter(element, WireReelTensionParameterName);
               if (reelTensionParameter != null)
               {
                  elementParameterUpdateManager.AddUpdateData(element, reelTensionParameter, 0.0);
               }


               // The parameter values has been applied...  Let's add the necessary code to make sure that
               // project manager gets the same updated information...
               if (projectManager != null)
               {
                  // The connector is found through the element's UniqueId. Elements that no
                  // connector references skip the refresh.
                  EquipmentConnector equipmentConnector = projectManager.FindEquipmentConnectorReferencingUniqueId(element.UniqueId);
                  if (equipmentConnector != null)
                  {
                     if (equipmentConnector.RevitSourceInformation.Count() > 0)
                     {
                        foreach (SourceInformationBase sourceInformationBase in equipmentConnector.RevitSourceInformation)
                        {
                           SourceInformationConnector sourceInformationConnector = sourceInformationBase as SourceInformationConnector;
                           if (sourceInformationConnector != null)
                           {
                              // The connector must itself list this element. It must also not have
                              // been refreshed earlier in this call, or it would be overwritten by
                              // a later element.
                              if (sourceInformationConnector.UniqueIds.Contains(element.UniqueId) && !sourceInformationConnectors.Contains(sourceInformationConnector))
                              {
                                 // The connector is filled from this object's Wires, or from the
                                 // element's mapped parameters. NotifyPropertiesChanged then tells
                                 // anything bound to the equipment connector that its data
                                 // changed.
                                 UpdateRevitSourceInformationConnector(sourceInformationConnector, element);
                                 equipmentConnector.NotifyPropertiesChanged();
                                 sourceInformationConnectors.Add(sourceInformationConnector);
                              }
                           }
                        }
                     }
                  }
               }
            }

            }
            catch (Exception error)
            {
               LogManager.Logger.Error(error, "Error in ApplyToElements");
               System.Windows.MessageBox.Show("There was a problem in the wire selection command.\n\n" + error.ToString(), ApplicationData.APPNAME ?? "");
            }
         }
      }

      /// <summary>
      /// Follows the same steps as ApplyToElements, with these differences. Without preserving, the
      /// combined text is always queued, with no comparison. With preserving, plain string equality
      /// decides whether to queue. Older parameters are queued for blanking only when AsString
      /// shows a non-empty value. Quantity is cleared with "0" and reel tension with an empty
      /// string. The foreach casts each entry to Wire, so every item in Wires must be a Wire.
      /// </summary>
      public void ElementsToApplyTo(Document document, List<Element> conduitElements, bool bPreserveReelTensions)
      {
         // Sanity checks...
         //
         if (document != null && conduitElements != null && conduitElements.Count > 0)
         {
            try
            {
            ElementParameterUpdateManager elementParameterUpdateManager = ElementParameterUpdateManager.Instance;
            // The update manager and the project are fetched before the loop. A null project skips
            // only the connector refresh.
            Project projectManager = DocumentDataManager.Instance.CurrentDocumentData.ElectricalSchematic.Project;

            // Get a list of all elements to update their respective source information connector objects in our project manager...
            List<SourceInformationConnector> sourceInformationConnectors = new List<SourceInformationConnector>();

            // Loop through all the selected conduit and update the parameter with our data...
            //
            // Assemble the formatted string of wires...  Quantity;Database;ID;ReelTension;WireType
            //
            string combinedString = "";
            foreach (Wire wire in Wires)
            {
               if (!string.IsNullOrEmpty(combinedString))
               {
                  combinedString += "\n";
               }
               // Uses the same five-field line layout as ApplyToElements, so the parser can read
               // either method's output.
               combinedString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + DoubleHelper.FormatDouble(wire.ReelTension) + ";" + wire.WireType.ToString();
            }

            foreach (Element element in conduitElements)
            {
               // Update our new style WirePull data parameter...
               //
               Parameter wirePullParameter = ParameterHelper.LookupParameter(element, WirePullDefinition.WireParameterName);
               if (wirePullParameter != null)
               {
                  // We have a new style definition entry found...
                  //   However, we need to preserve the existing reel tensions if they already exist...
                  //
                  string existingWireParameterValue = (wirePullParameter.HasValue) ? wirePullParameter.AsString() : string.Empty;
                  // Tensions are preserved by position from the existing value, as in
                  // ApplyToElements. A new wire with no matching index keeps its own tension.
                  if (bPreserveReelTensions && !string.IsNullOrEmpty(existingWireParameterValue))
                  {
                     // Preserve the reel tension values from the existing parameter value...
                     //
                     string tempCombinedString = combinedString;

                     List<IWire> wires = GetWiresFromWireParameterValue(existingWireParameterValue);
                     if (wires.Count > 0)
                     {
                        tempCombinedString = "";

                        for (int index = 0; index < Wires.Count; index++)
                        {
                           Wire wire = Wires[index] as Wire;
                           if (!string.IsNullOrEmpty(tempCombinedString))
                           {
                              tempCombinedString += "\n";
                           }

                           string reelTensionString = DoubleHelper.FormatDouble(wire.ReelTension);
                           if (wires.Count > index)
                           {
                              reelTensionString = DoubleHelper.FormatDouble(wires[index].ReelTension);
                           }

                           tempCombinedString += wire.Quantity.ToString() + ";" + wire.Database + ";" + wire.ID + ";" + reelTensionString + ";" + wire.WireType.ToString();
                        }
                     }

                     // The stored text is compared directly with the rebuilt text. Any difference,
                     // including in formatting, queues the update.
                     if (existingWireParameterValue != tempCombinedString)
                     {
                        elementParameterUpdateManager.AddUpdateData(element, wirePullParameter, tempCombinedString);
                     }
                  }
                  else
                  {
                     // Queued even when the parameter already holds exactly this text.
                     elementParameterUpdateManager.AddUpdateData(element, wirePullParameter, combinedString);
                  }
               }

               // Clear the old style data assignment...
               //
               // WARNING!!! Set with an empty string to clear the parameter... set the (try/catch) setter... the UI throws exceptions
               // when flushing parameter values as doubles when a non-numeric string is flushed.  This is easier than trying to
               // check that we have a numeric string because of foreign cultures where comma and period are always...always...always
               // something different.  Around we go...  So we will let the Revit API take care of that nonsense...
               //
               Parameter databaseParameter = ParameterHelper.LookupParameter(element, WireDatabaseParameterName);
               // An older parameter is queued for blanking only if AsString returns text. Blank or
               // missing ones add nothing to the update queue.
               if (databaseParameter != null && !string.IsNullOrEmpty(databaseParameter.AsString()))
               {
                  elementParameterUpdateManager.AddUpdateData(element, databaseParameter, string.Empty);
               }

               Parameter materialParameter = ParameterHelper.LookupParameter(element, WireMaterialParameterName);
               if (materialParameter != null && !string.IsNullOrEmpty(materialParameter.AsString()))
               {
                  elementParameterUpdateManager.AddUpdateData(element, materialParameter, string.Empty);
               }

               Parameter gaugeParameter = ParameterHelper.LookupParameter(element, WireGaugeParameterName);
               if (gaugeParameter != null && !string.IsNullOrEmpty(gaugeParameter.AsString()))
               {
                  elementParameterUpdateManager.AddUpdateData(element, gaugeParameter, string.Empty);
               }

               Parameter nameParameter = ParameterHelper.LookupParameter(element, WireNameParameterName);
               if (nameParameter != null&& !string.IsNullOrEmpty(nameParameter.AsString()))
               {
                  elementParameterUpdateManager.AddUpdateData(element, nameParameter, string.Empty);
               }

               Parameter quantityParameter = ParameterHelper.LookupParameter(element, WireQuantityParameterName);
               if (quantityParameter != null&& !string.IsNullOrEmpty(quantityParameter.AsString()))
               {
                  // Quantity is cleared here with the text "0", and reel tension below with an
                  // empty string.
                  elementParameterUpdateManager.AddUpdateData(element, quantityParameter, "0");
               }

               Parameter reelTensionParameter = ParameterHelper.LookupParameter(element, WireReelTensionParameterName);
               if (reelTensionParameter != null&& !string.IsNullOrEmpty(reelTensionParameter.AsString()))
               {
                  elementParameterUpdateManager.AddUpdateData(element, reelTensionParameter, string.Empty);
               }

               // The parameter values has been applied...  Let's add the necessary code to make sure that
               // project manager gets the same updated information...
               //
               if (projectManager != null)
               {
                  EquipmentConnector equipmentConnector = projectManager.FindEquipmentConnectorReferencingUniqueId(element.UniqueId);
                  if (equipmentConnector != null)
                  {
                     if (System.Linq.Enumerable.Count(equipmentConnector.RevitSourceInformation) > 0)
                     {
                        foreach (SourceInformationBase sourceInformationBase in equipmentConnector.RevitSourceInformation)
                        {
                           SourceInformationConnector sourceInformationConnector = sourceInformationBase as SourceInformationConnector;
                           if (sourceInformationConnector != null)
                           {
                              // A connector already refreshed from an earlier selected element is
                              // skipped, the same as in ApplyToElements.
                              if (sourceInformationConnector.UniqueIds.Contains(element.UniqueId) && !sourceInformationConnectors.Contains(sourceInformationConnector))
                              {
                                 UpdateRevitSourceInformationConnector(sourceInformationConnector, element);
                                 equipmentConnector.NotifyPropertiesChanged();
                                 sourceInformationConnectors.Add(sourceInformationConnector);
                              }
                           }
                        }
                     }
                  }
               }
            }

            }
            catch (Exception error)
            {
               LogManager.Logger.Error(error, "Error in ApplyToElements");
               System.Windows.MessageBox.Show("There was a problem in the wire selection command.\n\n" + error.ToString(), ApplicationData.APPNAME ?? "");
            }
         }
      }

      /// <summary>
      /// Copies wire data into a source information connector. Every summary field is reset first,
      /// and the full Wires list is copied into sic.Wires. One or two wires fill the summary
      /// directly: the first goes to the Wire* fields and the second to the Ground* fields. With
      /// zero or three or more wires, the summary is read instead from the element's parameters
      /// named in the default feeder configuration, provided an element is given.
      /// </summary>
      public void UpdateRevitSourceInformationConnector(SourceInformationConnector sic, Element element)
      {
         // The elements have been updated, so let's update the source information connector as well...
         // We have two types of data.  One method is to gather values from the parameters on the element.
         // This will do just that...
         //
         sic.WireDatabaseLabel = "";
         sic.WireQuantity = 0;
         sic.WireSizeLabel = "";
         sic.WireType = "";
         sic.WireInsulation = "";

         sic.PhaseWireQuantity = 0;
         sic.PhaseWireSizeLabel = "";
         sic.PhaseWireType = "";
         sic.PhaseWireInsulation = "";

         sic.NeutralWireQuantity = 0;
         sic.NeutralWireSizeLabel = "";
         sic.NeutralWireType = "";
         sic.NeutralWireInsulation = "";

         sic.GroundQuantity = 0;
         sic.GroundSizeLabel = "";
         sic.GroundType = "";
         sic.GroundInsulation = "";

         // sic.Wires always ends up mirroring this object's Wires, whichever path fills the
         // summary fields.
         sic.Wires.Clear();

         // Let's see if we have a new wires data store to grab info from...
         //
         foreach (IWire wire in Wires)
         {
            sic.Wires.Add(new SourceInformationConnectorWire(wire));
         }

         // For example, two wires put the first into the Wire* fields and the second into the
         // Ground* fields, leaving the Phase* and Neutral* fields at their reset values. Three
         // wires fill none of these from Wires and fall through to the mapped parameters.
         if (Wires.Count > 0 && Wires.Count < 3)
         {
            // We can only handle up to two entries...
            //
            sic.WireDatabaseLabel = Wires[0].Database; // Don't worry if we don't have a database, it is just a label...
            sic.WireQuantity = Wires[0].Quantity;
            sic.WireSizeLabel = Wires[0].Gauge;
            sic.WireType = Wires[0].Material;
            sic.WireInsulation = Wires[0].Insulation;

            if (Wires.Count == 2)
            {
               sic.GroundQuantity = Wires[1].Quantity;
               sic.GroundSizeLabel = Wires[1].Gauge;
               sic.GroundType = Wires[1].Material;
               sic.GroundInsulation = Wires[1].Insulation;
            }
         }
         else if (element != null)
         {
            // We will need to use the old style method...
            //
            ExcelImportConfiguration defaultFeederConfiguration = WorksApplication.SettingsViewModel.GlobalSettings.GetDefaultFeederConfiguration();
            // Without a feeder configuration or worksheet map, the connector keeps only the reset
            // values and the copied Wires.
            if (defaultFeederConfiguration == null || defaultFeederConfiguration.WorksheetMap == null)
            {
               return;
            }

          #region Wire Data
            string scratch1;
            int scratchI;
            // Each field is filled only if its mapping exists, names a parameter, and the element
            // has that parameter. Quantities must also parse as an int; for example, "3" gives 3,
            // while "3.0" leaves 0.
            if (defaultFeederConfiguration.WorksheetMap.WireQuantityMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.WireQuantityMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.WireQuantityMapping.ParameterName, out scratch1) && int.TryParse(scratch1, out scratchI))
            {
               sic.WireQuantity = scratchI;
            }

            string scratch2;
            if (defaultFeederConfiguration.WorksheetMap.WireSizeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.WireSizeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.WireSizeMapping.ParameterName, out scratch2))
            {
               sic.WireSizeLabel = scratch2;
            }

            string scratch3;
            if (defaultFeederConfiguration.WorksheetMap.WireTypeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.WireTypeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.WireTypeMapping.ParameterName, out scratch3))
            {
               sic.WireType = scratch3;
            }

            string scratch4;
            if (defaultFeederConfiguration.WorksheetMap.WireInsulationMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.WireInsulationMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.WireInsulationMapping.ParameterName, out scratch4))
            {
               sic.WireInsulation = scratch4;
            }
            #endregion

            #region Phase Wire Data
            string scratch5;
            int scratchI5;
            // The phase fields follow the same pattern using the phase mappings. A mapping that is
            // missing or empty leaves its field at the reset value.
            if (defaultFeederConfiguration.WorksheetMap.PhaseWireQuantityMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.PhaseWireQuantityMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.PhaseWireQuantityMapping.ParameterName, out scratch5) && int.TryParse(scratch5, out scratchI5))
            {
               sic.PhaseWireQuantity = scratchI5;
            }

            string scratch6;
            if (defaultFeederConfiguration.WorksheetMap.PhaseWireSizeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.PhaseWireSizeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.PhaseWireSizeMapping.ParameterName, out scratch6))
            {
               sic.PhaseWireSizeLabel = scratch6;
            }

            string scratch7;
            if (defaultFeederConfiguration.WorksheetMap.PhaseWireTypeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.PhaseWireTypeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.PhaseWireTypeMapping.ParameterName, out scratch7))
            {
               sic.PhaseWireType = scratch7;
            }

            string scratch8;
            if (defaultFeederConfiguration.WorksheetMap.PhaseWireInsulationMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.PhaseWireInsulationMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.PhaseWireInsulationMapping.ParameterName, out scratch8))
            {
               sic.PhaseWireInsulation = scratch8;
            }
            #endregion

            #region Neutral Wire Data
            string scratch9;
            int scratchI9;
            // The neutral fields are read the same way. Each of the four is independent, so a
            // partial map fills only some of them.
            if (defaultFeederConfiguration.WorksheetMap.NeutralWireQuantityMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.NeutralWireQuantityMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.NeutralWireQuantityMapping.ParameterName, out scratch9) && int.TryParse(scratch9, out scratchI9))
            {
               sic.NeutralWireQuantity = scratchI9;
            }

            string scratch10;
            if (defaultFeederConfiguration.WorksheetMap.NeutralWireSizeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.NeutralWireSizeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.NeutralWireSizeMapping.ParameterName, out scratch10))
            {
               sic.NeutralWireSizeLabel = scratch10;
            }

            string scratch11;
            if (defaultFeederConfiguration.WorksheetMap.NeutralWireTypeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.NeutralWireTypeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.NeutralWireTypeMapping.ParameterName, out scratch11))
            {
               sic.NeutralWireType = scratch11;
            }

            string scratch12;
            if (defaultFeederConfiguration.WorksheetMap.NeutralWireInsulationMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.NeutralWireInsulationMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.NeutralWireInsulationMapping.ParameterName, out scratch12))
            {
               sic.NeutralWireInsulation = scratch12;
            }
            #endregion

            #region Ground Wire Data
            string scratch13;
            int scratchI13;
            // The ground fields here come from element parameters. In the one-or-two-wire path
            // above, they come from the second wire instead.
            if (defaultFeederConfiguration.WorksheetMap.GroundQuantityMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.GroundQuantityMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.GroundQuantityMapping.ParameterName, out scratch13) && int.TryParse(scratch13, out scratchI13))
            {
               sic.GroundQuantity = scratchI13;
            }

            string scratch14;
            if (defaultFeederConfiguration.WorksheetMap.GroundSizeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.GroundSizeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.GroundSizeMapping.ParameterName, out scratch14))
            {
               sic.GroundSizeLabel = scratch14;
            }

            string scratch15;
            if (defaultFeederConfiguration.WorksheetMap.GroundTypeMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.GroundTypeMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.GroundTypeMapping.ParameterName, out scratch15))
            {
               sic.GroundType = scratch15;
            }

            string scratch16;
            if (defaultFeederConfiguration.WorksheetMap.GroundInsulationMapping != null && !string.IsNullOrEmpty(defaultFeederConfiguration.WorksheetMap.GroundInsulationMapping.ParameterName) && ParameterHelper.LookupParameterValue(element, defaultFeederConfiguration.WorksheetMap.GroundInsulationMapping.ParameterName, out scratch16))
            {
               sic.GroundInsulation = scratch16;
            }
            #endregion
         }
      }

      public event PropertyChangedEventHandler PropertyChanged;
      /// <summary>
      /// Raises PropertyChanged for the named property. Nothing is raised when there are no
      /// subscribers.
      /// </summary>
      private void NotifyPropertyChanged(String propertyName)
      {
         if (PropertyChanged != null)
         {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
         }
      }

      /// <summary>
      /// Null on entry instances. It is assigned only by the constructors, so outside code can
      /// change what the collection holds but cannot replace it.
      /// </summary>
      public ObservableCollection<IWire> Wires { get; private set; }

      /// <summary>
      /// Assigning a new collection raises a notification but does not run the cascade.
      /// </summary>
      public ObservableCollection<string> Databases
      {
         get { return _Databases; }
         set { _Databases = value; NotifyPropertyChanged("Databases"); }
      }

      /// <summary>
      /// Runs only when the value actually changes. It raises the notification first, then rebuilds
      /// every dependent list through the cascade.
      /// </summary>
      public string Database
      {
         get { return _Database; }
         set { if (_Database != value) { _Database = value; NotifyPropertyChanged("Database"); UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Database"); } }
      }

      public ObservableCollection<string> Materials
      {
         get { return _Materials; }
         set { _Materials = value; NotifyPropertyChanged("Materials"); }
      }

      /// <summary>
      /// A change here rebuilds Gauges, Insulations and IDs, but leaves Materials as it is.
      /// </summary>
      public string Material
      {
         get { return _Material; }
         set { if (_Material != value) { _Material = value; NotifyPropertyChanged("Material"); UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Material"); } }
      }

      public ObservableCollection<string> Gauges
      {
         get { return _Gauges; }
         set { _Gauges = value; NotifyPropertyChanged("Gauges"); }
      }

      /// <summary>
      /// A change here rebuilds Insulations and IDs only.
      /// </summary>
      public string Gauge
      {
         get { return _Gauge; }
         set { if (_Gauge != value) { _Gauge = value; NotifyPropertyChanged("Gauge"); UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Gauge"); } }
      }

      public ObservableCollection<string> Insulations
      {
         get { return _Insulations; }
         set { _Insulations = value; NotifyPropertyChanged("Insulations"); }
      }

      /// <summary>
      /// A change here rebuilds IDs only.
      /// </summary>
      public string Insulation
      {
         get { return _Insulation; }
         set { if (_Insulation != value) { _Insulation = value; NotifyPropertyChanged("Insulation"); UpdateAvailableNamesForSelectedDatabaseMaterialGaugeAndInsulation("Insulation"); } }
      }

      public ObservableCollection<string> IDs
      {
         get { return _IDs; }
         set { _IDs = value; NotifyPropertyChanged("IDs"); }
      }

      /// <summary>
      /// ID is the last level of the cascade. Its setter triggers no rebuilding and does not check
      /// the value against IDs.
      /// </summary>
      public string ID
      {
         get { return _ID; }
         set { if (_ID != value) { _ID = value; NotifyPropertyChanged("ID"); } }
      }

      public string QuantityString
      {
         get { return _QuantityString; }
         set
         {
            if (_QuantityString != value)
            {
               _QuantityString = value; NotifyPropertyChanged("QuantityString");
            }
         }
      }

      /// <summary>
      /// Parsed from QuantityString on every read. For example, "3" gives 3, while "", "2.5" or "x"
      /// give 0, because TryParse leaves 0 on failure.
      /// </summary>
      public int Quantity
      {
         get
         {
            int quantity;
            int.TryParse(QuantityString, out quantity);
            return quantity;
         }
      }

      public string ReelTensionString
      {
         get { return _ReelTensionString; }
         set
         {
            if (_ReelTensionString != value)
            {
               _ReelTensionString = value; NotifyPropertyChanged("ReelTensionString");
            }
         }
      }

      /// <summary>
      /// Parsed with the current culture on every read, and gives 0.0 when parsing fails. The apply
      /// methods write it back using DoubleHelper.FormatDouble.
      /// </summary>
      public double ReelTension
      {
         get
         {
            double reelTension;
            double.TryParse(ReelTensionString, out reelTension);
            return reelTension;
         }
      }

      /// <summary>
      /// Stores the value without raising PropertyChanged, unlike the other selection properties.
      /// </summary>
      public WireType WireType
      {
         get => _wireType;
         set
         {
            if (_wireType != value)
            {
               _wireType = value;
            }
         }
      }
   }
}
