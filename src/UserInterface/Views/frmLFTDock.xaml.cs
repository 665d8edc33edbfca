/*
 * Provides a Revit dockable page that lists conduit runs in a grouped, filterable WPF DataGrid and
 * turns user actions into requests for Revit. UI handlers put shared values on RequestHandler,
 * ConduitRunDataController or AutoNumberController, such as run ids, selected runs and parameter
 * values, and then call MakeRequest. MakeRequest records the request id on the handler and raises
 * the ExternalEvent, so the work runs later when Revit calls the handler. Group headers are
 * Expanders whose check-all button, count text and expansion are rebuilt by walking the visual
 * tree after the collection view refreshes. SaveGroupingAndScroll must run before a refresh for
 * RecallGroupingAndScroll to restore expansion. SetInitialDockingParameters must come before Revit
 * calls SetupDockablePane.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Electrical;
using Autodesk.Revit.UI;
using Calrerel.Electrical.WPF.Styles.Helpers;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.ExternalCommands;
using Calrerel.Stratus.Works.Revit.Extensions;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Results;
using Calrerel.Stratus.Works.Revit.UserInterface.Views;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using TaskDialog = Autodesk.Revit.UI.TaskDialog;
using Window = System.Windows.Window;
using Grid = System.Windows.Controls.Grid;
using TextBox = System.Windows.Controls.TextBox;
using ContextMenu = System.Windows.Controls.ContextMenu;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Interaction logic for frmLFTDock.xaml
    /// </summary>
    public partial class frmLFTDock : Page, IDockablePaneProvider
    {
        internal ObservableCollection<Information> ListInformation { get; set; }

        /// <summary>
        /// Cell captured in grdConduitRun_BeginningEdit. grdConduitRun_CellEditEnding reads the old
        /// parameter value from this cell's item and compares it with the edited text, so it has to
        /// be set before any edit ends.
        /// </summary>
        private DataGridCellInfo activeCellAtEdit { get; set; }

        /// <summary>
        /// Bindable wrapper over _conduitInfo. The setter relies on CallerMemberName, so
        /// PropertyChanged is raised with the name "conduitInfo" and bindings on this page refresh
        /// without a literal property name.
        /// </summary>
        public ConduitInfo conduitInfo
        {
            get { return _conduitInfo; }
            set
            {
                _conduitInfo = value;
                NotifyPropertyChanged();
            }
        }

        /// <summary>
        /// Starts from the static RequestHandler.ConduitInfo. The constructor assigns it again
        /// through the public property so that the change notification fires once the DataContext
        /// is set.
        /// </summary>
        private ConduitInfo _conduitInfo { get; set; } = RequestHandler.ConduitInfo;

        /// <summary>
        /// When true, ConduitRunViewSource_Filter rejects every run whose Selected flag is false.
        /// Only the filter-selected toggle handlers change it, and they do so just before
        /// refreshing the view so the new rule takes effect at once.
        /// </summary>
        private bool showSelected = false;
        private int selectedTabIndex = 0;

        /// <summary>
        /// Bound tab index. SetConduitSplitTabCurrent writes 0 and SetDataManagerTabCurrent writes
        /// 1, and the setter raises PropertyChanged so the bound tab control switches.
        /// </summary>
        public int SelectedTabIndex
        {
            get => selectedTabIndex;
            set
            {
                selectedTabIndex = value;
                NotifyPropertyChanged("SelectedTabIndex");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The CallerMemberName attribute fills in the calling member's name when no name is
        /// passed. The SelectedTabIndex setter passes its name explicitly, which gives the same
        /// result.
        /// </summary>
        private void NotifyPropertyChanged([CallerMemberName] string propertyName = "")
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Points at the controller's shared ConduitRuns collection, assigned in the constructor.
        /// The page holds a reference to that collection and does not build its own list.
        /// </summary>
        public ObservableCollection<ConduitRunData> conduitRuns { get; set; }

        /// <summary>
        /// Handler and event pair used by MakeRequest. The request id is written to this handler
        /// and then the event is raised, so Revit runs the handler when it can accept API calls.
        /// </summary>
        private RequestHandler m_Handler;
        private ExternalEvent m_ExEvent;

        /// <summary>
        /// Default width, replaced by the page's Width once the page has loaded.
        /// </summary>
        private double previousWidth = 100;

        /// <summary>
        /// Set in SetupDockablePane to the same page instance that is handed to Revit as the pane
        /// content.
        /// </summary>
        public FrameworkElement FrameworkElement { get; set; }
        
        /// <summary>
        /// Initial docking values read by SetupDockablePane. The four edges are used only when the
        /// position is Floating, and SetInitialDockingParameters overwrites all of them.
        /// </summary>
        private DockPosition m_position = DockPosition.Right;
        private int m_left = 1;
        private int m_right = 1;
        private int m_top = 1;
        private int m_bottom = 1;

        /// <summary>
        /// Debounce timer for the text filter. Each KeyUp in the filter box stops and restarts it,
        /// so TextInput_OnKeyUpDone fires only after 750 ms without typing. The Elapsed event of
        /// System.Timers.Timer is raised on a pool thread, which is why that handler marshals its
        /// work through the Dispatcher.
        /// </summary>
        private System.Timers.Timer _timer = new System.Timers.Timer(750) { Enabled = false };
        /// <summary>
        /// Last vertical offset of the grid's ScrollViewer, truncated to int.
        /// grdConduitRun_ScrollChanged writes it, and RecallGroupingAndScroll passes it to
        /// ScrollIntoView after restoring expansion.
        /// </summary>
        int itemInView = 0;

        /// <summary>
        /// Snapshot of each group's expanded state keyed by group name text. SaveGroupingAndScroll
        /// replaces the whole list, and RecallGroupingAndScroll reads it back after the view is
        /// refreshed.
        /// </summary>
        List<GroupScrollState> groupScrollState = new System.Collections.Generic.List<GroupScrollState>();


        /// <summary>
        /// exEvent and handler must be the pair created together for this pane, because MakeRequest
        /// writes the request to one and raises the other.
        /// </summary>
        public frmLFTDock(ExternalEvent exEvent, RequestHandler handler)
        {
            InitializeComponent();

            m_Handler = handler;
            m_ExEvent = exEvent;

            // Binding to itself lets XAML bind directly to SelectedTabIndex, conduitInfo and
            // conduitRuns on this page.
            this.DataContext = this;
            
            // The debounce timer is wired here, before any typing can start it.
            _timer.Elapsed += new System.Timers.ElapsedEventHandler(TextInput_OnKeyUpDone);

            // These handlers are attached after InitializeComponent, so any Checked event raised
            // while the XAML is loading has already happened and does not reach them.
            opt_view1.Checked += opt_view1_Checked;
            opt_view2.Checked += opt_view2_Checked;

            // Column setup, group-by choices and saved settings all read SettingsViewModel, so
            // this setup is skipped when it does not exist yet. The order matters, because
            // PopulateGroupBy needs the visible columns from UpdateConduitDataGrid and
            // PopulateSettings picks from the list PopulateGroupBy builds. LftDocShown records
            // that the pane has been built.
            if (WorksApplication.SettingsViewModel != null)
            {
                UpdateConduitDataGrid();
                PopulateGroupBy();
                PopulateSettings();

                WorksApplication.SettingsViewModel.RevitDependentSettings.LftDocShown = true;
            }

            // Assigning through the property raises PropertyChanged for the bindings set up by the
            // DataContext assignment above.
            conduitInfo = RequestHandler.ConduitInfo;
            conduitRuns = ConduitRunDataController.ConduitRuns;

            ((INotifyCollectionChanged)CollectionViewSource.GetDefaultView(grdConduitRun.Items)).CollectionChanged += new NotifyCollectionChangedEventHandler(grdConduitRun_CollectionChanged);
        }

        /// <summary>
        /// Lets code outside the page choose the visible tab through the bound SelectedTabIndex.
        /// Index 0 is the conduit split tab, and SetDataManagerTabCurrent below chooses index 1.
        /// </summary>
        public void SetConduitSplitTabCurrent()
        {
            SelectedTabIndex = 0;
        }

        public void SetDataManagerTabCurrent()
        {
            SelectedTabIndex = 1;
        }

        #region  Scale Support

        /// <summary>
        /// Static coerce callback registered on ScaleValueProperty. It forwards to the virtual
        /// instance overload so a derived class can change the rule. For any other owner type the
        /// value is returned unchanged.
        /// </summary>
        private static object OnCoerceScaleValue(DependencyObject o, object value)
        {
            if (o is frmLFTDock control)
                return control.OnCoerceScaleValue((double)value);
            else
                return value;
        }

        /// <summary>
        /// Static change callback registered on ScaleValueProperty. It forwards the old and new
        /// values, both already coerced, to the virtual instance overload.
        /// </summary>
        private static void OnScaleValueChanged(DependencyObject o, DependencyPropertyChangedEventArgs e)
        {
            if (o is frmLFTDock control)
                control.OnScaleValueChanged((double)e.OldValue, (double)e.NewValue);
        }

        /// <summary>
        /// NaN becomes 1.0, and anything below 0.1 is raised to 0.1. For example, 0.05 becomes 0.1,
        /// while 1.5 is stored as 1.5. There is no upper bound.
        /// </summary>
        protected virtual double OnCoerceScaleValue(double value)
        {
            if (double.IsNaN(value))
                return 1.0f;

            value = Math.Max(0.1, value);
            return value;
        }

        /// <summary>
        /// Empty hook that a derived class can override to react after a coerced scale value is
        /// stored.
        /// </summary>
        protected virtual void OnScaleValueChanged(double oldValue, double newValue)
        {
        }

        #endregion

        /// <summary>
        /// Defaults to 1.0. Every value written here passes through OnCoerceScaleValue before the
        /// dependency property stores it.
        /// </summary>
        public double ScaleValue
        {
            get => (double)GetValue(ScaleValueProperty);
            set => SetValue(ScaleValueProperty, value);
        }

        // Using a DependencyProperty as the backing store for ScaleValue.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty ScaleValueProperty =
            DependencyProperty.Register("ScaleValue", typeof(double), typeof(frmLFTDock),
                new UIPropertyMetadata(1.0, OnScaleValueChanged, OnCoerceScaleValue));

        /// <summary>
        /// Refreshes the grid's view and queues a restore of saved expansion at Render priority. It
        /// then walks every group-header Expander and sets its check-all button, its expansion and
        /// its selected-count text from the Selected flags of that group's runs.
        /// cmbGroupBy_SelectionChanged calls it after regrouping so the headers match the new
        /// groups.
        /// </summary>
        private void UpdateDataGridSelectedItemsView()
        {
            ICollectionView view = CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);

            // There is no view when ItemsSource is null, so there is nothing to update.
            if (view == null) return;

            view.Refresh();

            this.Dispatcher.Invoke(new Action(() => 
                                {
                                RecallGroupingAndScroll();
                                }), System.Windows.Threading.DispatcherPriority.Render);

            // Groups reflects the view after the refresh. Each header is matched to one of these
            // groups by its displayed name text.
            var groups = view.Groups;

            foreach (Expander expander in grdConduitRun.GetChildrenOfType<Expander>())
            {
                // The Expander's header ContentPresenter holds the header Grid built by the group
                // style. The inner Grid rows of that header hold the NameTextBlock, the checkAll
                // button and the selectedConduitRunCount TextBlock.
                var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;
                string groupName = string.Empty;

                // First pass: read the group name from the TextBlock named NameTextBlock. If more
                // than one row has one, the last one found wins.
                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockName)
                            {
                                if (textBlockName.Name == "NameTextBlock")
                                {
                                    groupName = textBlockName.Text;
                                }
                            }

                        }
                    }
                }

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        CollectionViewGroup group = null;

                        // Finds the view group whose Name text equals the header's name. If
                        // several groups match, the last one wins.
                        foreach (var listedGroup in groups)
                        {
                            if (listedGroup is CollectionViewGroup collectionViewGroup)
                            {
                                if (collectionViewGroup.Name.ToString() == groupName)
                                {
                                    group = collectionViewGroup;
                                }
                            }
                        }

                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                if (btnCheckAll.Name == "checkAll")
                                {
                                    // Counts the selected runs in this group to pick one of three
                                    // button states. With none selected the button is empty and
                                    // the group collapses. With some selected it shows a dash and
                                    // the group expands. With all selected it shows a tick and the
                                    // group expands. For example, 2 of 5 selected gives the dash.
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckBoxTransparent;
                                        btnCheckAll.Content = null;
                                        expander.IsExpanded = false;
                                    }

                                    else if (RunCount > 0 && RunCount < group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "—";

                                        expander.IsExpanded = true;
                                    }

                                    else if (RunCount == group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "✔";

                                        expander.IsExpanded = true;
                                    }
                                }

                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    // Same count as above, recomputed for the count label. For
                                    // example, 3 selected runs show "(3)", and 0 selected runs
                                    // leave the text empty.
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        textBlockSelectedCount.Text = "";
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + RunCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }

                                    // The scan of this row's children stops once the count
                                    // TextBlock is handled, so anything after it in the row is not
                                    // visited.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Updates the header of the group that contains a clicked run checkbox. Runs are counted
        /// over the Items of the nearest DataGrid above the checkbox. From that count the method
        /// sets the header's checkAll button, any header CheckBox and the "(n)" count text, using
        /// the same none, some and all states as the group header pass. A null IsChecked skips the
        /// whole update.
        /// </summary>
        private void UpdateSelectedTextBox(CheckBox selectedCheckBox)
        {
            if (selectedCheckBox.IsChecked != null)
            {
                var dataGrid = FindParent<DataGrid>(selectedCheckBox);

                var runRow = FindParent<DataGridRow>(selectedCheckBox);
                // The run's row sits inside its group's Expander, and the Expander gives access to
                // the header grid that holds the controls to update.
                var selectedExpander = FindParent<Expander>(runRow);

                var grid = FindVisualChild<ContentPresenter>(selectedExpander).Content as Grid;

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                int RunCount = 0;

                                foreach (var item in dataGrid.Items)
                                {
                                    if (item is ConduitRunData conduitRun)
                                    {
                                        if (conduitRun.Selected)
                                        {
                                            RunCount++;
                                        }
                                    }
                                }

                                // All counted items selected gives a tick. Some selected gives a
                                // bold dash. None selected clears the button. For example, 4 of 4
                                // selected gives the tick.
                                if (RunCount == dataGrid.Items.Count)
                                {
                                    btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                    btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                    btnCheckAll.FontSize = 10;
                                    btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                    btnCheckAll.Content = "✔";
                                }
                                else if (RunCount > 0 && RunCount < dataGrid.Items.Count)
                                {
                                    btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                    btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                    btnCheckAll.FontWeight = FontWeights.Bold;
                                    btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                    btnCheckAll.FontSize = 10;
                                    btnCheckAll.Content = "—";
                                }
                                else if (RunCount == 0)
                                {
                                    btnCheckAll.Background = WpfStyles.CheckBoxTransparent;
                                    btnCheckAll.Content = null;
                                }
                            }

                            // A header CheckBox, if present, shows the same count through three
                            // states. All selected sets it to true, some sets it to null
                            // (indeterminate), and none sets it to false. IsThreeState is set
                            // first so the null state is allowed.
                            if (grdChild is CheckBox chkHeaderSelectAll)
                            {
                                var style = chkHeaderSelectAll.Style;

                                int RunCount = 0;

                                foreach (var item in dataGrid.Items)
                                {
                                    if (item is ConduitRunData conduitRun)
                                    {
                                        if (conduitRun.Selected)
                                        {
                                            RunCount++;
                                        }
                                    }
                                }

                                if (RunCount == dataGrid.Items.Count)
                                {
                                    chkHeaderSelectAll.IsThreeState = true;
                                    chkHeaderSelectAll.IsChecked = true;
                                }
                                else if (RunCount > 0 && RunCount < dataGrid.Items.Count)
                                {
                                    chkHeaderSelectAll.IsThreeState = true;
                                    chkHeaderSelectAll.IsChecked = null;
                                }

                                else if (RunCount == 0)
                                {
                                    chkHeaderSelectAll.IsThreeState = true;
                                    chkHeaderSelectAll.IsChecked = false;
                                }

                                // UpdateLayout runs layout synchronously for the changed controls,
                                // so the header shows the new state before the click handler
                                // returns.
                                chkHeaderSelectAll.UpdateLayout();
                                grid.UpdateLayout();
                                selectedExpander.UpdateLayout();
                                runRow.UpdateLayout();
                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    int RunCount = 0;

                                    // Same count again, this time for the "(n)" label. For
                                    // example, 2 selected items show "(2)", and none clear the
                                    // label.
                                    foreach (var item in dataGrid.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }

                                    }

                                    if (RunCount != 0)
                                    {
                                        string selectedItems = "(" + RunCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }
                                    else
                                    {
                                        textBlockSelectedCount.Text = "";
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
      
        /// <summary>
        /// Wired from the run checkbox in each row. A sender that is not a CheckBox is ignored.
        /// </summary>
        private void conduitRunSelectedCheckBoxClicked(object sender, RoutedEventArgs e)
        {
            var selectedCheckBox = sender as CheckBox;

            if (selectedCheckBox != null)
            {
                UpdateSelectedTextBox(selectedCheckBox);
            }
        }

        /// <summary>
        /// "Current view" option. It sets the controller flag that limits runs to the active view,
        /// reapplies column visibility and group-by choices, and then queues a PopulateConduitRuns
        /// request. Task.Run only raises the request; the run data is reloaded later, when Revit
        /// runs the handler.
        /// </summary>
        private void opt_view2_Checked(object sender, RoutedEventArgs e)
        {
            ConduitRunDataController.LimitToCurrentView = true;

            UpdateConduitDataGrid();

            PopulateGroupBy();

            Task.Run(() => MakeRequest(RequestHandler.RequestId.PopulateConduitRuns));
        }

        /// <summary>
        /// Same as opt_view2_Checked, except that LimitToCurrentView is cleared.
        /// </summary>
        private void opt_view1_Checked(object sender, RoutedEventArgs e)
        {
            ConduitRunDataController.LimitToCurrentView = false;

            UpdateConduitDataGrid();

            PopulateGroupBy();

            Task.Run(() => MakeRequest(RequestHandler.RequestId.PopulateConduitRuns));
        }

        /// <summary>
        /// A cell that is not in edit mode is focused and selected as soon as the left button goes
        /// down. This happens in the preview phase, so the cell is current before the grid handles
        /// the press itself.
        /// </summary>
        private void DataGridCell_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DataGridCell cell = sender as DataGridCell;
            if (!cell.IsEditing)
            {
                if (!cell.IsFocused)
                {
                    cell.Focus();
                }
                if (!cell.IsSelected)
                {
                    cell.IsSelected = true;
                }
            }
        }

        /// <summary>
        /// Rebuilds the group-by choices from the headers of visible columns. Empty headers and
        /// headers named Angle or Bends are skipped, and the rest are sorted alphabetically. The
        /// previous choice is kept if its header is still listed; otherwise the first entry is
        /// selected, which can raise cmbGroupBy_SelectionChanged and regroup the grid. With no
        /// usable headers the list is empty and nothing is selected.
        /// </summary>
        private void PopulateGroupBy()
        {
            // The current choice is captured first, because the item list is replaced below.
            string selectedValue = string.Empty;

            if (cmbGroupBy != null)
            {
                if (cmbGroupBy.SelectedItem != null) selectedValue = cmbGroupBy.SelectedItem.ToString();
            }

            var items = new List<string>();

            foreach (System.Windows.Controls.DataGridColumn c in grdConduitRun.Columns)
            {
                if (c.Visibility == Visibility.Visible && c.Header != null && !string.IsNullOrEmpty(c.Header.ToString()) && c.Header.ToString() != "Angle" && c.Header.ToString() != "Bends")
                {
                    items.Add(c.Header.ToString());
                }
            }

            items.Sort();

            cmbGroupBy.ItemsSource = items;

            if (items.Any())
            {
                if (!string.IsNullOrEmpty(selectedValue))
                {
                    if (items.Contains(selectedValue))
                    {
                        // Setting Text on the ComboBox selects the item whose text matches.
                        cmbGroupBy.Text = selectedValue;
                    }
                    else
                    {
                        cmbGroupBy.SelectedIndex = 0;
                    }
                }
                else
                {
                    cmbGroupBy.SelectedIndex = 0;
                }
            }
        }

        private void grdConduitRun_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
        }

        /// <summary>
        /// Runs on a timer thread after typing pauses, so all grid work is marshalled to the UI
        /// thread. The row edit is committed first, because a ListCollectionView does not allow
        /// Refresh during an edit transaction. Refresh re-runs ConduitRunViewSource_Filter with the
        /// new text, and UpdateSelected then recounts the selected runs.
        /// </summary>
        private void TextInput_OnKeyUpDone(object sender, ElapsedEventArgs e)
        {
            // With AutoReset on by default, the timer would fire again every 750 ms. Stopping it
            // makes each pause in typing produce one filter pass.
            _timer.Stop();

            this.Dispatcher.Invoke(new Action(() =>
            {
                grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
                CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource).Refresh();

                UpdateSelected();
            }));
        }

        /// <summary>
        /// Revit calls this when the pane is registered. It hands this page to Revit and builds the
        /// initial state from the values stored by SetInitialDockingParameters. An empty target
        /// GUID gives a null TabBehind. The target pane is used only for Tabbed, and the rectangle
        /// only for Floating.
        /// </summary>
        public void SetupDockablePane(DockablePaneProviderData data)
        {
            data.FrameworkElement = this;

            FrameworkElement = data.FrameworkElement;

            data.InitialState = new DockablePaneState
            {
                DockPosition = m_position
            };
            
            DockablePaneId targetPane = (m_targetGuid == Guid.Empty) ? null : new DockablePaneId(m_targetGuid);

            if (m_position == DockPosition.Tabbed)
            {
                data.InitialState.TabBehind = targetPane;
            }
            if (m_position == DockPosition.Floating)
            {
                // The Revit Rectangle constructor takes left, top, right and bottom in that order,
                // which is why the fields are passed in a different order from the
                // SetInitialDockingParameters parameter list.
                data.InitialState.SetFloatingRectangle(new Autodesk.Revit.DB.Rectangle(m_left, m_top, m_right, m_bottom));
            }
        }

        /// <summary>
        /// Stores the request id on the handler, then raises the ExternalEvent so that Revit calls
        /// the handler later on its own thread. ExternalEvent.Raise returns at once, so when a
        /// caller waits on the Task.Run, it waits only for Make and Raise and not for the
        /// Revit-side work.
        /// </summary>
        private void MakeRequest(RequestHandler.RequestId request)
        {
            m_Handler.Request.Make(request);

            m_ExEvent.Raise();
        }

        /// <summary>
        /// Records the page width once the page is loaded, replacing the default of 100.
        /// </summary>
        private void DockableDialogs_Loaded(object sender, RoutedEventArgs e)
        {
            previousWidth = this.Width;
        }

        /// <summary>
        /// Builds a three-line text with a header and the page's Width and Height, for logging.
        /// These are the assigned sizes, and they read NaN when no explicit size was set.
        /// </summary>
        internal string GetPageWpfData()
        {
            var logText = new StringBuilder();

            logText.AppendLine("-WFP Page Info-");
            logText.AppendLine("FrameWorkElement.Width=" + this.Width.ToString());
            logText.AppendLine("FrameWorkElement.Height=" + this.Height.ToString());

            return logText.ToString();
        }

        /// <summary>
        /// GUID of the pane to tab behind when the position is Tabbed. Guid.Empty means there is no
        /// target.
        /// </summary>
        private Guid m_targetGuid;

        /// <summary>
        /// Must run before Revit invokes SetupDockablePane, because that method reads these fields
        /// once to build the initial pane state.
        /// </summary>
        internal void SetInitialDockingParameters(int left, int right, int top, int bottom, DockPosition position,
                                                  Guid targetGuid)
        {
            m_position = position;
            m_left = left;
            m_right = right;
            m_top = top;
            m_bottom = bottom;
            m_targetGuid = targetGuid;
        }

        /// <summary>
        /// Loads bend offsets through a UIApplication, posts the setup command to Revit, sets the
        /// settings tab index to 7 and queues a RefreshParameterListener request. The two branches
        /// differ only in where the UIApplication comes from: the stored one when it exists,
        /// otherwise a new one wrapped around the active document's Application.
        /// </summary>
        private void imgSettings_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication != null)
            {
                ConduitRunDataController.GetBendOffsets(WorksApplication.SettingsViewModel.RevitDependentSettings.RevitUIApplication);

                PostExternalCommands.Post(RevitCommandIds.CommandSetupId);

                WorksApplication.SettingsViewModel.GlobalSettings.SettingsTabIndex = 7;
                Task.Run(() => MakeRequest(RequestHandler.RequestId.RefreshParameterListener));
            }
            else
            {
                ConduitRunDataController.GetBendOffsets(new UIApplication(WorksApplication.ActiveRevitDocument.Application));

                PostExternalCommands.Post(RevitCommandIds.CommandSetupId);

                WorksApplication.SettingsViewModel.GlobalSettings.SettingsTabIndex = 7;
                Task.Run(() => MakeRequest(RequestHandler.RequestId.RefreshParameterListener));
            }
        }

        /// <summary>
        /// Applies stored local settings to the page. The constructor calls it after
        /// PopulateGroupBy has filled the combo box, so the saved group-by name can be matched
        /// against that list.
        /// </summary>
        private void PopulateSettings()
        {
            if (WorksApplication.SettingsViewModel.LocalSettings == null)
            {
                var result = WorksApplication.SettingsViewModel.LocalSettings.Load(LocalFilePaths.WorksLocalSettingsFile);

                if (result.Status == Enums.MethodResultStatus.Success)
                {
                    WorksApplication.SettingsViewModel.LocalSettings = result.Value;
                }

                if (result.Status == Enums.MethodResultStatus.FinishedWithErrors)
                {
                    MessageBox.Show("Failed to load settings. Please check the log for more information.");
                }
            }

            // Restores the group-by name that UpdateGrouping saved. Setting Text selects the
            // matching ComboBox item when one exists.
            cmbGroupBy.Text = WorksApplication.SettingsViewModel.LocalSettings.SelectedGroupBy;
        }

        private void btnView_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as Button;
            ConduitRunData conduitRunData = button.DataContext as ConduitRunData;
        }

        /// <summary>
        /// Depth-first search of the visual tree for the first element whose runtime type equals
        /// the given type exactly; subclasses do not match. ApplyTemplate is called on each
        /// FrameworkElement first so its templated children exist before they are counted. Returns
        /// null for a null start or when nothing matches.
        /// </summary>
        internal static Visual GetDescendantByType(Visual element, Type type)
        {
            if (element == null) return null;
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement frameworkElement)
            {
                frameworkElement.ApplyTemplate();
            }

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++)
            {
                Visual visual = VisualTreeHelper.GetChild(element, i) as Visual;
                foundElement = GetDescendantByType(visual, type);
                if (foundElement != null)
                    break;
            }

            return foundElement;
        }

        /// <summary>
        /// Finds a named element inside the data template instance generated for the item. The
        /// item's container must already be generated as a ContentPresenter. ApplyTemplate makes
        /// sure the template's elements exist before FindName looks them up.
        /// </summary>
        private object FindItemControl(ItemsControl itemsControl, string controlName, object item)
        {
            var itemContainer = itemsControl.ItemContainerGenerator.ContainerFromItem(item) as ContentPresenter;

            itemContainer.ApplyTemplate();
            return itemContainer.ContentTemplate.FindName(controlName, itemContainer);
        }

        /// <summary>
        /// Manual refresh. Re-queries Revit and rebuilds columns, grouping and group-by choices.
        /// </summary>
        private void btnDataRefresh_Click(object sender, RoutedEventArgs e)
        {
            RefreshConduitData();
        }

        /// <summary>
        /// Queues PopulateConduitRuns, then reapplies column visibility, grouping and sorting, and
        /// the group-by list, in that order. The Wait covers only raising the request, not Revit
        /// reloading the runs. The selected count is recomputed one second later through the
        /// Dispatcher, because the ContinueWith callback does not run on the UI thread.
        /// </summary>
        private void RefreshConduitData()
        {
            Task.Run(() => MakeRequest(RequestHandler.RequestId.PopulateConduitRuns)).Wait();

            UpdateConduitDataGrid();

            UpdateGrouping();

            PopulateGroupBy();

            Task.Delay(1000).ContinueWith(t => this.Dispatcher.Invoke(new Action(UpdateSelected)));
        }

        /// <summary>
        /// Stores on the shared ConduitInfo how many runs, among the items that the grid's source
        /// enumerates, have Selected set to true. Every item is cast to ConduitRunData.
        /// </summary>
        private void UpdateSelected()
        {
            RequestHandler.ConduitInfo.selectedSegments = (from x in grdConduitRun.ItemsSource.Cast<ConduitRunData>()
                                                           where x.Selected == true
                                                           select x).Count();
        }

        /// <summary>
        /// Maps the configured data parameters onto the ten fixed columns ConduitParam01 to
        /// ConduitParam10 by position: the Nth parameter drives column ConduitParamNN. All ten
        /// columns are collapsed first, and then each parameter that is not hidden shows its column
        /// under its ColumnHeader. For example, with three parameters where the second is hidden,
        /// columns 01 and 03 show and 02 stays collapsed. A parameter past the tenth finds no
        /// column and is skipped.
        /// </summary>
        private void UpdateConduitDataGrid()
        {
            for (int i = 0; i < 10; i++)
            {
                // ToString("00") pads to two digits, so i = 0 gives ConduitParam01 and i = 9 gives
                // ConduitParam10. The columns are matched on SortMemberPath rather than on header
                // text.
                string propName = "ConduitParam" + (i + 1).ToString("00");
                var col = grdConduitRun.Columns.Where(x => (string)x.SortMemberPath == propName).FirstOrDefault();
                if (col != null)
                {
                    col.Visibility = Visibility.Collapsed;
                }
            }

            int index = 0;

            foreach (var d in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
            {
                string propName = "ConduitParam" + (index + 1).ToString("00");
                var col = grdConduitRun.Columns.Where(x => (string)x.SortMemberPath == propName).FirstOrDefault();
                if (col != null)
                {
                    if (!d.Hide)
                    {
                        col.Visibility = Visibility.Visible;
                        col.Header = d.ColumnHeader;
                    }
                }

                index++;
            }

            // Column widths are reset to Auto after the visibility changes so the newly shown
            // columns size to their content.
            FitToContent(grdConduitRun);
        }

        /// <summary>
        /// Sets every column except the first and the last to Auto width. For example, with 20
        /// columns, indexes 1 through 18 change and columns 0 and 19 keep their widths.
        /// </summary>
        private void FitToContent(DataGrid dg)
        {
            int i = 0;
            foreach (DataGridColumn c in dg.Columns)
            {
                if (i > 0 && i < (dg.Columns.Count - 1))
                {
                    c.Width = new DataGridLength(1, DataGridLengthUnitType.Auto);
                }

                i++;
            }

        }

        /// <summary>
        /// Restarting the timer resets its 750 ms countdown on every key, so filtering waits until
        /// typing pauses.
        /// </summary>
        private void txtDataFilter_KeyUp(object sender, KeyEventArgs e)
        {
            _timer.Stop();
            _timer.Start();
        }

        /// <summary>
        /// Runs once per run during each refresh of the ConduitRuns view. The filter text is split
        /// on whitespace, because a null separator array means whitespace, and empty entries are
        /// dropped. For example, "3/4 emt" gives two terms. With no terms, a row keeps its default
        /// acceptance of true unless the selected-only rule rejects it.
        /// </summary>
        private void ConduitRunViewSource_Filter(object sender, FilterEventArgs e)
        {
            if (e.Item is ConduitRunData result)
            {
                string[] searchTerms;

                searchTerms = txtDataFilter.Text.Split((string[])null, StringSplitOptions.RemoveEmptyEntries);

                // The selected-only rule is applied before any term is checked, so it holds even
                // when the filter text is empty.
                if (showSelected)
                {
                    if (!result.Selected)
                    {
                        e.Accepted = false;
                    }
                }
              

                // The first term that does not match rejects the row, so every term must match.
                // Matching is a case-insensitive substring test over the size and all ten
                // parameters.
                foreach (string searchTerm in searchTerms)
                {
                    if (result.ConduitSize.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam01.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam02.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam03.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam04.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam05.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam06.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam07.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam08.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam09.ToLower().Contains(searchTerm.ToLower()) ||
                    result.ConduitParam10.ToLower().Contains(searchTerm.ToLower()))
                    {
                        // The selected-only rule is applied again here, because a matching term
                        // would otherwise set Accepted back to true for an unselected run.
                        if (showSelected)
                        {
                            if (!result.Selected)
                            {
                                e.Accepted = false;
                            }
                            else
                            {
                                e.Accepted = true;
                            }
                        }
                        else
                        {
                            e.Accepted = true;
                        }
                    }
                    else
                    {
                        e.Accepted = false;
                        break;
                    }
                }

            }
        }

        /// <summary>
        /// Returns the group name shown in the NameTextBlock of the header that contains the
        /// button, or an empty string when none is found. If several are found, the last one wins.
        /// </summary>
        private string GetNamefromNameTextBox(Button btnManageSelections)
        {
            string colour = string.Empty;

            var expander = FindParent<Expander>(btnManageSelections);
            var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;
            foreach (var child in grid.Children)
            {
                if (child is Grid grdRow)
                {
                    foreach (var grdChild in grdRow.Children)
                    {
                        if (grdChild is TextBlock textBlockColour)
                        {
                            if (textBlockColour.Name == "NameTextBlock")
                            {
                                colour = textBlockColour.Text;
                            }
                        }

                    }
                }
            }

            return colour;
        }

        /// <summary>
        /// Selects or clears every run in one group. The group is found by reading, through
        /// reflection, each run's value of the current grouping property and comparing it with the
        /// header's name text. For a Button, an empty button means select all and a tick or dash
        /// means clear all. For a CheckBox, its new IsChecked decides. Afterwards the header count
        /// shows "(n)" for the runs changed, or is cleared.
        /// </summary>
        private void chkHeaderSelectAll_Click(object sender, RoutedEventArgs e)
        {
            if (sender is System.Windows.Controls.Button selectButton)
            {
                bool newCheck = false;
                int ConduitCount = 0;

                // The grouping property comes from the first GroupDescription of the ConduitRuns
                // resource, which UpdateGrouping points at the group-by column's SortMemberPath.
                PropertyGroupDescription PropertyGroupDesc = (CollectionViewSource)(Resources["ConduitRuns"]) != null ?
                ((CollectionViewSource)(Resources["ConduitRuns"])).GroupDescriptions[0] as PropertyGroupDescription : null;

                string propName = PropertyGroupDesc.PropertyName;

                var selectedItem = GetNamefromNameTextBox(selectButton);

                if (selectButton.Content == null || selectButton.Content is string && selectButton.Content.ToString() == string.Empty)
                {
                    newCheck = true;
                }
                if (selectButton.Content?.ToString() == "✔" || selectButton.Content?.ToString() == "—")
                {
                    newCheck = false;
                }

                foreach (ConduitRunData c in grdConduitRun.ItemsSource)
                {
                    string val1 = null;
                    string val2 = null;

                    try
                    {
                        // Reflection reads the grouping property by name. A missing property or a
                        // value that is not a string throws inside the try and leaves val1 null.
                        val1 = (string)typeof(ConduitRunData).GetProperty(propName).GetValue(c);
                    }
                    catch
                    {

                    }

                    try
                    {
                        val2 = selectedItem;
                    }
                    catch
                    {

                    }

                    // Plain string equality, so the match is exact and case-sensitive. For
                    // example, a header named "A" does not select runs whose value is "a".
                    if (val1 == val2)
                    {
                        c.Selected = newCheck;
                        ConduitCount++;
                    }
                }

                var e1 = FindParent<Expander>(selectButton);
                var grid2 = FindVisualChild<ContentPresenter>(e1).Content as Grid;

                foreach (var child in grid2.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    if (!newCheck)
                                    {
                                        textBlockSelectedCount.Text = "";
                                        break;
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + ConduitCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }
                                }
                            }

                        }
                    }

                }

                // The button's content has not changed since the decision above, so the same test
                // flips its look: empty becomes a tick, and a tick or dash becomes empty.
                if (selectButton.Content == null || selectButton.Content is string && selectButton.Content.ToString() == string.Empty)
                {
                    selectButton.Background = WpfStyles.CheckedBackgroundColor;
                    selectButton.Foreground = WpfStyles.CheckBoxForegroundColor;
                    selectButton.FontSize = 10;
                    selectButton.VerticalContentAlignment = VerticalAlignment.Center;
                    selectButton.Content = "✔";
                }
                else if (selectButton.Content?.ToString() == "✔" || selectButton.Content?.ToString() == "—")
                {
                    selectButton.Background = WpfStyles.CheckBoxTransparent;
                    selectButton.Content = null;
                }
            }

            else if (sender is CheckBox selectedCheckBox)
            {
                bool newCheck = false;
                int ConduitCount = 0;

                PropertyGroupDescription PropertyGroupDesc = (CollectionViewSource)(Resources["ConduitRuns"]) != null ?
                ((CollectionViewSource)(Resources["ConduitRuns"])).GroupDescriptions[0] as PropertyGroupDescription : null;

                string propName = PropertyGroupDesc.PropertyName;

                // A CheckBox has already toggled IsChecked by the time Click is raised, so true
                // means select the group, and null or false means clear it.
                if (selectedCheckBox.IsChecked.GetValueOrDefault())
                {
                    newCheck = true;
                }

                foreach (ConduitRunData c in grdConduitRun.ItemsSource)
                {
                    string val1 = null;
                    string val2 = null;

                    try
                    {
                        val1 = (string)typeof(ConduitRunData).GetProperty(propName).GetValue(c);
                    }
                    catch
                    {

                    }

                    try
                    {
                        // The CheckBox's Content should be a TextBlock that holds the group name.
                        // Any other content throws inside the try and leaves val2 null.
                        val2 = (selectedCheckBox.Content as TextBlock).Text;
                    }
                    catch
                    {

                    }

                    if (val1 == val2)
                    {
                        c.Selected = newCheck;
                        ConduitCount++;
                    }
                }

                var e1 = FindParent<Expander>(selectedCheckBox);
                var grid2 = FindVisualChild<ContentPresenter>(e1).Content as Grid;

                foreach (var child in grid2.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    if (!newCheck)
                                    {
                                        textBlockSelectedCount.Text = "";
                                        // Clearing the count ends the handler, so no other header
                                        // row is visited after this.
                                        return;
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + ConduitCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }
                                }

                            }
                        }
                    }

                }
            }

        }

        /// <summary>
        /// Locates one run in Revit, passing the run id on RequestHandler.RunId rather than in
        /// SelectedRuns, and raises the request on the UI thread without Task.Run. Any exception,
        /// such as one from a button without run data, is swallowed.
        /// </summary>
        private void btnLocateRun_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                RequestHandler.RunId = (((Button)sender).DataContext as ConduitRunData).RunId;
                MakeRequest(RequestHandler.RequestId.LocateRun);
            }
            catch { }
        }

        /// <summary>
        /// Expands the Expander inside every generated GroupItem container. When a group's
        /// container has not been generated, the lookup returns null and the exception from setting
        /// IsExpanded on it is swallowed, so the remaining groups are still expanded.
        /// </summary>
        private void hypExpandAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var g in ((((grdConduitRun.ItemsSource as ListCollectionView).Groups) as ReadOnlyObservableCollection<object>)))
            {
                Expander exp = (Expander)GetDescendantByType((GroupItem)(grdConduitRun.ItemContainerGenerator.ContainerFromItem(g)), typeof(Expander));

                try
                {
                    exp.IsExpanded = true;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Mirror of hypExpandAll_Click that collapses every group instead.
        /// </summary>
        private void hypCollapseAll_Click(object sender, RoutedEventArgs e)
        {
            foreach (var g in ((((grdConduitRun.ItemsSource as ListCollectionView).Groups) as ReadOnlyObservableCollection<object>)))
            {
                Expander exp = (Expander)GetDescendantByType((GroupItem)(grdConduitRun.ItemContainerGenerator.ContainerFromItem(g)), typeof(Expander));

                try
                {
                    exp.IsExpanded = false;
                }
                catch (Exception ex)
                {
                }
            }
        }

        /// <summary>
        /// Any error while regrouping is shown in a message box, and the header states are
        /// refreshed either way.
        /// </summary>
        private void cmbGroupBy_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                UpdateGrouping();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message, ApplicationData.APPNAME);
            }
            UpdateDataGridSelectedItemsView();
        }

        /// <summary>
        /// Points the single group description at the SortMemberPath of the column whose header
        /// matches the group-by choice, then rebuilds the sort. The sort is the group property,
        /// then the first data parameter flagged as Identifier, then RunId, all ascending. For
        /// example, grouping by a column bound to ConduitParam02, with the third parameter as the
        /// identifier, sorts by ConduitParam02, ConduitParam03 and RunId.
        /// </summary>
        internal void UpdateGrouping()
        {
            if (grdConduitRun.ItemsSource == null)
            {
                return;
            }

            if (cmbGroupBy.SelectedItem == null)
            {
                return;
            }

            var collectionView = (ListCollectionView)CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);

            // Open edit and add transactions are committed first, because a ListCollectionView
            // does not allow grouping or sorting changes while they are open.
            if (collectionView.IsEditingItem)
            {
                collectionView.CommitEdit();
            }

            if (collectionView.IsAddingNew)
            {
                collectionView.CommitNew();
            }

            string selectedValue = cmbGroupBy.SelectedItem.ToString();

            DataGridColumn SelectedColumn = grdConduitRun.Columns.Where(x => x.Header != null && x.Header.ToString() == selectedValue).FirstOrDefault();

            var cv = Resources["ConduitRuns"] as CollectionViewSource;

            (cv.GroupDescriptions[0] as PropertyGroupDescription).PropertyName = SelectedColumn.SortMemberPath;

            // The sort is cleared before the early return below. If no parameter is flagged as
            // Identifier, the view stays grouped but unsorted and the choice is not saved.
            cv.SortDescriptions.Clear();

            string firstSortProperty = SelectedColumn.SortMemberPath;
            string secondSortProperty = string.Empty;

            int i = 0;
            foreach (DataParameter dt in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
            {
                if (dt.Identifier)
                {
                    // The identifier's position becomes its property name, so index 2 gives
                    // ConduitParam03, the same mapping UpdateConduitDataGrid uses.
                    secondSortProperty = "ConduitParam" + (i + 1).ToString("00");
                    break;
                }

                i++;
            }

            if (string.IsNullOrEmpty(firstSortProperty) || string.IsNullOrEmpty(secondSortProperty))
            {
                return;
            }

            cv.SortDescriptions.Add(new SortDescription(firstSortProperty, ListSortDirection.Ascending));
            cv.SortDescriptions.Add(new SortDescription(secondSortProperty, ListSortDirection.Ascending));
            cv.SortDescriptions.Add(new SortDescription("RunId", ListSortDirection.Ascending));
            // With live sorting off, editing a run's values does not move it until the next
            // refresh.
            cv.IsLiveSortingRequested = false;

            // Saved into local settings so that PopulateSettings can restore this choice when the
            // page is built again.
            WorksApplication.SettingsViewModel.LocalSettings.SelectedGroupBy = selectedValue;
        }

        /// <summary>
        /// Writes an edited data-parameter cell back to Revit. The column header finds the
        /// DataParameter, and the parameter's position in DataParameters gives its ConduitParamNN
        /// property. The old value is read from the cell captured at BeginningEdit. A parameter
        /// that cannot be updated gets its text restored and the edit cancelled. Changed text sets
        /// the controller's ParamValue, RunId and Param and queues WriteToElements; unchanged text
        /// sends nothing.
        /// </summary>
        private void grdConduitRun_CellEditEnding(object sender, DataGridCellEditEndingEventArgs e)
        {
            // The selected count is recomputed on every edit end, before any of the early returns
            // below.
            UpdateSelected();

            if (e.Column == null) return;

            int columnIndex = -1;

            columnIndex = e.Column.DisplayIndex;

            if (columnIndex == 0 && columnIndex <= 17)
            {
                return;
            }

            if (e.Column.Header == null)
            {
                return;
            }

            // The parameter is looked up by header text, so two parameters sharing a ColumnHeader
            // resolve to the first one.
            var paramTest = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => x.ColumnHeader == e.Column.Header.ToString()).FirstOrDefault();

            if (paramTest == null)
            {
                return;
            }

            // Index 0 in DataParameters maps to ConduitParam01, the same mapping used when the
            // columns were shown.
            string propName = "ConduitParam" + (WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.IndexOf(paramTest) + 1).ToString("00");

            var runItem = e.Row.Item as ConduitRunData;

            if (runItem == null)
            {
                return;
            }

            TextBox t = e.EditingElement as TextBox;

            string newText = t.Text.ToString();

            string oldText = (activeCellAtEdit.Item as ConduitRunData).GetType().GetProperty(propName).GetValue((activeCellAtEdit.Item as ConduitRunData)).ToString();

            // The TextBox text is put back before the edit is cancelled, so the cell shows the
            // stored value again.
            if (!paramTest.Updateable)
            {
                t.Text = oldText;
                e.Cancel = true;
                return;
            }

            if (newText != oldText)
            {
                try
                {
                    // These three values are read by the Revit-side handler after the event is
                    // raised, so they must be set before MakeRequest runs.
                    ConduitRunDataController.ParamValue = t.Text;
                    ConduitRunDataController.RunId = runItem.RunId;
                    ConduitRunDataController.Param = paramTest.Value;

                    Task.Run(() => MakeRequest(RequestHandler.RequestId.WriteToElements));
                }
                catch
                {
                }

            }
        }

        private void grdConduitRun_BeginningEdit(object sender, DataGridBeginningEditEventArgs e)
        {
            // CurrentCell is the cell about to be edited at this point. CellEditEnding reads its
            // value from before the edit through this field.
            activeCellAtEdit = (sender as DataGrid).CurrentCell;
        }

        /// <summary>
        /// Commits any open cell edit, then clears the ConduitRuns sort. Nothing happens when no
        /// sort is set.
        /// </summary>
        private void RemoveConduitRunGridSort()
        {
            CollectionViewSource cvs = Resources["ConduitRuns"] as CollectionViewSource;

            if (cvs.SortDescriptions.Any())
            {
                grdConduitRun.CommitEdit(DataGridEditingUnit.Cell, true);
                cvs.SortDescriptions.Clear();
            }
        }

        /// <summary>
        /// Records the row's run id on RequestHandler, then opens the button's own context menu
        /// anchored on the button.
        /// </summary>
        private void btnContextMenu_Click(object sender, RoutedEventArgs e)
        {
            RequestHandler.RunId = (((Button)sender).DataContext as ConduitRunData).RunId;

            var b = sender as Button;

            ContextMenu contextMenu = b.ContextMenu;
            contextMenu.PlacementTarget = b;
            contextMenu.IsOpen = true;
        }

        /// <summary>
        /// Replaces SelectedRuns with just this row's run and queues LocateRun. Unlike
        /// btnLocateRun_Click, it passes the run through SelectedRuns and raises the request off
        /// the UI thread.
        /// </summary>
        private void btnLocate_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            ConduitRunData conduitRunData = button.DataContext as ConduitRunData;

            ConduitRunDataController.SelectedRuns.Clear();
            ConduitRunDataController.SelectedRuns.Add(conduitRunData.RunId);

            Task.Run(() => MakeRequest(RequestHandler.RequestId.LocateRun));
        }

        /// <summary>
        /// Replaces SelectedRuns with just this row's run and queues PrintBendFile.
        /// </summary>
        private void btnPrint_Click(object sender, RoutedEventArgs e)
        {
            var button = sender as FrameworkElement;
            ConduitRunData conduitRunData = button.DataContext as ConduitRunData;

            ConduitRunDataController.SelectedRuns.Clear();
            ConduitRunDataController.SelectedRuns.Add(conduitRunData.RunId);

            Task.Run(() => MakeRequest(RequestHandler.RequestId.PrintBendFile));
        }

        /// <summary>
        /// Locates every run in the clicked header's group. AddHeaderRunsToSelection fills
        /// SelectedRuns before the request is queued.
        /// </summary>
        private void btnLocateAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);
            Task.Run(() => MakeRequest(RequestHandler.RequestId.LocateRun));
        }

        /// <summary>
        /// Replaces SelectedRuns with every run whose grouping value equals the group's name in the
        /// NameTextBlock beside the clicked button. With no such TextBlock, SelectedRuns is left empty.
        /// </summary>
        private void AddHeaderRunsToSelection(object sender)
        {
            // The search starts at the button's visual parent and looks only one Grid level down
            // from it for the NameTextBlock.
            var button = sender as Button;

            TextBlock nameTextBlock = null;

            // The grouping property is read once before the loop, so every run is compared on the
            // same property.
            var propName = ((PropertyGroupDescription)((CollectionViewSource)(Resources["ConduitRuns"])).GroupDescriptions[0]).PropertyName;

            ConduitRunDataController.SelectedRuns.Clear();

            DependencyObject listViewParentObject = VisualTreeHelper.GetParent(button);

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(listViewParentObject); i++)
            {
                var grid = VisualTreeHelper.GetChild(listViewParentObject, i) as Grid;
                if (grid != null)
                {
                    for (int j = 0; j < VisualTreeHelper.GetChildrenCount(grid); j++)
                    {
                        var child = VisualTreeHelper.GetChild(grid, j);
                        if (child is TextBlock textBlock && textBlock.Name == "NameTextBlock")
                        {
                            nameTextBlock = textBlock;
                        }
                    }
                }
            }
            if (nameTextBlock == null) { return; }

            string val2 = null;
            try
            {
                val2 = nameTextBlock.Text;
            }
            catch 
            {
            }

            foreach (ConduitRunData c in grdConduitRun.ItemsSource)
            {
                string val1 = null;

                try
                {
                    // Same reflection read as in chkHeaderSelectAll_Click. A failure leaves val1
                    // null, which does not equal the header text, so that run is skipped.
                    val1 = (string)typeof(ConduitRunData).GetProperty(propName).GetValue(c);
                }
                catch 
                {
                }

                if (val1 == val2)
                {
                    ConduitRunDataController.SelectedRuns.Add(c.RunId);
                }
            }
        }

        /// <summary>
        /// Prints bend files for every run in the clicked header's group.
        /// </summary>
        private void btnPrintAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);
            Task.Run(() => MakeRequest(RequestHandler.RequestId.PrintBendFile));
        }

        /// <summary>
        /// Collects every run whose Selected flag is set from the grid source and queues LocateRun
        /// for them. With none selected, the request is still made with an empty list.
        /// </summary>
        private void btnLocateSelected_Click(object sender, RoutedEventArgs e)
        {
            ConduitRunDataController.SelectedRuns.Clear();

            foreach (ConduitRunData c in grdConduitRun.ItemsSource)
            { 
                if (c.Selected)
                {
                    ConduitRunDataController.SelectedRuns.Add(c.RunId);
                }
            }

            Task.Run(() => MakeRequest(RequestHandler.RequestId.LocateRun));
        }

        /// <summary>
        /// Same collection as btnLocateSelected_Click, but it queues PrintBendFile instead.
        /// </summary>
        private void btnPrintSelected_Click(object sender, RoutedEventArgs e)
        {
            ConduitRunDataController.SelectedRuns.Clear();

            foreach (ConduitRunData c in grdConduitRun.ItemsSource)
            {
                if (c.Selected)
                {
                    ConduitRunDataController.SelectedRuns.Add(c.RunId);
                }
            }

            Task.Run(() => MakeRequest(RequestHandler.RequestId.PrintBendFile));
        }

        /// <summary>
        /// Saves group expansion, commits edits, refreshes the view and calls
        /// ConduitRunDataController.CheckRows(null). It then rebuilds each group header's check
        /// state, expansion and count from the runs' Selected flags, the same way
        /// UpdateDataGridSelectedItemsView does. Groups with no selected runs collapse and groups
        /// with any expand, so the expansion that was just restored can change again.
        /// </summary>
        private void btnFindRows_Click(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            // The open row is committed before Refresh, because a ListCollectionView does not
            // allow a refresh during an edit transaction.
            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);

            ICollectionView view = CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);
            view.Refresh();

            ConduitRunDataController.CheckRows(null);

            this.Dispatcher.Invoke(new Action(() => 
                                                {
                                                RecallGroupingAndScroll();
                                                }), System.Windows.Threading.DispatcherPriority.Render);

            var groups = view.Groups;

            foreach (Expander expander in grdConduitRun.GetChildrenOfType<Expander>())
            {
                var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;
                string groupName = string.Empty;

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockName)
                            {
                                if (textBlockName.Name == "NameTextBlock")
                                {
                                    groupName = textBlockName.Text;
                                }
                            }

                        }
                    }
                }

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        CollectionViewGroup group = null;

                        foreach (var listedGroup in groups)
                        {
                            if (listedGroup is CollectionViewGroup collectionViewGroup)
                            {
                                if (collectionViewGroup.Name.ToString() == groupName)
                                {
                                    group = collectionViewGroup;
                                }
                            }
                        }

                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                if (btnCheckAll.Name == "checkAll")
                                {
                                    int RunCount = 0;

                                    // Counts the selected runs in this group. For example, 0 of 3
                                    // collapses the group, 1 of 3 shows a dash and 3 of 3 shows a
                                    // tick.
                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckBoxTransparent;
                                        btnCheckAll.Content = null;
                                        expander.IsExpanded = false;
                                    }

                                    else if (RunCount > 0 && RunCount < group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "—";

                                        expander.IsExpanded = true;
                                    }

                                    else if (RunCount == group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "✔";

                                        expander.IsExpanded = true;
                                    }
                                }
                                
                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        textBlockSelectedCount.Text = "";
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + RunCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }


        }

        /// <summary>
        /// Restores each group's expansion from groupScrollState by matching group name text.
        /// Groups without a saved entry are left as they are. It then passes itemInView to
        /// ScrollIntoView. An error for one group is ignored so the remaining groups are still
        /// restored.
        /// </summary>
        private void RecallGroupingAndScroll()
        {
           foreach(var group in ((((grdConduitRun.ItemsSource as ListCollectionView).Groups) as ReadOnlyObservableCollection<object>)))
            {
                Expander exp = (Expander)GetDescendantByType((GroupItem)(grdConduitRun.ItemContainerGenerator.ContainerFromItem(group)), typeof(Expander));

                try
                {
                    if (exp != null)
                    {
                        if (groupScrollState.Exists((x) => x.Group == ((CollectionViewGroup)group).Name.ToString()))
                        {
                            exp.IsExpanded = groupScrollState.Find((x) => x.Group == ((CollectionViewGroup)group).Name.ToString()).IsExpanded;
                        }
                    }
                }
                catch (Exception ex)
                {

                }
            }

            grdConduitRun.ScrollIntoView(itemInView);
        }

        /// <summary>
        /// Snapshots expansion by group name for every group whose container holds an Expander. A
        /// group whose lookup throws is logged and left out, so RecallGroupingAndScroll leaves that
        /// group as it is.
        /// </summary>
        private void SaveGroupingAndScroll()
        {
            var v = ((ListCollectionView)grdConduitRun.ItemsSource);
            groupScrollState = new List<GroupScrollState>();
            foreach (var group in (((ICollectionView)v).Groups as ReadOnlyObservableCollection<object>))
            {
                Expander exp = (Expander)GetDescendantByType((GroupItem)(grdConduitRun.ItemContainerGenerator.ContainerFromItem(group)), typeof(Expander));

                try
                {
                    ContentControl content = ((exp.TemplatedParent as GroupItem).Content as ContentControl);

                    object o = ((CollectionViewGroup)group).Name;

                    groupScrollState.Add(new GroupScrollState()
                    {
                        Group = o.ToString(),
                        IsExpanded = exp.IsExpanded
                    });
                }
                catch (Exception ex)
                {
                    LogManager.Logger.Error(ex, ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows the auto-number dialog in front of the Revit main window and returns when the
        /// dialog result is false. Otherwise it copies every selected run into
        /// AutoNumberController.selectedRuns and queues AutoNumberDataManager.
        /// </summary>
        private void btnAutoNumber_Click(object sender, RoutedEventArgs e)
        {
            using (frmAutoNumber dlg = new frmAutoNumber(false))
            {
                // The owner is set through WindowInteropHelper because the host window is a native
                // handle, not a WPF Window. The modal dialog then stays above the host process's
                // main window.
                var wih = new System.Windows.Interop.WindowInteropHelper(dlg);
                wih.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                dlg.ShowDialog();

                if (!dlg.DialogResult.Value == true) { return; }
            }

            // A new list is created each time, so runs from an earlier auto-number pass do not
            // carry over.
            AutoNumberController.selectedRuns = new List<ConduitRunData>();

            foreach (ConduitRunData d in grdConduitRun.ItemsSource)
            {
                if (d.Selected)
                {
                    AutoNumberController.selectedRuns.Add(d);
                }
            }

            Task.Run(() => MakeRequest(RequestHandler.RequestId.AutoNumberDataManager));
        }

        /// <summary>
        /// Shows the same dialog for its settings only. Its result is not checked and no request is
        /// made.
        /// </summary>
        private void btnAutoNumberSettings_Click(object sender, RoutedEventArgs e)
        {
            using (frmAutoNumber dlg = new frmAutoNumber(false))
            {
                var wih = new System.Windows.Interop.WindowInteropHelper(dlg);
                wih.Owner = System.Diagnostics.Process.GetCurrentProcess().MainWindowHandle;
                dlg.WindowStartupLocation = WindowStartupLocation.CenterScreen;

                dlg.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as btnFindRows_Click, except that rows are marked through CheckRowsWithBends
        /// before the headers are rebuilt.
        /// </summary>
        private void btnFindRowsWithBends_Click(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);
            ICollectionView view = CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);
            view.Refresh();

            ConduitRunDataController.CheckRowsWithBends(null);

            this.Dispatcher.Invoke(new Action(() =>
                                                {
                                                RecallGroupingAndScroll();
                                                }), System.Windows.Threading.DispatcherPriority.Render);

            var groups = view.Groups;

            foreach (Expander expander in grdConduitRun.GetChildrenOfType<Expander>())
            {
                var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;
                string groupName = string.Empty;

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockName)
                            {
                                if (textBlockName.Name == "NameTextBlock")
                                {
                                    groupName = textBlockName.Text;
                                }
                            }

                        }
                    }
                }

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        CollectionViewGroup group = null;

                        foreach (var listedGroup in groups)
                        {
                            if (listedGroup is CollectionViewGroup collectionViewGroup)
                            {
                                if (collectionViewGroup.Name.ToString() == groupName)
                                {
                                    group = collectionViewGroup;
                                }
                            }
                        }

                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                if (btnCheckAll.Name == "checkAll")
                                {
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckBoxTransparent;
                                        btnCheckAll.Content = null;
                                        expander.IsExpanded = false;
                                    }

                                    else if (RunCount > 0 && RunCount < group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "—";

                                        expander.IsExpanded = true;
                                    }

                                    else if (RunCount == group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "✔";

                                        expander.IsExpanded = true;
                                    }
                                }

                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        textBlockSelectedCount.Text = "";
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + RunCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }

            
        }

        /// <summary>
        /// Enter moves keyboard focus to the next control in tab order. Other keys pass through
        /// untouched.
        /// </summary>
        private void TextBox_KeyDown(object sender, KeyEventArgs e)
        {
            var txtBox = sender as TextBox;

            if (txtBox != null && e.Key == Key.Enter)
            {
                if (e.Key == Key.Enter)
                {
                    txtBox.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                }
            }
        }

        /// <summary>
        /// Turns on the selected-only filter and refreshes the view so unselected runs drop out of
        /// every group. Each header Expander left is then expanded and its checkAll button shows a
        /// tick, because after the refresh a group holds only selected runs.
        /// </summary>
        private void tglFilterSelected_Checked(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            showSelected = true;

            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);

            ICollectionView view = CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);
            view.Refresh();

            this.Dispatcher.Invoke(new Action(() =>
            {
                RecallGroupingAndScroll();
            }), System.Windows.Threading.DispatcherPriority.Render);

            var groups = view.Groups;

            foreach (Expander expander in grdConduitRun.GetChildrenOfType<Expander>())
            {
                // Expanded unconditionally here, after the restore of saved expansion has been
                // queued.
                expander.IsExpanded = true;

                var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;

                string groupName = string.Empty;

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockName)
                            {
                                if (textBlockName.Name == "NameTextBlock")
                                {
                                    groupName = textBlockName.Text;
                                }
                            }
                        }
                    }
                }

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                if (btnCheckAll.Name == "checkAll")
                                {
                                    btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                    btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                    btnCheckAll.FontSize = 10;
                                    btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                    btnCheckAll.Content = "✔";
                                }

                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    foreach (var group in groups)
                                    {
                                        var type = group.GetType();

                                        if (group is CollectionViewGroup collectionGroup)
                                        {
                                            if (collectionGroup.Name == (object)groupName)
                                            {
                                                textBlockSelectedCount.Text = "(" + collectionGroup.ItemCount.ToString() + ")";
                                                break;
                                            }
                                        }
                                    }
                                }
                                
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns off the selected-only filter and refreshes the view. It then rebuilds the headers
        /// from the selection counts like btnFindRows_Click, collapsing the groups with no selected
        /// runs.
        /// </summary>
        private void tglFilterSelected_Unchecked(object sender, RoutedEventArgs e)
        {
            SaveGroupingAndScroll();

            showSelected = false;

            grdConduitRun.CommitEdit(DataGridEditingUnit.Row, true);

            ICollectionView view = CollectionViewSource.GetDefaultView(grdConduitRun.ItemsSource);
            view.Refresh();

            this.Dispatcher.Invoke(new Action(() =>
            {
                RecallGroupingAndScroll();
            }), System.Windows.Threading.DispatcherPriority.Render);

            var groups = view.Groups;

            foreach (Expander expander in grdConduitRun.GetChildrenOfType<Expander>())
            {
                var grid = FindVisualChild<ContentPresenter>(expander).Content as Grid;
                string groupName = string.Empty;

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is TextBlock textBlockName)
                            {
                                if (textBlockName.Name == "NameTextBlock")
                                {
                                    groupName = textBlockName.Text;
                                }
                            }

                        }
                    }
                }

                foreach (var child in grid.Children)
                {
                    if (child is Grid grdRow)
                    {
                        CollectionViewGroup group = null;

                        foreach (var listedGroup in groups)
                        {
                            if (listedGroup is CollectionViewGroup collectionViewGroup)
                            {
                                if (collectionViewGroup.Name.ToString() == groupName)
                                {
                                    group = collectionViewGroup;
                                }
                            }
                        }

                        foreach (var grdChild in grdRow.Children)
                        {
                            if (grdChild is Button btnCheckAll)
                            {
                                if (btnCheckAll.Name == "checkAll")
                                {
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckBoxTransparent;
                                        btnCheckAll.Content = null;
                                        expander.IsExpanded = false;
                                    }

                                    else if (RunCount > 0 && RunCount < group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "—";

                                        expander.IsExpanded = true;
                                    }

                                    else if (RunCount == group.ItemCount)
                                    {
                                        btnCheckAll.Background = WpfStyles.CheckedBackgroundColor;
                                        btnCheckAll.Foreground = WpfStyles.CheckBoxForegroundColor;
                                        btnCheckAll.FontSize = 10;
                                        btnCheckAll.VerticalContentAlignment = VerticalAlignment.Center;
                                        btnCheckAll.Content = "✔";

                                        expander.IsExpanded = true;
                                    }
                                }

                            }

                            if (grdChild is TextBlock textBlockSelectedCount)
                            {
                                if (textBlockSelectedCount.Name == "selectedConduitRunCount")
                                {
                                    int RunCount = 0;

                                    foreach (var item in group.Items)
                                    {
                                        if (item is ConduitRunData conduitRun)
                                        {
                                            if (conduitRun.Selected)
                                            {
                                                RunCount++;
                                            }
                                        }
                                    }

                                    if (RunCount == 0)
                                    {
                                        textBlockSelectedCount.Text = "";
                                    }
                                    else
                                    {
                                        string selectedItems = "(" + RunCount.ToString() + ")";
                                        textBlockSelectedCount.Text = selectedItems;
                                    }

                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Records the vertical offset of the ScrollViewer inside the grid, truncated to int.
        /// RecallGroupingAndScroll later hands this number to ScrollIntoView.
        /// </summary>
        private void grdConduitRun_ScrollChanged(object sender, ScrollChangedEventArgs e)
        {
            ScrollViewer scrollViewer = this.FindVisualChild<ScrollViewer>(sender as DependencyObject);
            
           itemInView = (int)scrollViewer.VerticalOffset;
        }


        /// <summary>
        /// Depth-first search that returns the first descendant assignable to childItem, checking
        /// each child before its subtree. The start object itself is not tested, and null is
        /// returned when nothing matches.
        /// </summary>
        private childItem FindVisualChild<childItem>(DependencyObject obj) where childItem : DependencyObject
        {
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                DependencyObject child = VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// Restores saved group expansion once the grid has loaded, queued at Render priority.
        /// </summary>
        private void grdConduitRun_Loaded(object sender, RoutedEventArgs e)
        {
            this.Dispatcher.Invoke(new Action(() =>
            {
                RecallGroupingAndScroll();
            }), System.Windows.Threading.DispatcherPriority.Render);
        }

        /// <summary>
        /// Selects in Revit every member element of every run in the clicked header's group, then
        /// posts the cleanup command when the selection is not empty. Unlike most handlers here, it
        /// calls the Revit API directly instead of going through MakeRequest.
        /// </summary>
        private void btnSyncAll_Click(object sender, RoutedEventArgs e)
        {
            AddHeaderRunsToSelection(sender);

            var rvtApp = new UIApplication(WorksApplication.SettingsViewModel.RevitDependentSettings.RevitApplication);
            Document doc = rvtApp.ActiveUIDocument.Document;

            // Run ids become ElementIds, each one resolves to a ConduitRun,
            // Utilities.GetConduitRunMembers expands each run into its member elements, and all
            // members are flattened into one list.
            var conduitRunIds = Calrerel.Stratus.Works.Revit.Controllers.ConduitRunDataController.SelectedRuns.Select(s => new ElementId(s)).Select(conduitRunId => doc.GetElement(conduitRunId) as ConduitRun).Select(run => Utilities.GetConduitRunMembers(doc, null, run, true)).SelectMany(runMembers => runMembers).ToList();

            rvtApp.ActiveUIDocument.Selection.SetElementIds(conduitRunIds);

            // LookupCommandId resolves the add-in command from its ribbon id string. PostCommand
            // queues that command to run after this handler returns.
            if (rvtApp.ActiveUIDocument.Selection.GetElementIds().Count > 0)  rvtApp.PostCommand(RevitCommandId.LookupCommandId("CustomCtrl_%CustomCtrl_%Stratus Works%Stratus Works%CommandConduitRunCleanup"));
        }

        /// <summary>
        /// The Wait covers only raising the request; the schedule sync happens later, when Revit
        /// calls the handler.
        /// </summary>
        private void btnSyncFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            Task.Run(() => MakeRequest(RequestHandler.RequestId.SyncFeederSchedule)).Wait();
        }

        /// <summary>
        /// Raises AttachFeederSchedule and waits only until the request is raised, not until Revit
        /// finishes it.
        /// </summary>
        private void AttachFeederSchedule()
        {
            Task.Run(() => MakeRequest(RequestHandler.RequestId.AttachFeederSchedule)).Wait();
        }

        /// <summary>
        /// Raises DetachFeederSchedule with the same wait behaviour as AttachFeederSchedule.
        /// </summary>
        private void DetachFeederSchedule()
        {
            Task.Run(() => MakeRequest(RequestHandler.RequestId.DetachFeederSchedule)).Wait();
        }

        /// <summary>
        /// Asks for confirmation in a Revit TaskDialog. Only the first command link detaches;
        /// choosing No or closing the dialog leaves the link in place.
        /// </summary>
        private void btnDetachFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            bool detach = false;

            TaskDialog tDialog = new TaskDialog("Decision");
            tDialog.MainContent = "This will detach the feeder schedule from this project. " + Environment.NewLine + "Are you sure you want to do this?";
            tDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink1, "Yes", "Detach the feeder schedule link");
            tDialog.AddCommandLink(TaskDialogCommandLinkId.CommandLink2, "No", "Keep existing feeder schedule link");

            switch (tDialog.Show())
            {
                case TaskDialogResult.CommandLink1:
                    detach = true;
                    break;
                case TaskDialogResult.CommandLink2:
                    break;
                default:
                    break;
            }

            if (!detach)
            {
                return;
            }

            DetachFeederSchedule();

        }

        private void btnAttachFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            AttachFeederSchedule();
        }

        /// <summary>
        /// Editing reuses the attach request.
        /// </summary>
        private void btnEditFeederSchedule_Click(object sender, RoutedEventArgs e)
        {
            AttachFeederSchedule();
        }

        private void DataGrid_Loaded(object sender, RoutedEventArgs e)
        {
            DataGrid dataGrid = sender as DataGrid;

            SetColumnsHeadersAndVisibility(dataGrid);
        }

        /// <summary>
        /// Same column mapping as UpdateConduitDataGrid, applied to whichever DataGrid raised
        /// Loaded and without the width change to Auto.
        /// </summary>
        private void SetColumnsHeadersAndVisibility(DataGrid dataGrid)
        {
            for (int i = 0; i < 10; i++)
            {
                string propName = "ConduitParam" + (i + 1).ToString("00");
                var col = dataGrid.Columns.Where(x => (string)x.SortMemberPath == propName).FirstOrDefault();
                if (col != null)
                {
                    col.Visibility = Visibility.Collapsed;
                }
            }

            int index = 0;

            foreach (var d in WorksApplication.SettingsViewModel.GlobalSettings.DataParameters)
            {
                string propName = "ConduitParam" + (index + 1).ToString("00");
                var col = dataGrid.Columns.Where(x => (string)x.SortMemberPath == propName).FirstOrDefault();
                if (col != null)
                {
                    if (!d.Hide)
                    {
                        col.Visibility = Visibility.Visible;
                        col.Header = d.ColumnHeader;
                    }
                }

                index++;
            }


        }

        /// <summary>
        /// Walks up the visual tree from child and returns the nearest ancestor of type T, or null
        /// when the root is reached. The child itself is never returned, even if it is a T.
        /// </summary>
        public static T FindParent<T>(DependencyObject child) where T : DependencyObject
        {
            DependencyObject parentObject = VisualTreeHelper.GetParent(child);
            if (parentObject == null) return null;
            T parent = parentObject as T;
            if (parent != null)
                return parent;
            else
                return FindParent<T>(parentObject);
        }
    }
}
