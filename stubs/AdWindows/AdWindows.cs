// Stand-in for Autodesk's AdWindows.dll (the ribbon framework Revit's UI is built on).
// This is NOT the real assembly: it holds only the types and members this add-in calls, and its
// ribbon objects simply hold what they are given. Nothing is drawn.
using System;
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows.Media;

namespace Autodesk.Private.Windows
{
    /// <summary>Where an item sits inside a ribbon item group.</summary>
    public enum RibbonItemGroupLocation { None }
}

namespace Autodesk.Windows
{
    using Autodesk.Private.Windows;

    /// <summary>Size of a ribbon item.</summary>
    public enum RibbonItemSize { Large = 1 }

    /// <summary>How a ribbon item may shrink or grow.</summary>
    [Flags]
    public enum RibbonItemResizeStyles { ResizeWidth = 1 }

    /// <summary>Entry point to the host's ribbon.</summary>
    public static class ComponentManager
    {
        /// <summary>The ribbon of the host window. Starts with no tabs.</summary>
        public static RibbonControl Ribbon { get; } = new RibbonControl();

        /// <summary>Raised when a ribbon item is activated (clicked).</summary>
        public static event EventHandler<UIElementActivatedEventArgs> UIElementActivated;
    }

    /// <summary>The ribbon: a list of tabs.</summary>
    public class RibbonControl
    {
        public Collection<RibbonTab> Tabs { get; } = new Collection<RibbonTab>();
    }

    /// <summary>A ribbon tab holding panels.</summary>
    public class RibbonTab
    {
        public string Id { get; set; }
        public Collection<RibbonPanel> Panels { get; } = new Collection<RibbonPanel>();
    }

    /// <summary>A ribbon panel; its items live in its Source.</summary>
    public class RibbonPanel
    {
        public RibbonPanelSource Source { get; set; }
        public bool IsVisible { get; set; } = true;
    }

    /// <summary>The content of a ribbon panel.</summary>
    public class RibbonPanelSource
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Title { get; set; }
        public RibbonItemCollection Items { get; } = new RibbonItemCollection();
    }

    /// <summary>The items of a panel source.</summary>
    public class RibbonItemCollection : Collection<RibbonItem> { }

    /// <summary>Base of every ribbon item.</summary>
    public class RibbonItem
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public string Text { get; set; }
        public string KeyTip { get; set; }
        public object ToolTip { get; set; }
        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
        public RibbonItemGroupLocation GroupLocation { get; set; }
        public RibbonItemResizeStyles ResizeStyle { get; set; }
        public RibbonItemSize Size { get; set; }
        public bool AllowInStatusBar { get; set; }
        public bool AllowInToolBar { get; set; }
        public bool IsCheckable { get; set; }
        public bool IsEnabled { get; set; } = true;
        public bool IsToolTipEnabled { get; set; } = true;
        public bool IsVisible { get; set; } = true;
        public bool ShowImage { get; set; } = true;
        public bool ShowText { get; set; } = true;
        public bool ShowToolTipOnDisabled { get; set; }
        public double MinHeight { get; set; }
        public double MinWidth { get; set; }
    }

    /// <summary>A ribbon button.</summary>
    public class RibbonButton : RibbonItem
    {
        public Orientation Orientation { get; set; } = Orientation.Horizontal;
    }

    /// <summary>Data of ComponentManager.UIElementActivated.</summary>
    public class UIElementActivatedEventArgs : EventArgs
    {
        internal UIElementActivatedEventArgs(RibbonItem item) { Item = item; }

        /// <summary>The activated item; may be null.</summary>
        public RibbonItem Item { get; }
    }
}
