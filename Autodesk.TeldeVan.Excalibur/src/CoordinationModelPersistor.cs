namespace Autodesk.TeldeVan.Excalibur
{
    using Autodesk.Revit.DB;
    using System;
    using System.IO;
    using System.Xml.Linq;

    /// <summary>
    /// Keeps a coordination model (file path, file type and positioning) in its bounding box's data,
    /// next to the node visibility kept by RenderGraphPersistor.
    /// </summary>
    internal class CoordinationModelPersistor
    {
        #region Singleton
        private static readonly Lazy<CoordinationModelPersistor> lazy = new Lazy<CoordinationModelPersistor>(() => new CoordinationModelPersistor());
        public static CoordinationModelPersistor Instance { get { return lazy.Value; } }

        private CoordinationModelPersistor() { }
        #endregion Singleton

        #region Public Methods

        /// <summary>
        /// Returns the box's data holding the model; the caller writes it to ApplicationDataId.
        /// </summary>
        internal string PersistCoordinationModel(DirectShape boundingBox, CoordinationModel coordinationModel)
        {
            DirectShapeDataPersistor persistor = DirectShapeDataPersistor.Instance;
            XElement file = persistor.CreateFileElement(coordinationModel.FilePath, boundingBox.Document.PathName);
            XElement model = new XElement(COORDINATION_MODEL,
                new XAttribute(FILE_TYPE, coordinationModel.FileType),
                new XAttribute(POSITIONING, coordinationModel.Positioning));
            return persistor.Write(boundingBox, file, model);
        }

        /// <summary>
        /// The model kept in the box, with its absolute path; null when the box holds no readable model.
        /// </summary>
        internal CoordinationModel RestoreCoordinationModel(DirectShape boundingBox)
        {
            DirectShapeDataPersistor persistor = DirectShapeDataPersistor.Instance;
            XElement data = persistor.Read(boundingBox);
            string storedPath = persistor.GetStoredPath(data);
            XElement model = (data == null) ? null : data.Element(COORDINATION_MODEL);
            FileTypeEnum fileType;
            PositioningEnum positioning;
            if (storedPath == null || model == null
                || !Enum.TryParse((string)model.Attribute(FILE_TYPE), out fileType)
                || !Enum.TryParse((string)model.Attribute(POSITIONING), out positioning))
            {
                return null;
            }

            CoordinationModel coordinationModel = new CoordinationModel(persistor.GetFilePath(boundingBox), fileType);
            coordinationModel.Positioning = positioning;
            if (!Path.IsPathRooted(storedPath))
            {
                string directory = Path.GetDirectoryName(storedPath);
                coordinationModel.RelativePath = (directory.Length == 0) ? directory : directory + Path.DirectorySeparatorChar;
            }
            return coordinationModel;
        }

        #endregion Public Methods

        #region Member Variables
        private static readonly XName COORDINATION_MODEL = "CoordinationModel";
        private static readonly XName FILE_TYPE = "FileType";
        private static readonly XName POSITIONING = "Positioning";
        #endregion Member Variables
    }
}
