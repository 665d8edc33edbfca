/*
 * Hosts the wire pull results for the active Revit document in a dockable pane, and lets the user
 * select or zoom to runs and export them to Excel. The pane follows document switches by rebinding
 * its DataContext to that document's PullCalculator. Button handlers never touch the model
 * themselves: they store target ids in _UniqueIds, record a request id on the shared handler and
 * raise the external event. The Request methods then do the work with a UIApplication and read
 * _UniqueIds, so those ids must stay in place between a click and its request.
 */
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Converters;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Constants;
using Calrerel.Stratus.Works.Revit.Data;
using Calrerel.Stratus.Works.Revit.DocumentManager;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using Calrerel.Stratus.Works.Revit.Enums;
using Calrerel.Stratus.Works.Revit.Helpers;
using Calrerel.Stratus.Works.Revit.Models;
using Calrerel.Stratus.Works.Revit.Reporting;
using Calrerel.Stratus.Works.Revit.Reporting.Processors;
using Syncfusion.UI.Xaml.Diagram;
using Syncfusion.UI.Xaml.Grid;
using Syncfusion.UI.Xaml.ScrollAxis;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;


namespace Calrerel.Stratus.Works.Revit.UserInterface.Views.WirePull
{
  //===============================================================================
  //
  public partial class PullCalculatorDialog : UserControl, IDockablePaneProvider
  {
    public static readonly Guid DockablePullCalculatorDialogGuid = new Guid("158ecc1a-a0ec-45a1-81b6-790f1f602961");

    /// <summary>
    /// Calculator of the active document; null until the first DocumentSwitched event arrives.
    /// </summary>
    PullCalculator _PullCalculator;

    /// <summary>
    /// Paired with _Handler: Request.Make records which action is wanted, and Raise asks Revit to
    /// run the handler later.
    /// </summary>
    ExternalEvent _ExEvent;
    DockablePaneRequestHandler _Handler;
    /// <summary>
    /// Element ids for the next select or zoom request; each click replaces the whole list rather
    /// than appending to it.
    /// </summary>
    List<string> _UniqueIds = new List<string>();


    #region INITIALIZATION

    //-------------------------------------------------------------------------------
    // 
    public PullCalculatorDialog(ExternalEvent exEvent, DockablePaneRequestHandler handler)
    {
      EnumConverter temp = new EnumConverter();  // Performance increase

      // The switch handler is the only place _PullCalculator and DataContext get set, so the pane
      // stays empty until a document switch is reported.
      DocumentDataManager.Instance.DocumentSwitched += this.DocumentDataManager_DocumentSwitched;
      InitializeComponent();

      _ExEvent = exEvent;
      _Handler = handler;
    }


    //-------------------------------------------------------------------------------
    // 
    private void DocumentDataManager_DocumentSwitched(object sender, DocumentDataManager.DocumentSwitchedEventArgs e)
    {
      // The converter takes its document through a static field, so every use of that converter
      // follows the document that switched last.
      FeetAndInchesConverter._Document = e.CurrentDocumentData.Document;
      this._PullCalculator = e.CurrentDocumentData.PullCalculator;
      // Rebinding DataContext is what makes the grids show the new document's results.
      this.DataContext = this._PullCalculator;
    }


    //-------------------------------------------------------------------------------
    // 
    public void SetupDockablePane(DockablePaneProviderData data)
    {
      // Revit hosts this control as the pane's content; it starts docked on the left.
      data.FrameworkElement = this;
      data.InitialState = new DockablePaneState() { DockPosition = DockPosition.Left };
    }


