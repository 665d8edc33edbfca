using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Calrerel.Stratus.Works.Revit.Application;
using Calrerel.Stratus.Works.Revit.Controllers;
using Calrerel.Stratus.Works.Revit.EventHandlers;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Windows.Threading;

namespace Calrerel.Stratus.Works.Revit.UserInterface.Views
{
    /// <summary>
    /// Modal progress window that does the sync it is opened for, one step per dispatcher pass so
    /// the bar redraws and Cancel can be pressed. With a file name it imports each spreadsheet row
    /// through ConduitRunDataController.SyncRowFromExcel; without one it syncs the run data of each
    /// selected element. Cancel sets RequestHandler.IsCanceled, which the caller reads to roll back.
    /// </summary>
    public partial class frmProgressBar : Window
    {
        private readonly UIDocument _uiDoc;
        private readonly string _fileName;
        private readonly int _headerRow;
        private readonly bool _feederSync;

        private readonly List<Action> _steps = new List<Action>();
        private int _stepIndex;
        private bool _finished;

        public frmProgressBar(string title, UIDocument uiDoc, string fileName, int headerRow)
        {
            InitializeComponent();

            Title = title;
            _uiDoc = uiDoc;
            _fileName = fileName;
            _headerRow = headerRow;
            // The controller opens the feeder sync under this title; only it applies the feeder
            // rules to each row.
            _feederSync = title == "Sync Feeder";

            RequestHandler.IsCanceled = false;
        }

        //-------------------------------------------------------------------------------
        //
        private void Window_ContentRendered(object sender, EventArgs e)
        {
            try
            {
                if (string.IsNullOrEmpty(_fileName)) PrepareSelectionSteps();
                else PrepareExcelSteps();
            }
            catch (Exception ex)
            {
                LogManager.Logger.Error(ex, "Error in frmProgressBar-" + ex.Message + ".");
                _steps.Clear();
            }

            progressBar.Maximum = Math.Max(1, _steps.Count);
            Dispatcher.BeginInvoke(new Action(RunNextStep), DispatcherPriority.Background);
        }

        /// <summary>
        /// One step for each spreadsheet row below the header row. The header row is the given
        /// 1-based row, or else the first row holding a key column name.
        /// </summary>
        private void PrepareExcelSteps()
        {
            DataTable dt = Helpers.Utilities.LoadDataTable(_fileName);
            if (dt == null) return;

            var keyNames = WorksApplication.SettingsViewModel.GlobalSettings.DataParameters.Where(x => x.Key).Select(x => x.ColumnHeader).ToList();

            int headerIndex = _headerRow > 0 ? _headerRow - 1 : -1;
            if (headerIndex < 0)
            {
                for (int r = 0; r < dt.Rows.Count && headerIndex < 0; r++)
                {
                    if (dt.Rows[r].ItemArray.Any(v => keyNames.Contains(v.ToString()))) headerIndex = r;
                }
            }
            if (headerIndex < 0 || headerIndex >= dt.Rows.Count) return;

            List<string> keyColumns = new List<string>();
            List<DataColumn> excelKeyColumns = new List<DataColumn>();
            foreach (var keyName in keyNames)
            {
                for (int i = 0; i < dt.Columns.Count; i++)
                {
                    if (dt.Rows[headerIndex][i].ToString() == keyName)
                    {
                        keyColumns.Add(keyName);
                        excelKeyColumns.Add(dt.Columns[i]);
                        break;
                    }
                }
            }
            if (!excelKeyColumns.Any()) return;

            UIApplication uiapp = _uiDoc.Application;
            for (int r = headerIndex + 1; r < dt.Rows.Count; r++)
            {
                DataRow row = dt.Rows[r];
                _steps.Add(() => ConduitRunDataController.SyncRowFromExcel(uiapp, dt, row, excelKeyColumns, keyColumns, true, headerIndex + 1, _feederSync));
            }
        }

        /// <summary>
        /// One step for each selected element: its run's parameter values are copied to the
        /// conduit elements connected to it, as the automatic sync does.
        /// </summary>
        private void PrepareSelectionSteps()
        {
            Document doc = _uiDoc.Document;
            foreach (ElementId id in _uiDoc.Selection.GetElementIds())
            {
                _steps.Add(() =>
                {
                    Element element = doc.GetElement(id);
                    if (element == null) return;
                    var elementIds = ConduitRunDataController.GetConnectedConduitElements(doc, element);
                    var values = ConduitRunDataController.GetParameterValues(doc, elementIds, true);
                    ConduitRunDataController.SetParameterValues(doc, elementIds, values);
                });
            }
        }

        //-------------------------------------------------------------------------------
        //
        private void RunNextStep()
        {
            if (_finished) return;

            if (_stepIndex >= _steps.Count)
            {
                _finished = true;
                Close();
                return;
            }

            try
            {
                _steps[_stepIndex]();
            }
            catch (Exception ex)
            {
                // A failing row is logged and skipped; the rest still run.
                LogManager.Logger.Error(ex, "Error in frmProgressBar step " + (_stepIndex + 1) + "-" + ex.Message + ".");
            }

            _stepIndex++;
            progressBar.Value = _stepIndex;
            txtStatus.Text = string.Format("{0} of {1}", _stepIndex, _steps.Count);

            Dispatcher.BeginInvoke(new Action(RunNextStep), DispatcherPriority.Background);
        }

        //-------------------------------------------------------------------------------
        //
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Closing before every step has run, by Cancel or the window's close box, cancels.
        /// </summary>
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (!_finished)
            {
                _finished = true;
                RequestHandler.IsCanceled = true;
            }
        }
    }
}
