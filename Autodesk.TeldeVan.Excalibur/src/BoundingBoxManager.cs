/*
 * Keeps bounding-box DirectShape elements in a Revit document in step with external mesh files. It
 * creates, reshapes, renames and deletes them inside its own transactions, and it also acts as a
 * Revit updater that checks edits made by anyone else. Data such as paths, model settings and node
 * visibility goes through singleton persistors into each box's ApplicationDataId. Three shared id
 * sets let the updater tell this class's own changes apart from user edits: the creating, removing
 * and updating methods fill them before their changes reach Execute, and Execute consumes or
 * checks them. Undo and redo are handled separately in OnDocumentChanged, which raises events so
 * listeners can resynchronise.
 */
namespace Autodesk.TeldeVan.Excalibur
{
    using Autodesk.TeldeVan.Excalibur.Resources;
    using Autodesk.Revit.DB;
    using Autodesk.Revit.DB.Events;
    using Autodesk.Revit.UI;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;

    /// <summary>
    /// Manage the ReCap Mesh bounding box category and associated family/types.
    /// </summary>
    internal class BoundingBoxManager : IUpdater
    {
        #region Constructors
        /// <summary>
        /// Builds the set of accepted ApplicationId values, fixes the updater id, registers four
        /// Error-severity failure definitions and the updater itself, adds a trigger on DirectShape
        /// additions and subscribes to DocumentChanged; OnShutdown undoes only that last
        /// subscription.
        /// </summary>
        internal BoundingBoxManager(UIControlledApplication application)
        {
            // Initialize supported application id's
            m_SupportedApplicationIds = new HashSet<string>();
            // The current product's id and one id per supported product name, each ending in
            // "_BoundingBox", are all accepted, so IsReCapMeshBoundingBox still recognises boxes
            // written under any of those ids.
            m_SupportedApplicationIds.Add(APPLICATION_ID);
            // add legacy non-uniquely app specific application ids
            foreach (string productInternalName in ProductUtil.Instance.SupportedProducts)
            {
                m_SupportedApplicationIds.Add(productInternalName + boundingboxID);
            }
            // Revit matches this id against every trigger added later through GetUpdaterId, so the
            // GUID must stay the same for triggers and registration to line up.
            m_UpdaterId = new UpdaterId(application.ActiveAddInId, new System.Guid("C2E56A9B-E128-458E-8F9F-5992FCD74413"));

            // Register Failure Messages for modified, moved and deleted Bounding Boxes
            m_DeleteFailureId = new FailureDefinitionId(new System.Guid("3885DC91-5A3A-4A7E-BB8E-CB528C272CD1"));
            // Execute posts these four ids when it sees a deletion, a copy, a type change or a
            // name change that this class did not make itself.
            FailureDefinition.CreateFailureDefinition(m_DeleteFailureId, FailureSeverity.Error, Localization.BoundingBoxManager_DeleteFailureDefinition);

            m_CopyFailureId = new FailureDefinitionId(new System.Guid("F1A056D4-8AF5-4F23-A9BD-A32AF5F5F4E6"));
            FailureDefinition.CreateFailureDefinition(m_CopyFailureId, FailureSeverity.Error, Localization.BoundingBoxManager_CopyFailureDefinition);

            m_TypeChangedFailureId = new FailureDefinitionId(new System.Guid("E804A322-6797-4439-9B59-0E171DCCA7BD"));
            FailureDefinition.CreateFailureDefinition(m_TypeChangedFailureId, FailureSeverity.Error, Localization.BoundingBoxManager_TypeChangedFailurerDefinition);

            m_NameChangedFailureId = new FailureDefinitionId(new System.Guid("CE95BCF8-9BAC-4F9F-9CAD-18A14B14E129"));
            FailureDefinition.CreateFailureDefinition(m_NameChangedFailureId, FailureSeverity.Error, Localization.BoundingBoxManager_NameChangedFailurerDefinition);

            // Each set holds ids of elements this class is deleting, adding or updating, so that
            // Execute can skip reporting those changes as failures.
            m_ElementIdsMarkedForDelete = new HashSet<ElementId>();
            m_ElementIdsMarkedForAddition = new HashSet<ElementId>();
            m_ElementIdsMarkedForUpdate = new HashSet<ElementId>();

            // sign up for notifications
            UpdaterRegistry.RegisterUpdater(this);

            // add trigger that invokes us if direct shapes are added to a document
            LogicalAndFilter andFilter = new LogicalAndFilter(categoryFilter, classFilter);
            // This trigger is not tied to a document: any addition of a DirectShape in the
            // bounding-box category reaches Execute. Per-element triggers for geometry, deletion
            // and parameters are added later by AddTriggers.
            UpdaterRegistry.AddTrigger(GetUpdaterId(), andFilter, Element.GetChangeTypeElementAddition());

            // OnDocumentChanged acts only on undo and redo. OnShutdown removes this handler again.
            application.ControlledApplication.DocumentChanged += new System.EventHandler<DocumentChangedEventArgs>(OnDocumentChanged);
        }

        #endregion Constructors

        #region Public Methods

