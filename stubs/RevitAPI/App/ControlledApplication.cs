// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class ControlledApplication
    {
        public event EventHandler<ApplicationInitializedEventArgs> ApplicationInitialized;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<DocumentSavingAsEventArgs> DocumentSavingAs;
        public event EventHandler<LinkedResourceOpeningEventArgs> LinkedResourceOpening;
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;

        public string VersionNumber { get; set; } = "2024";
        public string VersionName { get; set; } = "Autodesk Revit 2024";
        public string VersionBuild { get; set; } = "24.0.0.0";

        // Host: raise each event.
        public void RaiseApplicationInitialized() { ApplicationInitialized?.Invoke(this, new ApplicationInitializedEventArgs()); }
        public void RaiseDocumentOpened(Document document) { DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document)); }
        public void RaiseDocumentClosing(Document document) { DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document)); }
        public void RaiseDocumentSavingAs(Document document, string pathName) { DocumentSavingAs?.Invoke(this, new DocumentSavingAsEventArgs(document, pathName)); }
        public void RaiseLinkedResourceOpening() { LinkedResourceOpening?.Invoke(this, new LinkedResourceOpeningEventArgs()); }
        public void RaiseDocumentChanged(DocumentChangedEventArgs args) { DocumentChanged?.Invoke(this, args); }
    }
}
