// Stand-in for the Syncfusion.SfGrid.WPF assembly (not the real library): SfDataGrid as a WPF DataGrid
// with the column and details-view types the add-in uses.
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Markup;
using Syncfusion.UI.Xaml.ScrollAxis;

[assembly: XmlnsDefinition("http://schemas.syncfusion.com/wpf", "Syncfusion.UI.Xaml.Grid")]

namespace Syncfusion.UI.Xaml.Grid
{
    /// <summary>
    /// A WPF DataGrid whose row details show the grid of its first <see cref="GridViewDefinition"/>,
    /// bound to the row item's RelationalColumn property. Only one row at a time can show that grid.
    /// </summary>
    public class SfDataGrid : DataGrid
    {
        public SfDataGrid()
        {
            RowDetailsTemplate = new DataTemplate { VisualTree = new FrameworkElementFactory(typeof(ContentControl)) };
            LoadingRowDetails += OnLoadingRowDetails;
        }

        public bool AutoGenerateRelations { get; set; }
        public DetailsViewDefinition DetailsViewDefinition { get; } = new DetailsViewDefinition();

        public void CollapseAllDetailsView()
        {
            foreach (var item in Items)
            {
                if (ItemContainerGenerator.ContainerFromItem(item) is DataGridRow row) row.DetailsVisibility = Visibility.Collapsed;
            }
        }

        public void ExpandDetailsViewAt(int recordIndex)
        {
            if (recordIndex < 0 || recordIndex >= Items.Count) return;
            ScrollIntoView(Items[recordIndex]);
            UpdateLayout();
            if (ItemContainerGenerator.ContainerFromIndex(recordIndex) is DataGridRow row) row.DetailsVisibility = Visibility.Visible;
        }

        public void ScrollInView(RowColumnIndex rowColumnIndex)
        {
            if (rowColumnIndex.RowIndex < 0 || rowColumnIndex.RowIndex >= Items.Count) return;
            var column = rowColumnIndex.ColumnIndex >= 0 && rowColumnIndex.ColumnIndex < Columns.Count ? Columns[rowColumnIndex.ColumnIndex] : null;
            ScrollIntoView(Items[rowColumnIndex.RowIndex], column);
        }

        private void OnLoadingRowDetails(object sender, DataGridRowDetailsEventArgs e)
        {
            if (DetailsViewDefinition.Count == 0 || !(e.DetailsElement is ContentControl host)) return;
            var definition = DetailsViewDefinition[0];
            var grid = definition.DataGrid;
            if (grid == null) return;
            if (grid.Parent is ContentControl previousHost) previousHost.Content = null;
            grid.SetBinding(ItemsSourceProperty, new Binding(definition.RelationalColumn) { Source = e.Row.Item });
            host.Content = grid;
        }
    }

    public class DetailsViewDefinition : Collection<GridViewDefinition>
    {
    }

    /// <summary>The child grid shown in a row's details, over the row item's RelationalColumn collection.</summary>
    public class GridViewDefinition
    {
        public string RelationalColumn { get; set; }
        public SfDataGrid DataGrid { get; set; }
    }

    /// <summary>A text column bound to the MappingName property, headed by HeaderText.</summary>
    public class GridTextColumn : DataGridTextColumn
    {
        private string _mappingName;

        public string MappingName
        {
            get => _mappingName;
            set { _mappingName = value; Binding = new Binding(value); SortMemberPath = value; }
        }

        public string HeaderText { get => Header as string; set => Header = value; }
    }

    /// <summary>A template column for the MappingName property, headed by HeaderText.</summary>
    public class GridTemplateColumn : DataGridTemplateColumn
    {
        public string MappingName { get => SortMemberPath; set => SortMemberPath = value; }
        public string HeaderText { get => Header as string; set => Header = value; }
    }
}

namespace Syncfusion.UI.Xaml.ScrollAxis
{
    public struct RowColumnIndex
    {
        public RowColumnIndex(int rowIndex, int columnIndex)
        {
            RowIndex = rowIndex;
            ColumnIndex = columnIndex;
        }

        internal int RowIndex { get; }
        internal int ColumnIndex { get; }
    }
}
