namespace Autodesk.TeldeVan.Excalibur
{
    using Autodesk.Revit.DB;
    using System;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using System.Xml.Linq;

    /// <summary>
    /// Reads and writes the data a bounding box keeps in its ApplicationDataId: one XML element whose
    /// children belong to the persistors (File here, CoordinationModel and Visibility in the other
    /// two). Each writer replaces only its own children and keeps the rest. The model's file path is
    /// stored relative to the document's folder when the document has a path, absolute otherwise.
    /// </summary>
    internal class DirectShapeDataPersistor
    {
        #region Singleton
        private static readonly Lazy<DirectShapeDataPersistor> lazy = new Lazy<DirectShapeDataPersistor>(() => new DirectShapeDataPersistor());
        public static DirectShapeDataPersistor Instance { get { return lazy.Value; } }

        private DirectShapeDataPersistor() { }
        #endregion Singleton

        #region Public Methods

        /// <summary>
        /// The absolute path of the box's model file; an empty string when the box holds no path.
        /// </summary>
        internal string GetFilePath(DirectShape directShape)
        {
            string storedPath = GetStoredPath(Read(directShape));
            if (storedPath == null)
            {
                return string.Empty;
            }

            string documentPath = directShape.Document.PathName;
            if (Path.IsPathRooted(storedPath) || string.IsNullOrEmpty(documentPath))
            {
                return storedPath;
            }
            return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(documentPath), storedPath));
        }

        /// <summary>
        /// Returns the box's data with the file path made relative to documentPath (the document's
        /// new path on save-as); a box without a path keeps its data.
        /// </summary>
        internal string PersistRelativePath(DirectShape directShape, string documentPath)
        {
            if (GetStoredPath(Read(directShape)) == null)
            {
                return directShape.ApplicationDataId;
            }
            return Write(directShape, CreateFileElement(GetFilePath(directShape), documentPath));
        }

        #endregion Public Methods

        #region Internal Methods

        /// <summary>
        /// The box's data element, or null when the box holds none of ours.
        /// </summary>
        internal XElement Read(DirectShape directShape)
        {
            string data = directShape.ApplicationDataId;
            if (string.IsNullOrEmpty(data))
            {
                return null;
            }

            try
            {
                XElement root = XElement.Parse(data);
                return root.Name == ROOT ? root : null;
            }
            catch (XmlException)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns the box's data with the given children put in place of those of the same name.
        /// </summary>
        internal string Write(DirectShape directShape, params XElement[] parts)
        {
            XElement root = Read(directShape) ?? new XElement(ROOT);
            foreach (XElement part in parts)
            {
                XElement current = root.Element(part.Name);
                if (current != null)
                {
                    current.ReplaceWith(part);
                }
                else
                {
                    root.Add(part);
                }
            }
            return root.ToString(SaveOptions.DisableFormatting);
        }

        internal XElement CreateFileElement(string filePath, string documentPath)
        {
            string storedPath = string.IsNullOrEmpty(documentPath) ? filePath : getRelativePath(Path.GetDirectoryName(documentPath), filePath);
            return new XElement(FILE, new XAttribute(PATH, storedPath));
        }

        /// <summary>
        /// The path as stored (relative or absolute), or null.
        /// </summary>
        internal string GetStoredPath(XElement data)
        {
            XElement file = (data == null) ? null : data.Element(FILE);
            return (file == null) ? null : (string)file.Attribute(PATH);
        }

        #endregion Internal Methods

        #region Private Methods

        /// <summary>
        /// The path of filePath seen from directory, e.g. "..\Models\a.rcmr"; filePath itself when
        /// the two have no common root (another drive or share).
        /// </summary>
        private static string getRelativePath(string directory, string filePath)
        {
            char[] separators = { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            string[] from = directory.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            string[] to = filePath.Split(separators, StringSplitOptions.RemoveEmptyEntries);

            int common = 0;
            while (common < from.Length && common < to.Length - 1 && string.Equals(from[common], to[common], StringComparison.OrdinalIgnoreCase))
            {
                ++common;
            }
            if (common == 0)
            {
                return filePath;
            }

            var parts = Enumerable.Repeat("..", from.Length - common).Concat(to.Skip(common));
            return string.Join(Path.DirectorySeparatorChar.ToString(), parts);
        }

        #endregion Private Methods

        #region Member Variables
        private static readonly XName ROOT = "ReCapMeshBoundingBox";
        private static readonly XName FILE = "File";
        private static readonly XName PATH = "Path";
        #endregion Member Variables
    }
}
