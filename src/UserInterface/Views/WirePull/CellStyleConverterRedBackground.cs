/*
 * Picks a background brush for a cell in the wire pull results grids. The choice depends on which
 * column the converter parameter names and on whether the bound object is a whole-pull
 * ConduitPullResults or a single ConduitPullResultsRow. Failing checks give half-transparent red,
 * the overall result can also give yellow or blue, and anything not matched gives a transparent
 * brush. The four brushes are built once and shared by every instance.
 */
using Autodesk.Revit.DB;
using Calrerel.Stratus.Works.Revit.Models;
using System;
using System.Windows.Data;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
    class CellStyleConverterRedBackground : IValueConverter
    {
        private static Brush _TransparentBrush;
        private static Brush _BlueBrush;
        private static Brush _YellowBrush;
        private static Brush _RedBrush;

        private static void CreateBrushes()
        {
            // The transparent brush stands for all four: once it is set, the rest were set in the
            // same pass, so later calls skip the block.
            if(_TransparentBrush == null)
            {
                _TransparentBrush = new SolidColorBrush(Colors.Transparent);

                SolidColorBrush blueBrush = new SolidColorBrush(Colors.Blue);
                blueBrush.Opacity = 0.5d;
                _BlueBrush = blueBrush;

                SolidColorBrush yellowBrush = new SolidColorBrush(Colors.Yellow);
                yellowBrush.Opacity = 0.5d;
                _YellowBrush = yellowBrush;

                SolidColorBrush redBrush = new SolidColorBrush(Colors.Red);
                redBrush.Opacity = 0.5d;
                _RedBrush = redBrush;
            }                
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            CreateBrushes();

            // A null value or a missing parameter fails both null checks below, so the cell stays
            // transparent.
            var elementInfo = value as ConduitPullResults;
            var itemInfo = value as ConduitPullResultsRow;

            string stringValue = parameter as string;
            if (elementInfo != null && !String.IsNullOrEmpty(stringValue))
            {
                if (stringValue == "TotalBendAngle")
                {
                    // A negative total bend counts as a failure, as does any angle above the
                    // allowable one. An angle equal to the limit does not turn red.
                    if (elementInfo.TotalBendAngle < 0 || elementInfo.TotalBendAngle > elementInfo.AllowableTotalBendAngle)
                    {
                        return _RedBrush;
                    }
                }
                else if (stringValue == "MaxTension")
                {
                    if (elementInfo.MaxTension > elementInfo.AllowableTotalTension)
                    {
                        return _RedBrush;
                    }
                }
                else if (stringValue == "MaxSidewallPressure")
                {
                    if (elementInfo.MaxSidewallPressure > elementInfo.AllowableSidewallPressure)
                    {
                        return _RedBrush;
                    }
                }
                else if (stringValue == "OverallResult")
                {
                    // Failure gives red, Exceeds Fill and Jam Possible give yellow, and Invalid
                    // gives blue. Any other text falls through to transparent.
                    if (elementInfo.OverallResult == "Failure")
                    {
                        return _RedBrush;
                    }
                    else if(elementInfo.OverallResult == "Exceeds Fill" || elementInfo.OverallResult == "Jam Possible")
                    {
                        return _YellowBrush;
                    }
                    else if(elementInfo.OverallResult == "Invalid")
                    {
                        return _BlueBrush;
                    }
                }
                else if (stringValue == "TotalLength" && elementInfo.MaxPullLengthResult == "Failure")
                {
                    // The TotalLength column turns red from the stored MaxPullLengthResult text
                    // rather than from a numeric comparison.
                    return _RedBrush;
                }
            }

            if (itemInfo != null && !String.IsNullOrEmpty(stringValue))
            {
                // Segment rows compare result text only. Each column reads its own result field,
                // and only the text Failure colors the cell.
                if (stringValue == "BendAngle" && itemInfo.BendAngleResult == "Failure")
                {
                    return _RedBrush;
                }
                else if (stringValue == "TensionStart" && itemInfo.TensionStartResult == "Failure")
                {
                    return _RedBrush;
                }
                else if (stringValue == "TensionEnd" && itemInfo.TensionEndResult == "Failure")
                {
                    return _RedBrush;
                }
                else if (stringValue == "SidewallPressure" && itemInfo.SidewallPressureResult == "Failure")
                {
                    return _RedBrush;
                }
                else if (stringValue == "Length" && itemInfo.MaxPullLengthResult == "Failure")
                {
                    return _RedBrush;
                }
            }

            return _TransparentBrush;

        }

        /// <summary>
        /// Coloring is one-way: returning null means no value flows back from the cell.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return null;
        }
    }
}
