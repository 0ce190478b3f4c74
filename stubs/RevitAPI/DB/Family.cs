// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.ApplicationServices;
using Autodesk.Revit.DB.Structure;

namespace Autodesk.Revit.DB
{
    public partial class Document
    {
        private Application m_Application;

        // One application per document unless the host shares one.
        public Application Application
        {
            get { return m_Application ?? (m_Application = new Application()); }
            set { m_Application = value; }
        }

        // The family edited in a family document; null in a project.
        public Family OwnerFamily { get; internal set; }

        public Creation.Document Create { get { return new Creation.Document(this); } }

        // Nothing is written; the path names the family when it is loaded.
        public void SaveAs(string filepath) { PathName = filepath; }

        public bool Close(bool saveModified) { return true; }

        // Loads this family document's family into the target: one type, named after the saved
        // file, whose geometry is that of the family document's DirectShapes.
        public Family LoadFamily(Document targetDocument)
        {
            if (OwnerFamily == null) throw new Exceptions.InvalidOperationException("The document is not a family document.");
            Family family = new Family(targetDocument, OwnerFamily.FamilyCategory.BuiltInCategory) { Name = Path.GetFileNameWithoutExtension(PathName) };
            FamilySymbol symbol = new FamilySymbol(targetDocument, family) { Name = family.Name };
            symbol.m_Shape = Elements.OfType<DirectShape>().Where(e => e.m_Shape != null).SelectMany(e => e.m_Shape).ToList();
            return family;
        }
    }

    public partial class DirectShape
    {
        // Annotation categories, and values that are no category, cannot hold a DirectShape.
        public static bool IsValidCategoryId(ElementId categoryId, Document document)
        {
            BuiltInCategory builtInCategory = (BuiltInCategory)categoryId.Value;
            return Enum.IsDefined(typeof(BuiltInCategory), builtInCategory) && builtInCategory != BuiltInCategory.OST_GenericAnnotation;
        }

        public static DirectShape CreateElement(Document document, ElementId categoryId)
        {
            if (!IsValidCategoryId(categoryId, document)) throw new Exceptions.ArgumentException("The category is not valid for a DirectShape.");
            return new DirectShape(document, document.Settings.Categories.Get(categoryId));
        }
    }

    public class Family : Element
    {
        private readonly List<ElementId> m_SymbolIds = new List<ElementId>();

        internal Family(Document document, BuiltInCategory familyCategory) : base(document, null)
        {
            FamilyCategory = document.Settings.Categories[familyCategory];
        }

        public Category FamilyCategory { get; set; }

        internal List<ElementId> SymbolIds { get { return m_SymbolIds; } }

        public ISet<ElementId> GetFamilySymbolIds() { return new HashSet<ElementId>(m_SymbolIds); }
    }

    public class FamilySymbol : ElementType
    {
        internal FamilySymbol(Document document, Family family) : base(document, family.FamilyCategory)
        {
            Family = family;
            family.SymbolIds.Add(Id);
        }

        public Family Family { get; }
        public bool IsActive { get; private set; }

        public void Activate() { IsActive = true; }
    }

    public class FamilyInstance : Instance
    {
        internal FamilyInstance(Document document, FamilySymbol symbol, Level level) : base(document, symbol.Category)
        {
            m_TypeId = symbol.Id;
            Symbol = symbol;
            LevelId = level == null ? ElementId.InvalidElementId : level.Id;
        }

        public FamilySymbol Symbol { get; }
        public ElementId LevelId { get; }
    }
}

namespace Autodesk.Revit.DB.Structure
{
    public enum StructuralType
    {
        NonStructural = 0
    }
}

namespace Autodesk.Revit.Creation
{
    public class Document
    {
        private readonly DB.Document m_Document;

        internal Document(DB.Document document) { m_Document = document; }

        public DB.FamilyInstance NewFamilyInstance(DB.XYZ location, DB.FamilySymbol symbol, DB.Level level, StructuralType structuralType)
        {
            if (!symbol.IsActive) throw new Exceptions.ArgumentException("The symbol is not active.");
            return new DB.FamilyInstance(m_Document, symbol, level);
        }

        public DB.FamilyInstance NewFamilyInstance(DB.XYZ location, DB.FamilySymbol symbol, StructuralType structuralType)
        {
            return NewFamilyInstance(location, symbol, null, structuralType);
        }
    }
}

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        // Host: the folder of the installed family templates.
        public string FamilyTemplatePath { get; set; } = string.Empty;

        // The template is not read: the new family is a Generic Model.
        public DB.Document NewFamilyDocument(string templateFileName)
        {
            DB.Document document = new DB.Document { IsFamilyDocument = true, Application = this };
            document.OwnerFamily = new DB.Family(document, DB.BuiltInCategory.OST_GenericModel);
            return document;
        }
    }
}
