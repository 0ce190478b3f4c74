/*
 * Tests how BoundingBoxManager stores coordination models as DirectShape boxes and reads them
 * back. Each test builds a manager on a fresh UIControlledApplication. Dispose shuts the manager
 * down and unregisters its updater, which is why the class runs in a non-parallel collection.
 * CreateBox makes every box with the same outline, and Restore reads a model back through
 * CoordinationModelPersistor. The tests cover file paths, types and positioning, relative paths
 * after Save As or a move, node visibility, CSV transforms, which boxes count as the plug-in's,
 * and reports for boxes changed by hand.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.TeldeVan.Excalibur.Rcmr;
using Autodesk.TeldeVan.Excalibur.Tests.Rcmr;
using Xunit;

namespace Autodesk.TeldeVan.Excalibur.Tests.Persistence
{
    /// <summary>
    /// Tests that register a BoundingBoxManager with the host's process-wide updater registry run
    /// apart from the others, and unregister it afterwards.
    /// </summary>
    [CollectionDefinition("Updaters", DisableParallelization = true)]
    public class UpdatersCollection { }

    [Collection("Updaters")]
    public class BoundingBoxPersistenceTests : IDisposable
    {
        /// <summary>
        /// No test writes a file here; it only gives paths for documents and models.
        /// </summary>
        private static readonly string Root = Path.Combine(Path.GetTempPath(), "excalibur-persistence");
        private static readonly char Sep = Path.DirectorySeparatorChar;
        /// <summary>
        /// Used in the last test to rename a box's model path by hand.
        /// </summary>
        private const BuiltInParameter ModelPathParameter = (BuiltInParameter)(-1154675);

        private readonly UIControlledApplication m_Application = new UIControlledApplication();
        private readonly BoundingBoxManager m_Manager;
        private readonly string m_ModelPath = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".rcmr");

        /// <summary>
        /// A new manager per test, as xUnit builds the class once for each test.
        /// </summary>
        public BoundingBoxPersistenceTests() { m_Manager = new BoundingBoxManager(m_Application); }

        public void Dispose()
        {
            // The updater registry is process-wide, so the manager's updater is removed after
            // every test.
            m_Manager.OnShutdown(m_Application);
            UpdaterRegistry.UnregisterUpdater(m_Manager.GetUpdaterId());
            File.Delete(m_ModelPath);
        }

        /// <summary>
        /// Root followed by the parts, e.g. InRoot("models", "a.rcmr") is Root/models/a.rcmr.
        /// </summary>
        private static string InRoot(params string[] parts) { return Path.Combine(new[] { Root }.Concat(parts).ToArray()); }

        private DirectShape CreateBox(Document document, CoordinationModel model)
        {
            // The same outline is used for every box; only the model differs.
            var outline = new OrientedBoundingBox(new XYZ(1, 2, 3), new XYZ(1, 0, 0), new XYZ(0, 2, 0), new XYZ(0, 0, 3));
            return m_Manager.CreateBoundingBox(document, model, outline);
        }

        private static CoordinationModel Restore(DirectShape box)
        {
            return CoordinationModelPersistor.Instance.RestoreCoordinationModel(box);
        }

        [Fact]
        public void CreatedBoxes_RestoreAsTheSameModels()
        {
            var document = new Document(InRoot("project", "site.rvt"));
            var shared = new CoordinationModel(InRoot("models", "a.rcmr"), FileTypeEnum.Rcmr);
            var internalOrigin = new CoordinationModel(InRoot("project", "b.rcmr"), FileTypeEnum.Pvg) { Positioning = PositioningEnum.OriginToInternalOrigin };
            DirectShape sharedBox = CreateBox(document, shared);
            CreateBox(document, internalOrigin);

            // Ordered by path so the asserts do not depend on the order in which boxes are found.
            var restored = m_Manager.RestoreCoordinationModels(new UIDocument(document)).OrderBy(m => m.FilePath).ToList();

            Assert.Equal(new[] { shared.FilePath, internalOrigin.FilePath }, restored.Select(m => m.FilePath));
            // The shared model keeps the default positioning, BySharedCoordinates.
            Assert.Equal(new[] { "Rcmr BySharedCoordinates", "Pvg OriginToInternalOrigin" }, restored.Select(m => m.FileType + " " + m.Positioning));
            // Kept relative to the document's folder: the relocate dialog looks there first.
            Assert.Equal(new[] { ".." + Sep + "models" + Sep, "" }, restored.Select(m => m.RelativePath));
            // Keyed by absolute file path; both lookups give back the very box that was created.
            Assert.Same(sharedBox, m_Manager.GetAllDocumentBoundingBoxes(document)[shared.FilePath]);
            Assert.Same(sharedBox, m_Manager.GetDocumentBoundingBox(document, shared.FilePath));
            // Creating boxes through the manager posts no failure.
            Assert.Empty(document.PostedFailures);
        }

        [Fact]
        public void SaveAs_MovesTheRelativePath_AndKeepsTheAbsoluteOne()
        {
            // A document without a path keeps the absolute path until it is saved.
            var document = new Document();
            var model = new CoordinationModel(InRoot("models", "a.rcmr"), FileTypeEnum.Rcmr);
            var elsewhere = new CoordinationModel(Sep + "elsewhere" + Sep + "c.rcmr", FileTypeEnum.Rcmr);
            DirectShape box = CreateBox(document, model);
            DirectShape elsewhereBox = CreateBox(document, elsewhere);
            // Restored before any save, the model has no relative path.
            Assert.Null(Restore(box).RelativePath);

            foreach (string documentPath in new[] { InRoot("site.rvt"), InRoot("project", "copies", "site.rvt") })
            {
                // UpdateRelativePaths gets the new path while the document still holds the old
                // one, as at a Save As.
                m_Manager.UpdateRelativePaths(document, documentPath);
                document.PathName = documentPath;

                // The absolute path stays the same after each move.
                Assert.Equal(model.FilePath, m_Manager.GetFilePath(box));
                Assert.Equal(model.FilePath, Restore(box).FilePath);
                // The model under /elsewhere never gets a relative path, whichever document path
                // is used.
                Assert.Equal(elsewhere.FilePath, m_Manager.GetFilePath(elsewhereBox));
                Assert.Null(Restore(elsewhereBox).RelativePath);
            }
            // From Root/project/copies, the model in Root/models is two folders up: ../../models/.
            Assert.Equal(".." + Sep + ".." + Sep + "models" + Sep, Restore(box).RelativePath);

            // Moved with its models, the document finds them at the new place.
            document.PathName = Path.Combine(Path.GetTempPath(), "moved", "project", "copies", "site.rvt");
            // The relative path is resolved against the new document folder:
            // temp/moved/project/copies, two folders up, is temp/moved, then models/a.rcmr.
            Assert.Equal(Path.Combine(Path.GetTempPath(), "moved", "models", "a.rcmr"), m_Manager.GetFilePath(box));
        }

        [Fact]
        public void HiddenNodes_AreHiddenAgainAfterRestore_AndSurviveAModelUpdate()
        {
            var document = new Document(InRoot("site.rvt"));
            // A real RCMR file is needed because the graph is opened from it.
            RcmrTestFile.Write(m_ModelPath);
            using (var graph = new RcmrRenderGraph(m_ModelPath))
            {
                RenderGraphNode layer = graph.SceneRoot.Children.Single(c => c.Name == "Building");
                RenderGraphNode hidden = layer.Children.Single(c => c.Name == "Walls");
                RenderGraphNode mixed = graph.SceneRoot.Children.Single(c => c.Name == "Tiles");
                // Built from graph.FilePath, so the box and the graph name the same file.
                var model = new CoordinationModel(graph.FilePath, FileTypeEnum.Rcmr);
                DirectShape box = CreateBox(document, model);

                // Nothing kept yet: the graph is left as it is.
                hidden.IsVisible = false;
                // No visibility is stored on the box yet, so restoring leaves the hidden node
                // hidden.
                m_Manager.RestoreNodeVisibility(document, graph);
                Assert.False(hidden.IsVisible);

                // Null is a third state besides true and false, and it is persisted as well.
                mixed.IsVisible = null;
                m_Manager.PersistNodeVisibility(document, graph);
                // Persisting visibility leaves the stored positioning unchanged.
                Assert.Equal(PositioningEnum.BySharedCoordinates, Restore(box).Positioning);
                model.Positioning = PositioningEnum.CenterToCenter;
                // True when the box's stored model changed, false when it already matches.
                Assert.True(m_Manager.UpdateBoundingBox(box, model));
                Assert.False(m_Manager.UpdateBoundingBox(box, model));

                // The graph is changed after persisting; restoring must bring back the stored
                // states: root true, Building true, Walls false, Tiles null.
                hidden.IsVisible = true;
                mixed.IsVisible = true;
                layer.IsVisible = false;
                m_Manager.RestoreNodeVisibility(document, graph);

                Assert.Equal(new bool?[] { true, true, false, null }, new[] { graph.SceneRoot, layer, hidden, mixed }.Select(n => n.IsVisible));
                // Visibility persisted before the update still restores, and the positioning
                // written by the update is kept.
                Assert.Equal(PositioningEnum.CenterToCenter, Restore(box).Positioning);
            }
        }

        [Fact]
        public void Transform_ExportImportAndReset_RoundTripThroughCsv()
        {
            var document = new Document(InRoot("site.rvt"));
            DirectShape box = CreateBox(document, new CoordinationModel(InRoot("a.rcmr"), FileTypeEnum.Rcmr));
            // A unique folder per run, deleted in finally even when an assert fails.
            string directory = Path.Combine(Path.GetTempPath(), "excalibur-" + Guid.NewGuid());
            Directory.CreateDirectory(directory);
            try
            {
                string imported = Path.Combine(directory, "in.csv"), exported = Path.Combine(directory, "out.csv");
                // Three basis rows, then the origin row; the fourth line's 10.5 becomes Origin.X.
                string[] lines = { "0, 1, 0", "-1, 0, 0", "0, 0, 1", "10.5, -2, 3.25" };
                File.WriteAllLines(imported, lines);

                m_Manager.ImportBoundingBoxTransform(document, box, imported);
                m_Manager.ExportBoundingBoxTransform(document, box, exported);
                // Export writes back the very same text, number format included.
                Assert.Equal(lines, File.ReadAllLines(exported));
                Assert.Equal(10.5, m_Manager.GetUserTransform(box).Origin.X);

                // Reset gives the identity: unit axes and a zero origin.
                m_Manager.ResetBoundingBoxTransform(document, box);
                m_Manager.ExportBoundingBoxTransform(document, box, exported);
                Assert.Equal(new[] { "1, 0, 0", "0, 1, 0", "0, 0, 1", "0, 0, 0" }, File.ReadAllLines(exported));

                File.WriteAllLines(imported, new[] { "1, 0, 0", "0, 1, 0", "0, x, 1", "0, 0, 0" });
                // System.IO.FileFormatException (WindowsBase), a FormatException.
                var error = Assert.ThrowsAny<FormatException>(() => m_Manager.ImportBoundingBoxTransform(document, box, imported));
                // The y value of the third line: the resource texts carry no line number.
                Assert.Equal(Resources.Localization.BoundingBoxManager_FileFormatException_3, error.Message);
                // Only three lines: the missing origin row is rejected as well.
                File.WriteAllLines(imported, new[] { "1, 0, 0", "0, 1, 0", "0, 0, 1" });
                Assert.ThrowsAny<FormatException>(() => m_Manager.ImportBoundingBoxTransform(document, box, imported));
                // Neither failed import changes the box: origin X is still 0 from the reset.
                Assert.Equal(0.0, m_Manager.GetUserTransform(box).Origin.X);
            }
            finally
            {
                Directory.Delete(directory, true);
            }
        }

        [Fact]
        public void OnlyOurBoxesWithOurData_AreTakenAsModels()
        {
            var document = new Document(InRoot("site.rvt"));
            DirectShape ours = CreateBox(document, new CoordinationModel(InRoot("a.rcmr"), FileTypeEnum.Rcmr));
            // Builds a box of our type whose category, application id and data can each be varied
            // on their own.
            Func<BuiltInCategory, string, string, DirectShape> box = (category, applicationId, data) =>
            {
                DirectShape shape = DirectShape.CreateElementInstance(document, ours.GetTypeId(), new ElementId((long)category), InRoot("b.rcmr"), Transform.Identity);
                shape.ApplicationId = applicationId;
                shape.ApplicationDataId = data;
                return shape;
            };
            DirectShape otherApplication = box(ours.Category.BuiltInCategory, "Other_BoundingBox", ours.ApplicationDataId);
            DirectShape otherCategory = box(BuiltInCategory.OST_Mass, ours.ApplicationId, ours.ApplicationDataId);
            // An older plug-in's application id, with data this code cannot read.
            DirectShape legacy = box(ours.Category.BuiltInCategory, "ReCap Mesh Revit Plugin_BoundingBox", "<legacy/>");

            Assert.False(m_Manager.IsReCapMeshBoundingBox(otherApplication));
            Assert.False(m_Manager.IsReCapMeshBoundingBox(otherCategory));
            Assert.True(m_Manager.IsReCapMeshBoundingBox(legacy));
            // The document's boxes include the legacy one but neither impostor, ordered by element
            // id.
            Assert.Equal(new[] { ours, legacy }, m_Manager.GetAllDocumentBoundingBoxes(document).Values.OrderBy(b => b.Id.Value));
            // The legacy box's data is not ours, so it gives no model.
            Assert.Equal(InRoot("a.rcmr"), Assert.Single(m_Manager.RestoreCoordinationModels(new UIDocument(document))).FilePath);
        }

        [Fact]
        public void BoxesChangedByHand_AreReported_ButNotOnesThePlugInRemovesOrUpdates()
        {
            var document = new Document(InRoot("site.rvt"));
            // Four boxes, for models a, b, c and d.
            DirectShape[] boxes = "abcd".Select(c => CreateBox(document, new CoordinationModel(InRoot(c + ".rcmr"), FileTypeEnum.Rcmr))).ToArray();
            // The plug-in writes a relinked model's new path without a report; a later rename by hand is reported.
            Assert.True(m_Manager.UpdateBoundingBox(boxes[2], new CoordinationModel(InRoot("moved", "c.rcmr"), FileTypeEnum.Rcmr)));
            // The plug-in's own update of box c posts no failure.
            Assert.Empty(document.PostedFailures);
            ElementId copyId;
            // All changes by hand happen in one transaction: delete box a, make a new shape
            // carrying box b's application id, and rename box c's model path.
            using (var t = new Transaction(document, "by hand"))
            {
                t.Start();
                document.Delete(boxes[0].Id);
                DirectShape copy = DirectShape.CreateElementInstance(document, boxes[1].GetTypeId(), boxes[1].Category.Id, InRoot("b.rcmr"), Transform.Identity);
                copy.ApplicationId = boxes[1].ApplicationId;
                copyId = copy.Id;
                boxes[2].get_Parameter(ModelPathParameter).Set(InRoot("renamed.rcmr"));
                t.Commit();
            }
            // Removed through the manager, box d is expected to raise no report.
            m_Manager.RemoveBoundingBox(document, boxes[3]);

            // Each report as its failure-definition id and the single element it names.
            var reported = document.PostedFailures.Select(f => Tuple.Create(f.GetFailureDefinitionId().Guid, f.GetFailingElements().Single()));
            // One report each for the deleted, copied and renamed boxes, in that order.
            Assert.Equal(new[]
            {
                Tuple.Create(new Guid("3885DC91-5A3A-4A7E-BB8E-CB528C272CD1"), boxes[0].Id),
                Tuple.Create(new Guid("F1A056D4-8AF5-4F23-A9BD-A32AF5F5F4E6"), copyId),
                Tuple.Create(new Guid("CE95BCF8-9BAC-4F9F-9CAD-18A14B14E129"), boxes[2].Id),
            }, reported);
            // The copy is taken out again; the removed box is gone without a report.
            Assert.Null(document.GetElement(copyId));
            Assert.Null(document.GetElement(boxes[3].Id));
        }
    }
}
