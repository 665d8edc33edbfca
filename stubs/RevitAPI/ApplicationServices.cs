// Stand-in for Autodesk Revit's RevitAPI.dll (Autodesk.Revit.ApplicationServices, Autodesk.Revit.DB.Events, Attributes, Exceptions): a plain stand-in written from the add-in's calls, not the real assembly.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

[assembly: InternalsVisibleTo("RevitAPIUI")]

namespace Autodesk.Revit.ApplicationServices
{
    /// <summary>The Revit session: shared parameter file, failure definitions, and the document events.</summary>
    public class Application
    {
        private static readonly FailureDefinitionRegistry Registry = new FailureDefinitionRegistry();
        private static readonly Dictionary<string, DefinitionFile> SharedParameterFiles = new Dictionary<string, DefinitionFile>(StringComparer.OrdinalIgnoreCase);
        internal static readonly Application Session = new Application();

        internal Application() { }

        public Creation.Application Create { get; } = new Creation.Application();
        public string SharedParametersFilename { get; set; } = "";
        public string Username { get; set; } = Environment.UserName;
        /// <summary>
        /// Always "2023" in this stub, whatever host runs the code; Revit returns the version of
        /// the running session.
        /// </summary>
        public string VersionNumber => "2023";
        public AddInId ActiveAddInId { get; internal set; } = new AddInId(Guid.Empty);

        public static FailureDefinitionRegistry GetFailureDefinitionRegistry() => Registry;

        /// <summary>The definitions of the current shared parameter file (kept in memory per file), or null when the file does not exist.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            string key = Path.GetFullPath(SharedParametersFilename);
            // The file's text is never read here: each full path gets one empty DefinitionFile
            // kept for the session, unlike Revit, which parses the shared parameter file.
            if (!SharedParameterFiles.TryGetValue(key, out DefinitionFile file)) SharedParameterFiles[key] = file = new DefinitionFile();
            return file;
        }
    }

    public class ControlledApplication
    {
        internal ControlledApplication() { }
        /// <summary>
        /// No member of this class invokes these events, so their handlers never run in this stub;
        /// Revit raises them as documents change, open, save and close.
        /// </summary>
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentClosedEventArgs> DocumentClosed;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentCreatedEventArgs> DocumentCreated;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentSavedAsEventArgs> DocumentSavedAs;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<DocumentSynchronizingWithCentralEventArgs> DocumentSynchronizingWithCentral;
    }
}

namespace Autodesk.Revit.DB.Events
{
    public enum UndoOperation { TransactionCommitted, TransactionRedone = 2 }

    public class RevitAPIEventArgs : EventArgs
    {
        internal RevitAPIEventArgs() { }
    }

    public class DocumentEventArgs : RevitAPIEventArgs
    {
        internal DocumentEventArgs(Document document) { Document = document; }
        public Document Document { get; }
    }

    public class DocumentCreatedEventArgs : DocumentEventArgs { internal DocumentCreatedEventArgs(Document document) : base(document) { } }
    public class DocumentOpenedEventArgs : DocumentEventArgs { internal DocumentOpenedEventArgs(Document document) : base(document) { } }
    public class DocumentSavingEventArgs : DocumentEventArgs { internal DocumentSavingEventArgs(Document document) : base(document) { } }
    public class DocumentSavedAsEventArgs : DocumentEventArgs { internal DocumentSavedAsEventArgs(Document document) : base(document) { } }
    public class DocumentSynchronizingWithCentralEventArgs : DocumentEventArgs { internal DocumentSynchronizingWithCentralEventArgs(Document document) : base(document) { } }

    public class DocumentSavingAsEventArgs : DocumentEventArgs
    {
        internal DocumentSavingAsEventArgs(Document document, string pathName) : base(document) { PathName = pathName; }
        public string PathName { get; }
    }

    public class DocumentClosingEventArgs : DocumentEventArgs
    {
        internal DocumentClosingEventArgs(Document document, int documentId) : base(document) { DocumentId = documentId; }
        public int DocumentId { get; }
    }

    public class DocumentClosedEventArgs : RevitAPIEventArgs
    {
        internal DocumentClosedEventArgs(int documentId) { DocumentId = documentId; }
        public int DocumentId { get; }
    }

    public class DocumentChangedEventArgs : RevitAPIEventArgs
    {
        private readonly Document document;
        private readonly ICollection<ElementId> added, deleted, modified;
        private readonly IList<string> transactionNames;

        internal DocumentChangedEventArgs(Document document, UndoOperation operation, IList<string> transactionNames,
                                        ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            this.document = document; Operation = operation; this.transactionNames = transactionNames;
            this.added = added; this.deleted = deleted; this.modified = modified;
        }

        public UndoOperation Operation { get; }
        public Document GetDocument() => document;
        public IList<string> GetTransactionNames() => transactionNames.ToList();
        public ICollection<ElementId> GetAddedElementIds() => added.ToList();
        public ICollection<ElementId> GetDeletedElementIds() => deleted.ToList();
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual = 1 }
    public enum RegenerationOption { Manual = 1 }
    public enum JournalingMode { NoCommandData = 1 }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is discarded, whereas Revit's attribute keeps it in a Mode property; the two
        /// attributes below also drop their arguments.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Thrown when the user cancels an interactive operation (Esc).</summary>
    public class OperationCanceledException : System.ApplicationException
    {
        internal OperationCanceledException(string message) : base(message) { }
    }

    /// <summary>
    /// With only a private constructor, this stub can never throw it; Revit throws it when a
    /// deleted or otherwise invalid object is used.
    /// </summary>
    public class InvalidObjectException : System.ApplicationException
    {
        private InvalidObjectException() { }
    }
}
