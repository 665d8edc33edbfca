/*
 * Holds one named set of mappings from Excel worksheet columns to feeder fields, and stores that
 * set as XML. SaveToXmlNode writes the name, the default flag, the template path, the worksheet
 * name, the header row settings and one WorksheetMapping element per mapping key. LoadFromXmlNode
 * reads the same element names back. For each key, LoadMapping starts from the ColumnHeaderMapper
 * default and then applies the saved attributes, so older XML that lacks a field still yields a
 * mapping. UpgradeConfiguration and Duplicate both build new instances through this save-then-load
 * round trip. The key lists in SaveToXmlNode and SetWorksheetMappings must therefore stay in step.
 */
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using System;
using System.Linq;
using System.Xml;

namespace Calrerel.Stratus.Works.Revit.Schedules.Feeder
{
	/// <summary>
	/// Change notification for Name and IsDefault goes through NotifyPropertyChanged, inherited
	/// from ModelBase. The mapping data lives in WorksheetMap, which both constructors create.
	/// </summary>
	public class ExcelImportConfiguration : ModelBase
	{
		#region Fields

		/// <summary>
		/// Supplies the default Mapping that LoadMapping starts from for each key. It is created in
		/// both constructors, and Duplicate's copies share it because MemberwiseClone copies the
		/// reference.
		/// </summary>
		private ColumnHeaderMapper columnHeaderMapper;
		private string name;
		/// <summary>
		/// Backing field for IsDefault. LoadFromXmlNode parses straight into this field, so loading
		/// raises no IsDefault change notification.
		/// </summary>
		private bool isDefault;

		#endregion

		#region Public Properties

		/// <summary>
		/// Not written to or read from XML. The named constructor and Duplicate assign a new Guid,
		/// while the result of UpgradeConfiguration does not carry the source's value.
		/// </summary>
		public Guid Identity { get; set; }

		/// <summary>
		/// Also absent from the XML. Duplicate keeps it through MemberwiseClone;
		/// UpgradeConfiguration does not.
		/// </summary>
		public bool IsUsedForCreatingNewConfigurations { get; set; }

		public string Name
		{
			get { return name; }
			set
			{
				// Notifies only on an actual change, so assigning the same name again raises
				// nothing.
				if (name != value)
				{
					name = value;
					NotifyPropertyChanged("Name"); // WHY: See ModelBase for information about this pattern
				}
			}
		}

		public bool IsDefault
		{
			get { return isDefault; }
			set
			{
				// Same guard as Name: re-assigning the current flag is silent.
				if (isDefault != value)
				{
					isDefault = value;
					NotifyPropertyChanged("IsDefault"); // WHY: See ModelBase for information about this pattern
				}
			}
		}

		/// <summary>
		/// Value is true only when WorksheetMap exists and the run ID, equipment origin, equipment
		/// destination and feeder sets mappings each have a target. Otherwise Value stays false and
		/// Warnings says which requirement failed.
		/// </summary>
		public MethodResult<bool> HasRequiredMappings()
		{
			MethodResult<bool> result = new MethodResult<bool>();
			result.MethodName = "HasRequiredMappings";
			result.Value = false;

			// A missing map is reported on its own and returned at once, because every later check
			// dereferences it.
			if (WorksheetMap == null)
			{
				result.Warnings.Add(new Message("WorksheetMap is null", MethodResultMessageType.Warning));
				result.Status = MethodResultStatus.FinishedWithWarnings;

				return result;
			}

			// The four checks run one after another without returning early, so the caller gets
			// one warning per missing mapping. For example, with run ID and feeder sets both
			// unset, the result carries two warnings and Value false.
			if(WorksheetMap.RunIDMapping == null || !WorksheetMap.RunIDMapping.HasTarget)
			{
				result.Warnings.Add(new Message("RunIDMapping is required.", MethodResultMessageType.Warning));
				result.Status = MethodResultStatus.FinishedWithWarnings;
			}

			if (WorksheetMap.EquipmentOriginMapping == null || !WorksheetMap.EquipmentOriginMapping.HasTarget)
			{
				result.Warnings.Add(new Message("EquipmentOriginMapping is required.", MethodResultMessageType.Warning));
				result.Status = MethodResultStatus.FinishedWithWarnings;
			}

			if(WorksheetMap.EquipmentDestinationMapping == null || !WorksheetMap.EquipmentDestinationMapping.HasTarget)
			{
				result.Warnings.Add(new Message("EquipmentDestinationMapping is required.", MethodResultMessageType.Warning));
				result.Status = MethodResultStatus.FinishedWithWarnings;
			}

			if (WorksheetMap.FeederSetsMapping == null || !WorksheetMap.FeederSetsMapping.HasTarget)
			{
				result.Warnings.Add(new Message("FeederSetsMapping is required.", MethodResultMessageType.Warning));
				result.Status = MethodResultStatus.FinishedWithWarnings;
			}

			// Any failed check above set FinishedWithWarnings, which skips the success branch
			// below.
			if (result.Status == MethodResultStatus.FinishedWithWarnings)
			{
				return result;
			}

			result.Value = true;
			result.Status = MethodResultStatus.Success;

			return result;
		}

