/*
 * Computes a margin for a tree item, starting from BaseMargin. When the item's parent container is
 * itself a TreeViewItem, the left side becomes the left margin of the Grid found by GetChildOfType
 * in that parent, plus Length. Top-level items keep BaseMargin unchanged.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Controls;
using Calrerel.Electrical.WPF.Styles.Helpers;

namespace Calrerel.Stratus.Works.Revit.Converters
{
    public class LeftMarginMultiplierConverter : IValueConverter
    {
        public Thickness BaseMargin { get; set; } = new Thickness(0, 0, 0, 0);
        public double Length { get; set; } = 0;

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Thickness retval = BaseMargin;

            // The value is cast to TreeViewItem, so any other non-null type throws.
            if (value != null && ItemsControl.ItemsControlFromItemContainer((TreeViewItem)value) is ItemsControl treeViewItem && treeViewItem.GetType() == typeof(TreeViewItem))
            {
                var childGrid = treeViewItem.GetChildOfType<Grid>();
                if (childGrid != null)
                {
                    retval.Left = childGrid.Margin.Left + Length;
                }
            }

            return retval;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
