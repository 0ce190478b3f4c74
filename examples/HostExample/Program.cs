using System;
using System.Collections.Generic;
using System.IO;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace Autodesk.TeldeVan.Excalibur.Examples
{
    /// <summary>
    /// Plays the host through its stand-in (stubs/RevitAPI): starts the plug-in, opens a document
    /// that links the model file given on the command line, shows the ribbon's state and shuts the
    /// plug-in down.
    /// </summary>
    internal static class Program
    {
        // The host calls the plug-in on its single-threaded UI thread, which WPF needs.
        [STAThread]
        private static int Main(string[] args)
        {
            if (args.Length != 1)
            {
                Console.Error.WriteLine("usage: HostExample <model file, e.g. model.rcmr>");
                return 2;
            }

            // The host loads the application class named in the add-in manifest.
            UIControlledApplication application = new UIControlledApplication();
            ReCapMeshRevitApp plugin = new ReCapMeshRevitApp();
            Console.WriteLine("OnStartup: " + plugin.OnStartup(application));

            Document document = openDocument(Path.GetFullPath(args[0]));
            UIApplication uiApplication = new UIApplication(application);
            uiApplication.ActiveUIDocument = new UIDocument(document);
            ExternalEvent.HostApplication = uiApplication;

            application.ControlledApplication.RaiseDocumentOpened(document);
            application.RaiseViewActivated(new ViewActivatedEventArgs(document));

            foreach (KeyValuePair<string, string> dialog in TaskDialog.Shown)
            {
                Console.WriteLine("Dialog: " + dialog.Key + ": " + dialog.Value);
            }
            foreach (string tabName in application.RibbonTabNames)
            {
                foreach (RibbonPanel panel in application.GetRibbonPanels(tabName))
                {
                    Console.WriteLine("Panel " + tabName + "/" + panel.Name + ": " + state(panel.Visible, panel.Enabled));
                    foreach (RibbonItem item in panel.GetItems())
                    {
                        Console.WriteLine("  " + (item.ItemText ?? item.Name) + ": " + state(item.Visible, item.Enabled));
                    }
                }
            }

            Console.WriteLine("OnShutdown: " + plugin.OnShutdown(application));
            return 0;
        }

        /// <summary>
        /// The document as the host reads it from a project saved with the model linked: it holds
        /// the plug-in's bounding box, a DirectShape instance of a DirectShapeType in the plug-in's
        /// category, carrying the plug-in's application id and data.
        /// </summary>
        private static Document openDocument(string modelPath)
        {
            Document document = new Document();
            ElementId categoryId = new ElementId((long)BuiltInCategory.OST_Coordination_Model);
            DirectShapeType boundingBoxType = DirectShapeType.Create(document, modelPath, categoryId);
            DirectShape boundingBox = DirectShape.CreateElementInstance(document, boundingBoxType.Id, categoryId, modelPath, Transform.Identity);
            boundingBox.ApplicationId = "Excalibur_BoundingBox";
            boundingBox.ApplicationDataId = "<ReCapMeshBoundingBox><File Path=\"" + System.Security.SecurityElement.Escape(modelPath)
                + "\" /><CoordinationModel FileType=\"Rcmr\" Positioning=\"BySharedCoordinates\" /></ReCapMeshBoundingBox>";
            return document;
        }

        private static string state(bool visible, bool enabled)
        {
            return (visible ? "shown" : "hidden") + ", " + (enabled ? "enabled" : "disabled");
        }
    }
}
