// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class ElementId
    {
        public static ElementId InvalidElementId { get { return new ElementId(-1); } }

        public ElementId(long value) { Value = value; }

        public long Value { get; }

        public override bool Equals(object obj) { return obj is ElementId other && other.Value == Value; }
        public override int GetHashCode() { return Value.GetHashCode(); }
        public override string ToString() { return Value.ToString(); }
    }

    // Reference identity, so the same document is one dictionary key wherever it is reached from.
    public partial class Document
    {
        private readonly Dictionary<ElementId, Element> m_Elements = new Dictionary<ElementId, Element>();
        private long m_NextId = 1000;
        private bool m_TransactionOpen;
        private bool m_InUpdaters;
        // Changes recorded while a transaction is open; Commit hands them to the updaters.
        private readonly List<ElementId> m_Added = new List<ElementId>();
        private readonly Dictionary<ElementId, Element> m_Deleted = new Dictionary<ElementId, Element>();
        private readonly Dictionary<ElementId, HashSet<ChangeType>> m_Modified = new Dictionary<ElementId, HashSet<ChangeType>>();

        // Host: the host creates documents.
        public Document(string pathName = "")
        {
            PathName = pathName;
            Settings = new Settings();
            ActiveProjectLocation = new ProjectLocation(this);
        }

        public string PathName { get; set; }
        public bool IsFamilyDocument { get; set; }
        public bool IsModelInCloud { get; set; }
        public Settings Settings { get; }
        public ProjectLocation ActiveProjectLocation { get; }

        // Host: every failure posted, in order.
        public List<FailureMessage> PostedFailures { get; } = new List<FailureMessage>();

        internal DirectShapeLibrary Library { get; set; }
        internal IEnumerable<Element> Elements { get { return m_Elements.Values.OrderBy(e => e.Id.Value); } }

        public Element GetElement(ElementId id)
        {
            Element element;
            return m_Elements.TryGetValue(id, out element) ? element : null;
        }

        // Deleting a type deletes its instances too.
        public ICollection<ElementId> Delete(ElementId elementId)
        {
            // The host throws when a document is changed with no transaction open; this stub
            // deletes at any time, and outside a transaction the deletion is simply not recorded
            // for the updaters.
            if (elementId == null || !m_Elements.ContainsKey(elementId)) throw new Exceptions.ArgumentException("The element does not exist in the document.");
            List<ElementId> deleted = new List<ElementId> { elementId };
            // Only elements whose type id is the deleted one go with it; the host also deletes
            // other elements that depend on the deleted one and reports all of them in the
            // returned ids.
            deleted.AddRange(m_Elements.Values.Where(e => elementId.Equals(e.GetTypeId())).Select(e => e.Id));
            foreach (ElementId id in deleted)
            {
                Element element = m_Elements[id];
                m_Elements.Remove(id);
                if (!Recording) continue;
                m_Modified.Remove(id);
                if (!m_Added.Remove(id)) m_Deleted[id] = element;
            }
            return deleted;
        }

        public FailureMessageKey PostFailure(FailureMessage message)
        {
            // The message is only stored in order; unlike the host, nothing is resolved at commit
            // and an error never rolls the transaction back.
            PostedFailures.Add(message);
            return new FailureMessageKey();
        }

        private bool Recording { get { return m_TransactionOpen && !m_InUpdaters; } }

        internal ElementId Add(Element element)
        {
            ElementId id = new ElementId(m_NextId++);
            m_Elements[id] = element;
            if (Recording) m_Added.Add(id);
            return id;
        }

        internal void RecordChange(Element element, ChangeType changeType)
        {
            if (!Recording || !m_Elements.ContainsKey(element.Id) || m_Added.Contains(element.Id)) return;
            HashSet<ChangeType> changes;
            if (!m_Modified.TryGetValue(element.Id, out changes)) m_Modified[element.Id] = changes = new HashSet<ChangeType>();
            changes.Add(changeType);
        }

        internal void StartTransaction()
        {
            if (m_TransactionOpen || m_InUpdaters) throw new Exceptions.InvalidOperationException("Starting a new transaction is not permitted.");
            m_TransactionOpen = true;
        }

        // Runs the updaters on the recorded changes; what they change is applied, not dispatched again.
        internal void CommitTransaction()
        {
            m_InUpdaters = true;
            try
            {
                UpdaterRegistry.Dispatch(this, m_Added.ToList(), new Dictionary<ElementId, Element>(m_Deleted), m_Modified.ToDictionary(p => p.Key, p => p.Value));
            }
            finally
            {
                m_InUpdaters = false;
                EndTransaction();
            }
        }

        // Without Commit the changes stay in place (no roll-back) and are not dispatched.
        internal void EndTransaction()
        {
            m_TransactionOpen = false;
            m_Added.Clear();
            m_Deleted.Clear();
            m_Modified.Clear();
        }
    }

    public class Settings
    {
        internal Settings() { Categories = new Categories(); }

        public Categories Categories { get; }
    }

    public class Categories
    {
        private readonly Dictionary<BuiltInCategory, Category> m_Categories = new Dictionary<BuiltInCategory, Category>();

        internal Categories() { }

        public Category this[BuiltInCategory builtInCategory]
        {
            get
            {
                Category category;
                if (!m_Categories.TryGetValue(builtInCategory, out category)) m_Categories[builtInCategory] = category = new Category(builtInCategory);
                return category;
            }
        }

        internal Category Get(ElementId categoryId) { return this[(BuiltInCategory)categoryId.Value]; }
    }

    public class Category
    {
        internal Category(BuiltInCategory builtInCategory) { BuiltInCategory = builtInCategory; }

        public ElementId Id { get { return new ElementId((long)BuiltInCategory); } }
        public BuiltInCategory BuiltInCategory { get; }
        public string Name { get { return LabelUtils.GetLabelFor(BuiltInCategory); } }
    }

    public class Element
    {
        private readonly Dictionary<BuiltInParameter, Parameter> m_Parameters = new Dictionary<BuiltInParameter, Parameter>();
        internal ElementId m_TypeId;
        internal List<GeometryObject> m_Shape;

        internal Element(Document document, Category category)
        {
            Document = document;
            Category = category;
            Id = document.Add(this);
        }

        public ElementId Id { get; }
        public string Name { get; set; }
        public Category Category { get; }
        public Document Document { get; }

        public ElementId GetTypeId() { return m_TypeId ?? ElementId.InvalidElementId; }
        public ElementId TypeId { get { return GetTypeId(); } }

        public Parameter get_Parameter(BuiltInParameter parameterId)
        {
            Parameter parameter;
            // The host returns null for a parameter the element does not have; this stub makes one
            // for any id asked for, so the result is never null.
            if (!m_Parameters.TryGetValue(parameterId, out parameter)) m_Parameters[parameterId] = parameter = new Parameter(this, parameterId);
            return parameter;
        }

        // Null for elements without geometry, as in the host.
        public GeometryElement get_Geometry(Options options) { return m_Shape == null ? null : new GeometryElement(m_Shape); }

        public static ChangeType GetChangeTypeElementAddition() { return new ChangeType(ChangeType.Kind.Addition, 0); }
        public static ChangeType GetChangeTypeElementDeletion() { return new ChangeType(ChangeType.Kind.Deletion, 0); }
        public static ChangeType GetChangeTypeGeometry() { return new ChangeType(ChangeType.Kind.Geometry, 0); }
        public static ChangeType GetChangeTypeParameter(Parameter parameter)
        {
            return new ChangeType(ChangeType.Kind.Parameter, parameter == null ? long.MinValue : (long)parameter.Definition);
        }

        internal void SetShapeList(IList<GeometryObject> shape)
        {
            m_Shape = shape.ToList();
            Document.RecordChange(this, GetChangeTypeGeometry());
        }
    }

    public class Parameter
    {
        private readonly Element m_Element;
        private string m_Value;

        internal Parameter(Element element, BuiltInParameter definition) { m_Element = element; Definition = definition; }

        internal BuiltInParameter Definition { get; }

        public bool Set(string value)
        {
            // This stub stores any value and always returns true, with no transaction needed; in
            // the host, a change made outside a transaction throws.
            m_Value = value;
            m_Element.Document.RecordChange(m_Element, Element.GetChangeTypeParameter(this));
            return true;
        }

        public string AsValueString() { return m_Value; }
    }

    public class ElementType : Element
    {
        internal ElementType(Document document, Category category) : base(document, category) { }
    }

    public class Instance : Element
    {
        internal Transform m_Transform = Transform.Identity;

        internal Instance(Document document, Category category) : base(document, category) { }

        public Transform GetTransform() { return new Transform(m_Transform); }
    }

    public class ProjectLocation : Instance
    {
        internal ProjectLocation(Document document) : base(document, null) { }
    }

    public class Level : Element
    {
        // Host: levels are made by the host.
        public Level(Document document, string name) : base(document, null) { Name = name; }
    }

    public class View : Element
    {
        // Host: views are made by the host.
        public View(Document document) : base(document, null) { }
    }
}
