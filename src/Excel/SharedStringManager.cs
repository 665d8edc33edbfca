/*
 * Maps strings to their zero-based positions among the SharedStringItem children of a workbook's
 * shared string table and back. A dictionary caches positions that were already found or added.
 */
using System;
using System.Collections.Generic;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Spreadsheet;

namespace Calrerel.Stratus.Works.Revit.Excel
{
    internal class SharedStringManager
    {
        /// <summary>
        /// This dictionary is filled only by GetSharedStringIndex. GetSharedStringValue always
        /// scans the table and never uses the cache.
        /// </summary>
        private Dictionary<string, int> foundStrings;
        private SharedStringTable sharedStringTable;

        public SharedStringManager(SharedStringTablePart sharedStringTablePart)
        {
            this.foundStrings = new Dictionary<string, int>();
            this.sharedStringTable = sharedStringTablePart.SharedStringTable;
        }

        /// <summary>
        /// A null value throws from ContainsKey before any scan takes place.
        /// </summary>
        public string GetSharedStringIndex(string value)
        {
            if (foundStrings.ContainsKey(value))
            {
                return foundStrings[value].ToString();
            }

            int index = 0;
            SharedStringItem sharedStringItem = sharedStringTable.GetFirstChild<SharedStringItem>();
            while (sharedStringItem != null)
            {
                // Only items with a direct Text child can match, so a rich-text item built from
                // runs is never found here, even if its joined text equals the value.
                if (sharedStringItem.Text != null && sharedStringItem.Text.Text == value)
                {
                    foundStrings[value] = index;
                    return index.ToString();
                }

                sharedStringItem = sharedStringItem.NextSibling<SharedStringItem>();
                index++;
            }

            // When nothing matches, the new item is appended at the position the scan ended on.
            // For example, a table holding "A" and "B" gets "C" at index 2, and the method returns
            // "2". Later calls for "C" return "2" from the cache.
            sharedStringItem = new SharedStringItem();
            sharedStringItem.Text = new Text(value);
            this.sharedStringTable.AppendChild(sharedStringItem);
            foundStrings[value] = index;
            return index.ToString();
        }

        public string GetSharedStringValue(int index)
        {
            int currentIndex = 0;
            // Iteration stops at the requested position. An index that is negative or past the end
            // returns null.
            foreach (SharedStringItem item in sharedStringTable)
            {
                if (index == currentIndex)
                {
                    return GetItemText(item);
                }
                currentIndex++;
            }

            return null;
        }

        /// <summary>
        /// Plain items return their Text. Rich items join the Text of each Run in order, for
        /// example runs "Ab" and "c" give "Abc". An item with neither gives an empty string.
        /// </summary>
        private string GetItemText(SharedStringItem item)
        {
            if (item.Text != null)
                return item.Text.InnerText;

            string itemText = String.Empty;
            Run run = item.GetFirstChild<Run>();
            while (run != null)
            {
                Text text = run.GetFirstChild<Text>();
                if (text != null)
                {
                    itemText += text.InnerText;
                }

                run = run.NextSibling<Run>();
            }

            return itemText;
        }

        public string GetSharedStringValue(CellValue cellValue)
        {
            int index;
            // Text that does not parse as an integer gives an empty string, while a parsed index
            // that is out of range gives null from the overload above.
            if (Int32.TryParse(cellValue.Text, out index))
            {
                return GetSharedStringValue(index);
            }

            return string.Empty;
        }

    }
}