    //-------------------------------------------------------------------------------
    // 
    public void FindRevitElementInResults(Element element)
    {
      // If any link from element to Results is missing, the method does nothing and selects
      // nothing.
      if (null != element && !string.IsNullOrEmpty(element.UniqueId) && this._PullCalculator != null && this._PullCalculator.Project != null && this._PullCalculator.Project.Results != null)
      {
        var uuId = element.UniqueId;

        // Linear scan over every run and every row, where i is the run's position in Results and
        // is reused for the detail view and scrolling.
        for (int i = 0; i < _PullCalculator.Project.Results.Count; i++)
        {
          ConduitPullResults results = _PullCalculator.Project.Results[i];

          for (int j = 0; j < results.Rows.Count; j++)
          {
            ConduitPullResultsRow row = results.Rows[j];

            // The break ends only this run's row scan and later runs are still checked, so if the
            // same id sits in two runs, the later run ends up selected.
            if (row.UniqueId == uuId)
            {
              // Collapsing first leaves only the matched run's details view open.
              ResultsDataGrid.CollapseAllDetailsView();
              ResultsDataGrid.SelectedItem = results;
              ResultsDataGrid.ExpandDetailsViewAt(i);
              ResultsDataGrid.ScrollInView(new RowColumnIndex(i, 0));

              // Selects the matching part inside the nested rows grid.
              ResultsRowsDataGrid.SelectedItem = row;

              break;
            }
          }
        }
      }
    }


    //-------------------------------------------------------------------------------
    // 
    private void ButtonClickRefresh(object sender, RoutedEventArgs e)
    {
      // Refresh does not compute here; RequestExecute rebuilds the results when Revit runs the
      // event.
      _Handler.Request.Make(DockablePaneRequestId.PullCalculatorExecute);
      _ExEvent.Raise();
    }


    //-------------------------------------------------------------------------------
    // 
    private void ButtonClickSelect(object sender, RoutedEventArgs e)
    {
      try
      {
        var button = sender as Button;
        // The button's DataContext is the run it belongs to; any other type gives null and the
        // click is ignored.
        var results = button.DataContext as ConduitPullResults;

        // Runs with no ids raise no event.
        if (results != null && results.UniqueIds.Count > 0)
        {
          // Holds a reference to the run's own list, not a copy.
          _UniqueIds = results.UniqueIds;

          _Handler.Request.Make(DockablePaneRequestId.PullCalculatorSelectRun);
          _ExEvent.Raise();
        }
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in ButtonClickSelect");
      }
    }


    //-------------------------------------------------------------------------------
    // 
    private void ButtonClickZoom(object sender, RoutedEventArgs e)
    {
      try
      {
        var button = sender as Button;
        var results = button.DataContext as ConduitPullResults;

        if (results != null && results.UniqueIds.Count > 0)
        {
          _UniqueIds = results.UniqueIds;

          // Same as select except for the request id, which leads to RequestZoomRun.
          _Handler.Request.Make(DockablePaneRequestId.PullCalculatorZoomRun);
          _ExEvent.Raise();
        }
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in ButtonClickZoom");
      }
    }


    //-------------------------------------------------------------------------------
    // 
    private void ButtonClickSelectItem(object sender, RoutedEventArgs e)
    {
      try
      {
        var button = sender as Button;
        var row = button.DataContext as ConduitPullResultsRow;

        if (row != null && !string.IsNullOrEmpty(row.UniqueId))
        {
          // Wraps the one part id in a new list so only that element is targeted.
          _UniqueIds = new List<string> { row.UniqueId };

          _Handler.Request.Make(DockablePaneRequestId.PullCalculatorSelectRun);
          _ExEvent.Raise();
        }
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in ButtonClickSelectItem");
      }
    }


    //-------------------------------------------------------------------------------
    // 
    private void ButtonClickZoomItem(object sender, RoutedEventArgs e)
    {
      try
      {
        var button = sender as Button;
        var row = button.DataContext as ConduitPullResultsRow;

        if (row != null && !string.IsNullOrEmpty(row.UniqueId))
        {
          _UniqueIds = new List<string> { row.UniqueId };

          _Handler.Request.Make(DockablePaneRequestId.PullCalculatorZoomRun);
          _ExEvent.Raise();
        }
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in ButtonClickZoomItem");
      }
    }

    #endregion


    #region Reporting

