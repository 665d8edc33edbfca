// Stand-in for Autodesk's RevitAPIUI.dll (Revit's user-interface API).
// This is NOT the real assembly. No user picks anything here: interactive picks throw
// OperationCanceledException, as Revit does on Esc.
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
        private readonly List<ElementId> _elementIds = new List<ElementId>();

        internal Selection() { }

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

        public Reference PickObject(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        public IList<Reference> PickObjects(ObjectType objectType, ISelectionFilter selectionFilter, string statusPrompt)
        {
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
        }

        public XYZ PickPoint(string statusPrompt)
        {
            throw new Autodesk.Revit.Exceptions.OperationCanceledException("The user aborted the pick operation.");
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
