// Stand-in for Autodesk's RevitAPIUI.dll (Revit's user-interface API).
// This is NOT the real assembly. Interactive picks answer from queues a caller may fill
// beforehand; with nothing queued they throw OperationCanceledException, as Revit does on Esc.
using System;
using System.Collections.Generic;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.UI.Selection
{
    /// <summary>What a pick may select.</summary>
    public enum ObjectType { Element = 1 }

    /// <summary>Decides which elements and references a pick accepts.</summary>
    public interface ISelectionFilter
    {
        bool AllowElement(Element elem);
        bool AllowReference(Reference reference, XYZ position);
    }

    /// <summary>The selection of a UIDocument, and its interactive picks.</summary>
    public class Selection
    {
        private readonly UIDocument _uiDocument;
        private readonly List<ElementId> _elementIds = new List<ElementId>();

        internal Selection(UIDocument uiDocument) { _uiDocument = uiDocument; }

        /// <summary>References the "user" will pick, in order. PickObjects takes all of them.</summary>
        public Queue<Reference> PendingReferences { get; } = new Queue<Reference>();

        /// <summary>Points the "user" will click, in order.</summary>
        public Queue<XYZ> PendingPoints { get; } = new Queue<XYZ>();

        public ICollection<ElementId> GetElementIds()
        {
            return new List<ElementId>(_elementIds);
        }

        public void SetElementIds(ICollection<ElementId> elementIds)
        {
            if (elementIds == null) throw new ArgumentNullException(nameof(elementIds));
            _elementIds.Clear();
            _elementIds.AddRange(elementIds.Distinct());
        }

        /// <summary>The next queued reference the filter accepts; rejected ones are skipped.</summary>
        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            while (PendingReferences.Count > 0)
            {
                Reference reference = PendingReferences.Dequeue();
                if (Allows(selectionFilter, reference)) return reference;
            }
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        /// <summary>Every queued reference the filter accepts.</summary>
        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            if (PendingReferences.Count == 0)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");

            var picked = new List<Reference>();
            while (PendingReferences.Count > 0)
            {
                Reference reference = PendingReferences.Dequeue();
                if (Allows(selectionFilter, reference)) picked.Add(reference);
            }
            return picked;
        }

        public XYZ PickPoint(string statusPrompt)
        {
            if (PendingPoints.Count == 0)
                throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
            return PendingPoints.Dequeue();
        }

        private bool Allows(ISelectionFilter filter, Reference reference)
        {
            if (filter == null) return true;
            Element element = _uiDocument.Document.GetElement(reference.ElementId);
            return element != null && filter.AllowElement(element) && filter.AllowReference(reference, reference.GlobalPoint);
        }
    }
}

namespace Autodesk.Revit.UI.Events
{
    /// <summary>Raised when Revit is idle.</summary>
    public class IdlingEventArgs : RevitAPIEventArgs { }

    /// <summary>Raised after a view became active.</summary>
    public class ViewActivatedEventArgs : RevitAPIEventArgs
    {
        internal ViewActivatedEventArgs(Document document, View currentActiveView)
        {
            Document = document;
            CurrentActiveView = currentActiveView;
        }

        public Document Document { get; }
        public View CurrentActiveView { get; }
    }

    /// <summary>Raised before a bound command runs.</summary>
    public class BeforeExecutedEventArgs : RevitAPIEventArgs { }
}