    /// <summary>
    /// Builds one flat table: each run's summary row followed by its part rows, all in a single
    /// "Results" table of the template.
    /// </summary>
    private void ButtonClickExportExcel(object sender, RoutedEventArgs e)
    {
      try
      {
        if (this._PullCalculator != null && this._PullCalculator.Document != null &&
          this._PullCalculator.Project != null && this._PullCalculator.Project.Results != null &&
          this._PullCalculator.Project.Results.Count > 0)
        {
            List<ReportItem> rows = new List<ReportItem>();

            foreach (var results in _PullCalculator.Project.Results)
          {
            var row = new ReportItem();
            row.Parameters.Add("ID", results.RunID);
            row.Parameters.Add("From", results.From);
            row.Parameters.Add("To", results.To);
            row.Parameters.Add("Parts", results.PartCount);
            row.Parameters.Add("Length", results.TotalLength);
            row.Parameters.Add("Reel", results.TotalReelResistance);
            row.Parameters.Add("Angle", results.TotalBendAngle);
            row.Parameters.Add("Tension", results.MaxTension);
            row.Parameters.Add("Sidewall", results.MaxSidewallPressure);

            row.Parameters.Add("Overall Result", results.OverallResult);

            // Safety factor and maximum angle come from the global settings at export time, not
            // from the run.
            row.Parameters.Add("Safety Factor", WorksApplication.SettingsViewModel.GlobalSettings.SafetyFactor);
            row.Parameters.Add("Num Wires", results.NumWires.ToString());
            row.Parameters.Add("Wire Configuration", results.WireConfiguration.ToString());
            row.Parameters.Add("Wire Database", results.WireDatabase);
            row.Parameters.Add("Wire ID", results.WireID);
            row.Parameters.Add("Allowable Fill Percent", results.AllowableFillPercent);
            row.Parameters.Add("Actual Fill Percent", results.ActualFillPercent);
            row.Parameters.Add("Jam Ratio", results.JamRatio);
            row.Parameters.Add("Max Angle", WorksApplication.SettingsViewModel.GlobalSettings.MaximumTotalBendAngle);
            row.Parameters.Add("Allowable Total Tension", results.AllowableTotalTension);
            row.Parameters.Add("Allowable Sidewall Pressure", results.AllowableSidewallPressure);

            rows.Add(row);

            // Part numbers restart at 1 for each run.
            int count = 1;

            // Each summary starts as Acceptable and turns to Failure if any part's result is
            // anything other than exactly "Acceptable". For example, angle results Acceptable,
            // Acceptable and Caution give Failure.
            string angleResult = "Acceptable";
            string tensionResult = "Acceptable";
            string sidewallResult = "Acceptable";

            foreach (var result in results.Rows)
            {
              var child = new ReportItem();
              child.Parameters.Add("Parts", count++);
              child.Parameters.Add("Type", result.Type);
              child.Parameters.Add("Length", result.Length);
              child.Parameters.Add("Bend Radius", result.BendRadius);
              child.Parameters.Add("Angle", result.BendAngle);
              child.Parameters.Add("Angle Result", result.BendAngleResult);
              child.Parameters.Add("Tension", result.TensionEnd);
              child.Parameters.Add("Tension Result", result.TensionEndResult);
              child.Parameters.Add("Sidewall", result.SidewallPressure);
              child.Parameters.Add("Sidewall Result", result.SidewallPressureResult);

              rows.Add(child);

              if (result.BendAngleResult != "Acceptable")
                angleResult = "Failure";

              if (result.TensionEndResult != "Acceptable")
                tensionResult = "Failure";

              if (result.SidewallPressureResult != "Acceptable")
                sidewallResult = "Failure";
            }

            // These are added after the loop because they depend on every part; the run row is
            // already in rows, but it is the same object, so the values still reach the export.
            row.Parameters.Add("Angle Result", angleResult);
            row.Parameters.Add("Tension Result", tensionResult);
            row.Parameters.Add("Sidewall Result", sidewallResult);
          }

          // Fixes the column names and order; it covers the keys of both run rows and part rows so
          // they share one table.
          List<string> headerOverrides = new List<string>{"ID", "From", "To", "Parts", "Type", "Length", "Bend Radius", "Reel", "Angle", "Angle Result", "Tension", "Tension Result", "Sidewall", "Sidewall Result", "Overall Result", "Safety Factor", "Num Wires", "Wire Configuration", "Wire Database", "Wire ID", "Allowable Fill Percent", "Actual Fill Percent", "Jam Ratio", "Max Angle", "Allowable Total Tension", "Allowable Sidewall Pressure" };

          // Template
          byte[] reportBytes = EmbeddedResource.GetReportBytes("WirePullResults.xlsx");

          // The template bytes and the column overrides go in, and the filled workbook comes back
          // as bytes.
          ExcelTableProcessor processor = new ExcelTableProcessor();
          processor.SetColumnHeaderNameOverrides("Results", headerOverrides);

          // xlsx uses tables to be housed in
          Dictionary<string, List<ReportItem>> data = new Dictionary<string, List<ReportItem>>
          {
            { "Results", rows }
          };

          // go
          string outputMessage = string.Empty;
          byte[] created = processor.ProcessReportTemplateBytes(reportBytes, data, out outputMessage);

          var filePath = _PullCalculator.Document.PathName;
          if (string.IsNullOrEmpty(filePath))
          {
            filePath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop), Path.ChangeExtension(_PullCalculator.Document.Title, ".rvt"));
          }
          else if (filePath.Contains("BIM 360:"))
          {
            var index = filePath.LastIndexOf("/");
            filePath = filePath.Remove(0, index).Replace("/","\\").Insert(0, System.Environment.GetFolderPath(Environment.SpecialFolder.Desktop));
          }

          // FileInfo only splits the path into name and folder; the file need not exist. For
          // example, "Model.rvt" is suggested as "Model - WirePullResults.xlsx".
          var file = new FileInfo(filePath);
          System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog
          {
            Filter = "Excel Files (*.xlsx)|*.xlsx",
            FilterIndex = 1,
            Title = "Specify a name for the wire pull results spreadsheet.",
            FileName = file.Name.Replace(file.Extension, " - WirePullResults.xlsx"),
            InitialDirectory = file.DirectoryName,
          };

          var userClickedOK = dlg.ShowDialog();

          // The file is written, overwriting any existing one, and opened with its default program
          // only when the user confirms.
          if (userClickedOK == System.Windows.Forms.DialogResult.OK)
          {
            File.WriteAllBytes(dlg.FileName, created);
            Process.Start(dlg.FileName);
          }
        }
      }
      catch (Exception ex)
      {
        // Any failure in building, saving or opening is logged and also shown to the user with the
        // full exception text.
        LogManager.Logger.Error(ex, "There was a problem in Export Excel.");
        MessageBox.Show($"There was a problem in Export Excel.\n\n{ex.ToString()}", ApplicationData.APPNAME);
      }
    }

    #endregion


    #region Request Execution

    //-------------------------------------------------------------------------------
    // 
    public void RequestExecute()
    {
      try
      {
        // Runs from the external event, in Revit's API context, and rebuilds the calculator's
        // project from the model so the bound grids can refresh.
        _PullCalculator.UpdateProjectFromRevitModel(null, false);
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in RequestExecute");
      }
    }

    //-------------------------------------------------------------------------------
    // 
    public void RequestSelectRun(Autodesk.Revit.UI.UIApplication uiapp)
    {
      try
      {
        // Works from the ids stored by the last select or zoom click.
        ZoomHelper.SelectElements(uiapp, this._UniqueIds, true, false);
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in RequestSelectRun");
      }
    }

    //-------------------------------------------------------------------------------
    // 
    public void RequestZoomRun(Autodesk.Revit.UI.UIApplication uiapp)
    {
      try
      {
        // Differs from RequestSelectRun only in the last flag, which is true here to zoom as well
        // as select.
        ZoomHelper.SelectElements(uiapp, this._UniqueIds, true, true);
      }
      catch (Exception ex)
      {
        LogManager.Logger.Error(ex, "Error in RequestZoomRun");
      }
    }
    #endregion


  }
}
