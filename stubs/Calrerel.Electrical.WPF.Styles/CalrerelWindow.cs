// Stand-in for the maker's Calrerel.Electrical.WPF.Styles assembly (not available); written from its callers.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace Calrerel.Electrical.WPF.Styles.WindowControl.Calrerel
{
    /// <summary>The maker's window: a Window with help menu items whose commands the dialogs set.</summary>
    public class CalrerelWindow : Window
    {
        public List<MenuItem> HelpMenuItems { get; } = new List<MenuItem> { new MenuItem { Header = "Help" } };
    }
}
