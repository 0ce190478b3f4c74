// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class Transaction : IDisposable
    {
        private readonly Document m_Document;
        private bool m_Started;

        /// <summary>
        /// The name is dropped in this stub, while Revit keeps it as the transaction's name.
        /// </summary>
        public Transaction(Document document, string name) { m_Document = document; }

        /// <summary>
        /// This stub does not check for an already started transaction, while Revit throws when
        /// Start is called on a transaction that is already started.
        /// </summary>
        public TransactionStatus Start()
        {
            m_Document.StartTransaction();
            m_Started = true;
            return TransactionStatus.Started;
        }

        // Runs the triggered updaters.
        public TransactionStatus Commit()
        {
            if (!m_Started) throw new Exceptions.InvalidOperationException("The transaction has not been started.");
            m_Started = false;
            m_Document.CommitTransaction();
            return TransactionStatus.Committed;
        }

        public void Dispose()
        {
            if (m_Started) m_Document.EndTransaction();
            m_Started = false;
        }
    }

    public class ChangeType
    {
        internal enum Kind { Addition, Deletion, Geometry, Parameter }

        private readonly Kind m_Kind;
        private readonly long m_ParameterKey;

        internal ChangeType(Kind kind, long parameterKey) { m_Kind = kind; m_ParameterKey = parameterKey; }

        public override bool Equals(object obj) { return obj is ChangeType other && other.m_Kind == m_Kind && other.m_ParameterKey == m_ParameterKey; }
        public override int GetHashCode() { return ((int)m_Kind * 397) ^ m_ParameterKey.GetHashCode(); }
    }

    public interface IUpdater
    {
        void Execute(UpdaterData data);
        string GetAdditionalInformation();
        ChangePriority GetChangePriority();
        UpdaterId GetUpdaterId();
        string GetUpdaterName();
    }

    public class AddInId
    {
        private readonly Guid m_Guid;

        public AddInId(Guid guid) { m_Guid = guid; }

        public override bool Equals(object obj) { return obj is AddInId other && other.m_Guid == m_Guid; }
        public override int GetHashCode() { return m_Guid.GetHashCode(); }
    }

    public class UpdaterId
    {
        private readonly AddInId m_AddInId;
        private readonly Guid m_Guid;

        public UpdaterId(AddInId addInId, Guid guid) { m_AddInId = addInId; m_Guid = guid; }

        public override bool Equals(object obj) { return obj is UpdaterId other && Equals(other.m_AddInId, m_AddInId) && other.m_Guid == m_Guid; }
        public override int GetHashCode() { return m_Guid.GetHashCode(); }
    }

    public static class UpdaterRegistry
    {
        private class Trigger
        {
            public UpdaterId UpdaterId;
            public ChangeType ChangeType;
            public ElementFilter Filter;
            public Document Document;
            public HashSet<ElementId> Ids;

            public bool Matches(UpdaterId updaterId, Document document, Element element, ChangeType changeType)
            {
                return UpdaterId.Equals(updaterId) && ChangeType.Equals(changeType)
                    && (Filter != null ? Filter.Passes(element) : Document == document && Ids.Contains(element.Id));
            }
        }

        private static readonly List<IUpdater> s_Updaters = new List<IUpdater>();
        private static readonly List<Trigger> s_Triggers = new List<Trigger>();

        // Static, as in the host: tests unregister their updaters.
        // The host refuses a second registration of an id; here it replaces the first and drops its triggers.
        public static void RegisterUpdater(IUpdater updater)
        {
            UnregisterUpdater(updater.GetUpdaterId());
            lock (s_Triggers) s_Updaters.Add(updater);
        }

        public static void UnregisterUpdater(UpdaterId id)
        {
            lock (s_Triggers)
            {
                s_Updaters.RemoveAll(u => u.GetUpdaterId().Equals(id));
                s_Triggers.RemoveAll(t => t.UpdaterId.Equals(id));
            }
        }

        public static void AddTrigger(UpdaterId id, ElementFilter filter, ChangeType change)
        {
            lock (s_Triggers) s_Triggers.Add(new Trigger { UpdaterId = id, ChangeType = change, Filter = filter });
        }

        public static void AddTrigger(UpdaterId id, Document document, ICollection<ElementId> elementIds, ChangeType change)
        {
            lock (s_Triggers) s_Triggers.Add(new Trigger { UpdaterId = id, ChangeType = change, Document = document, Ids = new HashSet<ElementId>(elementIds) });
        }

        // Called by Transaction.Commit: each updater gets the changes its triggers match.
        internal static void Dispatch(Document document, IList<ElementId> added, IDictionary<ElementId, Element> deleted, IDictionary<ElementId, HashSet<ChangeType>> modified)
        {
            List<IUpdater> updaters;
            List<Trigger> triggers;
            lock (s_Triggers) { updaters = s_Updaters.ToList(); triggers = s_Triggers.ToList(); }
            // In this stub updaters run in registration order and GetChangePriority is never read,
            // while Revit orders their execution by change priority.
            foreach (IUpdater updater in updaters)
            {
                UpdaterId id = updater.GetUpdaterId();
                Func<Element, ChangeType, bool> matches = (e, c) => triggers.Any(t => t.Matches(id, document, e, c));
                ChangeType addition = Element.GetChangeTypeElementAddition();
                ChangeType deletion = Element.GetChangeTypeElementDeletion();
                UpdaterData data = new UpdaterData(document);
                foreach (ElementId addedId in added)
                {
                    Element element = document.GetElement(addedId);
                    if (element != null && matches(element, addition)) data.Add(data.m_Added, addedId, addition);
                }
                foreach (KeyValuePair<ElementId, Element> pair in deleted)
                {
                    if (matches(pair.Value, deletion)) data.Add(data.m_Deleted, pair.Key, deletion);
                }
                foreach (KeyValuePair<ElementId, HashSet<ChangeType>> pair in modified)
                {
                    Element element = document.GetElement(pair.Key);
                    if (element == null) continue;
                    foreach (ChangeType change in pair.Value.Where(c => matches(element, c))) data.Add(data.m_Modified, pair.Key, change);
                }
                if (data.m_Added.Count + data.m_Deleted.Count + data.m_Modified.Count > 0) updater.Execute(data);
            }
        }
    }

    public class UpdaterData
    {
        private readonly Document m_Document;
        private readonly Dictionary<ElementId, HashSet<ChangeType>> m_Triggered = new Dictionary<ElementId, HashSet<ChangeType>>();
        internal readonly List<ElementId> m_Added = new List<ElementId>();
        internal readonly List<ElementId> m_Deleted = new List<ElementId>();
        internal readonly List<ElementId> m_Modified = new List<ElementId>();

        internal UpdaterData(Document document) { m_Document = document; }

        internal void Add(List<ElementId> ids, ElementId id, ChangeType change)
        {
            HashSet<ChangeType> changes;
            if (!m_Triggered.TryGetValue(id, out changes)) m_Triggered[id] = changes = new HashSet<ChangeType>();
            if (!ids.Contains(id)) ids.Add(id);
            changes.Add(change);
        }

        public Document GetDocument() { return m_Document; }
        public ICollection<ElementId> GetAddedElementIds() { return m_Added.ToList(); }
        public ICollection<ElementId> GetDeletedElementIds() { return m_Deleted.ToList(); }
        public ICollection<ElementId> GetModifiedElementIds() { return m_Modified.ToList(); }

        public bool IsChangeTriggered(ElementId id, ChangeType changeType)
        {
            HashSet<ChangeType> changes;
            return m_Triggered.TryGetValue(id, out changes) && changes.Contains(changeType);
        }
    }

    public class FailureDefinitionId
    {
        public FailureDefinitionId(Guid guid) { Guid = guid; }

        public Guid Guid { get; }

        public override bool Equals(object obj) { return obj is FailureDefinitionId other && other.Guid == Guid; }
        public override int GetHashCode() { return Guid.GetHashCode(); }
    }

    public class FailureDefinition
    {
        private FailureDefinition() { }

        /// <summary>
        /// This stub ignores all three arguments and registers nothing, so a reused id does not
        /// throw; Revit registers the definition under its id and rejects an id that is already in
        /// use.
        /// </summary>
        public static FailureDefinition CreateFailureDefinition(FailureDefinitionId id, FailureSeverity severity, string messageString)
        {
            return new FailureDefinition();
        }
    }

    public class FailureMessage
    {
        private readonly FailureDefinitionId m_Id;
        private readonly List<ElementId> m_FailingElements = new List<ElementId>();

        public FailureMessage(FailureDefinitionId id) { m_Id = id; }

        public FailureMessage SetFailingElement(ElementId id)
        {
            m_FailingElements.Clear();
            m_FailingElements.Add(id);
            return this;
        }

        public FailureDefinitionId GetFailureDefinitionId() { return m_Id; }
        public ICollection<ElementId> GetFailingElements() { return m_FailingElements.ToList(); }
    }

    public class FailureMessageKey
    {
        internal FailureMessageKey() { }
    }
}
