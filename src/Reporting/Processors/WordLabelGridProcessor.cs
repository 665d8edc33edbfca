/*
 * Fills a Word label sheet built from the first table in the document body, whose first row is the
 * template for every row. That row is cloned repeatedly, and each cell of a clone takes the next
 * report item, replacing any parameter names in its text with that item's values, until the items
 * run out. Only the first list in reportItemSet is used. The finished document is checked with
 * OpenXmlValidator, and the messages are returned through validationErrors.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Validation;
using DocumentFormat.OpenXml.Wordprocessing;

namespace Calrerel.Stratus.Works.Revit.Reporting.Processors
{
    public class WordLabelGridProcessor : WordTemplateProcessor
    {
        public WordLabelGridProcessor()
        {
        }

        /// <summary>
        /// Processes the report template.
        /// </summary>
        /// <param name="reportTemplate">The report template.</param>
        /// <param name="reportItemSet">The report items.</param>
        /// <returns></returns>
        public override byte[] ProcessReportTemplateBytes(byte[] reportTemplate,
            Dictionary<string, List<ReportItem>> reportItemSet, out string validationErrors)
        {
            if (reportTemplate == null)
            {
                throw new ArgumentNullException("reportTemplate");
            }

            // A dictionary holding only empty lists passes this check and yields a table with no
            // rows.
            if (reportItemSet == null || reportItemSet.Values.Count == 0)
            {
                throw new ArgumentNullException("reportItemSet is null or empty");
            }

            validationErrors = null;

            using (MemoryStream outputStream = new MemoryStream())
            {
                List<ReportItem> reportItemList = reportItemSet.Values.First();

                outputStream.Write(reportTemplate, 0, reportTemplate.Length);

                using (WordprocessingDocument document = WordprocessingDocument.Open(outputStream, true))
                {
                    Table wordParamTable = document.MainDocumentPart.Document.Body.GetFirstChild<Table>();
                    TableRow originalTableRow = wordParamTable.GetFirstChild<TableRow>();
                    // Every template row is removed once the first has been kept, so the output
                    // holds only generated rows.
                    wordParamTable.RemoveAllChildren<TableRow>();

                    int itemIndex = 0;
                    // Progresses only because every row consumes items; a row whose cells contain
                    // no matching parameter text consumes none, so the loop stops there.
                    while (itemIndex < reportItemList.Count)
                    {
                        int startIndex = itemIndex;
                        // With 5 items and 3 cells per row, row 1 takes items 0 to 2, and row 2
                        // takes items 3 and 4 and blanks its third cell, leaving itemIndex at 6.
                        wordParamTable.Append(CloneTableRow(originalTableRow, reportItemList, ref itemIndex));
                        if (itemIndex == startIndex)
                        {
                            break;
                        }
                    }

                    //Set last modified by user name
                    document.PackageProperties.LastModifiedBy = Environment.UserName;

                    //Validate for Errors and set error text if needed
                    OpenXmlValidator validator = new OpenXmlValidator();
                    StringBuilder errorBuffer = new StringBuilder();

                    try
                    {
                        foreach (var error in validator.Validate(document))
                        {
                            // Each message is the description followed by the XPath of the failing
                            // element, one per line.
                            errorBuffer.AppendFormat("{0} {1}", error.Description, error.Path.XPath);
                            errorBuffer.AppendLine();
                        }
                    }
                    catch (SerializationException)
                    {
                        //This seems to get thrown a lot, but everything seems to be fine...
                    }

                    // This is an empty string when validation reports nothing.
                    validationErrors = errorBuffer.ToString();

                    document.Close();
                }

                return outputStream.ToArray();
            }
        }

        /// <summary>
        /// Clones the template row and offers each cell, left to right, the item at itemIndex. The
        /// index advances only when the cell used that item, so a cell whose text matches no
        /// parameter name passes the same item to the next cell.
        /// </summary>
        private TableRow CloneTableRow(TableRow row, List<ReportItem> reportItems, ref int itemIndex)
        {
            TableRow newRow = row.Clone() as TableRow;

            for (TableCell cell = newRow.GetFirstChild<TableCell>(); cell != null; cell = cell.NextSibling<TableCell>())
            {
                ReportItem item = null;
                if (itemIndex < reportItems.Count)
                {
                    item = reportItems[itemIndex];
                }

                //Set cell data from Item
                if (this.SetTableCellContentsFromItem(cell, item))
                {
                    itemIndex++;
                }
            }

            return newRow;
        }

        /// <summary>
        /// Returns true when a blank cell was produced for a null item or when at least one
        /// parameter was substituted.
        /// </summary>
        private bool SetTableCellContentsFromItem(TableCell cell, ReportItem item)
        {
            bool flaggedForIncrement = false;

            if (item == null)
            {
                //Remove contents from cell
                TableCellProperties cellProperties = cell.GetFirstChild<TableCellProperties>();
                // The cell properties are kept and an empty paragraph is added because a table
                // cell must contain at least one paragraph.
                cell.RemoveAllChildren();
                cell.AppendChild<TableCellProperties>(cellProperties);
                cell.AppendChild<Paragraph>(new Paragraph());

                return true;
            }

            foreach (Run run in cell.Descendants<Run>())
            {
                Text textElement = run.GetFirstChild<Text>();

                if (textElement != null)
                {
                    foreach (string paramName in item.Parameters.Keys)
                    {
                        // Only the first matching parameter name is replaced in each run. Matching
                        // works run by run, so a name split across several runs is not found.
                        if (textElement.Text.Contains(paramName))
                        {
                            if (item.Parameters[paramName] == null)
                            {
                                textElement.Text = textElement.Text.Replace(paramName, "");
                            }
                            else
                            {
                                textElement.Text = textElement.Text.Replace(paramName, item.Parameters[paramName].ToString());
                            }

                            flaggedForIncrement = true;

                            break;
                        }
                    }
                }
            }

            //Set border color
            SetBorderColor(cell, item.BorderRgbColor);

            // The item's border color has already been applied at this point, whether or not any
            // parameter matched.
            return flaggedForIncrement;
        }
    }
}
