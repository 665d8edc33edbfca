/*
 * Loads wire records from Excel workbooks, taken either from a file on disk or from an embedded
 * resource, and keeps the loaded databases in a static process-wide list that the lookup methods
 * search. The constructor reads every worksheet, skips each sheet's first row and any row with
 * fewer than eight cells or a null cell among the first eight, and maps the columns onto
 * WireRecord objects. The global list is created lazily and dropped by ResetGlobalWireDatabases,
 * after which AddWireWorksDefaultDatabaseToGlobalDatabases can add the embedded default database
 * again.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Excel;

namespace Calrerel.Stratus.Works.Revit.Models
{
	public class WireDatabase
	{
		#region Private Members

		/// <summary>
		/// Null until GlobalWireDatabases is first read, and again after ResetGlobalWireDatabases.
		/// </summary>
		private static List<WireDatabase> _GlobalWireDatabases;

		#endregion Private Members

		#region Public Methods

		public static void CreateNewWireDatabaseFile(string sFileName)
		{
			// FileMode.Create overwrites an existing file, and the nested using blocks close both
			// streams even if the copy throws.
			using (Stream destFileStream = new FileStream(sFileName, FileMode.Create))
			{
				System.Reflection.Assembly _assembly = System.Reflection.Assembly.GetExecutingAssembly();

				using (Stream sourceFileStream = _assembly.GetManifestResourceStream("Calrerel.MepSystems.Electrical.WireDatabaseTemplate.xlsx"))
				{
					sourceFileStream.CopyTo(destFileStream);
				}
			}
		}

		public static void ResetGlobalWireDatabases()
		{
			// The next read of GlobalWireDatabases makes a new empty list, so every database, the
			// default one included, has to be added again.
			_GlobalWireDatabases = null;
		}

		#endregion Public Methods

		#region Public Properties

		public static List<WireDatabase> GlobalWireDatabases
		{
			get
			{
				if (_GlobalWireDatabases == null)
				{
					_GlobalWireDatabases = new List<WireDatabase>();
				}

				return _GlobalWireDatabases;
			}
		}

		#endregion Public Properties

		#region Public Constructors
		// Constructor for database read from Excel File
		public WireDatabase(string sDatabaseName, string sFilePath, string sResourceName = "")
		{
			this.Name = sDatabaseName;

			Stream FileStream = null;

			// A file path takes priority over a resource name; when both are empty no stream is
			// opened and WireRecords stays empty.
			if (!string.IsNullOrEmpty(sFilePath))
			{
				FileStream = GetExcelFileStreamFromFilePath(sFilePath);
			}
			else if(!string.IsNullOrEmpty(sResourceName))
			{
				FileStream = GetExcelFileStream(sResourceName);
			}

			if (FileStream != null)
			{
				try
				{
					foreach (worksheet Worksheet in Workbook.Worksheets(FileStream))
					{
						// Ignore the first row which contains the column headings
						bool bFirstRow = true;

						foreach (Row Row in Worksheet.Rows)
						{
							if (bFirstRow)
							{
								bFirstRow = false;
							}
							else
							{
								// Rows with fewer than eight cells are dropped without logging.
								if (Row.Cells.Count() >= 8)
								{
									// Skip empty rows
									if (Row.Cells[0] == null || Row.Cells[1] == null || Row.Cells[2] == null || Row.Cells[3] == null || Row.Cells[4] == null || Row.Cells[5] == null || Row.Cells[6] == null || Row.Cells[7] == null)
									{
										continue;
									}

									// Columns 0 to 3 give ID, Material, Gauge and Insulation as
									// text, and columns 4 to 7 give Diameter, WeightPerFoot,
									// TensileStrength and SidewallStrength as numbers; WireType is
									// left unset.
									WireRecords.Add(new WireRecord
									{
										Database = Name,
										ID = Row.Cells[0].Text,
										Material = Row.Cells[1].Text,
										Gauge = Row.Cells[2].Text,
										Insulation = Row.Cells[3].Text,
										Diameter = Row.Cells[4].Amount,
										WeightPerFoot = Row.Cells[5].Amount,
										TensileStrength = Row.Cells[6].Amount,
										SidewallStrength = Row.Cells[7].Amount
									});
								}
							}
						}
					}

					FileStream.Close();
				}
				catch (System.Exception ex)
				{
					// Records read before the exception stay in WireRecords, and the error is only
					// logged, so the constructor still finishes with a partly loaded database.
					FileStream.Close();

					LogManager.Logger.Error(ex, ex.Message);
				}
			}
		}

		private Stream GetExcelFileStreamFromFilePath(string sFilePath)
		{
			try
			{
				// A missing file gives null instead of an exception, and errors while opening it
				// are logged and also give null.
				if (File.Exists(sFilePath))
				{
					return new FileStream(sFilePath, FileMode.Open);
				}
			}
			catch (System.Exception ex)
			{
				LogManager.Logger.Error(ex, ex.Message);
			}

			return null;
		}

		private Stream GetExcelFileStream(string sResourcePath)
		{
			try
			{
				// GetManifestResourceStream returns null for a name that is not embedded, which
				// leaves the database empty rather than failing.
				return this.GetType().Assembly.GetManifestResourceStream(sResourcePath);
			}
			catch (System.Exception ex)
			{
				LogManager.Logger.Error(ex, ex.Message);
			}

			return null;
		}

		#endregion Public Constructors

		#region Members

		public string Name { get; set; }

		public List<WireRecord> WireRecords { get; } = new List<WireRecord>();
		#endregion
		#region Public Methods

		/// <summary>
		/// Matching is by name, so repeated calls add the default database only once while it is
		/// still in the list.
		/// </summary>
		public static void AddWireWorksDefaultDatabaseToGlobalDatabases()
		{
			foreach (WireDatabase db in GlobalWireDatabases)
			{
				if (db.Name == ApplicationData.DEFAULT_WIRE_DATABASE)
				{
					return;
				}
			}

			GlobalWireDatabases.Add(new WireDatabase(ApplicationData.DEFAULT_WIRE_DATABASE, "",
			 								   "Calrerel.MepSystems.Electrical.WireDatabase.xlsx"));
		}

		/// <summary>
		/// Each of the four arguments must be non-empty, or the result is null. The default
		/// database and the named one are searched in list order and the first match wins; both
		/// sides are trimmed before comparing, so a material " THHN " matches "THHN".
		/// </summary>
		public static WireRecord GetRecordByWireData(string database, string material, string gauge, string insulation)
		{
			if (!string.IsNullOrEmpty(database) && !string.IsNullOrEmpty(material) && !string.IsNullOrEmpty(gauge) && !string.IsNullOrEmpty(insulation))
			{
				foreach (WireDatabase db in GlobalWireDatabases)
				{
					if (db.Name == ApplicationData.DEFAULT_WIRE_DATABASE || db.Name == database)
					{
						foreach (WireRecord wire in db.WireRecords)
						{
							if (wire.Material.Trim() == material.Trim() && wire.Gauge.Trim() == gauge.Trim() && wire.Insulation.Trim() == insulation.Trim())
							{
								return wire;
							}
						}
					}
				}
			}

			return null;
		}

		/// <summary>
		/// Only exact name matches are searched, in list order, until one of them holds a record
		/// with the ID.
		/// </summary>
		public static WireRecord GetRecordByDatabaseAndId(string databaseName, string wireId)
		{
			foreach (WireDatabase db in GlobalWireDatabases)
			{
				if (db.Name == databaseName)
				{
					WireRecord wire = db.GetRecordById(wireId);
					if (wire != null)
					{
						return wire;
					}
				}
			}

			return null;
		}

		/// <summary>
		/// The first record whose ID matches exactly, with case, is returned; otherwise null.
		/// </summary>
		public WireRecord GetRecordById(string id)
		{
			foreach (WireRecord wire in WireRecords)
			{
				if (wire.ID == id)
				{
					return wire;
				}
			}

			return null;
		}

		/// <summary>
		/// Unlike the static overload, this compares untrimmed values exactly and does not check
		/// for empty arguments.
		/// </summary>
		public WireRecord GetRecordByWireData(string material, string gauge, string insulation)
		{
			foreach (WireRecord wire in WireRecords)
			{
				if(wire.Material == material && wire.Gauge == gauge && wire.Insulation == insulation)
				{
					return wire;
				}
			}

			return null;
		}

		#endregion Public Methods
	}

	public class WireRecord
	{
		/// <summary>
		/// Strings start empty and numbers start at zero, so a record built without an initializer
		/// has no null text fields.
		/// </summary>
		public WireRecord()
		{
			Database = "";
			ID = "";
			Material = "";
			Gauge = "";
			Insulation = "";
			Diameter = 0;
			WeightPerFoot = 0;
			TensileStrength = 0;
			SidewallStrength = 0;
		}

		public string OutputText()
		{
			// Text starts with a newline; Diameter prints with three decimals, weight with two,
			// and both strengths with none, so a TensileStrength of 1234.6 shows as 1235.
			return "\nWIRE:  ID=" + ID + "  Material=" + Material + "  Gauge=" + Gauge + "  Insulation=" + Insulation + "  Diameter=" + Diameter.ToString("F3") + " in   WeightPerFoot=" + WeightPerFoot.ToString("F2") + " lbs/ft  TensileStrength=" + TensileStrength.ToString("F0") + " lbs  SidewallStrength=" + SidewallStrength.ToString("F0") + " lbs/ft";
		}

		#region Public Properties

		public string Database { get; set; }

		public string ID { get; set; }

		public string Material { get; set; }

		public string Gauge { get; set; }

		public string Insulation { get; set; }

		public double Diameter { get; set; }

		public double WeightPerFoot { get; set; }

		public double TensileStrength { get; set; }

		public double SidewallStrength { get; set; }

		/// <summary>
		/// Not set by the database constructor, so records loaded from Excel keep the default
		/// value.
		/// </summary>
		public Interfaces.WireType WireType { get; set; }

		#endregion Public Properties
	}
}
