/*
 * Keeps one shared, in-memory list of export configurations and converts it to and from XML.
 * LoadFromXmlNode on the singleton empties the list and then builds one ExcelExportConfiguration
 * for each matching child element. Each configuration reads its name, default flag, template path
 * and two lists of field-to-cell mappings. SaveToXmlNode writes the same element and attribute
 * names under a new root, so its output has the shape the loader looks for. Name, IsDefault and
 * the mapping values raise PropertyChanged when they change, and the collections themselves are
 * observable.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml;

namespace Calrerel.Stratus.Works.Revit.Schedules.Panel
{
    public class ConfigurationManager
    {
        /// <summary>
        /// Created on the first read of Instance and returned on every later read.
        /// </summary>
        private static ConfigurationManager instance;

        public static ConfigurationManager Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new ConfigurationManager();
                }
                return instance;
            }
        }

        /// <summary>
        /// The setter is private, so the collection object itself never changes. LoadFromXmlNode
        /// clears and refills it in place, so anyone holding a reference sees the new contents.
        /// </summary>
        public ObservableCollection<ExcelExportConfiguration> ExcelExportPanelScheduleConfigurations { get; private set; }

        /// <summary>
        /// Private, so the only way to get an instance is through Instance.
        /// </summary>
        private ConfigurationManager()
        {
            ExcelExportPanelScheduleConfigurations = new ObservableCollection<ExcelExportConfiguration>();
        }

        public void LoadFromXmlNode(XmlNode excelExportConfigurationsNode)
        {
            // The list is cleared before the node is checked. A null node or a node with the wrong
            // name therefore leaves the list empty instead of keeping the earlier entries.
            ExcelExportPanelScheduleConfigurations.Clear();

            if (excelExportConfigurationsNode != null && excelExportConfigurationsNode.Name == "ExcelExportPanelScheduleConfigurations")
            {
                // Only direct children with this exact name are read. Any other child is ignored.
                XmlNodeList configurationNodes = excelExportConfigurationsNode.SelectNodes("ExcelExportPanelScheduleConfiguration");
                foreach (XmlNode configurationNode in configurationNodes)
                {
                    ExcelExportConfiguration config = new ExcelExportConfiguration();
                    config.LoadFromXmlNode(configurationNode);
                    ExcelExportPanelScheduleConfigurations.Add(config);
                }
            }
        }

        public XmlNode SaveToXmlNode()
        {
            XmlDocument document = new XmlDocument();
            // A new XmlDocument is created on each call. The returned root belongs to that
            // document, so a caller must import it with ImportNode before appending it to another
            // document.
            document.LoadXml("<ExcelExportPanelScheduleConfigurations />");

            foreach (ExcelExportConfiguration configuration in ExcelExportPanelScheduleConfigurations)
            {
                XmlNode configurationNode = configuration.SaveToXmlNode(document);
                document.DocumentElement.AppendChild(configurationNode);
            }

            return document.DocumentElement;
        }
    }

    /// <summary>
    /// One named export setup. Only Name and IsDefault raise change notifications. Replacing the
    /// template path or either mapping collection raises nothing.
    /// </summary>
    public class ExcelExportConfiguration : INotifyPropertyChanged
    {
        private string name;
        public string Name
        {
            get
            {
                return name;
            }
            set
            {
                if (name != value)
                {
                    name = value;
                    OnPropertyChanged("Name");
                }
            }
        }

        private bool isDefault;
        public bool IsDefault
        {
            get
            {
                return isDefault;
            }
            set
            {
                if (isDefault != value)
                {
                    isDefault = value;
                    OnPropertyChanged("IsDefault");
                }
            }
        }

        /// <summary>
        /// These setters are public. SaveToXmlNode handles a null list by writing an empty
        /// container element.
        /// </summary>
        public ObservableCollection<FieldMapping> CircuitMappings { get; set; }
        public ObservableCollection<FieldMapping> PanelMappings { get; set; }
        public string ExcelTemplateFilePath { get; set; }

        public ExcelExportConfiguration()
        {
            this.CircuitMappings = new ObservableCollection<FieldMapping>();
            this.PanelMappings = new ObservableCollection<FieldMapping>();
        }

        internal XmlNode SaveToXmlNode(XmlDocument document)
        {
            XmlElement schedule = document.CreateElement("ExcelExportPanelScheduleConfiguration");

            XmlAttribute nameAttribute = document.CreateAttribute("name");
            schedule.Attributes.Append(nameAttribute);
            nameAttribute.Value = this.Name;

            XmlAttribute defaultAttribute = document.CreateAttribute("isDefault");
            schedule.Attributes.Append(defaultAttribute);
            // The flag is written as True or False, which bool.TryParse reads back on load without
            // regard to case.
            defaultAttribute.Value = this.IsDefault ? "True" : "False";

            XmlElement excelTemplateFilePath = document.CreateElement("ExcelTemplateFilePath");
            schedule.AppendChild(excelTemplateFilePath);
            excelTemplateFilePath.InnerText = this.ExcelTemplateFilePath;

            // The container element is written even when the list is null or empty, so the saved
            // shape is the same every time.
            XmlElement circuitFieldMappings = document.CreateElement("CircuitMappings");
            schedule.AppendChild(circuitFieldMappings);

            if (CircuitMappings != null)
            {
                foreach (FieldMapping mapping in CircuitMappings)
                {
                    XmlElement mappingElement = document.CreateElement("CircuitMapping");
                    circuitFieldMappings.AppendChild(mappingElement);
                    XmlAttribute mappingFieldAttribute = document.CreateAttribute("field");
                    XmlAttribute mappingCellAttribute = document.CreateAttribute("cell");
                    mappingElement.Attributes.Append(mappingFieldAttribute);
                    mappingElement.Attributes.Append(mappingCellAttribute);
                    mappingFieldAttribute.Value = mapping.Field;
                    mappingCellAttribute.Value = mapping.Cell;
                }
            }

            XmlElement panelFieldMappings = document.CreateElement("PanelMappings");
            schedule.AppendChild(panelFieldMappings);

            if (PanelMappings != null)
            {
                foreach (FieldMapping mapping in PanelMappings)
                {
                    XmlElement mappingElement = document.CreateElement("PanelMapping");
                    panelFieldMappings.AppendChild(mappingElement);
                    XmlAttribute mappingFieldAttribute = document.CreateAttribute("field");
                    XmlAttribute mappingCellAttribute = document.CreateAttribute("cell");
                    mappingElement.Attributes.Append(mappingFieldAttribute);
                    mappingElement.Attributes.Append(mappingCellAttribute);
                    mappingFieldAttribute.Value = mapping.Field;
                    mappingCellAttribute.Value = mapping.Cell;
                }
            }

            return schedule;
        }


        /// <summary>
        /// Nodes that are not an element with the expected name are ignored, and this object stays
        /// unchanged. The name attribute and the ExcelTemplateFilePath child must be present. If
        /// either is missing, the lookup returns null and the .Value or .InnerText access throws
        /// NullReferenceException. Mappings are appended to the existing lists rather than
        /// replacing them, so the method is meant for a new instance, as ConfigurationManager uses
        /// it.
        /// </summary>
        internal void LoadFromXmlNode(XmlNode node)
        {
            XmlElement element = node as XmlElement;
            if (element != null && element.Name == "ExcelExportPanelScheduleConfiguration")
            {
                this.Name = element.Attributes["name"].Value;
                if (element.Attributes["isDefault"] != null)
                {
                    // This writes the backing field directly, which bypasses the setter, so no
                    // IsDefault notification is raised during load. A value TryParse cannot read
                    // sets the flag to false.
                    bool.TryParse(element.Attributes["isDefault"].Value, out this.isDefault);
                }

                this.ExcelTemplateFilePath = element.SelectSingleNode("ExcelTemplateFilePath").InnerText;

                foreach (XmlNode childNode in element.SelectNodes("CircuitMappings/*"))
                {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement != null && childElement.Name == "CircuitMapping")
                    {
                        FieldMapping newMapping = new FieldMapping();

                        newMapping.Field = ReadAttributeAsString(childElement, "field");
                        newMapping.Cell = ReadAttributeAsString(childElement, "cell");

                        this.CircuitMappings.Add(newMapping);
                    }
                }

                // Panel mappings are read with the same rules, checking for the PanelMapping
                // element name.
                foreach (XmlNode childNode in element.SelectNodes("PanelMappings/*"))
                {
                    XmlElement childElement = childNode as XmlElement;
                    if (childElement != null && childElement.Name == "PanelMapping")
                    {
                        FieldMapping newMapping = new FieldMapping();

                        newMapping.Field = ReadAttributeAsString(childElement, "field");
                        newMapping.Cell = ReadAttributeAsString(childElement, "cell");

                        this.PanelMappings.Add(newMapping);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the attribute's value, or an empty string if the attribute is absent. This means
        /// Field and Cell are never null after a load.
        /// </summary>
        private string ReadAttributeAsString(XmlElement element, string attributeName)
        {
            if (element.HasAttribute(attributeName) == true)
            {
                return element.Attributes[attributeName].Value;
            }

            return string.Empty;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The event is raised only when a handler is attached and the property name is not empty.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null && string.IsNullOrEmpty(propertyName) == false)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }

    /// <summary>
    /// Pairs a field name with a cell reference. Each setter raises PropertyChanged only when the
    /// new value differs from the old one.
    /// </summary>
    public class FieldMapping : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string field;
        private string cell;

        public FieldMapping()
        {
        }

        public string Field
        {
            get
            {
                return this.field;
            }
            set
            {
                if (this.field != value)
                {
                    this.field = value;
                    this.OnPropertyChanged("Field");
                }
            }
        }

        public string Cell
        {
            get
            {
                return this.cell;
            }
            set
            {
                if (this.cell != value)
                {
                    this.cell = value;
                    this.OnPropertyChanged("Cell");
                }
            }
        }

        /// <summary>
        /// Virtual, so derived classes can override how notifications are raised.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