        /// <summary>
        /// A DirectShape counts as a box when it is non-null, its ApplicationId is in the accepted
        /// set and, when the Category type exposes a BuiltInCategory getter, that value equals
        /// BOUNDING_BOX_CATEGORY.
        /// </summary>
        internal bool IsReCapMeshBoundingBox(DirectShape directShape)
        {
            if (directShape == null)
            {
                return false;
            }

            // check for correct application ID
            if (!m_SupportedApplicationIds.Contains(directShape.ApplicationId))
            {
                return false;
            }

            // check category (need to do it through reflection for .NET 3.5 build which does not have BuiltInCategory property)
            Category category = directShape.Category;
            // If the running API has no such property, or it has no getter, the category test is
            // skipped and the ApplicationId alone decides the result.
            System.Reflection.PropertyInfo builtInCategoryPropInfo = category.GetType().GetProperty("BuiltInCategory");
            if (builtInCategoryPropInfo != null)
            {
                System.Reflection.MethodInfo builtInCategoryGetter = builtInCategoryPropInfo.GetGetMethod();
                if (builtInCategoryGetter != null)
                {
                    if ((BuiltInCategory)builtInCategoryGetter.Invoke(category, null) != BOUNDING_BOX_CATEGORY)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the mesh file path that the data persistor reads from the box's stored data.
        /// </summary>
        internal string GetFilePath(DirectShape boundingBox)
        {
            return DirectShapeDataPersistor.Instance.GetFilePath(boundingBox);
        }

        #endregion Public Methods

        #region Event Handling

        /// <summary>
        /// Carries the document and the affected box. Because this nested class is also named
        /// EventArgs, it hides System.EventArgs inside this class, which is why its own base and
        /// BoundingBoxCollectionChangedEventArgs name the system type in full.
        /// </summary>
        public class EventArgs : System.EventArgs
        {
            public EventArgs(Document document, DirectShape boundingBox)
            {
                Document = document;
                BoundingBox = boundingBox;
            }

            public Document Document { get; private set; }
            public DirectShape BoundingBox { get; private set; }
        }

        /// <summary>
        /// Holds the transform read by GetUserTransform at the moment of the change. It is raised
        /// from Execute on geometry triggers and from OnDocumentChanged for boxes modified by undo
        /// or redo.
        /// </summary>
        public class TransformChangedEventArgs : EventArgs
        {
            public TransformChangedEventArgs(Document document, DirectShape boundingBox, Transform transform) : base(document, boundingBox)
            {
                UserTransform = transform;
            }

            public Transform UserTransform { get; private set; }
        }

        /// <summary>
        /// Adds nothing to the base arguments. It is raised only from OnDocumentChanged, once for
        /// each modified box after an undo or redo.
        /// </summary>
        public class VisibilityChangedEventArgs : EventArgs
        {
            public VisibilityChangedEventArgs(Document document, DirectShape boundingBox) : base(document, boundingBox) { }
        }

        /// <summary>
        /// Carries the complete path-to-box map rebuilt by GetAllDocumentBoundingBoxes, so
        /// listeners replace their whole view instead of applying a change list.
        /// </summary>
        public class BoundingBoxCollectionChangedEventArgs : System.EventArgs
        {
            public BoundingBoxCollectionChangedEventArgs(Document document, Dictionary<string, DirectShape> boundingBoxes)
            {
                Document = document;
                BoundingBoxes = boundingBoxes;
            }

            public Document Document { get; private set; }
            public Dictionary<string, DirectShape> BoundingBoxes { get; private set; }
        }

        #region Events
        public event System.EventHandler<TransformChangedEventArgs> TransformChanged;
        /// <summary>
        /// The delegate is copied to a local before the null test, so an unsubscribe from another
        /// thread between the test and the call cannot cause a NullReferenceException. The two
        /// raisers below follow the same pattern.
        /// </summary>
        private void OnTransformChanged(TransformChangedEventArgs e)
        {
            System.EventHandler<TransformChangedEventArgs> handler = this.TransformChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event System.EventHandler<VisibilityChangedEventArgs> VisibilityChanged;
        private void OnVisibilityChanged(VisibilityChangedEventArgs e)
        {
            System.EventHandler<VisibilityChangedEventArgs> handler = this.VisibilityChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event System.EventHandler<BoundingBoxCollectionChangedEventArgs> BoundingBoxCollectionChanged;
        private void OnBoundingBoxCollectionChanged(BoundingBoxCollectionChangedEventArgs e)
        {
            System.EventHandler<BoundingBoxCollectionChangedEventArgs> handler = this.BoundingBoxCollectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion Events
        #endregion Event Handling

        #region Member Variables

        /// <summary>
        /// Field initializers run before the constructor body, and the static category before both,
        /// so these filters are ready when the constructor combines them into the updater trigger.
        /// </summary>
        private ElementCategoryFilter categoryFilter = new ElementCategoryFilter(BOUNDING_BOX_CATEGORY);
        private ElementClassFilter classFilter = new ElementClassFilter(typeof(DirectShape));
        #endregion Member Variables

        #region Private Methods

        /// <summary>
        /// These are quick filters on class and category only. DirectShapes that other add-ins
        /// create in the same category also pass, so callers still test each result with
        /// IsReCapMeshBoundingBox.
        /// </summary>
        private IList<Element> getDocumentDirectShapes(Document document)
        {
            FilteredElementCollector collector = new FilteredElementCollector(document);
            var directShapes = collector.WherePasses(classFilter).WherePasses(categoryFilter);
            return directShapes.ToElements();
        }

        /*
         * We create a dictionary with the absolute path to ReCap Mesh files as keys (relative path to 
         * daefile as data stored with the bounding box directshape) and the corresponding DirectShape 
         * element.
         */
        internal Dictionary<string, DirectShape> GetAllDocumentBoundingBoxes(Document document)
        {
            // The indexer assignment below means that two boxes resolving to the same path leave a
            // single entry: the one the collector returns last.
            IList<Element> boundingBoxCandidates = getDocumentDirectShapes(document);
            Dictionary<string, DirectShape> boundingBoxes = new Dictionary<string, DirectShape>();

            foreach (DirectShape candidate in boundingBoxCandidates)
            {
                if (IsReCapMeshBoundingBox(candidate))
                {
                    // this call converts relative paths to absolute paths
                    string candidatePath = DirectShapeDataPersistor.Instance.GetFilePath(candidate);
                    boundingBoxes[candidatePath] = candidate;
                }
            }

            return boundingBoxes;
        }

        /// <summary>
        /// Rebuilds one coordination model per box from its stored data. Boxes for which the
        /// persistor returns null are skipped, so the set can hold fewer models than there are
        /// boxes, and it is empty for a document without boxes.
        /// </summary>
        internal CoordinationModelSet RestoreCoordinationModels(Autodesk.Revit.UI.UIDocument uiDocument)
        {
            CoordinationModelSet coordinationModelSet = new CoordinationModelSet();

            foreach (var keyValuePair in GetAllDocumentBoundingBoxes(uiDocument.Document))
            {
                DirectShape candidate = keyValuePair.Value;
                CoordinationModel coordinationModel = CoordinationModelPersistor.Instance.RestoreCoordinationModel(candidate);
                if (coordinationModel != null)
                {
                    coordinationModelSet.AddCoordinationModel(coordinationModel);
                }
            }
            return coordinationModelSet;
        }

        /// <summary>
        /// Rewrites each box's stored data with paths relative to documentPath, in a separate
        /// transaction per box and only when the string actually changes. For example, with three
        /// boxes of which only one changes, exactly one UpdateRelativePaths transaction runs.
        /// </summary>
        internal void UpdateRelativePaths(Autodesk.Revit.DB.Document document, string documentPath)
        {
            foreach (var keyValuePair in GetAllDocumentBoundingBoxes(document))
            {
                DirectShape directShape = keyValuePair.Value;
                string persistentData = DirectShapeDataPersistor.Instance.PersistRelativePath(directShape, documentPath);
                if (directShape.ApplicationDataId != persistentData)
                {
                    using (Transaction t = new Transaction(document, "UpdateRelativePaths"))
                    {
                        t.Start();
                        directShape.ApplicationDataId = persistentData;
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the box by the render graph's file path. When no box matches, the null check in
        /// the overload leaves visibility untouched.
        /// </summary>
        internal void RestoreNodeVisibility(Autodesk.Revit.DB.Document document, IRenderGraph renderGraph)
        {
            DirectShape directShape = GetDocumentBoundingBox(document, renderGraph.FilePath);
            RestoreNodeVisibility(directShape, renderGraph);
        }

        internal void RestoreNodeVisibility(DirectShape boundingBox, IRenderGraph renderGraph)
        {
            if (null != boundingBox)
            {
                RenderGraphPersistor.Instance.RestoreNodeVisibility(boundingBox, renderGraph);
            }
        }

        /// <summary>
        /// Stops at the first box whose persisted path equals filePath. The string == comparison is
        /// ordinal and case-sensitive, so a path that differs only in letter case or separator
        /// style does not match, and null is returned.
        /// </summary>
        internal DirectShape GetDocumentBoundingBox(Document document, string filePath)
        {
            DirectShape boundingBox = null;
            IList<Element> boundingBoxCandidates = getDocumentDirectShapes(document);
            foreach (DirectShape candidate in boundingBoxCandidates)
            {
                if (IsReCapMeshBoundingBox(candidate) && (filePath == DirectShapeDataPersistor.Instance.GetFilePath(candidate)))
                {
                    boundingBox = candidate;
                    break;
                }
            }

            return boundingBox;
        }

        /// <summary>
        /// Takes the transform of the first GeometryInstance in the box's geometry, which is where
        /// SetUserTransform puts the placed definition. When the geometry holds no instance,
        /// Identity is returned.
        /// </summary>
        internal Transform GetUserTransform(DirectShape boundingBox)
        {
            var geoOpt = new Options();
            GeometryElement geoElement = boundingBox.get_Geometry(geoOpt);
            Transform userTransform = Transform.Identity;
            foreach (var child in geoElement)
            {
                GeometryInstance geoInstanceElement = child as GeometryInstance;
                if (null != geoInstanceElement)
                {
                    userTransform = geoInstanceElement.Transform;
                    break;
                }
            }

            return userTransform;
        }

        /// <summary>
        /// Rebuilds the box's geometry as one instance of its own type placed by userTransform. The
        /// type is first recorded in the document's DirectShapeLibrary under the file path, because
        /// CreateGeometryInstance finds the definition by that key. The resulting geometry change
        /// reaches Execute, which then raises TransformChanged.
        /// </summary>
        internal static void SetUserTransform(Document document, DirectShape boundingBox, Transform userTransform)
        {
            string filePath = DirectShapeDataPersistor.Instance.GetFilePath(boundingBox);
            ElementId typeId = boundingBox.GetTypeId();

            // retain association from type to file ...
            DirectShapeLibrary library = DirectShapeLibrary.GetDirectShapeLibrary(document);
            library.AddDefinitionType(filePath, typeId);

            using (Transaction t = new Transaction(document, "SetUserTransform"))
            {
                t.Start();
                IList<GeometryObject> instanceGeometry =
                    DirectShape.CreateGeometryInstance(document, filePath, userTransform);
                boundingBox.SetShape(instanceGeometry);
                t.Commit();
            }
        }

        /// <summary>
        /// Identity places the instance back at its type's own coordinates, cancelling any imported
        /// or edited placement.
        /// </summary>
        internal void ResetBoundingBoxTransform(Document document, DirectShape directShape)
        {
            SetUserTransform(document, directShape, Transform.Identity);
        }

        /// <summary>
        /// Parses one "x,y,z" line with the invariant culture, so "1.5" means one and a half under
        /// any system locale. lineNumber counts from 1 and only appears in error text. A field
        /// count other than three, or any field that fails to parse, becomes a FileFormatException.
        /// </summary>
        XYZ getVectorFromCSVLine(string line, int lineNumber)
        {
            string[] entries = line.Split(',');

            if (entries.Length != 3)
            {
                throw new FileFormatException(string.Format(Localization.BoundingBoxManager_FileFormatException_1, lineNumber.ToString()));
            }

            // Each coordinate is parsed in its own try block so that the message can say which of
            // the three fields failed. Leading spaces, such as those written by
            // ExportBoundingBoxTransform's ", " separator, are accepted by double.Parse.
            double x, y, z = 0;
            try { x = double.Parse(entries[0], System.Globalization.CultureInfo.InvariantCulture); }
            catch (System.Exception e) { throw new FileFormatException(string.Format(Localization.BoundingBoxManager_FileFormatException_2, lineNumber.ToString(), e.Message)); }
            try { y = double.Parse(entries[1], System.Globalization.CultureInfo.InvariantCulture); }
            catch (System.Exception e) { throw new FileFormatException(string.Format(Localization.BoundingBoxManager_FileFormatException_3, lineNumber.ToString(), e.Message)); }
            try { z = double.Parse(entries[2], System.Globalization.CultureInfo.InvariantCulture); }
            catch (System.Exception e) { throw new FileFormatException(string.Format(Localization.BoundingBoxManager_FileFormatException_4, lineNumber.ToString(), e.Message)); }
            return new XYZ(x, y, z);
        }

        /// <summary>
        /// Reads a CSV file whose first three lines are the X, Y and Z basis vectors and whose
        /// fourth line is the origin; any later lines are ignored. For example, "1,0,0", "0,1,0",
        /// "0,0,1" and "10,0,0" give an unrotated box moved 10 units along X. That transform is
        /// then applied through SetUserTransform.
        /// </summary>
        internal void ImportBoundingBoxTransform(Document document, DirectShape boundingBox, string fileName)
        {
            IEnumerable<string> lines = System.IO.File.ReadLines(fileName);

            // Fewer than four lines fails here, before any parsing, with a message separate from
            // the per-line errors.
            if (lines.Count() < 4)
            {
                throw new FileFormatException(Localization.BoundingBoxManager_FileFormatException_5);
            }

            XYZ basisX = getVectorFromCSVLine(lines.ElementAt(0), 1);
            XYZ basisY = getVectorFromCSVLine(lines.ElementAt(1), 2);
            XYZ basisZ = getVectorFromCSVLine(lines.ElementAt(2), 3);
            XYZ origin = getVectorFromCSVLine(lines.ElementAt(3), 4);

            if (basisX == null || basisY == null || basisZ == null || origin == null)
            {
                throw new FileFormatException(Localization.BoundingBoxManager_FileFormatException_6);
            }

            Transform transform = new Transform(Transform.Identity);
            transform.BasisX = basisX;
            transform.BasisY = basisY;
            transform.BasisZ = basisZ;
            transform.Origin = origin;

            SetUserTransform(document, boundingBox, transform);
        }

        /// <summary>
        /// Writes the four lines that ImportBoundingBoxTransform reads, in the order BasisX,
        /// BasisY, BasisZ, Origin, each as "x, y, z" in the invariant culture. File.CreateText
        /// replaces any existing file at fileName.
        /// </summary>
        internal void ExportBoundingBoxTransform(Document document, DirectShape boundingBox, string fileName)
        {
            Transform userTransform = GetUserTransform(boundingBox);
            System.Globalization.CultureInfo invariant = System.Globalization.CultureInfo.InvariantCulture;

            // Create file to save the transform data in CSV format
            using (StreamWriter outputFile = File.CreateText(fileName))
            {
                string lineA = userTransform.BasisX.X.ToString(invariant) + ", " + userTransform.BasisX.Y.ToString(invariant) + ", " + userTransform.BasisX.Z.ToString(invariant);
                outputFile.WriteLine(lineA);
                string lineB = userTransform.BasisY.X.ToString(invariant) + ", " + userTransform.BasisY.Y.ToString(invariant) + ", " + userTransform.BasisY.Z.ToString(invariant);
                outputFile.WriteLine(lineB);
                string lineC = userTransform.BasisZ.X.ToString(invariant) + ", " + userTransform.BasisZ.Y.ToString(invariant) + ", " + userTransform.BasisZ.Z.ToString(invariant);
                outputFile.WriteLine(lineC);
                string lineD = userTransform.Origin.X.ToString(invariant) + ", " + userTransform.Origin.Y.ToString(invariant) + ", " + userTransform.Origin.Z.ToString(invariant);
                outputFile.WriteLine(lineD);
            }
        }

        /// <summary>
        /// Draws the box as twelve bound lines. The centre lies midway between opposite faces: pt0
        /// is the centre minus all three axes, and the doubled axes span the full size. For
        /// example, centre (0,0,0) with axes (1,0,0), (0,2,0), (0,0,3) gives pt0 (-1,-2,-3), pt2
        /// (1,2,-3) and pt6 (1,2,3).
        /// </summary>
        private void setShape(DirectShapeType directShapeType, OrientedBoundingBox outline)
        {
            List<GeometryObject> geomObjList = new List<GeometryObject>();

            // make the axis vectors 2x to meet CS/WS box dimensions
            XYZ xAxis = outline.XAxis * 2;
            XYZ yAxis = outline.YAxis * 2;
            XYZ zAxis = outline.ZAxis * 2;

            // pt0 to pt3 run in order around the bottom face, and pt4 to pt7 are the same corners
            // raised by the doubled Z axis, so each vertical edge joins corner i to corner i+4.
            XYZ pt0 = outline.Centre - outline.XAxis - outline.YAxis - outline.ZAxis;
            XYZ pt1 = pt0 + xAxis;
            XYZ pt2 = pt0 + xAxis + yAxis;
            XYZ pt3 = pt0 + yAxis;

            XYZ pt4 = pt0 + zAxis;
            XYZ pt5 = pt1 + zAxis;
            XYZ pt6 = pt2 + zAxis;
            XYZ pt7 = pt3 + zAxis;

            // bottom
            geomObjList.Add(Line.CreateBound(pt0, pt1));
            geomObjList.Add(Line.CreateBound(pt1, pt2));
            geomObjList.Add(Line.CreateBound(pt2, pt3));
            geomObjList.Add(Line.CreateBound(pt3, pt0));

            // vertical
            geomObjList.Add(Line.CreateBound(pt0, pt4));
            geomObjList.Add(Line.CreateBound(pt1, pt5));
            geomObjList.Add(Line.CreateBound(pt2, pt6));
            geomObjList.Add(Line.CreateBound(pt3, pt7));

            // top
            geomObjList.Add(Line.CreateBound(pt4, pt5));
            geomObjList.Add(Line.CreateBound(pt5, pt6));
            geomObjList.Add(Line.CreateBound(pt6, pt7));
            geomObjList.Add(Line.CreateBound(pt7, pt4));

            // This replaces the type's whole shape, so it must run inside an open transaction;
            // both callers open one around it.
            directShapeType.SetShape(geomObjList);
        }

        /// <summary>
        /// Follows the same write-only-on-change pattern as UpdateRelativePaths. Visibility state
        /// goes into ApplicationDataId through the persistor, and a file path with no matching box
        /// does nothing.
        /// </summary>
        internal void PersistNodeVisibility(Document document, IRenderGraph renderGraph)
        {
            DirectShape directShape = GetDocumentBoundingBox(document, renderGraph.FilePath);
            if (null != directShape)
            {
                string persistentData = RenderGraphPersistor.Instance.PersistNodeVisibility(directShape, renderGraph);
                if (directShape.ApplicationDataId != persistentData)
                {
                    using (Transaction t = new Transaction(document, "PersistNodeVisibility"))
                    {
                        t.Start();
                        directShape.ApplicationDataId = persistentData;
                        t.Commit();
                    }
                }
            }
        }

        /// <summary>
        /// Redraws the type's wireframe for a new outline. It returns without change for anything
        /// that is not a box, or when the type element is missing or is not a DirectShapeType. The
        /// per-element triggers are added again after the commit.
        /// </summary>
        internal void UpdateBoundingBoxOutline(Document document, DirectShape boundingBox, OrientedBoundingBox outline)
        {
            if (!IsReCapMeshBoundingBox(boundingBox))
            {
                return;
            }

            ElementId typeId = boundingBox.GetTypeId();
            DirectShapeType directShapeType = document.GetElement(typeId) as DirectShapeType;

            if (directShapeType == null)
            {
                return;
            }

            using (Transaction t = new Transaction(document, "UpdateBoundingBox"))
            {
                t.Start();
                setShape(directShapeType, outline);
                t.Commit();
            }

            AddTriggers(document, boundingBox);
        }

        /// <summary>
        /// For this one element in this document, Execute is triggered on geometry change,
        /// deletion, the type parameter, and the parameter with the same raw BuiltInParameter value
        /// into which UpdateBoundingBox and CreateBoundingBox write the model path.
        /// </summary>
        private void AddTriggers(Document document, DirectShape directShape)
        {
            Parameter nameParam = directShape.get_Parameter((BuiltInParameter)(-1154675));
            Parameter typeParam = directShape.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);

            ICollection<ElementId> boundingBoxes = new List<ElementId>();
            boundingBoxes.Add(directShape.Id);
            UpdaterRegistry.AddTrigger(GetUpdaterId(), document, boundingBoxes, Element.GetChangeTypeGeometry());
            UpdaterRegistry.AddTrigger(GetUpdaterId(), document, boundingBoxes, Element.GetChangeTypeElementDeletion());
            UpdaterRegistry.AddTrigger(GetUpdaterId(), document, boundingBoxes, Element.GetChangeTypeParameter(nameParam));
            UpdaterRegistry.AddTrigger(GetUpdaterId(), document, boundingBoxes, Element.GetChangeTypeParameter(typeParam));
        }

        /// <summary>
        /// Returns false without opening a transaction when the persisted data, the path
        /// parameter's value and the element name already match. Otherwise it renames the box and
        /// its type, writes the path and the data in one transaction, and returns true. A model
        /// file moved to another folder keeps its name but changes path, so the result is true.
        /// </summary>
        internal bool UpdateBoundingBox(DirectShape boundingBox, CoordinationModel coordinationModel)
        {
            string persistentData = CoordinationModelPersistor.Instance.PersistCoordinationModel(boundingBox, coordinationModel);
            string path = coordinationModel.FilePath;
            // Only the file name feeds the element name, so two files with the same name in
            // different folders give boxes with the same name.
            string name = RevitNameFilterUtil.GetRevitFriendlyName(Path.GetFileName(coordinationModel.FilePath));
            Parameter modelPathParam = boundingBox.get_Parameter((BuiltInParameter)(-1154675));
            string currentPersistentData = boundingBox.ApplicationDataId;
            // A missing parameter yields null. The parameter's AsValueString text, not its raw
            // value, is what gets compared with path.
            string currentModelPath = (null == modelPathParam) ? null : modelPathParam.AsValueString();
            string currentName = boundingBox.Name;
            if (persistentData == currentPersistentData && path == currentModelPath && name == currentName)
            {
                return false;
            }
            else
            {
                Document document = boundingBox.Document;
                using (Transaction t = new Transaction(document, "PersistCoordinationModel"))
                {
                    t.Start();
                    boundingBox.Name = name;
                    if (null != modelPathParam)
                    {
                        // Marked for this transaction only, so Execute does not take the plug-in's
                        // own path change for a rename by hand.
                        m_ElementIdsMarkedForUpdate.Add(boundingBox.Id);
                        modelPathParam.Set(path);
                    }
                    // When the type is not a DirectShapeType, only the instance gets the new name.
                    Element type = document.GetElement(boundingBox.TypeId);
                    {
                        DirectShapeType directShapeType = type as DirectShapeType;
                        if (directShapeType != null)
                        {
                            directShapeType.Name = name;
                        }
                    }

                    boundingBox.ApplicationDataId = persistentData;
                    t.Commit();
                }
                // The mark is removed only after the commit, because Execute runs during the
                // commit and must still see it there.
                m_ElementIdsMarkedForUpdate.Remove(boundingBox.Id);
            }
            return true;
        }


        /// <summary>
        /// Reuses the DirectShapeType already recorded in the library under the model path. Only
        /// when that lookup yields no DirectShapeType is a new type created, named, drawn from the
        /// outline and recorded. The instance then gets the name, APPLICATION_ID so that
        /// IsReCapMeshBoundingBox accepts it, the persisted model data and the path parameter.
        /// </summary>
        internal DirectShape CreateBoundingBox(Document document, CoordinationModel coordinationModel, OrientedBoundingBox outline)
        {
            string coordinationModelPath = coordinationModel.FilePath;
            DirectShapeLibrary library = DirectShapeLibrary.GetDirectShapeLibrary(document);
            Category boundingBoxCategory = document.Settings.Categories[BOUNDING_BOX_CATEGORY];
            ElementId boundingBoxTypeId = library.FindDefinitionType(coordinationModelPath);
            DirectShape directShape = null;
            DirectShapeType boundingBoxType = document.GetElement(boundingBoxTypeId) as DirectShapeType;
            string name = RevitNameFilterUtil.GetRevitFriendlyName(Path.GetFileName(coordinationModelPath));

            using (Transaction t = new Transaction(document, "CreateBoundingBox"))
            {
                t.Start();
                if (boundingBoxType == null)
                {
                    // register new type ...
                    boundingBoxType = DirectShapeType.Create(document, coordinationModelPath, boundingBoxCategory.Id);
                    boundingBoxType.Name = name;
                    setShape(boundingBoxType, outline);
                    library.AddDefinitionType(coordinationModelPath, boundingBoxType.Id);
                }


                directShape = DirectShape.CreateElementInstance(document, boundingBoxType.Id, boundingBoxCategory.Id, coordinationModelPath, Transform.Identity);
                directShape.Name = name;
                directShape.ApplicationId = APPLICATION_ID;
                string persistentData = CoordinationModelPersistor.Instance.PersistCoordinationModel(directShape, coordinationModel);
                directShape.ApplicationDataId = persistentData;
                Parameter modelPathParam = directShape.get_Parameter((BuiltInParameter)(-1154675));

                if (null != modelPathParam)
                {
                    modelPathParam.Set(coordinationModelPath);
                }
                // The mark is set before the commit, so Execute, which sees this addition during
                // the commit, consumes it instead of posting the copy failure and deleting the new
                // box.
                m_ElementIdsMarkedForAddition.Add(directShape.Id);
                t.Commit();
            }
            // From here on, geometry changes, deletion and the two watched parameters of this
            // element also reach Execute, in addition to the addition trigger set up in the
            // constructor.
            AddTriggers(document, directShape);
            return directShape;
        }
        internal void RemoveBoundingBox(Document document, DirectShape boundingBox)
        {
            // The mark is set before the transaction starts so that it is already there when
            // Execute sees the deletion of the instance.
            m_ElementIdsMarkedForDelete.Add(boundingBox.Id);
            ElementId id = boundingBox.Id;
            ElementId typeId = boundingBox.GetTypeId();

            using (Transaction t = new Transaction(document, "RemoveBoundingBox"))
            {
                t.Start();
                document.Delete(id);
                document.Delete(typeId);
                t.Commit();
            }
        }
        #endregion Private Methods

        #region Updater

        /// <summary>
        /// Handle DirectShape model changes.
        /// </summary>
        public void Execute(UpdaterData data)
        {
            // Runs inside the transaction being committed and handles deletions, then additions,
            // then modifications. The delete and addition marks each work once: finding one
            // removes it.
            Document document = data.GetDocument();

            try
            {
                foreach (var elementId in data.GetDeletedElementIds())
                {
                    // HashSet.Remove returns true only when the id was present, so this one call
                    // both tests for the mark and consumes it.
                    if (!m_ElementIdsMarkedForDelete.Remove(elementId))
                    {
                        FailureMessage failure = new FailureMessage(m_DeleteFailureId);
                        failure.SetFailingElement(elementId);
                        document.PostFailure(failure);
                    }
                }

                // An added box without an addition mark is treated as a copy made outside this
                // class: a failure is posted and the element is deleted within the same
                // transaction. Added DirectShapes that are not boxes pass through untouched.
                foreach (var elementId in data.GetAddedElementIds())
                {
                    DirectShape boundingBox = document.GetElement(elementId) as DirectShape;
                    if (IsReCapMeshBoundingBox(boundingBox))
                    {
                        if (!m_ElementIdsMarkedForAddition.Remove(elementId))
                        {
                            FailureMessage failure = new FailureMessage(m_CopyFailureId);
                            failure.SetFailingElement(elementId);
                            document.PostFailure(failure);
                            document.Delete(elementId);
                        }
                    }
                }

                // Each triggered change of a modified box is checked on its own, so one edit can
                // post several failures and also raise TransformChanged.
                foreach (var elementId in data.GetModifiedElementIds())
                {
                    DirectShape boundingBox = document.GetElement(elementId) as DirectShape;

                    if (IsReCapMeshBoundingBox(boundingBox))
                    {
                        Parameter nameParam = boundingBox.get_Parameter((BuiltInParameter)(-1154675));

                        // Name and type parameter changes are not undone here; each posts an
                        // Error-severity failure that Revit presents to the user for the
                        // transaction. The path set by UpdateBoundingBox is not reported.
                        if (data.IsChangeTriggered(elementId, Element.GetChangeTypeParameter(nameParam)) && !m_ElementIdsMarkedForUpdate.Contains(elementId))
                        {
                            FailureMessage failure = new FailureMessage(m_NameChangedFailureId);
                            failure.SetFailingElement(elementId);
                            document.PostFailure(failure);
                        }

                        Parameter typeParam = boundingBox.get_Parameter(BuiltInParameter.ELEM_TYPE_PARAM);

                        if (data.IsChangeTriggered(elementId, Element.GetChangeTypeParameter(typeParam)))
                        {
                            FailureMessage failure = new FailureMessage(m_TypeChangedFailureId);
                            failure.SetFailingElement(elementId);
                            document.PostFailure(failure);
                        }

                        // Any geometry change, including one made by SetUserTransform, raises
                        // TransformChanged with the transform read back from the new geometry.
                        if (data.IsChangeTriggered(elementId, Element.GetChangeTypeGeometry()))
                        {
                            Transform userTransform = GetUserTransform(boundingBox);
                            OnTransformChanged(new TransformChangedEventArgs(document, boundingBox, userTransform));
                        }
                    }
                }
            }
            catch
            {
                // Revit crashes itself and us if we don't handle all possible exceptions 
                // override of Execute in combination with document transactions, triggers, etc. is extremely unstable ...
                return;
            }
        }

        public string GetAdditionalInformation()
        {
            return "ReCap BoundingBoxManager: manages bounding boxes associated with ReCap Mesh Models";
        }

        public ChangePriority GetChangePriority()
        {
            return ChangePriority.FabricationPart;
        }

        /// <summary>
        /// Returns the id fixed in the constructor. Registration and every trigger go through it,
        /// so it must not change for the lifetime of this object.
        /// </summary>
        public UpdaterId GetUpdaterId()
        {
            return m_UpdaterId;
        }

        public string GetUpdaterName()
        {
            return "ReCap.BoundingBoxManager";
        }

        #endregion Updater

        #region ApplicationEventHandlerUtilities

        /// <summary>
        /// Acts only on undo and redo. Any deletion rebuilds the full map and raises
        /// BoundingBoxCollectionChanged once. Otherwise the first added box does the same and
        /// returns. Only when neither happens does each modified box raise TransformChanged and
        /// then VisibilityChanged. For example, undoing a RemoveBoundingBox brings the box back,
        /// which raises the collection event and no transform event.
        /// </summary>
        private void OnDocumentChanged(object sender, Autodesk.Revit.DB.Events.DocumentChangedEventArgs e)
        {
            Document document = e.GetDocument();

            if (e.Operation == UndoOperation.TransactionUndone || e.Operation == UndoOperation.TransactionRedone)
            {
                // Any deleted id, not only a box's, leads to the rebuild, because deleted elements
                // can no longer be looked up to test whether they were boxes.
                if (e.GetDeletedElementIds().Count > 0)
                {
                    var updatedBoundingBoxes = GetAllDocumentBoundingBoxes(document);
                    OnBoundingBoxCollectionChanged(new BoundingBoxCollectionChangedEventArgs(document, updatedBoundingBoxes));
                    return;
                }
                else
                {
                    foreach (var elementId in e.GetAddedElementIds())
                    {
                        DirectShape boundingBox = document.GetElement(elementId) as DirectShape;
                        if (IsReCapMeshBoundingBox(boundingBox))
                        {
                            var updatedBoundingBoxes = GetAllDocumentBoundingBoxes(document);
                            OnBoundingBoxCollectionChanged(new BoundingBoxCollectionChangedEventArgs(document, updatedBoundingBoxes));
                            return;
                        }
                    }

                    foreach (var elementId in e.GetModifiedElementIds())
                    {
                        DirectShape boundingBox = document.GetElement(elementId) as DirectShape;

                        if (IsReCapMeshBoundingBox(boundingBox))
                        {
                            Transform userTransform = GetUserTransform(boundingBox);
                            OnTransformChanged(new TransformChangedEventArgs(document, boundingBox, userTransform));
                            OnVisibilityChanged(new VisibilityChangedEventArgs(document, boundingBox));
                        }
                    }
                }
            }

        }

        /// <summary>
        /// Removes the DocumentChanged handler added in the constructor, so no undo or redo events
        /// are raised after shutdown.
        /// </summary>
        public Result OnShutdown(UIControlledApplication application)
        {
            // sign off from document changed notifications
            application.ControlledApplication.DocumentChanged -= OnDocumentChanged;

            return Result.Succeeded;
        }
        #endregion ApplicationEventHandlerUtilities

        #region Member Variables

        private UpdaterId m_UpdaterId;
        private FailureDefinitionId m_DeleteFailureId;
        private FailureDefinitionId m_CopyFailureId;
        private FailureDefinitionId m_TypeChangedFailureId;
        private FailureDefinitionId m_NameChangedFailureId;
        /// <summary>
        /// Delete and addition marks are filled by RemoveBoundingBox and CreateBoundingBox and
        /// consumed by Execute. The update mark is both added and removed by UpdateBoundingBox
        /// around its own transaction.
        /// </summary>
        private HashSet<ElementId> m_ElementIdsMarkedForDelete;
        private HashSet<ElementId> m_ElementIdsMarkedForAddition;
        private HashSet<ElementId> m_ElementIdsMarkedForUpdate;
        /// <summary>
        /// Filled once in the constructor and read by IsReCapMeshBoundingBox.
        /// </summary>
        private HashSet<string> m_SupportedApplicationIds;

        private static readonly string boundingboxID = "_BoundingBox";

        /// <summary>
        /// The static initializer runs before any instance exists, so the constructor can add this
        /// value to the accepted set; CreateBoundingBox stamps it onto every box it makes.
        /// </summary>
        private static string APPLICATION_ID = AssemblyUtil.Instance.Product + boundingboxID;
        /// <summary>
        /// This raw category value feeds both filters, the category lookup in CreateBoundingBox and
        /// the check in IsReCapMeshBoundingBox.
        /// </summary>
        private static BuiltInCategory BOUNDING_BOX_CATEGORY = (BuiltInCategory)(-2000982);
        #endregion Member variables
    }
}
