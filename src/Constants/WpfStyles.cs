/*
 * Shared WPF brushes and glyph strings for drawing checkbox states: a system highlight background,
 * a white foreground, a transparent fill, a check mark and a dash.
 */
using System.Windows;
using System.Windows.Media;

namespace Calrerel.Stratus.Works.Revit.Constants
{
    public class WpfStyles
    {
        public static readonly SolidColorBrush CheckedBackgroundColor = SystemColors.HighlightBrush;
        public static readonly SolidColorBrush CheckBoxForegroundColor = new SolidColorBrush(Colors.White);
        public static readonly SolidColorBrush CheckBoxTransparent = new SolidColorBrush(Colors.Transparent);
        public const string CheckMark = "✔";
        public const string Dash = "—";
    }
}