		public string ExcelTemplateFilePath { get; set; }

		public WorksheetMap WorksheetMap { get; set; }

		#endregion

		#region Constructors

		/// <summary>
		/// Leaves Name and Identity unassigned. UpgradeConfiguration uses this constructor and then
		/// fills the object with LoadFromXmlNode.
		/// </summary>
		public ExcelImportConfiguration()
		{
			this.WorksheetMap = new WorksheetMap();
			this.columnHeaderMapper = new ColumnHeaderMapper();
		}

		/// <summary>
		/// Sets Name through the property, so change notification fires, and gives the
		/// configuration a fresh Identity.
		/// </summary>
		public ExcelImportConfiguration(string name)
		{
			this.Name = name;
			this.Identity = Guid.NewGuid();
			this.WorksheetMap = new WorksheetMap();
			this.columnHeaderMapper = new ColumnHeaderMapper();
		}

		#endregion

		#region Methods

		/// <summary>
		/// Builds an element owned by document but does not attach it to the document; the caller
		/// must use or append the returned node. Identity and IsUsedForCreatingNewConfigurations
		/// are not written.
		/// </summary>
		internal XmlNode SaveToXmlNode(XmlDocument document)
		{
			XmlElement node = document.CreateElement("ExcelImportConfiguration");

			// Attributes

			XmlAttribute nameAttribute = document.CreateAttribute("name");
			node.Attributes.Append(nameAttribute);
			nameAttribute.Value = this.Name;

			XmlAttribute isDefaultAttribute = document.CreateAttribute("isDefault");
			node.Attributes.Append(isDefaultAttribute);
			// Written as True or False, which bool.TryParse in LoadFromXmlNode reads back.
			isDefaultAttribute.Value = this.IsDefault ? "True" : "False";

			// Excel Template File Path

			XmlElement excelTemplateFilePath = document.CreateElement("ExcelTemplateFilePath");
			node.AppendChild(excelTemplateFilePath);
			excelTemplateFilePath.InnerText = this.ExcelTemplateFilePath;

			// Worksheet Name

			XmlElement worksheetNameNode = document.CreateElement("WorksheetName");
			node.AppendChild(worksheetNameNode);
			// WorksheetMap is read without a null check, so it must be set before saving.
			worksheetNameNode.InnerText = this.WorksheetMap.WorksheetName;

			// Column header properties
			XmlElement columnHeaderRowCountNode = document.CreateElement("ColumnHeaderRowCount");
			node.AppendChild(columnHeaderRowCountNode);
			// The header row count and start row are stored as plain integers. LoadFromXmlNode
			// falls back to 1 when either is absent or not a number.
			columnHeaderRowCountNode.InnerText = this.WorksheetMap.ColumnHeaderRowCount.ToString();

			XmlElement columnHeaderStartRowNode = document.CreateElement("ColumnHeaderStartRow");
			node.AppendChild(columnHeaderStartRowNode);
			columnHeaderStartRowNode.InnerText = this.WorksheetMap.ColumnHeaderStartRow.ToString();

			// Worksheet Mappings

			XmlElement worksheetMappings = document.CreateElement("WorksheetMappings");
			node.AppendChild(worksheetMappings);

			// Each key must also appear in SetWorksheetMappings and in the mapper's
			// ColumnHeaderMap. SaveMapping strips Column from the key, so RunIDColumn is stored as
			// fieldName RunID.
			this.SaveMapping(document, worksheetMappings, "RunIDColumn", this.WorksheetMap.RunIDMapping);
			this.SaveMapping(document, worksheetMappings, "EquipmentOriginColumn", this.WorksheetMap.EquipmentOriginMapping);
			this.SaveMapping(document, worksheetMappings, "OriginLocationColumn", this.WorksheetMap.OriginLocationMapping);
			this.SaveMapping(document, worksheetMappings, "EquipmentDestinationColumn", this.WorksheetMap.EquipmentDestinationMapping);
			this.SaveMapping(document, worksheetMappings, "DestinationLocationColumn", this.WorksheetMap.DestinationLocationMapping);
			this.SaveMapping(document, worksheetMappings, "EquipmentSizeColumn", this.WorksheetMap.EquipmentSizeMapping);
			this.SaveMapping(document, worksheetMappings, "PanelTypeColumn", this.WorksheetMap.PanelTypeMapping);
			this.SaveMapping(document, worksheetMappings, "VoltageColumn", this.WorksheetMap.VoltageMapping);
			this.SaveMapping(document, worksheetMappings, "PanelAicRatingColumn", this.WorksheetMap.PanelAicRatingMapping);
			this.SaveMapping(document, worksheetMappings, "PanelFeedLocationColumn", this.WorksheetMap.PanelFeedLocationMapping);
			this.SaveMapping(document, worksheetMappings, "FeederTagColumn", this.WorksheetMap.FeederTagMapping);
			this.SaveMapping(document, worksheetMappings, "FeederSetsColumn", this.WorksheetMap.FeederSetsMapping);
			this.SaveMapping(document, worksheetMappings, "CarrierSizeColumn", this.WorksheetMap.CarrierSizeMapping);
			this.SaveMapping(document, worksheetMappings, "CarrierTypeColumn", this.WorksheetMap.CarrierTypeMapping);
			this.SaveMapping(document, worksheetMappings, "WireDatabaseColumn", this.WorksheetMap.WireDatabaseMapping);
			this.SaveMapping(document, worksheetMappings, "WireQuantityColumn", this.WorksheetMap.WireQuantityMapping);
			this.SaveMapping(document, worksheetMappings, "WireSizeColumn", this.WorksheetMap.WireSizeMapping);
			this.SaveMapping(document, worksheetMappings, "WireTypeColumn", this.WorksheetMap.WireTypeMapping);
			this.SaveMapping(document, worksheetMappings, "WireInsulationColumn", this.WorksheetMap.WireInsulationMapping);
			this.SaveMapping(document, worksheetMappings, "PhaseWireQuantityColumn", this.WorksheetMap.PhaseWireQuantityMapping);
			this.SaveMapping(document, worksheetMappings, "PhaseWireSizeColumn", this.WorksheetMap.PhaseWireSizeMapping);
			this.SaveMapping(document, worksheetMappings, "PhaseWireTypeColumn", this.WorksheetMap.PhaseWireTypeMapping);
			this.SaveMapping(document, worksheetMappings, "PhaseWireInsulationColumn", this.WorksheetMap.PhaseWireInsulationMapping);
			this.SaveMapping(document, worksheetMappings, "NeutralWireQuantityColumn", this.WorksheetMap.NeutralWireQuantityMapping);
			this.SaveMapping(document, worksheetMappings, "NeutralWireSizeColumn", this.WorksheetMap.NeutralWireSizeMapping);
			this.SaveMapping(document, worksheetMappings, "NeutralWireTypeColumn", this.WorksheetMap.NeutralWireTypeMapping);
			this.SaveMapping(document, worksheetMappings, "NeutralWireInsulationColumn", this.WorksheetMap.NeutralWireInsulationMapping);
			this.SaveMapping(document, worksheetMappings, "GroundQuantityColumn", this.WorksheetMap.GroundQuantityMapping);
			this.SaveMapping(document, worksheetMappings, "GroundSizeColumn", this.WorksheetMap.GroundSizeMapping);
			this.SaveMapping(document, worksheetMappings, "GroundTypeColumn", this.WorksheetMap.GroundTypeMapping);
			this.SaveMapping(document, worksheetMappings, "GroundInsulationColumn", this.WorksheetMap.GroundInsulationMapping);
			this.SaveMapping(document, worksheetMappings, "InstallationTypeColumn", this.WorksheetMap.InstallationTypeMapping);
			this.SaveMapping(document, worksheetMappings, "TotalConduitLengthColumn", this.WorksheetMap.TotalConduitLengthMapping);
			this.SaveMapping(document, worksheetMappings, "TotalWireLengthColumn", this.WorksheetMap.TotalWireLengthMapping);
			this.SaveMapping(document, worksheetMappings, "TotalConduitBendAnglesColumn", this.WorksheetMap.TotalConduitBendAnglesMapping);
			// Status and the CustomN keys have no Column suffix, so their fieldName is stored
			// unchanged.
			this.SaveMapping(document, worksheetMappings, "Status", this.WorksheetMap.StatusMapping);
			this.SaveMapping(document, worksheetMappings, "Custom1", this.WorksheetMap.Custom1Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom2", this.WorksheetMap.Custom2Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom3", this.WorksheetMap.Custom3Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom4", this.WorksheetMap.Custom4Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom5", this.WorksheetMap.Custom5Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom6", this.WorksheetMap.Custom6Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom7", this.WorksheetMap.Custom7Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom8", this.WorksheetMap.Custom8Mapping);
			this.SaveMapping(document, worksheetMappings, "Custom9", this.WorksheetMap.Custom9Mapping);

			return node;
		}

		/// <summary>
		/// Rebuilds the configuration by saving it to XML and loading the result into a fresh
		/// instance. Saved settings are kept. A mapping that was null in the source comes back as
		/// the mapper's default target, with an empty parameter name and setParameterValue false.
		/// </summary>
		internal static ExcelImportConfiguration UpgradeConfiguration(ExcelImportConfiguration configuration)
		{
			XmlDocument document = new XmlDocument();
			// SaveToXmlNode needs a document to create elements; this one only serves as that
			// factory and is not saved.
			XmlNode node = configuration.SaveToXmlNode(document);

			// The parameterless constructor gives the result its own WorksheetMap and mapper
			// before loading.
			ExcelImportConfiguration feederConfiguration = new ExcelImportConfiguration();
			feederConfiguration.LoadFromXmlNode(node);

			return feederConfiguration;
		}

		/// <summary>
		/// Fills this object in place from an element produced by SaveToXmlNode. WorksheetMap must
		/// already exist, because its properties are assigned rather than the map being replaced.
		/// </summary>
		internal void LoadFromXmlNode(XmlNode node)
		{
			// Any other node, null included, leaves the object untouched and reports no error.
			if (!(node is XmlElement element) || element.Name != "ExcelImportConfiguration")
			{
				return;
			}

			// Attributes
			this.Name = element.Attributes["name"].Value;

			// Older XML may lack isDefault; in that case the current field value is kept.
			if (element.Attributes["isDefault"] != null)
			{
				// Parses into the backing field, bypassing the setter. An unparsable value sets
				// the field to false, because TryParse assigns false on failure.
				_ = bool.TryParse(element.Attributes["isDefault"].Value, out this.isDefault);
			}

			// Path and Workbook Properties

			this.ExcelTemplateFilePath = element.SelectSingleNode("ExcelTemplateFilePath").InnerText;
			this.WorksheetMap.WorksheetName = element.SelectSingleNode("WorksheetName").InnerText;

			// Column header properties
			int columnHeaderRowCount = 1;
			// If the element is missing, the row count keeps its default of 1.
			if (element.SelectSingleNode("ColumnHeaderRowCount") != null)
			{
				if (!int.TryParse(element.SelectSingleNode("ColumnHeaderRowCount").InnerText, out columnHeaderRowCount))
				{
					// TryParse writes 0 when it fails, so the value is reset: text such as abc
					// yields 1, not 0.
					columnHeaderRowCount = 1;
				}
			}
			
			this.WorksheetMap.ColumnHeaderRowCount = columnHeaderRowCount;

			int columnHeaderStartRow = 1;
			if (element.SelectSingleNode("ColumnHeaderStartRow") != null)
			{
				// Same fallback as the row count: absent or unparsable text gives 1.
				if (!int.TryParse(element.SelectSingleNode("ColumnHeaderStartRow").InnerText, out columnHeaderStartRow))
				{
					columnHeaderStartRow = 1;
				}
			}
			
			this.WorksheetMap.ColumnHeaderStartRow = columnHeaderStartRow;

			// Worksheet Mapping Properties

			XmlNode worksheetMappingsNode = element.SelectSingleNode("WorksheetMappings");

			// Each mapping property on the existing map is replaced with the object that
			// LoadMapping builds.
			this.SetWorksheetMappings(this.WorksheetMap, worksheetMappingsNode);
		}

		/// <summary>
		/// Assigns every mapping property from the saved collection. The keys mirror those in
		/// SaveToXmlNode, and a key with no saved element still receives the mapper's default.
		/// </summary>
		private void SetWorksheetMappings(WorksheetMap worksheetMap, XmlNode collectionNode)
		{
			worksheetMap.RunIDMapping = LoadMapping(collectionNode, "RunIDColumn");
			worksheetMap.EquipmentOriginMapping = LoadMapping(collectionNode, "EquipmentOriginColumn");
			worksheetMap.OriginLocationMapping = LoadMapping(collectionNode, "OriginLocationColumn");
			worksheetMap.EquipmentDestinationMapping = LoadMapping(collectionNode, "EquipmentDestinationColumn");
			worksheetMap.DestinationLocationMapping = LoadMapping(collectionNode, "DestinationLocationColumn");
			worksheetMap.EquipmentSizeMapping = LoadMapping(collectionNode, "EquipmentSizeColumn");
			worksheetMap.PanelTypeMapping = LoadMapping(collectionNode, "PanelTypeColumn");
			worksheetMap.VoltageMapping = LoadMapping(collectionNode, "VoltageColumn");
			worksheetMap.PanelAicRatingMapping = LoadMapping(collectionNode, "PanelAicRatingColumn");
			worksheetMap.PanelFeedLocationMapping = LoadMapping(collectionNode, "PanelFeedLocationColumn");
			worksheetMap.FeederTagMapping = LoadMapping(collectionNode, "FeederTagColumn");
			worksheetMap.FeederSetsMapping = LoadMapping(collectionNode, "FeederSetsColumn");
			worksheetMap.CarrierSizeMapping = LoadMapping(collectionNode, "CarrierSizeColumn");
			worksheetMap.CarrierTypeMapping = LoadMapping(collectionNode, "CarrierTypeColumn");
			worksheetMap.WireDatabaseMapping = LoadMapping(collectionNode, "WireDatabaseColumn");
			worksheetMap.WireQuantityMapping = LoadMapping(collectionNode, "WireQuantityColumn");
			worksheetMap.WireSizeMapping = LoadMapping(collectionNode, "WireSizeColumn");
			worksheetMap.WireTypeMapping = LoadMapping(collectionNode, "WireTypeColumn");
			worksheetMap.WireInsulationMapping = LoadMapping(collectionNode, "WireInsulationColumn");
			worksheetMap.PhaseWireQuantityMapping = LoadMapping(collectionNode, "PhaseWireQuantityColumn");
			worksheetMap.PhaseWireSizeMapping = LoadMapping(collectionNode, "PhaseWireSizeColumn");
			worksheetMap.PhaseWireTypeMapping = LoadMapping(collectionNode, "PhaseWireTypeColumn");
			worksheetMap.PhaseWireInsulationMapping = LoadMapping(collectionNode, "PhaseWireInsulationColumn");
			worksheetMap.NeutralWireQuantityMapping = LoadMapping(collectionNode, "NeutralWireQuantityColumn");
			worksheetMap.NeutralWireSizeMapping = LoadMapping(collectionNode, "NeutralWireSizeColumn");
			worksheetMap.NeutralWireTypeMapping = LoadMapping(collectionNode, "NeutralWireTypeColumn");
			worksheetMap.NeutralWireInsulationMapping = LoadMapping(collectionNode, "NeutralWireInsulationColumn");
			worksheetMap.GroundQuantityMapping = LoadMapping(collectionNode, "GroundQuantityColumn");
			worksheetMap.GroundSizeMapping = LoadMapping(collectionNode, "GroundSizeColumn");
			worksheetMap.GroundTypeMapping = LoadMapping(collectionNode, "GroundTypeColumn");
			worksheetMap.GroundInsulationMapping = LoadMapping(collectionNode, "GroundInsulationColumn");
			worksheetMap.InstallationTypeMapping = LoadMapping(collectionNode, "InstallationTypeColumn");
			worksheetMap.TotalConduitLengthMapping = LoadMapping(collectionNode, "TotalConduitLengthColumn");
			worksheetMap.TotalWireLengthMapping = LoadMapping(collectionNode, "TotalWireLengthColumn");
			worksheetMap.TotalConduitBendAnglesMapping = LoadMapping(collectionNode, "TotalConduitBendAnglesColumn");
			worksheetMap.StatusMapping = LoadMapping(collectionNode, "Status");
			worksheetMap.Custom1Mapping = LoadMapping(collectionNode, "Custom1");
			worksheetMap.Custom2Mapping = LoadMapping(collectionNode, "Custom2");
			worksheetMap.Custom3Mapping = LoadMapping(collectionNode, "Custom3");
			worksheetMap.Custom4Mapping = LoadMapping(collectionNode, "Custom4");
			worksheetMap.Custom5Mapping = LoadMapping(collectionNode, "Custom5");
			worksheetMap.Custom6Mapping = LoadMapping(collectionNode, "Custom6");
			worksheetMap.Custom7Mapping = LoadMapping(collectionNode, "Custom7");
			worksheetMap.Custom8Mapping = LoadMapping(collectionNode, "Custom8");
			worksheetMap.Custom9Mapping = LoadMapping(collectionNode, "Custom9");
		}

		/// <summary>
		/// Returns the mapper's default for the key, overlaid with whatever the matching
		/// WorksheetMapping element holds; with no matching element, the default comes back as is.
		/// First throws when ColumnHeaderMap has no entry for the key, so every key passed here
		/// must exist there.
		/// </summary>
		private Mapping LoadMapping(XmlNode collectionNode, String columnHeaderMapperKey)
		{
			//NOTE: Always start with the default values. This will ensure that new mappings will always have default values if upgrading from older configurations
			Mapping mapping = this.columnHeaderMapper.ColumnHeaderMap.First(x => x.MappingProperty == columnHeaderMapperKey).Clone();

			// The fieldName lookup drops Column the same way SaveMapping does, so
			// CarrierTypeColumn matches fieldName CarrierType.
			XmlElement collectionElement = collectionNode.SelectSingleNode("WorksheetMapping[@fieldName='" + columnHeaderMapperKey.Replace("Column", "") + "']") as XmlElement;

			if (collectionElement != null)
			{
				// Set Preferences

				if (mapping.IsParameterNameMappingAllowed)
				{
					// Saved attributes are read only for mappings that allow a parameter name. A
					// missing parameterName becomes an empty string, and a missing, empty or
					// unparsable setParameterValue becomes false.
					mapping.ParameterName = ReadAttributeAsString(collectionElement, "parameterName");
					mapping.SetParameterValue = ReadAttributeAsBoolean(collectionElement, "setParameterValue", false);
				}
				else
				{
					// Otherwise any saved values are ignored, and the mapping is forced to no
					// parameter name and no parameter write.
					mapping.ParameterName = string.Empty;
					mapping.SetParameterValue = false;
				}

				XmlElement mappingElement = collectionElement.SelectSingleNode("ColumnHeader") as XmlElement;

				// Without a ColumnHeader child, the mapper's default target stays. With one,
				// missing attributes give column index -1 and an empty header prefix and text.
				if (mappingElement != null)
				{
					mapping.Target = new ColumnHeader
					{
						ColumnIndex = this.ReadAttributeAsInteger(mappingElement, "columnIndex", -1),
						HeaderPrefix = this.ReadAttributeAsString(mappingElement, "headerPrefix"),
						HeaderText = this.ReadAttributeAsString(mappingElement, "headerText"),
					};
				}
			}

			return mapping;
		}

		/// <summary>
		/// Returns defaultValue for a missing, empty or non-numeric attribute. For example,
		/// columnIndex 4 gives 4, while columnIndex x gives the default.
		/// </summary>
		private int ReadAttributeAsInteger(XmlElement element, string attributeName, int defaultValue)
		{
			string stringValue = this.ReadAttributeAsString(element, attributeName);
			if (!string.IsNullOrEmpty(stringValue))
			{
				if (int.TryParse(stringValue, out int intValue))
				{
					return intValue;
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// Returns an empty string rather than null when the attribute is absent, and the other
		/// readers treat that as unset.
		/// </summary>
		private string ReadAttributeAsString(XmlElement element, string attributeName)
		{
			if (element.HasAttribute(attributeName))
			{
				return element.Attributes[attributeName].Value;
			}

			return string.Empty;
		}

		/// <summary>
		/// Accepts the True and False text that SaveMapping writes, since bool.TryParse ignores
		/// case. Empty, missing or other text yields defaultValue.
		/// </summary>
		private bool ReadAttributeAsBoolean(XmlElement element, string attributeName, bool defaultValue)
		{
			string stringValue = this.ReadAttributeAsString(element, attributeName);
			if (!string.IsNullOrEmpty(stringValue))
			{
				if (bool.TryParse(stringValue, out bool boolValue))
				{
					return boolValue;
				}
			}

			return defaultValue;
		}

		/// <summary>
		/// Writes one WorksheetMapping element for the key with fieldName, parameterName and
		/// setParameterValue attributes. When the mapping has a target, it also adds a ColumnHeader
		/// child. LoadMapping reads this shape back.
		/// </summary>
		private void SaveMapping(XmlDocument document, XmlElement collectionElement, string columnHeaderMappingKey, Mapping mapping)
		{
			XmlElement mappingElement = document.CreateElement("WorksheetMapping");
			collectionElement.AppendChild(mappingElement);

			// Add Attributes
			XmlAttribute fieldNameAttribute = document.CreateAttribute("fieldName");
			mappingElement.Attributes.Append(fieldNameAttribute);

			XmlAttribute parameterNameAttribute = document.CreateAttribute("parameterName");
			mappingElement.Attributes.Append(parameterNameAttribute);

			XmlAttribute setParameterValue = document.CreateAttribute("setParameterValue");
			mappingElement.Attributes.Append(setParameterValue);

			// Drops Column from the key, so FeederSetsColumn becomes FeederSets; LoadMapping
			// searches with the same transform.
			mappingElement.Attributes["fieldName"].Value = columnHeaderMappingKey.Replace("Column", "");

			// A null mapping is still written, with empty attributes, so its element exists; on
			// load those empty values fall back to defaults.
			if (mapping == null)
			{
				mappingElement.Attributes["parameterName"].Value = "";
				mappingElement.Attributes["setParameterValue"].Value = "";
			}
			else
			{
				mappingElement.Attributes["parameterName"].Value = mapping.ParameterName;
				// bool.ToString gives True or False.
				mappingElement.Attributes["setParameterValue"].Value = mapping.SetParameterValue.ToString();
			}

			// Without a target no ColumnHeader child is written, so loading keeps the mapper's
			// default target rather than null.
			if (mapping != null && mapping.Target != null)
			{
				XmlElement columnHeaderNode = document.CreateElement("ColumnHeader");
				mappingElement.AppendChild(columnHeaderNode);

				// Create Attribute
				XmlAttribute columnIndexAttribute = document.CreateAttribute("columnIndex");
				columnHeaderNode.Attributes.Append(columnIndexAttribute);

				XmlAttribute headerPrefixAttribute = document.CreateAttribute("headerPrefix");
				columnHeaderNode.Attributes.Append(headerPrefixAttribute);

				XmlAttribute headerTextAttribute = document.CreateAttribute("headerText");
				columnHeaderNode.Attributes.Append(headerTextAttribute);

				// ColumnIndex is written as a decimal integer, which ReadAttributeAsInteger parses
				// back.
				columnHeaderNode.Attributes["columnIndex"].Value = mapping.Target.ColumnIndex.ToString();
				columnHeaderNode.Attributes["headerPrefix"].Value = mapping.Target.HeaderPrefix;
				columnHeaderNode.Attributes["headerText"].Value = mapping.Target.HeaderText;
			}
		}

		/// <summary>
		/// True when at least one mapping both has a target and is marked to set its parameter
		/// value. Every mapping property is dereferenced here, so all of them must be non-null.
		/// </summary>
		public bool HasSetParameterValueMappings()
		{
			// The last term has no parentheses, but && binds tighter than ||, so it groups like
			// the others.
			if ((this.WorksheetMap.RunIDMapping.Target != null && this.WorksheetMap.RunIDMapping.SetParameterValue) ||
				(this.WorksheetMap.EquipmentOriginMapping.Target != null && this.WorksheetMap.EquipmentOriginMapping.SetParameterValue) ||
				(this.WorksheetMap.OriginLocationMapping.Target != null && this.WorksheetMap.OriginLocationMapping.SetParameterValue) ||
				(this.WorksheetMap.EquipmentDestinationMapping.Target != null && this.WorksheetMap.EquipmentDestinationMapping.SetParameterValue) ||
				(this.WorksheetMap.DestinationLocationMapping.Target != null && this.WorksheetMap.DestinationLocationMapping.SetParameterValue) ||
				(this.WorksheetMap.EquipmentSizeMapping.Target != null && this.WorksheetMap.EquipmentSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.PanelTypeMapping.Target != null && this.WorksheetMap.PanelTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.VoltageMapping.Target != null && this.WorksheetMap.VoltageMapping.SetParameterValue) ||
				(this.WorksheetMap.PanelAicRatingMapping.Target != null && this.WorksheetMap.PanelAicRatingMapping.SetParameterValue) ||
				(this.WorksheetMap.PanelFeedLocationMapping.Target != null && this.WorksheetMap.PanelFeedLocationMapping.SetParameterValue) ||
				(this.WorksheetMap.FeederTagMapping.Target != null && this.WorksheetMap.FeederTagMapping.SetParameterValue) ||
				(this.WorksheetMap.FeederSetsMapping.Target != null && this.WorksheetMap.FeederSetsMapping.SetParameterValue) ||
				(this.WorksheetMap.CarrierSizeMapping.Target != null && this.WorksheetMap.CarrierSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.CarrierTypeMapping.Target != null && this.WorksheetMap.CarrierTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.WireDatabaseMapping.Target != null && this.WorksheetMap.WireDatabaseMapping.SetParameterValue) ||
				(this.WorksheetMap.WireQuantityMapping.Target != null && this.WorksheetMap.WireQuantityMapping.SetParameterValue) ||
				(this.WorksheetMap.WireSizeMapping.Target != null && this.WorksheetMap.WireSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.WireTypeMapping.Target != null && this.WorksheetMap.WireTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.WireInsulationMapping.Target != null && this.WorksheetMap.WireInsulationMapping.SetParameterValue) ||
				(this.WorksheetMap.PhaseWireQuantityMapping.Target != null && this.WorksheetMap.PhaseWireQuantityMapping.SetParameterValue) ||
				(this.WorksheetMap.PhaseWireSizeMapping.Target != null && this.WorksheetMap.PhaseWireSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.PhaseWireTypeMapping.Target != null && this.WorksheetMap.PhaseWireTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.PhaseWireInsulationMapping.Target != null && this.WorksheetMap.PhaseWireInsulationMapping.SetParameterValue) ||
				(this.WorksheetMap.NeutralWireQuantityMapping.Target != null && this.WorksheetMap.NeutralWireQuantityMapping.SetParameterValue) ||
				(this.WorksheetMap.NeutralWireSizeMapping.Target != null && this.WorksheetMap.NeutralWireSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.NeutralWireTypeMapping.Target != null && this.WorksheetMap.NeutralWireTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.NeutralWireInsulationMapping.Target != null && this.WorksheetMap.NeutralWireInsulationMapping.SetParameterValue) ||
				(this.WorksheetMap.GroundQuantityMapping.Target != null && this.WorksheetMap.GroundQuantityMapping.SetParameterValue) ||
				(this.WorksheetMap.GroundSizeMapping.Target != null && this.WorksheetMap.GroundSizeMapping.SetParameterValue) ||
				(this.WorksheetMap.GroundTypeMapping.Target != null && this.WorksheetMap.GroundTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.GroundInsulationMapping.Target != null && this.WorksheetMap.GroundInsulationMapping.SetParameterValue) ||
				(this.WorksheetMap.InstallationTypeMapping.Target != null && this.WorksheetMap.InstallationTypeMapping.SetParameterValue) ||
				(this.WorksheetMap.TotalConduitLengthMapping.Target != null && this.WorksheetMap.TotalConduitLengthMapping.SetParameterValue) ||
				(this.WorksheetMap.TotalWireLengthMapping.Target != null && this.WorksheetMap.TotalWireLengthMapping.SetParameterValue) ||
				(this.WorksheetMap.TotalConduitBendAnglesMapping.Target != null && this.WorksheetMap.TotalConduitBendAnglesMapping.SetParameterValue) ||
				(this.WorksheetMap.StatusMapping.Target != null && this.WorksheetMap.StatusMapping.SetParameterValue) ||
				(this.WorksheetMap.Custom1Mapping.Target != null && this.WorksheetMap.Custom1Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom2Mapping.Target != null && this.WorksheetMap.Custom2Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom3Mapping.Target != null && this.WorksheetMap.Custom3Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom4Mapping.Target != null && this.WorksheetMap.Custom4Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom5Mapping.Target != null && this.WorksheetMap.Custom5Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom6Mapping.Target != null && this.WorksheetMap.Custom6Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom7Mapping.Target != null && this.WorksheetMap.Custom7Mapping.SetParameterValue) ||
				(this.WorksheetMap.Custom8Mapping.Target != null && this.WorksheetMap.Custom8Mapping.SetParameterValue) ||
				this.WorksheetMap.Custom9Mapping.Target != null && this.WorksheetMap.Custom9Mapping.SetParameterValue)
			{
				return true;
			}
			else
			{
				return false;
			}
		}

		/// <summary>
		/// Appends -(n), with n starting at 1 and counting up until no feeder configuration in the
		/// global settings has that name. For example, Main with Main-(1) taken gives Main-(2). A
		/// name that already has a suffix gets another, so Main-(1) becomes Main-(1)-(1) if that is
		/// free.
		/// </summary>
		private string GetNextName(string name)
		{
			int x = 1;
			string newName = string.Format("{0}-({1})", name, x);

			// String == is an ordinal, case-sensitive comparison, so Main-(1) and main-(1) count
			// as different names.
			while (WorksApplication.SettingsViewModel.GlobalSettings.FeederConfigurations.Any(configuration => configuration.Name == newName))
			{
				x++;
				newName = string.Format("{0}-({1})", name, x);
			}

			return newName;
		}

		/// <summary>
		/// Produces a copy with a new name and Identity. IsUsedForCreatingNewConfigurations and the
		/// mapper come from the shallow clone, and the rest is reloaded from XML.
		/// </summary>
		public ExcelImportConfiguration Duplicate()
		{
			ExcelImportConfiguration configuration = this.MemberwiseClone() as ExcelImportConfiguration;
			// MemberwiseClone copies the WorksheetMap reference, so a new map is set before
			// loading. Without it, loading would assign new mappings into the original's map as
			// well.
			configuration.WorksheetMap = new WorksheetMap();
			// Saving this object and loading the result fills the new map from the XML form of
			// this configuration.
			configuration.LoadFromXmlNode(this.SaveToXmlNode(new XmlDocument()));

			//find the best name for the new configuration	
			configuration.Name = GetNextName(configuration.Name);
			// Replaces the Identity that MemberwiseClone copied, so the copy and the source
			// differ.
			configuration.Identity = Guid.NewGuid();

			return configuration;
		}
		
		#endregion
	}
}
