// Stand-in for Autodesk Revit's RevitAPI.dll (transactions, failures, updaters, worksharing): a plain stand-in written from the add-in's calls, not the real assembly.
// A transaction keeps an undo journal in its document: RollBack undoes what was changed since Start.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Transaction : IDisposable
    {
        private readonly Document document;
        private int journalStart;
        private FailureHandlingOptions options = new FailureHandlingOptions();
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public Transaction(Document document) : this(document, "") { }
        public Transaction(Document document, string name) { this.document = document; Name = name; }

        internal string Name { get; private set; }
        public bool HasStarted() => status == TransactionStatus.Started;

        public TransactionStatus Start(string name) { Name = name; return Start(); }

        public TransactionStatus Start()
        {
            if (status == TransactionStatus.Started || document.OpenTransaction != null)
                throw new InvalidOperationException("A transaction is already started in this document.");
            if (string.IsNullOrEmpty(Name)) throw new InvalidOperationException("The transaction has no name.");
            document.OpenTransaction = this;
            journalStart = document.Journal.Count;
            return status = TransactionStatus.Started;
        }

        /// <summary>Lets the failures preprocessor look at the changes, then keeps them.</summary>
        public TransactionStatus Commit()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            // The preprocessor gets an accessor with no failures, and its result is ignored, so
            // Commit here always ends as Committed; in Revit, a preprocessor that returns
            // ProceedWithRollBack makes the transaction roll back instead.
            options.Preprocessor?.PreprocessFailures(new FailuresAccessor());
            document.OpenTransaction = null;
            if (document.OpenGroup == null) document.Journal.Clear();
            return status = TransactionStatus.Committed;
        }

        public TransactionStatus RollBack()
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The transaction has not been started.");
            document.OpenTransaction = null;
            document.Undo(journalStart);
            if (document.OpenGroup == null) document.Journal.Clear();
            return status = TransactionStatus.RolledBack;
        }

        public FailureHandlingOptions GetFailureHandlingOptions() => options;
        public void SetFailureHandlingOptions(FailureHandlingOptions options) { this.options = options; }

        public void Dispose() { if (status == TransactionStatus.Started) RollBack(); }
    }

    public class TransactionGroup : IDisposable
    {
        private readonly Document document;
        private int journalStart;
        private TransactionStatus status = TransactionStatus.Uninitialized;

        public TransactionGroup(Document document, string name) { this.document = document; }

        public TransactionStatus Start()
        {
            // This throws when another group is already open, unlike Revit, where transaction
            // groups can be nested inside one another.
            if (document.OpenGroup != null || document.OpenTransaction != null) throw new InvalidOperationException("A transaction or group is already open.");
            document.OpenGroup = this;
            journalStart = document.Journal.Count;
            return status = TransactionStatus.Started;
        }

        private TransactionStatus End(bool keep)
        {
            if (status != TransactionStatus.Started) throw new InvalidOperationException("The group has not been started.");
            if (document.OpenTransaction != null) throw new InvalidOperationException("A transaction inside the group is still open.");
            if (!keep) document.Undo(journalStart);
            document.OpenGroup = null;
            document.Journal.Clear();
            return status = keep ? TransactionStatus.Committed : TransactionStatus.RolledBack;
        }

        public TransactionStatus Assimilate() => End(true);
        public TransactionStatus RollBack() => End(false);
        public void Dispose() { if (status == TransactionStatus.Started && document.OpenTransaction == null) RollBack(); }
    }

    #region Failures
    public interface IFailuresPreprocessor
    {
        FailureProcessingResult PreprocessFailures(FailuresAccessor failuresAccessor);
    }

    public class FailureHandlingOptions
    {
        internal FailureHandlingOptions() { }
        internal IFailuresPreprocessor Preprocessor { get; private set; }
        public FailureHandlingOptions SetFailuresPreprocessor(IFailuresPreprocessor preprocessor) { Preprocessor = preprocessor; return this; }
    }

    public class FailuresAccessor
    {
        internal FailuresAccessor() { }
        /// <summary>
        /// The message is dropped in this stub, unlike Revit, which posts the failure so that
        /// failure processing sees it when the transaction ends.
        /// </summary>
        public void PostFailure(FailureMessage message) { }
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }
        internal Guid Guid { get; }
        public override bool Equals(object obj) => obj is FailureDefinitionId f && f.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class FailureMessage
    {
        public FailureMessage(FailureDefinitionId id) { }
        /// <summary>
        /// The ids are ignored here, unlike Revit, which records them as the failing elements of
        /// the message.
        /// </summary>
        public FailureMessage SetFailingElements(ICollection<ElementId> idsToMark) { return this; }
    }

    public abstract class FailureResolution { }

    public class DeleteElements : FailureResolution
    {
        internal DeleteElements(Document document, ICollection<ElementId> ids) { }
    }

    public class FailureDefinition
    {
        private readonly Dictionary<FailureResolutionType, (string Caption, Type Class)> resolutions = new Dictionary<FailureResolutionType, (string, Type)>();
        private FailureDefinition() { }

        /// <summary>Registers the definition; an id can be defined once per session.</summary>
        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            var registry = ApplicationServices.Application.GetFailureDefinitionRegistry();
            if (registry.FindFailureDefinition(id) != null) throw new ArgumentException("The failure definition id is already used.", nameof(id));
            var d = new FailureDefinition();
            registry.Definitions[id] = d;
            return d;
        }

        public int AddResolutionType(FailureResolutionType type, string caption, Type classOfResolution) { resolutions[type] = (caption, classOfResolution); return resolutions.Count - 1; }

        public void SetDefaultResolutionType(FailureResolutionType type)
        {
            if (!resolutions.ContainsKey(type)) throw new ArgumentException("The resolution type was not added.", nameof(type));
        }
    }

    public class FailureDefinitionAccessor
    {
        internal FailureDefinitionAccessor() { }
    }

    public class FailureDefinitionRegistry
    {
        internal readonly Dictionary<FailureDefinitionId, FailureDefinition> Definitions = new Dictionary<FailureDefinitionId, FailureDefinition>();
        internal FailureDefinitionRegistry() { }
        public FailureDefinitionAccessor FindFailureDefinition(FailureDefinitionId id)
            => Definitions.ContainsKey(id) ? new FailureDefinitionAccessor() : null;
    }
    #endregion

    #region Updaters
    public class AddInId
    {
        internal AddInId(Guid val) { Guid = val; }
        internal Guid Guid { get; }
        public override bool Equals(object obj) => obj is AddInId a && a.Guid == Guid;
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public class UpdaterId
    {
        public UpdaterId(AddInId addInId, Guid guid) { AddInId = addInId; Guid = guid; }
        internal AddInId AddInId { get; }
        internal Guid Guid { get; }
        public override bool Equals(object obj) => obj is UpdaterId u && u.Guid == Guid && Equals(u.AddInId, AddInId);
        public override int GetHashCode() => Guid.GetHashCode();
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
        ChangePriority GetChangePriority();
        string GetAdditionalInformation();
    }

    public class UpdaterData
    {
        private readonly Document document;
        private readonly ICollection<ElementId> modified;
        internal UpdaterData(Document document, ICollection<ElementId> modifiedElementIds) { this.document = document; modified = modifiedElementIds; }
        public Document GetDocument() => document;
        public ICollection<ElementId> GetModifiedElementIds() => modified.ToList();
    }

    /// <summary>The session's updaters, each registered for some documents.</summary>
    public class UpdaterRegistry
    {
        private static readonly Dictionary<UpdaterId, (IUpdater Updater, HashSet<Document> Documents)> Updaters = new Dictionary<UpdaterId, (IUpdater, HashSet<Document>)>();

        private UpdaterRegistry() { }

        public static void RegisterUpdater(IUpdater updater, Document document)
        {
            UpdaterId id = updater.GetUpdaterId();
            if (IsUpdaterRegistered(id, document)) throw new ArgumentException("The updater is already registered for the document.", nameof(updater));
            if (!Updaters.TryGetValue(id, out var entry)) Updaters[id] = entry = (updater, new HashSet<Document>());
            entry.Documents.Add(document);
        }

        public static void UnregisterUpdater(UpdaterId id, Document document)
        {
            if (!IsUpdaterRegistered(id, document)) throw new ArgumentException("The updater is not registered for the document.", nameof(id));
            Updaters[id].Documents.Remove(document);
            if (Updaters[id].Documents.Count == 0) Updaters.Remove(id);
        }

        public static bool IsUpdaterRegistered(UpdaterId id) => Updaters.ContainsKey(id);
        public static bool IsUpdaterRegistered(UpdaterId id, Document document) => Updaters.TryGetValue(id, out var e) && e.Documents.Contains(document);

        /// <summary>
        /// No trigger is stored in this stub, so an updater's Execute is never called when elements
        /// change, unlike Revit, which runs it on matching changes.
        /// </summary>
        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            if (!IsUpdaterRegistered(id)) throw new ArgumentException("The updater is not registered.", nameof(id));
        }

        /// <summary>
        /// Only the registration check is made here, because this stub keeps no triggers to remove.
        /// </summary>
        public static void RemoveAllTriggers(UpdaterId id)
        {
            if (!IsUpdaterRegistered(id)) throw new ArgumentException("The updater is not registered.", nameof(id));
        }
    }
    #endregion

    public static class WorksharingUtils
    {
        /// <summary>The stand-in's documents are not workshared, so the current user owns everything.</summary>
        public static CheckoutStatus GetCheckoutStatus(Document document, ElementId elementId) => CheckoutStatus.OwnedByCurrentUser;
        public static ModelUpdatesStatus GetModelUpdatesStatus(Document document, ElementId elementId) => ModelUpdatesStatus.CurrentWithCentral;
        public static ICollection<ElementId> CheckoutElements(Document document, ICollection<ElementId> elementsToCheckout)
            => elementsToCheckout.Where(id => document.GetElement(id) != null).ToList();
    }
}
