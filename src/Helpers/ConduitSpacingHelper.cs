/*
 * Reads, writes and queries a conduit spacing matrix that maps each conduit type name and size to
 * a minimum horizontal and vertical spacing. WriteDefaultMatrixSettings builds an XML file from
 * the model's conduit types and size tables. LoadSpacingSettingsVM parses that XML into view
 * models and multiplies every spacing by 12. LoadSpacingSettings copies the view models held in
 * global settings into plain SpacingData keyed by type and diameter string. The two getters look
 * up a conduit's size in those global settings, divide the stored value by 12, and show a message
 * box when the type or size is absent.
 */
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.UserInterface.ViewModels;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;

namespace Calrerel.Stratus.Works.Revit.Helpers
{
    public class ConduitSpacingHelper
    {
        /// <summary>
        /// Copies the global view-model matrix into plain dictionaries: the outer key is each
        /// matrix's ConduitType and the inner key is each row's DiameterString. Values keep the
        /// scale they have in the view models. Dictionary.Add throws ArgumentException if two
        /// matrices share a ConduitType or one matrix repeats a DiameterString.
        /// </summary>
        public static Dictionary<string, Dictionary<string, SpacingData>> LoadSpacingSettings()
        {
            Dictionary<string, Dictionary<string, SpacingData>> dict = new Dictionary<string, Dictionary<string, SpacingData>>();
            var spacingSettings = WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings;
            foreach (SpacingMatrixVM matrix in spacingSettings.Values)
            {
                Dictionary<string, SpacingData> data = new Dictionary<string, SpacingData>();
                foreach (SpacingDataVM spacingData in matrix.SpacingData)
                {
                    data.Add(spacingData.DiameterString,
                        new SpacingData()
                        {
                            Diameter = spacingData.DiameterDouble,
                            MinimumHorizontalSpacing = spacingData.MinimumHorizontalSpacing,
                            MinimumVerticalSpacing = spacingData.MinimumVerticalSpacing
                        });
                }
                dict.Add(matrix.ConduitType, data);
            }
            return dict;
        }

        /// <summary>
        /// Builds one SpacingMatrixVM per ConduitType element and reports the SelectedConduitType
        /// text through the out parameter, which stays empty when that element is missing. Returns
        /// an empty dictionary when the root element is absent or has no children.
        /// </summary>
        public static Dictionary<string, SpacingMatrixVM> LoadSpacingSettingsVM(string xmlContent, out string selectedConduitType)
        {
            Dictionary<string, SpacingMatrixVM> dict = new Dictionary<string, SpacingMatrixVM>();
            selectedConduitType = string.Empty;
            XmlDocument xmlDoc = new XmlDocument();
            // Text whose first non-blank characters are an XML declaration is parsed as markup.
            // Anything else goes to XmlDocument.Load, which treats it as a file path or URI, so a
            // raw XML string without a declaration also takes the Load branch.
            if (xmlContent.TrimStart().StartsWith("<?xml"))
            {
                xmlDoc.LoadXml(xmlContent);
            }
            else
            {
                xmlDoc.Load(xmlContent);
            }
            // A bare name is evaluated relative to the document node, so this matches only a root
            // element with exactly this name.
            var node = xmlDoc.SelectSingleNode("RevitElectricalSpacingMatrix");
            if (node != null)
            {
                if (node.HasChildNodes)
                {
                    foreach (XmlNode childNode in node.ChildNodes)
                    {
                        if (childNode.Name == "ConduitType")
                        {
                            if (childNode.HasChildNodes)
                            {
                                SpacingMatrixVM vm = new SpacingMatrixVM();
                                // Falls back to the element's own name when ConduitTypeName is
                                // absent, so such a matrix is keyed "ConduitType" and
                                // vm.ConduitType stays unset.
                                string conduitType = childNode.Name;
                                var typeNode = childNode.SelectSingleNode("ConduitTypeName");
                                if (typeNode != null)
                                {
                                    conduitType = typeNode.InnerText;
                                    vm.ConduitType = typeNode.InnerText;
                                }
                                foreach (XmlNode cNode in childNode.ChildNodes)
                                {
                                    if (!cNode.Name.Equals("ConduitTypeName"))
                                    {
                                        SpacingDataVM spacingData = new SpacingDataVM();
                                        double conduitSize = Convert.ToDouble(cNode.Name.Replace("_", ""));
                                        spacingData.DiameterDouble = conduitSize;
                                        var minHorNode = cNode.SelectSingleNode("MinimumHorizontalSpacing");
                                        if (minHorNode != null)
                                        {
                                            double inches = Convert.ToDouble(minHorNode.InnerText);
                                            // The file value is multiplied by 12 here and divided
                                            // by 12 again in the getters, so a file value of 1.5
                                            // is stored as 18 and returned as 1.5. A missing
                                            // spacing element leaves the property at its default.
                                            spacingData.MinimumHorizontalSpacing = inches * 12;
                                        }
                                        var minVertNode = cNode.SelectSingleNode("MinimumVerticalSpacing");
                                        if (minVertNode != null)
                                        {
                                            double inches = Convert.ToDouble(minVertNode.InnerText);
                                            spacingData.MinimumVerticalSpacing = inches * 12;
                                        }

                                        vm.SpacingData.Add(spacingData);
                                    }
                                }
                                // The first block with a given type name wins; later duplicates
                                // are parsed and then discarded.
                                if (!dict.ContainsKey(conduitType))
                                {
                                    dict.Add(conduitType, vm);
                                }
                            }
                        }
                        else if (childNode.Name == "SelectedConduitType")
                        {
                            if (childNode.HasChildNodes)
                            {
                                // An element holding text has a child text node, so an empty
                                // <SelectedConduitType/> leaves the out value empty.
                                selectedConduitType = childNode.InnerText;
                            }
                        }
                    }
                }
            }
            return dict;
        }

