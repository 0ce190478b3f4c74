// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System.Collections.Generic;

namespace Autodesk.Revit.DB
{
    public partial class DirectShape : Element
    {
        private DirectShape(Document document, Category category) : base(document, category) { }

        public string ApplicationId { get; set; }
        public string ApplicationDataId { get; set; }

        // Records a geometry change of this element.
        public void SetShape(IList<GeometryObject> shape) { SetShapeList(shape); }

        // The instance's geometry is one GeometryInstance placed by the transform.
        public static DirectShape CreateElementInstance(Document document, ElementId typeId, ElementId categoryId, string definitionId, Transform transform)
        {
            DirectShape shape = new DirectShape(document, document.Settings.Categories.Get(categoryId));
            shape.m_TypeId = typeId;
            shape.m_Shape = new List<GeometryObject>(CreateGeometryInstance(document, definitionId, transform));
            return shape;
        }

        public static IList<GeometryObject> CreateGeometryInstance(Document document, string definitionId, Transform transform)
        {
            return new List<GeometryObject> { new GeometryInstance(transform) };
        }
    }

    public class DirectShapeType : ElementType
    {
        private DirectShapeType(Document document, Category category) : base(document, category) { }

        public static DirectShapeType Create(Document document, string name, ElementId categoryId)
        {
            return new DirectShapeType(document, document.Settings.Categories.Get(categoryId)) { Name = name };
        }

        // Records a geometry change of the type (not of its instances).
        public void SetShape(IList<GeometryObject> shape) { SetShapeList(shape); }
    }

    public class DirectShapeLibrary
    {
        private readonly Dictionary<string, ElementId> m_Types = new Dictionary<string, ElementId>();

        private DirectShapeLibrary() { }

        // One library per document.
        public static DirectShapeLibrary GetDirectShapeLibrary(Document document)
        {
            return document.Library ?? (document.Library = new DirectShapeLibrary());
        }

        public void AddDefinitionType(string id, ElementId typeId) { m_Types[id] = typeId; }

        // ElementId.InvalidElementId for an unknown id.
        public ElementId FindDefinitionType(string id)
        {
            ElementId typeId;
            return m_Types.TryGetValue(id, out typeId) ? typeId : ElementId.InvalidElementId;
        }
    }
}
