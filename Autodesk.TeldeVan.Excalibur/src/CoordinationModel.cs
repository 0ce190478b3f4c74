using System;

namespace Autodesk.TeldeVan.Excalibur
{
    /// <summary>
    /// One model file linked into a document, with the way it is placed there.
    /// </summary>
    public class CoordinationModel
    {
        #region Constructors
        public CoordinationModel(string filePath, FileTypeEnum fileType)
        {
            FilePath = filePath;
            FileType = fileType;
            // Same default as the dialog's combo box and RegistryUtil.Positioning.
            Positioning = PositioningEnum.BySharedCoordinates;
        }
        #endregion Constructors

        #region Properties
        /// <summary>
        /// The absolute path of the model file.
        /// </summary>
        public string FilePath { get; set; }

        public FileTypeEnum FileType { get; private set; }

        public PositioningEnum Positioning { get; set; }

        /// <summary>
        /// The folder of the model file relative to the document's folder, ending with a separator
        /// ("" for the same folder), as it was stored in the document; null when the document
        /// holds an absolute path or the model was not read from a document.
        /// </summary>
        public string RelativePath { get; internal set; }
        #endregion Properties

        #region Public Methods
        public CoordinationModel Clone()
        {
            return (CoordinationModel)MemberwiseClone();
        }
        #endregion Public Methods
    }
}