        /// <summary>
        /// Overwrites the file named by DefaultSpacingMatrixFileName with a default matrix in the
        /// layout LoadSpacingSettingsVM reads. Only conduit types whose family is "Conduit without
        /// Fittings" are written.
        /// </summary>
        public static void WriteDefaultMatrixSettings(Document document)
        {
            XmlTextWriter writer = new XmlTextWriter(WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingMatrixFileName, System.Text.Encoding.UTF8);
            writer.WriteStartDocument(true);
            writer.Formatting = Formatting.Indented;
            writer.Indentation = 2;
            writer.WriteStartElement("RevitElectricalSpacingMatrix");

            List<Element> conduitTypes = document
                .GetElements(typeof(ConduitType))
                .Where(x => (x as ConduitType).FamilyName == "Conduit without Fittings").ToList();

            // Get all the sizes available in the conduit sizing
            ConduitSizeSettings sizeSettings = ConduitSizeSettings.GetConduitSizeSettings(document);

            foreach (Element conduitType in conduitTypes)
            {
                // The Standard parameter is read as text and converted to an integer element id.
                // The Name of that element picks the matching entry from the conduit size
                // settings.
                ParameterHelper.LookupParameterValue(conduitType, "Standard", out string conduitTypeStandardString);

                Element standard = document.GetElement(new ElementId(Convert.ToInt32(conduitTypeStandardString)));
                var sizes = sizeSettings.FirstOrDefault(x => x.Key == standard.Name);

                writer.WriteStartElement("ConduitType");
                writer.WriteElementString(
                    "ConduitTypeName",
                    conduitType.Name);
                foreach (var size in sizes.Value)
                {
                    // A leading underscore is added because XML element names cannot start with a
                    // digit. LoadSpacingSettingsVM strips it again, so a nominal diameter of 0.5
                    // is written as <_0.5> and read back as 0.5.
                    writer.WriteStartElement("_" + size.NominalDiameter.ToString());
                    // Defaults: horizontal spacing equals the nominal diameter and vertical
                    // spacing is 1. After loading these become diameter * 12 and 12, and the
                    // getters return them divided by 12.
                    writer.WriteElementString("MinimumHorizontalSpacing", size.NominalDiameter.ToString());
                    writer.WriteElementString("MinimumVerticalSpacing", "1");
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }

            writer.WriteEndDocument();
            writer.Close();
        }

        /// <summary>
        /// A row is matched by comparing its DiameterString with
        /// ConduitRoutingHelper.FormatFeetInchFraction(conduitDiameter), so both must come from the
        /// same formatting. The stored value is divided by 12, so a stored 18 gives 1.5. When the
        /// type or size is not found, the result stays NaN after a message box, so callers should
        /// test with double.IsNaN.
        /// </summary>
        public static void GetVerticalSpacingValueFromSettings(string conduitName, double conduitDiameter, out double verticalSpacing)
        {
            verticalSpacing = double.NaN;

            var spacingSettings = WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings;
            // When this setting is on, the DefaultSpacingConuitType matrix serves every conduit
            // and conduitName is ignored.
            if (WorksApplication.SettingsViewModel.GlobalSettings.ApplyConuitTypeSpacingToAllTypes)
            {
                if (spacingSettings.ContainsKey(WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType))
                {
                    var spacingData = spacingSettings[WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType].SpacingData.FirstOrDefault(x => x.DiameterString == ConduitRoutingHelper.FormatFeetInchFraction(conduitDiameter));
                    if (spacingData != null)
                    {
                        verticalSpacing = spacingData.MinimumVerticalSpacing / 12;
                    }
                    else
                    {
                        PromptUserAboutMissingSpacingSetting(conduitDiameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                    }
                }
                else
                {
                    PromptUserAboutMissingSpacingSetting(conduitDiameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                }
            }
            else
            {
                if (spacingSettings.ContainsKey(conduitName))
                {
                    var spacingData = spacingSettings[conduitName].SpacingData.FirstOrDefault(x => x.DiameterString == ConduitRoutingHelper.FormatFeetInchFraction(conduitDiameter));
                    if (spacingData != null)
                    {
                        verticalSpacing = spacingData.MinimumVerticalSpacing / 12;
                    }
                    else
                    {
                        PromptUserAboutMissingSpacingSetting(conduitDiameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                    }
                }
                else
                {
                    PromptUserAboutMissingSpacingSetting(conduitDiameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                }
            }
        }
        public static void GetVerticalSpacingValueFromSettings(Conduit conduit, out double verticalSpacing)
        {
            GetVerticalSpacingValueFromSettings(conduit.Name, conduit.Diameter, out verticalSpacing);
        }

        /// <summary>
        /// Does the same lookup as the vertical version but returns MinimumHorizontalSpacing / 12.
        /// It reads the conduit's Name and Diameter directly instead of delegating to a
        /// name-and-diameter overload.
        /// </summary>
        public static void GetHorizontalSpacingValueFromSettings(Conduit conduit, out double horizontalSpacing)
        {
            horizontalSpacing = double.NaN;

            var spacingSettings = WorksApplication.SettingsViewModel.GlobalSettings.SpacingSettings;
            if (WorksApplication.SettingsViewModel.GlobalSettings.ApplyConuitTypeSpacingToAllTypes)
            {
                if (spacingSettings.ContainsKey(WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType))
                {
                    var spacingData = spacingSettings[WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType].SpacingData.FirstOrDefault(x => x.DiameterString == ConduitRoutingHelper.FormatFeetInchFraction(conduit.Diameter));
                    if (spacingData != null)
                    {
                        horizontalSpacing = spacingData.MinimumHorizontalSpacing / 12;
                    }
                    else
                    {
                        PromptUserAboutMissingSpacingSetting(conduit.Diameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                    }
                }
                else
                {
                    PromptUserAboutMissingSpacingSetting(conduit.Diameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                }
            }
            else
            {
                if (spacingSettings.ContainsKey(conduit.Name))
                {
                    var spacingData = spacingSettings[conduit.Name].SpacingData.FirstOrDefault(x => x.DiameterString == ConduitRoutingHelper.FormatFeetInchFraction(conduit.Diameter));
                    if (spacingData != null)
                    {
                        horizontalSpacing = spacingData.MinimumHorizontalSpacing / 12;
                    }
                    else
                    {
                        PromptUserAboutMissingSpacingSetting(conduit.Diameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                    }
                }
                else
                {
                    PromptUserAboutMissingSpacingSetting(conduit.Diameter, WorksApplication.SettingsViewModel.GlobalSettings.DefaultSpacingConuitType, false);
                }
            }
        }

        /// <summary>
        /// Shows a blocking message box. isTypeMissing chooses the type-not-found or size-not-found
        /// wording, and the size is formatted with the same FormatFeetInchFraction used for
        /// matching.
        /// </summary>
        private static void PromptUserAboutMissingSpacingSetting(double conduitSize, string conduitName, bool isTypeMissing)
        {
            if (isTypeMissing)
            {
                MessageBox.Show(
                    $"The conduit type {conduitName} was not found in the sizing matrix under. Please go to the conduit spacing setup and refresh the current matrix to update the matrix.",
                    "Conduit Type not found in settings");
            }
            else
            {
                MessageBox.Show(
                    $"The conduit size {ConduitRoutingHelper.FormatFeetInchFraction(conduitSize)} was not found in the sizing matrix under the type {conduitName}. Please go to the conduit spacing setup and refresh the current matrix to update the matrix.{Environment.NewLine}If problem continues, make sure you don't have 'Apply to All Types' checked and applying a type that doesn't have all sizes in it",
                    "Conduit Size not found in settings");
            }
        }
    }
}
