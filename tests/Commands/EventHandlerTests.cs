/*
 * Tests the handlers that inject RCMR layer geometry into a document and that queue visibility
 * persistence. The constructor writes the test RCMR file, remembers where its geometry records
 * begin, and opens one render graph on it. Dispose closes that graph before deleting the file.
 * DirectShapes lists the shapes a test created and is shared with other test classes. The tests
 * cover direct injection with a transform, the fallback for unknown categories, queued jobs run by
 * Execute, failures reported as dialogs, and queueing visibility once per graph.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Autodesk.TeldeVan.Excalibur.Serialisation;
using Autodesk.TeldeVan.Excalibur.Tests.Rcmr;
using Xunit;
using Localization = Autodesk.TeldeVan.Excalibur.Resources.Localization;

namespace Autodesk.TeldeVan.Excalibur.Tests.Commands
{
    public class EventHandlerTests : IDisposable
    {
        private readonly string m_Path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rcmr");
        private readonly long m_GeometryStart;
        private readonly RcmrRenderGraph m_Graph;
        private readonly Document m_Document = new Document();

        public EventHandlerTests()
        {
            // Write returns the offset where the geometry records begin; the failure test
            // truncates the file just past it.
            m_GeometryStart = RcmrTestFile.Write(m_Path);
            m_Graph = new RcmrRenderGraph(m_Path);
            // The dialog log is static, so it is emptied before every test.
            TaskDialog.Shown.Clear();
        }

        public void Dispose()
        {
            // The graph opened on the file is disposed before the file is deleted.
            m_Graph.Dispose();
            File.Delete(m_Path);
        }

        /// <summary>
        /// The named child of the scene root's "Building" node, cast to a building-element node;
        /// Single throws if the name is missing or repeated.
        /// </summary>
        private RcmrBuildingElementNode layer(string name)
        {
            RenderGraphNode building = m_Graph.SceneRoot.Children.Single(c => c.Name == "Building");
            return (RcmrBuildingElementNode)building.Children.Single(c => c.Name == name);
        }

        /// <summary>
        /// Every DirectShape in the document as a list; internal so ConvertToFamilyCommandTests can
        /// reuse it.
        /// </summary>
        internal static List<DirectShape> DirectShapes(Document document)
        {
            return new FilteredElementCollector(document).WherePasses(new ElementClassFilter(typeof(DirectShape))).ToElements().Cast<DirectShape>().ToList();
        }

        [Fact]
        public void InjectedLayer_BecomesOneElementOfTheCategoryPerObject_PlacedByTheTransform()
        {
            // A translation of 10 along X adds 10 to each vertex, so the first mesh's X values 0,
            // 1, 1 become 10, 11, 11.
            new InjectGeometryEventHandler().AddLayerGeometryToDocument(m_Document, layer("Walls"), "Walls", Transform.CreateTranslation(new XYZ(10, 0, 0)));

            List<DirectShape> shapes = DirectShapes(m_Document);
            // One shape per wall object, in the file's object order, each with the object id as
            // text in ApplicationDataId.
            Assert.Equal(RcmrTestFile.WallObjectIds.Select(id => id.ToString()), shapes.Select(s => s.ApplicationDataId));
            Assert.All(shapes, s => Assert.Equal(BuiltInCategory.OST_Walls, s.Category.BuiltInCategory));
            Assert.All(shapes, s => Assert.Equal("Walls", s.Name));
            var mesh = (Mesh)Assert.Single(shapes[0].get_Geometry(new Options()));
            Assert.Equal(new double[] { 10, 11, 11 }, mesh.Vertices.Select(v => v.X));
            Assert.Empty(TaskDialog.Shown);
        }

        [Fact]
        public void UnknownCategoryNames_FallBackToGenericModels()
        {
            Assert.Equal(BuiltInCategoryMapper.GENERIC_MODELS, BuiltInCategoryMapper.Instance.GetCategoryName("OST_Railings"));

            // "Railings" has no mapping, so the shapes land as generic models.
            new InjectGeometryEventHandler().AddLayerGeometryToDocument(m_Document, layer("Walls"), "Railings", Transform.Identity);

            Assert.All(DirectShapes(m_Document), s => Assert.Equal(BuiltInCategory.OST_GenericModel, s.Category.BuiltInCategory));
            // Two shapes, one for each object of the Walls layer.
            Assert.Equal(2, DirectShapes(m_Document).Count);
        }

        [Fact]
        public void QueuedLayers_AreInjectedOnceWhenTheEventRuns_AndOnesWithoutGeometryAddNothing()
        {
            var handler = new InjectGeometryEventHandler();
            // Queuing only records the job; nothing reaches the document until Execute runs.
            handler.AddJobToQueue(m_Document, layer("Walls"), "Walls", Transform.Identity);
            handler.AddJobToQueue(m_Document, layer("Doors"), "Doors", Transform.Identity);
            Assert.Empty(DirectShapes(m_Document));

            // Each job carries its own document, so an empty UIApplication is enough; the second
            // Execute finds the queue empty and adds nothing more.
            handler.Execute(new UIApplication());
            handler.Execute(new UIApplication());

            // Both shapes come from Walls; the Doors layer adds none.
            Assert.Equal(2, DirectShapes(m_Document).Count);
            Assert.Empty(TaskDialog.Shown);
        }

        [Fact]
        public void Failures_AreReportedAndAddNothing()
        {
            var handler = new InjectGeometryEventHandler();

            // Annotation categories cannot hold model geometry.
            handler.AddLayerGeometryToDocument(m_Document, layer("Walls"), "Generic Annotations", Transform.Identity);
            // A damaged geometry record fails with the reason as the inner exception.
            using (FileStream file = File.OpenWrite(m_Path))
            {
                // Cutting the file four bytes past the start of the geometry leaves a record that
                // cannot be read, so the next injection of this layer fails.
                file.SetLength(m_GeometryStart + 4);
            }
            handler.AddLayerGeometryToDocument(m_Document, layer("Walls"), "Walls", Transform.Identity);

            // Neither call adds a shape; each shows one dialog with the handler's title.
            Assert.Empty(DirectShapes(m_Document));
            Assert.Equal(2, TaskDialog.Shown.Count);
            Assert.All(TaskDialog.Shown, shown => Assert.Equal(Localization.InjectGeometryEventHandler_TaskDialog_Title, shown.Key));
            // Formatting with an empty argument gives the message's fixed opening, so StartsWith
            // matches whatever detail follows it.
            Assert.StartsWith(string.Format(Localization.InjectGeometryEventHandler_Exception_2, ""), TaskDialog.Shown[0].Value);
            string readError = string.Format(Localization.RevitPluginSerialisation_Exception_Load_Error_1, "Walls", m_Path);
            // The load error, naming the layer and the file path, is nested inside the handler's
            // message.
            Assert.StartsWith(string.Format(Localization.InjectGeometryEventHandler_Exception_1, readError, ""), TaskDialog.Shown[1].Value);
        }

        /// <summary>
        /// Persisting itself runs through ReCapMeshRevitApp, which Mono cannot load (WPF field), so
        /// only the queue is tested.
        /// </summary>
        [Fact]
        public void VisibilityJobs_AreQueuedOncePerGraph()
        {
            var handler = new PersistNodeVisibilityEventHandler();
            var other = new RcmrRenderGraph(m_Path);

            // True when the graph is newly queued, false when it is already waiting; another graph
            // on the same file counts as new.
            Assert.True(handler.AddJobToQueue(m_Graph));
            Assert.False(handler.AddJobToQueue(m_Graph));
            Assert.True(handler.AddJobToQueue(other));
            other.Dispose();
        }
    }
}
