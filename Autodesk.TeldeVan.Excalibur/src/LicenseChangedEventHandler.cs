using Autodesk.Revit.UI;

using Autodesk.TeldeVan.Excalibur.Licensing;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// Carries a licence change into Revit's API context: the licence callback stores the event
    /// and raises the external event, and Execute hands it to the application.
    /// </summary>
    public class LicenseChangedEventHandler : IExternalEventHandler
    {
        public LicenseChangedEventArgs Event { get; set; }

        public void Execute(UIApplication app)
        {
            ReCapMeshRevitApp.HandleLicenseChangedEvent(Event);
        }

        public string GetName()
        {
            return "LicenseChangedEventHandler";
        }
    }
}
