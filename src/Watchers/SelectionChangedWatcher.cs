using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calrerel.Stratus.Works.Revit.Watchers
{
    /// <summary>
    /// Revit raises no event when the selection changes, so the active document's selection is
    /// read on every Idling pass and SelectionChanged is raised when it differs from the last one
    /// seen.
    /// </summary>
    public class SelectionChangedWatcher
    {
        private List<ElementId> _lastSelectedIds = new List<ElementId>();
        private Document _lastDocument;

        public SelectionChangedWatcher(UIControlledApplication application)
        {
            application.Idling += OnIdling;
        }

        /// <summary>
        /// Raised with this watcher as the sender, so handlers read <see cref="Selection"/> from it.
        /// </summary>
        public event EventHandler SelectionChanged;

        /// <summary>
        /// The elements selected when SelectionChanged was last raised.
        /// </summary>
        public IEnumerable<Element> Selection { get; private set; } = new List<Element>();

        private void OnIdling(object sender, IdlingEventArgs e)
        {
            // Revit passes the UIApplication as the sender of Idling.
            UIDocument uiDocument = (sender as UIApplication)?.ActiveUIDocument;
            Document document = uiDocument?.Document;
            List<ElementId> selectedIds = uiDocument != null ? uiDocument.Selection.GetElementIds().ToList() : new List<ElementId>();

            // Switching documents counts as a change even when the ids happen to match.
            if (document == _lastDocument && selectedIds.Count == _lastSelectedIds.Count && !selectedIds.Except(_lastSelectedIds).Any())
            {
                return;
            }

            _lastDocument = document;
            _lastSelectedIds = selectedIds;
            Selection = selectedIds.Select(id => document.GetElement(id)).Where(el => el != null).ToList();

            SelectionChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
