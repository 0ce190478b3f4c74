// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public abstract class ElementFilter
    {
        internal ElementFilter() { }

        internal abstract bool Passes(Element element);
    }

    public class ElementClassFilter : ElementFilter
    {
        private readonly Type m_Type;

        public ElementClassFilter(Type type) { m_Type = type; }

        internal override bool Passes(Element element) { return m_Type.IsInstanceOfType(element); }
    }

    public class ElementCategoryFilter : ElementFilter
    {
        private readonly BuiltInCategory m_Category;

        public ElementCategoryFilter(BuiltInCategory category) { m_Category = category; }

        internal override bool Passes(Element element) { return element.Category != null && element.Category.BuiltInCategory == m_Category; }
    }

    public class LogicalAndFilter : ElementFilter
    {
        private readonly ElementFilter m_First;
        private readonly ElementFilter m_Second;

        public LogicalAndFilter(ElementFilter first, ElementFilter second) { m_First = first; m_Second = second; }

        internal override bool Passes(Element element) { return m_First.Passes(element) && m_Second.Passes(element); }
    }

    public class FilteredElementCollector
    {
        private readonly Document m_Document;
        private readonly List<ElementFilter> m_Filters = new List<ElementFilter>();

        public FilteredElementCollector(Document document) { m_Document = document; }

        public FilteredElementCollector WherePasses(ElementFilter filter)
        {
            m_Filters.Add(filter);
            return this;
        }

        /// <summary>
        /// With no filter applied, this returns every element in id order; the host's collector
        /// throws instead when no filter has been applied.
        /// </summary>
        public IList<Element> ToElements() { return m_Document.Elements.Where(e => m_Filters.All(f => f.Passes(e))).ToList(); }
    }
}
