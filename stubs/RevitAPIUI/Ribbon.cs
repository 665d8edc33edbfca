// Stand-in for Autodesk's RevitAPIUI.dll (Revit's user-interface API).
// This is NOT the real assembly: ribbon, dockable-pane and dialog objects keep only what they
// check; nothing is drawn. TaskDialog writes to the console.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.UI
{
    #region Ribbon
    /// <summary>Kind of target of a contextual help link.</summary>
    public enum ContextualHelpType { Url }

    /// <summary>The help (F1) target of a ribbon item.</summary>
    public class ContextualHelp
    {
        public ContextualHelp(ContextualHelpType contextualHelpType, string helpPath)
        {
        }
    }

    /// <summary>Description of a ribbon item, before it is added to a panel.</summary>
    public abstract class RibbonItemData
    {
        protected RibbonItemData(string name)
        {
            if (string.IsNullOrEmpty(name)) throw new ArgumentException("An item needs a name.", nameof(name));
            Name = name;
        }

        internal string Name { get; }
    }

    /// <summary>Description of a button.</summary>
    public abstract class ButtonData : RibbonItemData
    {
        protected ButtonData(string name, string text) : base(name) { }
    }

    /// <summary>A button that runs an IExternalCommand class of an assembly.</summary>
    public class PushButtonData : ButtonData
    {
        public PushButtonData(string name, string text, string assemblyName, string className) : base(name, text)
        {
        }
    }

    /// <summary>A button that drops down a list of push buttons.</summary>
    public class PulldownButtonData : ButtonData
    {
        public PulldownButtonData(string name, string text) : base(name, text) { }
    }

    /// <summary>A pulldown whose top shows the last used push button.</summary>
    public class SplitButtonData : PulldownButtonData
    {
        public SplitButtonData(string name, string text) : base(name, text) { }
    }

    /// <summary>An item placed on a panel.</summary>
    public abstract class RibbonItem
    {
        private readonly RibbonItemData _data;

        protected RibbonItem(RibbonItemData data) { _data = data; }

        internal string Name => _data.Name;
        public string ToolTip { get; set; }

        public void SetContextualHelp(ContextualHelp contextualHelp)
        {
            if (contextualHelp == null) throw new ArgumentNullException(nameof(contextualHelp));
        }
    }

    /// <summary>A button on a panel.</summary>
    public abstract class RibbonButton : RibbonItem
    {
        protected RibbonButton(ButtonData data) : base(data) { }

        public ImageSource Image { get; set; }
        public ImageSource LargeImage { get; set; }
    }

    public class PushButton : RibbonButton
    {
        internal PushButton(PushButtonData data) : base(data) { }
    }

    public class PulldownButton : RibbonButton
    {
        private readonly List<PushButton> _items = new List<PushButton>();

        internal PulldownButton(PulldownButtonData data) : base(data) { }

        public PushButton AddPushButton(PushButtonData buttonData)
        {
            if (buttonData == null) throw new ArgumentNullException(nameof(buttonData));
            if (_items.Exists(b => b.Name == buttonData.Name)) throw new ArgumentException("Button " + buttonData.Name + " already exists.");
            var button = new PushButton(buttonData);
            _items.Add(button);
            return button;
        }
    }

    public class SplitButton : PulldownButton
    {
        internal SplitButton(SplitButtonData data) : base(data) { }
    }

    /// <summary>A panel of an add-in's ribbon tab.</summary>
    public class RibbonPanel
    {
        private readonly List<RibbonItem> _items = new List<RibbonItem>();

        internal RibbonPanel(string tabName, string name)
        {
            TabName = tabName;
            Name = name;
        }

        internal string TabName { get; }
        internal string Name { get; }

        /// <summary>Adds the item the data describes and returns it as its own button type.</summary>
        public RibbonItem AddItem(RibbonItemData itemData)
        {
            if (itemData == null) throw new ArgumentNullException(nameof(itemData));
            if (_items.Exists(i => i.Name == itemData.Name)) throw new ArgumentException("Item " + itemData.Name + " already exists in panel " + Name + ".");

            RibbonItem item = itemData switch
            {
                SplitButtonData split => new SplitButton(split),
                PulldownButtonData pulldown => new PulldownButton(pulldown),
                PushButtonData push => new PushButton(push),
                _ => throw new ArgumentException("Unsupported item data " + itemData.GetType().Name + ".", nameof(itemData))
            };
            _items.Add(item);
            return item;
        }

        public void AddSeparator()
        {
        }
    }
    #endregion

    #region Dockable panes
    /// <summary>Where a dockable pane sits.</summary>
    public enum DockPosition { Tabbed, Floating, Left, Right }

    /// <summary>Identifies a dockable pane by a GUID.</summary>
    public class DockablePaneId
    {
        public DockablePaneId(Guid value) { Guid = value; }

        internal Guid Guid { get; }

        public override bool Equals(object obj) => obj is DockablePaneId other && other.Guid == Guid;

        public override int GetHashCode() => Guid.GetHashCode();
    }

    /// <summary>Revit's own panes.</summary>
    public class DockablePanes
    {
        public static class BuiltInDockablePanes
        {
            public static DockablePaneId ProjectBrowser { get; } = new DockablePaneId(new Guid("0c3f66b5-3d4e-4bcd-9b1a-7d2e6b0a5c11"));
        }
    }

    /// <summary>Where and how a pane first appears.</summary>
    public class DockablePaneState
    {
        public DockPosition DockPosition { get; set; }
        public DockablePaneId TabBehind { get; set; }
        public int MinimumWidth { get; set; }

        public void SetFloatingRectangle(Rectangle rect)
        {
            if (rect == null) throw new ArgumentNullException(nameof(rect));
        }
    }

    /// <summary>What a provider fills in when its pane is set up.</summary>
    public class DockablePaneProviderData
    {
        public FrameworkElement FrameworkElement { get; set; }
        public DockablePaneState InitialState { get; set; }
    }

    /// <summary>A window that can be registered as a dockable pane.</summary>
    public interface IDockablePaneProvider
    {
        void SetupDockablePane(DockablePaneProviderData data);
    }

    /// <summary>A registered pane; the session's registry of panes lives here.</summary>
    public class DockablePane
    {
        private static readonly Dictionary<DockablePaneId, DockablePane> Registered = new Dictionary<DockablePaneId, DockablePane>();

        private DockablePane() { }

        public void Show() { }

        internal static void Register(DockablePaneId id, IDockablePaneProvider provider)
        {
            lock (Registered)
            {
                if (Registered.ContainsKey(id)) throw new ArgumentException("A dockable pane is already registered with id " + id.Guid + ".", nameof(id));
                var data = new DockablePaneProviderData();
                provider.SetupDockablePane(data);
                Registered[id] = new DockablePane();
            }
        }

        internal static DockablePane Find(DockablePaneId id)
        {
            lock (Registered)
            {
                return Registered.TryGetValue(id, out DockablePane pane) ? pane : null;
            }
        }
    }
    #endregion

    #region Task dialog
    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002 }

    public enum TaskDialogResult { Close = 8, CommandLink1 = 1001, CommandLink2 = 1002 }

    /// <summary>Revit's message dialog. Here it writes its text to the console and is closed.</summary>
    public class TaskDialog
    {
        private readonly List<string> _commandLinks = new List<string>();

        private readonly string _title;

        public TaskDialog(string title) { _title = title; }

        public string MainContent { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
        {
            _commandLinks.Add("[" + id + "] " + mainContent + (string.IsNullOrEmpty(supportingContent) ? "" : " - " + supportingContent));
        }

        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + _title + ": " + MainContent);
            foreach (string link in _commandLinks) Console.WriteLine("  " + link);
            return TaskDialogResult.Close;
        }

        public static TaskDialogResult Show(string title, string mainInstruction)
        {
            Console.WriteLine("[TaskDialog] " + title + ": " + mainInstruction);
            return TaskDialogResult.Close;
        }
    }
    #endregion
}
