// Stand-in for the maker's Calrerel.Electrical.WPF.Styles assembly (not available); written from its callers.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace Calrerel.Electrical.WPF.Styles.CustomControls
{
    public class ImageButton : Button { }

    public class SliderButton : ToggleButton { }

    public class SearchBox : TextBox { }

    public static class ClipBorderHelper
    {
        /// <summary>The rounded rectangle inside a border of the given thickness and corner radii.</summary>
        public static Geometry CalculateRoundRectangle(Rect baseRect, Thickness thickness, CornerRadius cornerRadius)
        {
            double left = thickness.Left / 2, top = thickness.Top / 2, right = thickness.Right / 2, bottom = thickness.Bottom / 2;
            Rect rect = new Rect(baseRect.Left + left, baseRect.Top + top,
                Math.Max(0, baseRect.Width - left - right), Math.Max(0, baseRect.Height - top - bottom));
            double tl = Math.Max(0, cornerRadius.TopLeft - Math.Max(left, top));
            double tr = Math.Max(0, cornerRadius.TopRight - Math.Max(right, top));
            double br = Math.Max(0, cornerRadius.BottomRight - Math.Max(right, bottom));
            double bl = Math.Max(0, cornerRadius.BottomLeft - Math.Max(left, bottom));

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext context = geometry.Open())
            {
                context.BeginFigure(new Point(rect.Left + tl, rect.Top), true, true);
                context.LineTo(new Point(rect.Right - tr, rect.Top), true, false);
                Arc(context, tr, new Point(rect.Right, rect.Top + tr));
                context.LineTo(new Point(rect.Right, rect.Bottom - br), true, false);
                Arc(context, br, new Point(rect.Right - br, rect.Bottom));
                context.LineTo(new Point(rect.Left + bl, rect.Bottom), true, false);
                Arc(context, bl, new Point(rect.Left, rect.Bottom - bl));
                context.LineTo(new Point(rect.Left, rect.Top + tl), true, false);
                Arc(context, tl, new Point(rect.Left + tl, rect.Top));
            }
            return geometry;
        }

        static void Arc(StreamGeometryContext context, double radius, Point end)
        {
            if (radius > 0)
                context.ArcTo(end, new Size(radius, radius), 0, false, SweepDirection.Clockwise, true, false);
        }
    }
}
