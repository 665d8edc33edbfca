/*
 * Runs linear searches over a WPF ItemCollection and returns the first matching item as object, or
 * null when nothing matches. Matching uses type patterns, so items of other types are skipped.
 * Each search stops at the first hit in collection order.
 */
using Calrerel.Stratus.Works.Revit.Schedules.Feeder;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Windows.Controls;

namespace Calrerel.Stratus.Works.Revit.Extensions
{
    public static class ItemCollectionExtension
    {
        public static object FindByIdentity(this ItemCollection items, Guid identity)
        {
            foreach (var item in items)
            {
                if (item is ExcelImportConfiguration excelImportConfiguration
                    && excelImportConfiguration.Identity == identity)
                {
                    return item;
                }
            }

            return null;
        }
        /// <summary>
        /// Checks both SetupParameter and ExcelImportConfiguration names. If items of both types
        /// share a name, the one that comes first in the collection is returned.
        /// </summary>
        public static object FindByName(this ItemCollection items, string name)
        {
            foreach (var item in items)
            {
                if (item is SetupParameter param
                    && param.Name == name)
                {
                    return item;
                }

                if (item is ExcelImportConfiguration excelImportConfiguration
                    && excelImportConfiguration.Name == name)
                {
                    return item;
                }
            }

            return null;
        }

        public static object FindBendAngleData(this ItemCollection items, BendAngleData bendAngleData)
        {
            foreach (var item in items)
            {
                // Compares BendAngleString rather than references, so the result is the
                // collection's own item with an equal string, which may be a different instance
                // from the argument.
                if (item is BendAngleData itemBend
                    && bendAngleData.BendAngleString == itemBend.BendAngleString)
                {
                    return item;
                }
            }

            return null;
        }
    }
}
