/*
 * Shared helpers for Word template processors that recolor the borders of a table nested directly
 * inside a cell.
 */
using DocumentFormat.OpenXml.Wordprocessing;

namespace Calrerel.Stratus.Works.Revit.Reporting.Processors
{
    public abstract class WordTemplateProcessor : BaseTemplateProcessor
    {
        internal void SetBorderColor(TableCell cell, string rgbColor)
        {
            Table table = cell.GetFirstChild<Table>();
            // Nothing changes when the cell holds no nested table or the color is null.
            if (table != null && rgbColor != null)
            {
                TableBorders tableBorders = table.GetFirstChild<TableProperties>().GetFirstChild<TableBorders>();

                if (tableBorders != null)
                {
                    for (BorderType borderType = tableBorders.GetFirstChild<BorderType>(); borderType != null; borderType = borderType.NextSibling<BorderType>())
                    {
                        this.SetBorderColor(borderType, rgbColor);
                    }
                }
            }
        }

        internal void SetBorderColor(BorderType borderType, string rgbColor)
        {
            if (borderType != null)
            {
                borderType.Color = rgbColor;
                // Removing the theme attributes makes Word use the explicit Color rather than a
                // theme-derived color.
                borderType.RemoveAttribute("themeColor", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
                borderType.RemoveAttribute("themeShade", "http://schemas.openxmlformats.org/wordprocessingml/2006/main");
            }
        }
    }
}
