using System;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace Autodesk.TeldeVan.Excalibur.Tests.Commands
{
    public class CommandAvailabilityTests
    {
        /// <summary>
        /// Revit finds each button's availability class by its full name, as below. The licensing
        /// stand-in refuses, so none of them is available even with a document, linked-looking
        /// content and a selected DirectShape.
        /// </summary>
        [Theory]
        [InlineData("ShowAllCommand")]
        [InlineData("HideAllCommand")]
        [InlineData("ToggleDockingPanelVisibilityCommand")]
        [InlineData("ResetTransformCommand")]
        [InlineData("ImportTransformCommand")]
        [InlineData("ExportTransformCommand")]
        [InlineData("AddToDocumentCommand")]
        [InlineData("ConvertToFamilyCommand")]
        public void LicenceGatedCommands_AreUnavailableWithoutALicence(string className)
        {
            // The plug-in namespace is joined to the class name; passing true makes a misspelt
            // name throw instead of returning null, so a wrong entry fails the test at once.
            Type type = typeof(CommandUtil).Assembly.GetType("Autodesk.TeldeVan.Excalibur." + className, true);
            var document = new Document();
            var uiDocument = new UIDocument(document);
            // The category id is the enum value cast to long, so the shape is a generic model.
            DirectShape shape = DirectShape.CreateElement(document, new ElementId((long)BuiltInCategory.OST_GenericModel));
            uiDocument.Selection.SetElementIds(new[] { shape.Id });
            var application = new UIApplication { ActiveUIDocument = uiDocument };

            Assert.True(type.IsPublic);
            // Activator.CreateInstance needs a public parameterless constructor; the same class is
            // then cast both to a command and to its own availability check.
            Assert.IsAssignableFrom<IExternalCommand>(Activator.CreateInstance(type));
            var availability = (IExternalCommandAvailability)Activator.CreateInstance(type);
            Assert.False(availability.IsCommandAvailable(application, new CategorySet()));
        }

        [Fact]
        public void RefreshView_NeedsOnlyADocument_AndRedrawsItsViews()
        {
            var command = new RefreshViewCommand();
            var uiDocument = new UIDocument(new Document());
            var application = new UIApplication { ActiveUIDocument = uiDocument };
            string message = null;

            // A UIApplication with no active document gives false.
            Assert.False(command.IsCommandAvailable(new UIApplication(), new CategorySet()));
            Assert.True(command.IsCommandAvailable(application, new CategorySet()));
            Assert.Equal(Result.Succeeded, command.Execute(new ExternalCommandData(application), ref message, new ElementSet()));
            Assert.Equal(1, uiDocument.UpdateAllOpenViewsCount);
        }
    }
}
