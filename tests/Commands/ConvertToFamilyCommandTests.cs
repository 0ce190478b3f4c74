/*
 * Exercises ConvertToFamilyCommand.CreateFamily on a DirectShape built from a test RCMR file. The
 * constructor writes that file to a temporary path and opens its render graph. It injects the
 * "Walls" layer under the Furniture category and keeps the first shape made; Dispose deletes the
 * file. The tests check the new family's name, category and geometry, and the instance's symbol
 * and level. They also check whether the source element is removed or kept, and that an element
 * without geometry is reported in a dialog and loads no family.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Autodesk.TeldeVan.Excalibur.Tests.Rcmr;
using Xunit;
using Localization = Autodesk.TeldeVan.Excalibur.Resources.Localization;

namespace Autodesk.TeldeVan.Excalibur.Tests.Commands
{
    public class ConvertToFamilyCommandTests : IDisposable
    {
        private const string Template = "Metric Generic Model.rft";
        /// <summary>
        /// A new GUID per test, since xUnit builds a fresh class instance for each test, so no two
        /// tests share the file.
        /// </summary>
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rcmr");
        private readonly Document m_Document = new Document();
        private readonly DirectShape m_Shape;

        /// <summary>
        /// The first object of the test model's "Walls" layer, added to the document as Furniture.
        /// </summary>
        public ConvertToFamilyCommandTests()
        {
            RcmrTestFile.Write(m_Path);
            // The graph is disposed once the layer is injected; later steps work only on the
            // document.
            using (var graph = new RcmrRenderGraph(m_Path))
            {
                RenderGraphNode building = graph.SceneRoot.Children.Single(c => c.Name == "Building");
                var walls = (RcmrBuildingElementNode)building.Children.Single(c => c.Name == "Walls");
                new InjectGeometryEventHandler().AddLayerGeometryToDocument(m_Document, walls, "Furniture", Transform.Identity);
            }
            m_Shape = EventHandlerTests.DirectShapes(m_Document).First();
            // TaskDialog.Shown is static, so it is cleared after setup and then holds only the
            // dialogs raised by the test itself.
            TaskDialog.Shown.Clear();
        }

        public void Dispose()
        {
            File.Delete(m_Path);
        }

        /// <summary>
        /// Every Family element in the document, found through a class filter.
        /// </summary>
        private static Family[] families(Document document)
        {
            return new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(Family))).ToElements().Cast<Family>().ToArray();
        }

        [Fact]
        public void Family_HoldsTheModelSurface_AndItsInstanceReplacesTheElement()
        {
            var level = new Level(m_Document, "Level 1");
            // Read before the call, because this call removes the shape from the document.
            GeometryObject[] surface = m_Shape.get_Geometry(new Options()).ToArray();

            // Furniture is expected on the family because the constructor injected the shape under
            // that category.
            FamilyInstance instance = ConvertToFamilyCommand.CreateFamily(m_Document, m_Shape, Template, "Wall Mesh", true, level, true);

            Family family = Assert.Single(families(m_Document));
            Assert.Equal("Wall Mesh", family.Name);
            Assert.Equal(BuiltInCategory.OST_Furniture, family.FamilyCategory.BuiltInCategory);
            Assert.Same(family, instance.Symbol.Family);
            // Assert.Equal compares the arrays element by element with the geometry the shape had
            // before conversion.
            Assert.Equal(surface, instance.Symbol.get_Geometry(new Options()));
            Assert.Equal(level.Id, instance.LevelId);
            Assert.Null(m_Document.GetElement(m_Shape.Id));
            Assert.Empty(TaskDialog.Shown);
        }

        [Fact]
        public void KeepingTheElement_LeavesItInTheDocument()
        {
            // With both flags false and no level, the source shape stays in the document.
            ConvertToFamilyCommand.CreateFamily(m_Document, m_Shape, Template, "Mesh", false, null, false);

            Assert.Same(m_Shape, m_Document.GetElement(m_Shape.Id));
        }

        [Fact]
        public void ElementWithoutGeometry_IsReported_AndLoadsNoFamily()
        {
            // Same category as the injected shape, but no geometry is ever added to it.
            DirectShape empty = DirectShape.CreateElement(m_Document, m_Shape.Category.Id);

            Assert.Null(ConvertToFamilyCommand.CreateFamily(m_Document, empty, Template, "Mesh", true, null, true));

            Assert.Empty(families(m_Document));
            // The failed conversion leaves the empty shape in place.
            Assert.NotNull(m_Document.GetElement(empty.Id));
            // Exactly one dialog is shown, and its text is the localized error; its title is not
            // checked.
            Assert.Equal(Localization.ConvertToFamilyCommand_Error_4, Assert.Single(TaskDialog.Shown).Value);
        }
    }
}
