// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections.Generic;

namespace Autodesk.Revit.DB.Events
{
    public class ApplicationInitializedEventArgs : EventArgs
    {
    }

    public class DocumentOpenedEventArgs : EventArgs
    {
        public DocumentOpenedEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class DocumentClosingEventArgs : EventArgs
    {
        public DocumentClosingEventArgs(Document document) { Document = document; }

        public Document Document { get; }
    }

    public class DocumentSavingAsEventArgs : EventArgs
    {
        public DocumentSavingAsEventArgs(Document document, string pathName) { Document = document; PathName = pathName; }

        public Document Document { get; }
        public string PathName { get; }
    }

    public class LinkedResourceOpeningEventArgs : EventArgs
    {
    }

    /// <summary>
    /// The host's arguments also report the names of the transactions behind the change, which this
    /// stub leaves out.
    /// </summary>
    public class DocumentChangedEventArgs : EventArgs
    {
        private readonly Document m_Document;
        private readonly ICollection<ElementId> m_Added;
        private readonly ICollection<ElementId> m_Deleted;
        private readonly ICollection<ElementId> m_Modified;

        public DocumentChangedEventArgs(Document document, UndoOperation operation, ICollection<ElementId> added, ICollection<ElementId> deleted, ICollection<ElementId> modified)
        {
            m_Document = document;
            Operation = operation;
            m_Added = added;
            m_Deleted = deleted;
            m_Modified = modified;
        }

        public UndoOperation Operation { get; }

        public Document GetDocument() { return m_Document; }
        public ICollection<ElementId> GetAddedElementIds() { return m_Added; }
        public ICollection<ElementId> GetDeletedElementIds() { return m_Deleted; }
        public ICollection<ElementId> GetModifiedElementIds() { return m_Modified; }
    }
}
