/*
 * Reads a binary scene file into an RcmrRenderGraph and later serves the geometry of single nodes
 * from the same file. The constructor reads the file in a fixed order: header and version check,
 * model identity, XML tile and model hierarchies turned into node trees, property sets, scene
 * offset and bounds, and an index table that maps node GUIDs to vertex counts, optional object
 * counts and byte positions of each node's geometry block. The file path and index table are kept
 * so that loadGeometry, getObjectCount and getRevitSurfaces can reopen the file, seek straight to
 * one node's geometry and read only that block. Each block begins with a tag string and a format
 * version checked by serialiseObjectNameAndVersion, and most failures record a
 * SerialisationErrorEnum value and return false or null instead of throwing.
 */
using Autodesk.Revit.Attributes;
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml.Linq;

using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Autodesk.Revit.DB.ExtensibleStorage;
using Autodesk.Revit.DB.DirectContext3D;
using Autodesk.Revit.Exceptions;
using Autodesk.Revit.DB.Visual;
using System.Windows.Media.Media3D;
using Matrix3D = System.Windows.Media.Media3D.Matrix3D;



namespace Autodesk.TeldeVan.Excalibur.Rcmr
{
    /// <summary>
    /// Loads a scene file and keeps the state needed to read geometry for one node at a time. Every
    /// node built from the hierarchy XML gets this instance passed to its constructor.
    /// </summary>
    class RevitPluginSerialisation
    {
        /// <summary>
        /// SError_NoError is the starting value of m_SerialisationError. FileCorrupt marks a tag
        /// mismatch or an exception while reading. FileVersion marks a header file version newer
        /// than RCMR_SOFTWARE_VERSION. FormatVersion marks a block version higher than its reader
        /// accepts.
        /// </summary>
        public enum SerialisationErrorEnum : int
        {
            SError_FileCorrupt = 0,
            SError_FileVersion,
            SError_FormatVersion,
            SError_NoError,
        }

        private enum RevitPluginExportUnits
        {
            Meters = 0,
            Millimetres,
            Inches,
            Feet,
        };

        /// <summary>
        /// Sizes in bytes, plus the number of floats in one position, used to bound raw reads and
        /// to step through vertex and GUID byte arrays. A position takes VERTEX_SIZE_IN_FLOATS *
        /// FLOAT_SIZE = 12 bytes. FLOAT_SIZE is also used as the width of each UInt32 count.
        /// </summary>
        public const long FLOAT_SIZE = 4;
        public const long UINT_SIZE = 4;
        public const long VERTEX_SIZE_IN_FLOATS = 3;
        public const long GUID_SIZE = 16;

        /// <summary>
        /// Holds SError_NoError until a reader records a failure. Readers write it just before they
        /// return false or null, so it keeps the most recent error code that was recorded.
        /// </summary>
        public SerialisationErrorEnum SerialisationError
        {
            get
            {
                return m_SerialisationError;
            }
        }
        
        /// <summary>
        /// The software version is stamped on the graph before loading. The bool from loadScene is
        /// not kept, so after construction the outcome shows only through SerialisationError and
        /// the graph's contents. File.OpenRead sits outside every catch, so a missing or unreadable
        /// file throws out of the constructor.
        /// </summary>
        internal RevitPluginSerialisation(RcmrRenderGraph renderGraph)
        {
            renderGraph.SoftwareVersion = RCMR_SOFTWARE_VERSION;
            loadScene(renderGraph);
        }

        /// <summary>
        /// Stores the path before reading because later geometry requests reopen the file by that
        /// path. The using block disposes the reader, and with it the file stream, as soon as the
        /// scene structure has been read.
        /// </summary>
        private bool loadScene(RcmrRenderGraph renderGraph)
        {
            bool deserialised = false;
            m_FilePath = renderGraph.FilePath;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(renderGraph.FilePath)))
            {
                deserialised = serialise(reader, renderGraph);
            }

            return deserialised;
        }

        /// <summary>
        /// Looks up the node's Id in the index table. It returns 0 before the table has been
        /// loaded, and also when the node has no entry or a null entry, so 0 means either no
        /// geometry or unknown.
        /// </summary>
        public ulong getVertexCount(RcmrRenderGraphNode renderGraphNode)
        {
            if (m_IndexTable == null)
            {
                return 0;
            }

            TableEntry tableEntry = null;
            if (!m_IndexTable.TryGetValue(renderGraphNode.Id, out tableEntry) || tableEntry == null)
            {
                return 0;
            }

            return tableEntry.VertexCount;
        }

        /// <summary>
        /// Returns null when there is no table or no entry for the node. Entries read from a
        /// version 0 index table have no object count, so the first request reopens the file at the
        /// node's geometry and fills it in through updateObjectCount. That value is cached on the
        /// entry, so later calls do not touch the file. If that read fails, the count stays null
        /// and null is returned.
        /// </summary>
        public ulong? getObjectCount(RcmrRenderGraphNode renderGraphNode)
        {
            if (m_IndexTable == null)
            {
                return null;
            }

            TableEntry tableEntry = null;
            if (!m_IndexTable.TryGetValue(renderGraphNode.Id, out tableEntry) || tableEntry == null)
            {
                return null;
            }

            ulong? objectCount = tableEntry.ObjectCount;
            if (!objectCount.HasValue)
            {
                using (BinaryReader reader = new BinaryReader(File.OpenRead(m_FilePath)))
                {
                    reader.BaseStream.Position = tableEntry.GeometryPosition;
                    updateObjectCount(reader, tableEntry);
                }
            }

            return tableEntry.ObjectCount;
        }

        /// <summary>
        /// Seeks to the node's geometry block and fills the node's vertex buffer blocks and
        /// geometry range through serialiseGeometry. It returns false when the table is not loaded,
        /// when the node has no entry, or when parsing fails; parse failures also set
        /// SerialisationError.
        /// </summary>
        public bool loadGeometry(RcmrRenderGraphNode renderGraphNode)
        {
            if (m_IndexTable == null)
            {
                return false;
            }

            TableEntry tableEntry = null;
            if (!m_IndexTable.TryGetValue(renderGraphNode.Id, out tableEntry))
            {
                return false;
            }

            bool deserialised = false;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(m_FilePath)))
            {
                reader.BaseStream.Position = tableEntry.GeometryPosition;
                ulong vertexCount = tableEntry.VertexCount;
                deserialised = serialiseGeometry(reader, renderGraphNode, vertexCount);
            }

            return deserialised;
        }

        /// <summary>
        /// Returns null when the table is not loaded or the node has no entry. Otherwise it reads
        /// the node's geometry block into Revit surfaces using the given material and transform.
        /// Exceptions from the private overload are not caught here and reach the caller.
        /// </summary>
        public IList<RevitSurface> getRevitSurfaces(RcmrRenderGraphNode renderGraphNode, RevitMaterial material, Autodesk.Revit.DB.Transform transform)
        {
            if (m_IndexTable == null)
            {
                return null;
            }

            TableEntry tableEntry = null;
            if (!m_IndexTable.TryGetValue(renderGraphNode.Id, out tableEntry))
            {
                return null;
            }

            IList<RevitSurface> revitSurfaces = null;
            using (BinaryReader reader = new BinaryReader(File.OpenRead(m_FilePath)))
            {
                reader.BaseStream.Position = tableEntry.GeometryPosition;
                revitSurfaces = getRevitSurfaces(reader, renderGraphNode, material, transform);
            }

            return revitSurfaces;
        }

        /// <summary>
        /// Appends each dot-separated part as an unsigned number, so "1.4" adds 1 then 4.
        /// UInt32.Parse throws on a part that is empty or not numeric, for example in "1..4" or
        /// "1.4b".
        /// </summary>
        private void extractFileVersionNumbers(string strFileVersion, List<UInt32> fileVersions)
        {
            string[] splitVersion = strFileVersion.Split('.');
            foreach(string strVersion in splitVersion)
            {
                UInt32 version = UInt32.Parse(strVersion);
                fileVersions.Add(version);
            }
        }

        private void extractFileVersionNumbers(string strCurrentFileVersion, string strLoadedFileVersion, List<UInt32> currentFileVersions, List<UInt32> loadedFileVersions)
        {
            extractFileVersionNumbers(strCurrentFileVersion, currentFileVersions);
            extractFileVersionNumbers(strLoadedFileVersion, loadedFileVersions);
        }

        /// <summary>
        /// The current version accepts the file when its major number is greater, or when the
        /// majors are equal and its minor number is at least the file's. With current "1.4": "1.3"
        /// and "0.9" pass, while "1.5" and "2.0" fail. Parts after the second are ignored. When the
        /// majors match but either string has only one part, indexing [1] throws, and
        /// serialiseHeader reports that as FileCorrupt.
        /// </summary>
        private bool checkFileVersions(string strCurrentFileVersion, string strLoadedFileVersion)
        {
            List<UInt32> currentFileVersions = new List<UInt32>();
            List<UInt32> loadedFileVersions = new List<UInt32>();
            extractFileVersionNumbers(strCurrentFileVersion, strLoadedFileVersion, currentFileVersions, loadedFileVersions);

            if (currentFileVersions[0] > loadedFileVersions[0]){
                return true;
            }

            if(currentFileVersions[0] == loadedFileVersions[0] && currentFileVersions[1] >= loadedFileVersions[1])
            { 
                return true;
            }

            return false;
        }

        /// <summary>
        /// Checks that elementCount * elementSize bytes remain in the stream before asking
        /// ReadBytes for them, and throws EndOfStreamException otherwise. The check divides the
        /// remaining byte count by elementSize rather than multiplying the count, so a huge corrupt
        /// count cannot overflow. The remaining length is capped at int.MaxValue, which keeps the
        /// (int) cast on the read size in range. Example: 10 bytes left and 12-byte elements, so 10
        /// / 12 = 0 and a count of 1 throws.
        /// </summary>
        private static byte[] readBlock(BinaryReader reader, long elementCount, long elementSize)
        {
            long available = Math.Min(reader.BaseStream.Length - reader.BaseStream.Position, (long)int.MaxValue);
            if (elementCount < 0 || available < 0 || elementCount > available / elementSize)
            {
                throw new EndOfStreamException();
            }
            return reader.ReadBytes((int)(elementCount * elementSize));
        }

        /// <summary>
        /// The Int32 prefix is a length in bytes, not characters, followed by UTF-16 little-endian
        /// text, so "ab" is stored as 4 followed by 4 bytes. A negative or oversized length throws
        /// EndOfStreamException from readBlock.
        /// </summary>
        private string readUnicodeString(BinaryReader reader)
        {
            int unicodeLength = reader.ReadInt32();
            Byte[] unicodeBytes = readBlock(reader, unicodeLength, 1);
            return System.Text.UnicodeEncoding.Unicode.GetString(unicodeBytes);
        }

        /// <summary>
        /// Every block starts with a tag string and a UInt32 version. The tag must match exactly,
        /// or the file is marked corrupt. The version must not exceed the value passed in, which is
        /// the highest version the caller understands. On success the ref argument is overwritten
        /// with the file's version so the caller can branch on the layout. Example: serialise
        /// passes 2, the file holds 1, the call succeeds and the variable becomes 1.
        /// </summary>
        private bool serialiseObjectNameAndVersion(BinaryReader reader, string strFunctionSerialiseName, ref UInt32 nFunctionSerialiseVersion)
        {
            string strFunctionName = readUnicodeString(reader);
            if (strFunctionName != strFunctionSerialiseName)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            UInt32 readFunctionVersion = reader.ReadUInt32();

            if (readFunctionVersion > nFunctionSerialiseVersion)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FormatVersion;
                return false;
            }

            nFunctionSerialiseVersion = readFunctionVersion;

            return true;
        }

        /// <summary>
        /// Only header version 0 is accepted. The file and application version strings are stored
        /// on the graph before the compatibility check, so they stay set even when it fails with
        /// SError_FileVersion. Any exception, such as truncated data or a non-numeric version part,
        /// becomes SError_FileCorrupt.
        /// </summary>
        private bool serialiseHeader(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            bool returnValue = false;

            try
            {
                UInt32 functionSerialiseVersion = 0;
                if(!serialiseObjectNameAndVersion(reader, strSerialiseHeader, ref functionSerialiseVersion))
                {
                    return false;
                }

                string fileVersion = readUnicodeString(reader);
                renderGraph.FileVersion = fileVersion;

                string applicationVersion = readUnicodeString(reader);
                renderGraph.ApplicationVersion = applicationVersion;

                if (!checkFileVersions(RCMR_SOFTWARE_VERSION, fileVersion))
                {
                    m_SerialisationError = SerialisationErrorEnum.SError_FileVersion;
                    return false;
                }

                returnValue = true;
            }
            catch (Exception)
            {
                 m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                 return false;
            }

            return returnValue;
        }

        /// <summary>
        /// Reads the model's GUID string into renderGraph.Id and its path name into
        /// renderGraph.Name. The root node is built from that Id right afterwards. There is no
        /// catch here; exceptions are handled by serialise.
        /// </summary>
        private bool serialiseModel(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseModel, ref functionSerialiseVersion))
            {
                return false;
            }

            string strGuid = readUnicodeString(reader);
            renderGraph.Id = strGuid;

            string strPathName = readUnicodeString(reader);
            renderGraph.Name = strPathName;

            return true;
        }

        /// <summary>
        /// XML element and attribute names used in the hierarchy documents: Hierarchy wraps a
        /// HierarchyElement tree, and each HierarchyElement may hold a BuildingElements list of
        /// BuildingElement entries.
        /// </summary>
        private string strHierarchy = "Hierarchy";
        private string strHierarchyElement = "HierarchyElement";
        private string strBuildingElements = "BuildingElements";
        private string strBuildingElement = "BuildingElement";
        private string strNameAttribute = "Name";
        private string strIdAttribute = "Id";
        private string strColourAttribute = "Colour";
        private string strElementAttribute = "Element";
        private string strTypeAttribute = "Type";
        private string strCompositionAttribute = "Composition";
        private string strVisibleAttribute = "Visible";
        private string strSchemaNameAttribute = "SchemaName";

        /// <summary>
        /// Converts a color, encoded in an XML string with comma delimited floating-point 
        /// values, to a Revit Color object. The color array should contain 4 values ranging from 0
        /// to 1, i.e. normalised RGBA. Returns a null Color if the color could not be extracted,
        /// for whatever reason.
        /// </summary>
        /// <param name="strColor">The XML-encoded color array.</param>
        /// <returns>A non-null Color on success, null otherwise.</returns>
        private Autodesk.Revit.DB.Color getColorFromXMLString(string strColor)
        {
            // Example: "1,0.5,0,1" splits into four parts and gives r = 255, g = 127, b = 0. The
            // alpha part must be present for the length check to pass, but its value is never
            // parsed.
            string[] colorValues = strColor.Split(',');
            if (colorValues.Length != 4)
            {
                return null;
            }

            // Parsing uses NumberStyles.Any with the invariant culture, so "0.5" reads the same
            // whatever the user's regional decimal separator is.
            double colourValueRaw;

            // getting the red channel
            if (!Double.TryParse(
                colorValues[0], 
                System.Globalization.NumberStyles.Any, 
                System.Globalization.CultureInfo.InvariantCulture, 
                out colourValueRaw))
            {
                return null;
            }
            // The cast drops the fractional part, so 0.5 * 255 = 127.5 becomes 127, not 128. No
            // clamping is applied first, so the result is only meaningful for inputs between 0 and
            // 1.
            byte r = (byte)(colourValueRaw * 255);

            // getting the green channel
            if (!Double.TryParse(
                colorValues[1],
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out colourValueRaw))
            {
                return null;
            }
            byte g = (byte)(colourValueRaw * 255);

            // getting the blue channel
            if (!Double.TryParse(
                colorValues[2],
                System.Globalization.NumberStyles.Any,
                System.Globalization.CultureInfo.InvariantCulture,
                out colourValueRaw))
            {
                return null;
            }
            byte b = (byte)(colourValueRaw * 255); 
            
            /**
             * Alpha is disregarded. Revit has transparency available in the material, but textures
             * are not used, so alpha is not needed.
            */

            return new Autodesk.Revit.DB.Color(r, g, b);
        }

        /// <summary>
        /// Only the Id attribute is read here, and it is required: if it is missing, idAttr.Value
        /// throws, and serialiseTileHierarchy turns that into FileCorrupt. The caller sets name,
        /// colour and visibility.
        /// </summary>
        private RcmrBuildingElementNode buildBuildingElementNode_Tile(string fileVersion, XElement buildingElement, RcmrHierarchyElementNode hierarchyElementNode)
        {
            XAttribute idAttr = buildingElement.Attribute(strIdAttribute);
            return new RcmrBuildingElementNode_Tile(hierarchyElementNode, idAttr.Value, fileVersion, this);
        }

        private RcmrBuildingElementNode buildBuildingElementNode_None(string fileVersion, XElement buildingElement, RcmrHierarchyElementNode hierarchyElementNode)
        {
            XAttribute idAttr = buildingElement.Attribute(strIdAttribute);
            return new RcmrBuildingElementNode_None(hierarchyElementNode, idAttr.Value, fileVersion, this);
        }

        /// <summary>
        /// Builds a Revit-schema element node. When present, the optional Element attribute is kept
        /// as RevitBuiltInName.
        /// </summary>
        private RcmrBuildingElementNode buildBuildingElementNode_Revit(string fileVersion, XElement buildingElement, RcmrHierarchyElementNode hierarchyElementNode)
        {
            XAttribute idAttr = buildingElement.Attribute(strIdAttribute);
            RcmrBuildingElementNode_Revit buildingElementNode = new RcmrBuildingElementNode_Revit(hierarchyElementNode, idAttr.Value, fileVersion, this);
            
            XAttribute elementAttr = buildingElement.Attribute(strElementAttribute);
            if (elementAttr != null && elementAttr.Value != null)
            {
                buildingElementNode.RevitBuiltInName = elementAttr.Value;
            }

            return buildingElementNode;
        }

        /// <summary>
        /// Builds an IFC-schema element node. The Element attribute becomes Element.Name. The Type
        /// attribute is split on "::": the first part names the type and the second, if present,
        /// names the type instance. For example, "A::B" gives Type "A" and TypeInstance "B", and
        /// any further parts are ignored. Without "::", only Type is set.
        /// </summary>
        private RcmrBuildingElementNode buildBuildingElementNode_IFC(string fileVersion, XElement buildingElement, RcmrHierarchyElementNode hierarchyElementNode)
        {
            XAttribute idAttr = buildingElement.Attribute(strIdAttribute);
            RcmrBuildingElementNode_IFC buildingElementNode = new RcmrBuildingElementNode_IFC(hierarchyElementNode, idAttr.Value, fileVersion, this);

            XAttribute elementAttr = buildingElement.Attribute(strElementAttribute);
            if( elementAttr != null && elementAttr.Value != null)
            {
                buildingElementNode.Element.Name = elementAttr.Value;
            }

            XAttribute typeAttr = buildingElement.Attribute(strTypeAttribute);
            if (typeAttr != null && typeAttr.Value != null)
            {
                string[] splitter = { "::" };
                string[] types = typeAttr.Value.Split(splitter, StringSplitOptions.None);

                buildingElementNode.Type.Name = types[0];
                if(types.Length>1)
                {
                    buildingElementNode.TypeInstance.Name = types[1];
                }
            }
            return buildingElementNode;
        }

        /// <summary>
        /// Only BuildingElement children whose Visible attribute is exactly "True" become nodes.
        /// Others, including those with "true" or no attribute, are left out of the tree entirely
        /// rather than added as hidden nodes. The schema name chooses the node kind: "Revit", then
        /// "IFC2x3" or "IFC4", and anything else falls back to the _None kind.
        /// </summary>
        private void buildBuildingElements(string schemaName, string fileVersion, XElement buildingElements, RcmrHierarchyElementNode hierarchyElementNode)
        {
            if(buildingElements == null)
            {
                return;
            }
            foreach (XElement buildingElement in buildingElements.Elements(strBuildingElement))
            {
                XAttribute visible = buildingElement.Attribute(strVisibleAttribute);
                if (visible != null && visible.Value == "True")
                {
                    RcmrBuildingElementNode buildingElementNode = null;
                    if (schemaName == "Revit")
                    {
                        buildingElementNode = buildBuildingElementNode_Revit(fileVersion, buildingElement, hierarchyElementNode);
                    }
                    else if (schemaName == "IFC2x3" || schemaName == "IFC4")
                    {
                        buildingElementNode = buildBuildingElementNode_IFC(fileVersion, buildingElement, hierarchyElementNode);
                    }
                    else
                    {
                        buildingElementNode = buildBuildingElementNode_None(fileVersion, buildingElement, hierarchyElementNode);
                    }

                    //Note pnly geometry in Revit serialisation is visible by default
                    //if changing this need to revisit code in RevitAddinRCMR.drawNode() for geometry
                    buildingElementNode.IsVisible = buildingElementNode as ITileRenderGraphNode == null;
                    
                    // The Name attribute is required here: a missing one throws, and the hierarchy
                    // reader reports FileCorrupt. Colour is optional, and an unparsable colour
                    // leaves SurfaceColor null.
                    XAttribute name = buildingElement.Attribute(strNameAttribute);
                    buildingElementNode.Name = name.Value;

                    XAttribute colourAttr = buildingElement.Attribute(strColourAttribute);
                    if (colourAttr != null)
                    {
                        buildingElementNode.SurfaceColor = getColorFromXMLString(colourAttr.Value);
                    }

                    hierarchyElementNode.Children.Add(buildingElementNode);
                }
            }
        }

        /// <summary>
        /// Same filtering as buildBuildingElements, except that every node is of the tile kind and
        /// every node starts hidden, whatever the schema is.
        /// </summary>
        private void buildTileBuildingElements(string fileVersion, XElement buildingElements, RcmrHierarchyElementNode hierarchyElementNode)
        {
            if (buildingElements == null)
            {
                return;
            }
            foreach (XElement buildingElement in buildingElements.Elements(strBuildingElement))
            {
                XAttribute visible = buildingElement.Attribute(strVisibleAttribute);
                if (visible != null && visible.Value == "True")
                {
                    RcmrBuildingElementNode buildingElementNode = buildBuildingElementNode_Tile(fileVersion, buildingElement, hierarchyElementNode);

                    //Note pnly geometry in Revit serialisation is visible by default
                    //if changing this need to revisit code in RevitAddinRCMR.drawNode() for geometry
                    buildingElementNode.IsVisible = false;

                    // Name is required and Colour is optional, as in buildBuildingElements.
                    XAttribute name = buildingElement.Attribute(strNameAttribute);
                    buildingElementNode.Name = name.Value;

                    XAttribute colourAttr = buildingElement.Attribute(strColourAttribute);
                    if (colourAttr != null)
                    {
                        buildingElementNode.SurfaceColor = getColorFromXMLString(colourAttr.Value);
                    }

                    hierarchyElementNode.Children.Add(buildingElementNode);
                }
            }
        }

        /// <summary>
        /// Creates a tile hierarchy node from the required Id attribute, with the given parent and
        /// node type.
        /// </summary>
        private RcmrHierarchyElementNode buildHierarchyElementNode_Tile(
            string fileVersion, 
            XElement hierarchyElement, 
            RenderGraphNode parent,
            RcmrRenderGraphNodeTypeEnum type)
        {
            XAttribute idAttr = hierarchyElement.Attribute(strIdAttribute);
            return new RcmrHierarchyElementNode_Tile(parent, idAttr.Value, fileVersion, this, type);
        }

        /// <summary>
        /// Creates an IFC hierarchy node. The optional Element attribute names its SpatialElement
        /// and the optional Composition attribute names its Composition.
        /// </summary>
        private RcmrHierarchyElementNode buildHierarchyElementNode_IFC(string fileVersion, XElement hierarchyElement, RenderGraphNode parent, RcmrRenderGraphNodeTypeEnum type)
        {
            XAttribute idAttr = hierarchyElement.Attribute(strIdAttribute);
            RcmrHierarchyElementNode_IFC hierarchyElementNode = new RcmrHierarchyElementNode_IFC(parent, idAttr.Value, fileVersion, this, type);
            XAttribute elementAttr = hierarchyElement.Attribute(strElementAttribute);
            if(elementAttr != null && elementAttr.Value != null)
            {
                hierarchyElementNode.SpatialElement.Name = elementAttr.Value;
            }
            XAttribute compositionAttribute = hierarchyElement.Attribute(strCompositionAttribute);
            if (compositionAttribute != null)
            {
                hierarchyElementNode.Composition.Name = compositionAttribute.Value;
            }

            return hierarchyElementNode;
        }

        /// <summary>
        /// Creates a Revit hierarchy node from the Id attribute only.
        /// </summary>
        private RcmrHierarchyElementNode buildHierarchyElementNode_Revit(string fileVersion, XElement hierarchyElement, RenderGraphNode parent, RcmrRenderGraphNodeTypeEnum type)
        {
            XAttribute idAttr = hierarchyElement.Attribute(strIdAttribute);
            return new RcmrHierarchyElementNode_Revit(parent, idAttr.Value, fileVersion, this, type);
        }

        /// <summary>
        /// Creates the schema-neutral hierarchy node used for any schema name other than Revit,
        /// IFC2x3 or IFC4.
        /// </summary>
        private RcmrHierarchyElementNode buildHierarchyElementNode_None(string fileVersion, XElement hierarchyElement, RenderGraphNode parent, RcmrRenderGraphNodeTypeEnum type)
        {
            XAttribute idAttr = hierarchyElement.Attribute(strIdAttribute);
            return new RcmrHierarchyElementNode_None(parent, idAttr.Value, fileVersion, this, type);
        }

        /// <summary>
        /// Builds one model hierarchy node and its subtree by recursion. Its visibility comes from
        /// the Visible attribute being exactly "True". Building elements are read only for visible
        /// nodes, but child HierarchyElements are walked whether this node is visible or not, so
        /// visible descendants of a hidden group are still built. The Name attribute is required.
        /// </summary>
        private RcmrHierarchyElementNode buildHierarchyElementNode(
            string schemaName, 
            string fileVersion, 
            XElement hierarchyElement, 
            RenderGraphNode parent, 
            RcmrRenderGraphNodeTypeEnum type)
        {
            RcmrHierarchyElementNode hierarchyElementNode = null;
            if( schemaName == "Revit")
            {
                hierarchyElementNode = buildHierarchyElementNode_Revit(fileVersion, hierarchyElement, parent, type);
            }
            else if (schemaName == "IFC2x3" || schemaName == "IFC4")
            {
                hierarchyElementNode = buildHierarchyElementNode_IFC(fileVersion, hierarchyElement, parent, type);
            }
            else
            {
                hierarchyElementNode = buildHierarchyElementNode_None(fileVersion, hierarchyElement, parent, type);
            }

            XAttribute name = hierarchyElement.Attribute(strNameAttribute);
            hierarchyElementNode.Name = name.Value;

            XAttribute visible = hierarchyElement.Attribute(strVisibleAttribute);
            bool isVisible = visible != null && visible.Value == "True";
            hierarchyElementNode.IsVisible = isVisible;
            if (isVisible)
            {
                XElement buildingElements = hierarchyElement.Element(strBuildingElements);
                buildBuildingElements(schemaName, fileVersion, buildingElements, hierarchyElementNode);
            }

            // The geometry under the "Model Source Path" branch is organised with groups within groups, then building element.
            foreach (XElement childHierarchyElement in hierarchyElement.Elements(strHierarchyElement))
            {
                // Each child HierarchyElement becomes a ModelGroup node, with its own subtree
                // built by the recursive call, and is added under this node.
                RcmrHierarchyElementNode childHierarchyElementNode = buildHierarchyElementNode(schemaName, fileVersion, childHierarchyElement, hierarchyElementNode, RcmrRenderGraphNodeTypeEnum.ModelGroup);
                hierarchyElementNode.Children.Add(childHierarchyElementNode);
                buildHierarchyElementNode(schemaName, fileVersion, childHierarchyElement, childHierarchyElementNode, RcmrRenderGraphNodeTypeEnum.ModelGroup);
            }

            return hierarchyElementNode;
        }

        /// <summary>
        /// Tile counterpart of buildHierarchyElementNode. There is no schema dispatch here: every
        /// node is the tile kind, and child groups get the TileGroup type.
        /// </summary>
        private RcmrHierarchyElementNode buildTileHierarchyElementNode(
            string fileVersion,
            XElement hierarchyElement,
            RenderGraphNode parent,
            RcmrRenderGraphNodeTypeEnum type)
        {
            RcmrHierarchyElementNode hierarchyElementNode = buildHierarchyElementNode_Tile(fileVersion, hierarchyElement, parent, type);

            XAttribute name = hierarchyElement.Attribute(strNameAttribute);
            hierarchyElementNode.Name = name.Value;

            XAttribute visible = hierarchyElement.Attribute(strVisibleAttribute);
            bool isVisible = visible != null && visible.Value == "True";
            hierarchyElementNode.IsVisible = isVisible;
            if (isVisible)
            {
                XElement buildingElements = hierarchyElement.Element(strBuildingElements);
                buildTileBuildingElements(fileVersion, buildingElements, hierarchyElementNode);
            }

            // The geometry under the "Model Source Path" branch is organised with groups within groups, then building element.
            foreach (XElement childHierarchyElement in hierarchyElement.Elements(strHierarchyElement))
            {
                // Each child HierarchyElement becomes a TileGroup node, with its subtree built by
                // recursion, and is added under this node.
                RcmrHierarchyElementNode childHierarchyElementNode = buildTileHierarchyElementNode(fileVersion, childHierarchyElement, hierarchyElementNode, RcmrRenderGraphNodeTypeEnum.TileGroup);
                hierarchyElementNode.Children.Add(childHierarchyElementNode);
                buildTileHierarchyElementNode(fileVersion, childHierarchyElement, childHierarchyElementNode, RcmrRenderGraphNodeTypeEnum.TileGroup);
            }

            return hierarchyElementNode;
        }

        /// <summary>
        /// Reads the tile hierarchy block, where only version 0 is accepted, as an XML string. A
        /// missing Hierarchy root marks the file corrupt. A missing top HierarchyElement returns
        /// null with no error, and serialise then just leaves out the tile branch. XML parse errors
        /// and missing required attributes are reported as FileCorrupt.
        /// </summary>
        private RcmrHierarchyElementNode serialiseTileHierarchy(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseTileHierarchy, ref functionSerialiseVersion))
            {
                return null;
            }

            string strXmlHierarchy = readUnicodeString(reader);
            try
            {
                XDocument hierarchyDocument = XDocument.Parse(strXmlHierarchy);
                XElement sceneNode = hierarchyDocument.Element(strHierarchy);
                if (sceneNode == null)
                {
                    m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                    return null;
                }
                XElement hierarchyElement = sceneNode.Element(strHierarchyElement);
                if (hierarchyElement == null)
                {
                    return null;
                }
                return buildTileHierarchyElementNode(renderGraph.FileVersion, hierarchyElement, renderGraph.SceneRoot, RcmrRenderGraphNodeTypeEnum.TileRoot);
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return null;
            }
        }

        /// <summary>
        /// Accepts model hierarchy block versions 0 and 1. The XML must have a Hierarchy root, and
        /// its SchemaName attribute decides which node kinds are built. That name is stored on the
        /// graph and later added to the root node's name. A missing top HierarchyElement returns
        /// null without setting an error.
        /// </summary>
        private RcmrHierarchyElementNode serialiseModelHierarchy(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 1;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseModelHierarchy, ref functionSerialiseVersion))
            {
                return null;
            }

            string strXmlHierarchy = readUnicodeString(reader);
            if(functionSerialiseVersion == 0)
            {
                // Work around a serialisation issue in the Revit plug-in where &#x0 was serialised as it acts as a nul terminator for strings
                int nulCharacter = strXmlHierarchy.IndexOf('\0');
                // Everything from the first NUL onward is removed, so "<Hierarchy/>\0xyz" becomes
                // "<Hierarchy/>". Version 1 strings are parsed unchanged.
                if ( nulCharacter >= 0)
                {
                    strXmlHierarchy = strXmlHierarchy.Remove(nulCharacter);
                }
            }

            try
            {
                string schemaName;
                XDocument hierarchyDocument = XDocument.Parse(strXmlHierarchy);
                XElement sceneNode = hierarchyDocument.Element(strHierarchy);
                if (sceneNode == null)
                {
                    m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                    return null;
                }
                XAttribute schemaAttribute = sceneNode.Attribute(strSchemaNameAttribute);
                if (schemaAttribute != null)
                {
                    schemaName = schemaAttribute.Value;
                }
                else
                {
                    // Files without a SchemaName attribute are treated as IFC2x3, so they get IFC
                    // node kinds.
                    schemaName = "IFC2x3";
                }
                renderGraph.SchemaName = schemaName;

                XElement hierarchyElement = sceneNode.Element(strHierarchyElement);
                if(hierarchyElement == null)
                {
                    return null;
                }
                return buildHierarchyElementNode(schemaName, renderGraph.FileVersion, hierarchyElement, renderGraph.SceneRoot, RcmrRenderGraphNodeTypeEnum.ModelRoot);
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return null;
            }
        }

        /// <summary>
        /// Accepts only version 0. The XML string is read so that the stream ends up positioned at
        /// the scene block that follows it.
        /// </summary>
        private bool serialisePropertySets(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialisePropertySets, ref functionSerialiseVersion))
            {
                return false;
            }

            string strXmlProperties = readUnicodeString(reader);
            // Note propery data sets are currently not serialised
            return true;
        }

        /// <summary>
        /// The layout is a UInt64 vertex count, which is read but not stored, then three doubles of
        /// scene offset, three of lower bound and three of upper bound. The bounds are stored
        /// relative to the offset: offset (100, 0, 0) and lower (105, 2, 3) give LowerBounds (5, 2,
        /// 3).
        /// </summary>
        private bool serialiseSceneInfo(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseScene, ref functionSerialiseVersion))
            {
                return false;
            }

            UInt64 vertexCount = reader.ReadUInt64();
            double sceneOffsetX = reader.ReadDouble();
            double sceneOffsetY = reader.ReadDouble();
            double sceneOffsetZ = reader.ReadDouble();
            XYZ sceneOffset = new XYZ(sceneOffsetX, sceneOffsetY, sceneOffsetZ);
            renderGraph.SceneOffset = sceneOffset;

            double lx = reader.ReadDouble();
            double ly = reader.ReadDouble();
            double lz = reader.ReadDouble();

            double ux = reader.ReadDouble();
            double uy = reader.ReadDouble();
            double uz = reader.ReadDouble();

            renderGraph.LowerBounds = new XYZ(lx - sceneOffsetX, ly - sceneOffsetY, lz - sceneOffsetZ);
            renderGraph.UpperBounds = new XYZ(ux - sceneOffsetX, uy - sceneOffsetY, uz - sceneOffsetZ);

            return true;
        }

        /// <summary>
        /// Accepts versions 0 and 1. The block holds a UInt64 entry count, then for each entry a
        /// GUID string, a UInt64 vertex count, a UInt64 object count (version 1 only) and an Int64
        /// absolute file position of that node's geometry block. A repeated GUID overwrites the
        /// earlier entry. m_IndexTable is assigned only after every entry has been read, so a
        /// failure part way through leaves no table and all lookups answer 0, null or false.
        /// </summary>
        private bool serialiseIndexTable(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            UInt32 functionSerialiseVersion = 1;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseIndexTable, ref functionSerialiseVersion))
            {
                return false;
            }

            Dictionary<Guid, TableEntry> indexTable = new Dictionary<Guid, TableEntry>();

            try
            {
                UInt64 tableCount = reader.ReadUInt64();
                for (UInt64 ii = 0; ii < tableCount; ii++)
                {
                    // Guid.Parse throws on a malformed string, which the catch below reports as
                    // FileCorrupt.
                    Guid tableGuid = System.Guid.Parse(readUnicodeString(reader));
                    UInt64 vertexCount = reader.ReadUInt64();

                    UInt64? objectCount = null;
                    if (functionSerialiseVersion > 0)
                    {
                        objectCount = reader.ReadUInt64();
                    }

                    Int64 geometryPosition = reader.ReadInt64();

                    indexTable[tableGuid] = new TableEntry(vertexCount, objectCount, geometryPosition);
                }

                m_IndexTable = indexTable;
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return true;
        }

        /// <summary>
        /// The blocks are read strictly in stream order, since each one starts where the previous
        /// one ended. The order is: header, the "prf" block (up to version 2), model identity,
        /// hierarchies, property sets (version 1 and up), scene info, and index table. Visibility
        /// is set up last. Any exception not already handled below is reported as FileCorrupt.
        /// </summary>
        private bool serialise(BinaryReader reader, RcmrRenderGraph renderGraph)
        {
            bool deserialised = false;

            try
            {
                if(!serialiseHeader(reader, renderGraph))
                {
                    return false;
                }

                UInt32 functionSerialiseVersion = 2;
                if (!serialiseObjectNameAndVersion(reader, strRevitPluginSerialisation, ref functionSerialiseVersion))
                {
                    return false;
                }

                // Only version 2 files have a model block. Older files get an Id of Guid.Empty as
                // a string and a name taken from the file name without its extension, so
                // "site.rcmr" gives "site".
                if (functionSerialiseVersion > 1)
                {
                    if (!serialiseModel(reader, renderGraph))
                    {
                        return false;
                    }
                }
                else
                {
                    FileInfo fileInfo = new FileInfo(renderGraph.FilePath);
                    string strPathName = Path.GetFileNameWithoutExtension(renderGraph.FilePath);
                    renderGraph.Id = Guid.Empty.ToString();
                    renderGraph.Name = strPathName;
                }

                // The root is created after renderGraph.Id is set because its constructor takes
                // that Id.
                RcmrHierarchyElementNode_Root rootNode = new RcmrHierarchyElementNode_Root(renderGraph.Id, renderGraph.FileVersion, this);
                renderGraph.SceneRoot = rootNode;

                if (functionSerialiseVersion > 1)
                {
                    // Both hierarchies are read in file order, the tile one first, and either may
                    // be missing. A null result is simply left out of the root's children.
                    RcmrHierarchyElementNode tileHierarchyNode = serialiseTileHierarchy(reader, renderGraph);
                    RcmrHierarchyElementNode modelHierarchyNode = serialiseModelHierarchy(reader, renderGraph);
                    if(tileHierarchyNode != null)
                    {
                        rootNode.Children.Add(tileHierarchyNode);
                    }
                    if (modelHierarchyNode != null)
                    { 
                        rootNode.Children.Add(modelHierarchyNode);
                    }
                }
                else
                {
                    // Files before version 2 have only a model hierarchy, and loading fails
                    // without it.
                    RcmrHierarchyElementNode modelHierarchyNode = serialiseModelHierarchy(reader, renderGraph);
                    if (modelHierarchyNode == null)
                    {
                        return false;
                    }
                    rootNode.Children.Add(modelHierarchyNode);
                }

                // For example, name "site" with schema "IFC4" gives "site (IFC4)". The suffix is
                // skipped when SchemaName was never set or is empty.
                rootNode.Name = renderGraph.Name;
                if (renderGraph.SchemaName != null && renderGraph.SchemaName.Length > 0)
                {
                    rootNode.Name += " (" + renderGraph.SchemaName + ")";
                }
                // Visibility changes raised by the root are forwarded to the render graph's
                // handler.
                rootNode.NodeVisibilityChanged += new NodeVisibilityChangedEventHandler(renderGraph.NotifyNodeVisibilityChanged);

                if (functionSerialiseVersion > 0)
                {
                    // Version 0 files have no property set block, so it is read only for version 1
                    // and above.
                    deserialised = serialisePropertySets(reader, renderGraph);
                    if (!deserialised)
                    {
                        return deserialised;
                    }
                }

                deserialised = serialiseSceneInfo(reader, renderGraph);
                if (!deserialised)
                {
                    return deserialised;
                }

                deserialised = serialiseIndexTable(reader, renderGraph);
                if (!deserialised)
                {
                    return deserialised;
                }
           
                // Runs only after every block, including the index table, has been read
                // successfully.
                initialiseVisibility(renderGraph.SceneRoot);
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return deserialised;
        }

        /// <summary>
        /// Hides, by recursion, every leaf node with no vertices. Nodes that have children keep the
        /// visibility given by the XML.
        /// </summary>
        private void initialiseVisibility(RenderGraphNode node)
        {
            if(node.VertexCount == 0 && node.Children.Count == 0)
            {
                // This hides nodes that are empty, but still contain material attributes in IFC models.
                node.IsVisible = false;
            }

            foreach (RenderGraphNode childNode in node.Children)
            {
                initialiseVisibility(childNode);
            }
        }

        private bool serialiseVerticesPN(BinaryReader reader, RcmrRenderGraphNode renderGraphNode, ulong vertexCount)
        {
            // The stored count is in 12-byte float triples, and with normals each vertex has two
            // of them, a position and a normal, so the count is halved. The result must equal the
            // index table's vertex count for this node, or the read fails.
            ulong verticesParsed = reader.ReadUInt64() / 2;
            if (verticesParsed != vertexCount)
            {
                return false;
            }

            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            // Rejects a vertex count that would need more than the remaining bytes at 24 bytes per
            // vertex. This happens before any buffer is allocated.
            if (remainingBytes < 0 || verticesParsed > (ulong)(remainingBytes / (sizeof(float) * 3 * 2)))
            {
                return false;
            }

            // Vertices are split into blocks of SPLIT_SIZE, plus one shorter block for any
            // remainder. For example, 2.5 × SPLIT_SIZE vertices give three blocks, the last
            // holding half a block. An exact multiple gives only full blocks, and zero vertices
            // give an empty list.
            long numBuffers = (long)verticesParsed / VertexBufferBlock.SPLIT_SIZE;
            long lastBufferVertexCount = (long)verticesParsed % VertexBufferBlock.SPLIT_SIZE;
            if (lastBufferVertexCount > 0)
            {
                numBuffers++;
            }

            List<IVertexBufferBlock> bufferList = new List<IVertexBufferBlock>();

            for (int currentBufferIndex = 0; currentBufferIndex < numBuffers; currentBufferIndex++)
            {
                long bufferVertexCount = lastBufferVertexCount > 0 && currentBufferIndex == numBuffers - 1 ? lastBufferVertexCount : VertexBufferBlock.SPLIT_SIZE;
                long bytesPerVertex = sizeof(float) * 3 * 2;
                long verticesByteSize = bufferVertexCount * bytesPerVertex;

                byte[] verticesData = reader.ReadBytes((int)verticesByteSize);

                VertexBufferBlockPositionNormal vertexBufferBlock;
                // Full blocks all share SharedIndexBufferProvider.Instance. The shorter final
                // block gets its own SingleIndexBufferProvider sized to its vertex count.
                if (bufferVertexCount == VertexBufferBlock.SPLIT_SIZE)
                {
                    vertexBufferBlock = new VertexBufferBlockPositionNormal(bufferVertexCount, null, SharedIndexBufferProvider.Instance);
                }
                else
                {
                    vertexBufferBlock = new VertexBufferBlockPositionNormal(bufferVertexCount, null, new SingleIndexBufferProvider(bufferVertexCount));
                }
                vertexBufferBlock.WriteRawVertices(verticesData);
                vertexBufferBlock.FinalizeBuffer();
                bufferList.Add(vertexBufferBlock);
            }

            // Replaces the node's buffers only after every block has been filled and finalised.
            renderGraphNode.VertexBufferBlocks = bufferList;

            return true;
        }

        private bool serialiseVerticesP(BinaryReader reader, RcmrRenderGraphNode renderGraphNode, ulong vertexCount)
        {
            // Position-only layout: the stored count is the vertex count itself, at 12 bytes per
            // vertex.
            ulong verticesParsed = reader.ReadUInt64();
            if (verticesParsed != vertexCount)
            {
                return false;
            }

            long remainingBytes = reader.BaseStream.Length - reader.BaseStream.Position;
            if (remainingBytes < 0 || verticesParsed > (ulong)(remainingBytes / (sizeof(float) * 3)))
            {
                return false;
            }

            // Blocks are split the same way as in serialiseVerticesPN: full SPLIT_SIZE blocks plus
            // one remainder block.
            long numBuffers = (long)verticesParsed / VertexBufferBlock.SPLIT_SIZE;
            long lastBufferVertexCount = (long)verticesParsed % VertexBufferBlock.SPLIT_SIZE;
            if (lastBufferVertexCount > 0)
            {
                numBuffers++;
            }

            List<IVertexBufferBlock> bufferList = new List<IVertexBufferBlock>();

            for (int currentBufferIndex = 0; currentBufferIndex < numBuffers; currentBufferIndex++)
            {
                long bufferVertexCount = lastBufferVertexCount > 0 && currentBufferIndex == numBuffers - 1 ?
                    lastBufferVertexCount : VertexBufferBlock.SPLIT_SIZE;
                long bytesPerVertex = sizeof(float) * 3;
                long verticesByteSize = bufferVertexCount * bytesPerVertex;

                byte[] verticesData = reader.ReadBytes((int)verticesByteSize);

                VertexBufferBlockPosition vertexBufferBlock;
                if (bufferVertexCount == VertexBufferBlock.SPLIT_SIZE)
                {
                    vertexBufferBlock = new VertexBufferBlockPosition(bufferVertexCount, null, SharedIndexBufferProvider.Instance);
                }
                else
                {
                    vertexBufferBlock = new VertexBufferBlockPosition(bufferVertexCount, null, new SingleIndexBufferProvider(bufferVertexCount));
                }
                vertexBufferBlock.WriteRawVertices(verticesData);
                vertexBufferBlock.FinalizeBuffer();
                bufferList.Add(vertexBufferBlock);
            }

            renderGraphNode.VertexBufferBlocks = bufferList;

            return true;
        }

        /// <summary>
        /// Only version 0 vertex blocks are accepted. The format flags select the reader: Position
        /// alone, or Position with Normal. Any other combination returns false without setting an
        /// error.
        /// </summary>
        private bool serialiseVertices(BinaryReader reader, RcmrRenderGraphNode renderGraphNode, ulong vertexCount)
        {
            uint functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseVertices, ref functionSerialiseVersion))
            {
                return false;
            }

            VertexFormatBits vertexFormatBits = (VertexFormatBits)reader.ReadUInt32();

            if (vertexFormatBits == VertexFormatBits.Position)
            {
                return serialiseVerticesP(reader, renderGraphNode, vertexCount);
            }
            else if (vertexFormatBits == (VertexFormatBits.Position | VertexFormatBits.Normal))
            {
                return serialiseVerticesPN(reader, renderGraphNode, vertexCount);
            }

            return false;
        }

        /// <summary>
        /// Turns a list of UInt32 counts into consecutive ranges. For example, counts 3 and 6 give
        /// (offset 0, count 3) and (offset 3, count 6). The UInt64 length prefix is not checked
        /// against the remaining stream.
        /// </summary>
        private bool serialiseCounts(BinaryReader reader, RcmrRenderGraphNode renderGraphNode)
        {
            UInt32 functionSerialiseVersion = 0;
            if (!serialiseObjectNameAndVersion(reader, strSerialiseCounts, ref functionSerialiseVersion))
            {
                return false;
            }

            long countCount = (long)reader.ReadUInt64();
            long offset = 0;
            for (long ii = 0; ii < countCount; ii++)
            {
                long count = reader.ReadUInt32();
                renderGraphNode.Geometry.Add(new RenderGraphGeometry(offset, count));
                offset += count;
            }

            return true;
        }

        /// <summary>
        /// Walks a geometry block only far enough to reach its counts. It checks the geometry tag
        /// (up to version 1) and the vertices tag, skips the format flags, and seeks past the
        /// vertex bytes, which are the stored triple count × 12. The number of counts in the counts
        /// block becomes the entry's object count. Seeking beyond the end does not throw, but the
        /// next read does, and the catch reports that as FileCorrupt.
        /// </summary>
        private bool updateObjectCount(BinaryReader reader, TableEntry tableEntry)
        {
            try
            {
                UInt32 functionSerialiseVersion = 1;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseGeometry, ref functionSerialiseVersion))
                {
                    return false;
                }

                functionSerialiseVersion = 0;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseVertices, ref functionSerialiseVersion))
                {
                    return false;
                }

                uint flags = reader.ReadUInt32();
                long verticesByteSize = (long)reader.ReadUInt64() * 3 * sizeof(float);
                reader.BaseStream.Position += verticesByteSize;

                functionSerialiseVersion = 0;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseCounts, ref functionSerialiseVersion))
                {
                    return false;
                }

                ulong objectCount = reader.ReadUInt64();
                tableEntry.ObjectCount = objectCount;
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return true;
        }

        /// <summary>
        /// Reads the geometry tag (up to version 1) and the vertices. It then adds a single range
        /// covering all the vertices, from 0 to vertexCount, rather than reading the per-object
        /// counts that follow in the file.
        /// </summary>
        private bool serialiseGeometry(BinaryReader reader, RcmrRenderGraphNode renderGraphNode, ulong vertexCount)
        {
            bool deserialised = false;

            try
            {
                UInt32 functionSerialiseVersion = 1;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseGeometry, ref functionSerialiseVersion))
                {
                    return false;
                }

                deserialised = serialiseVertices(reader, renderGraphNode, vertexCount);
                if (!deserialised)
                {
                    return deserialised;
                }

                ulong mark = 0;
                renderGraphNode.Geometry.Add(new RenderGraphGeometry((long)mark, (long)vertexCount));
            }
            catch (Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return deserialised;
        }

        /// <summary>
        /// Turns one node's geometry block into Revit surfaces, one per object count. The vertices,
        /// counts and, for geometry version 1, object GUIDs are first read into byte arrays, and
        /// any failure there is rethrown with the node name and file path in the message. Vertices
        /// are then consumed in order across all objects, three per triangle, with no index buffer.
        /// Revit InvalidOperationExceptions from shape building are wrapped in a second localized
        /// message, and other exceptions, such as reading past the vertex array, propagate
        /// unchanged.
        /// </summary>
        private IList<RevitSurface> getRevitSurfaces(BinaryReader reader, RcmrRenderGraphNode renderGraphNode, RevitMaterial material, Autodesk.Revit.DB.Transform transform)
        {
            string nodeName = renderGraphNode.Name;           

            IList<RevitSurface> surfaces = new List<RevitSurface>();

            // This default is replaced by the flags read from the file before it is used.
            VertexFormatBits vertexFormatBits = VertexFormatBits.PositionNormal;
            long numCounts = 0;

            byte[] countsOfTriangleIndices = null;
            byte[] nodeGuidBytes = null;
            byte[] verticesBytes = null;
            try
            {
                //  Header.
                UInt32 functionSerialiseVersionGeometry = 1;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseGeometry, ref functionSerialiseVersionGeometry))
                {
                    throw new Exception("Invalid geometry");
                }

                // Vertices.
                UInt32 functionSerialiseVersionVertices = 0;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseVertices, ref functionSerialiseVersionVertices))
                {
                    throw new Exception("Invalid vertices array");
                }

                vertexFormatBits = (VertexFormatBits)reader.ReadUInt32();
                long numVertices = (long)reader.ReadUInt64();
                // The stored count is in 12-byte triples. When normals are present, position and
                // normal triples alternate, so the byte array covers both.
                verticesBytes = readBlock(reader, numVertices, VERTEX_SIZE_IN_FLOATS * FLOAT_SIZE);

                // Counts.
                UInt32 functionSerialiseVersionCounts = 0;
                if (!serialiseObjectNameAndVersion(reader, strSerialiseCounts, ref functionSerialiseVersionCounts))
                {
                    throw new Exception("Invalid counts array");
                }

                numCounts = (long)reader.ReadUInt64();
                // Each count is a 4-byte UInt32 giving the number of vertex entries belonging to
                // one object, so FLOAT_SIZE serves as the element width.
                countsOfTriangleIndices = readBlock(reader, numCounts, FLOAT_SIZE);

                // Guids.
                if (functionSerialiseVersionGeometry == 1)
                {
                    UInt32 functionSerialiseVersionGuids = 0;
                    if (!serialiseObjectNameAndVersion(reader, strSerialiseGuids, ref functionSerialiseVersionGuids))
                    {
                        throw new Exception("Invalid guids array");
                    }

                    long numGuids = (long)reader.ReadUInt64();
                    nodeGuidBytes = readBlock(reader, numGuids, GUID_SIZE);
                }
                else
                {
                    nodeGuidBytes = null;
                }
            }
            catch (Exception e)
            {
                throw new Exception(String.Format(Excalibur.Resources.Localization.RevitPluginSerialisation_Exception_Load_Error_1, nodeName, m_FilePath), e);
			}

            // One list is cleared and refilled with three points for each triangle.
            List<XYZ> vertices = new List<XYZ>(3);

            bool hasNormals = vertexFormatBits == VertexFormatBits.PositionNormal;
            // counter is a byte offset into verticesBytes. It is not reset between objects, so
            // each object continues from where the previous one stopped.
            long counter = 0;
            //  A count is the number of tri-indices per layer.
            for (long count = 0; count < numCounts; count++)
            {
                try
                {
                    TessellatedShapeBuilder tessellatedShapeBuilder = new TessellatedShapeBuilder();
                    tessellatedShapeBuilder.OpenConnectedFaceSet(true);

                    // Count i starts at byte i * 4. For example, the third count (i = 2) is read
                    // from bytes 8 to 11.
                    long triangleIndexIndex = count * FLOAT_SIZE;

                    uint numTriangleIndices = BitConverter.ToUInt32(countsOfTriangleIndices, (int)triangleIndexIndex);

                    Guid nodeGuid;
                    if (nodeGuidBytes == null)
                    {
                        nodeGuid = Guid.NewGuid();
                    }
                    else
                    {
                        byte[] guidBytes = new byte[GUID_SIZE];

                        // GUID i occupies bytes i * 16 to i * 16 + 15 of the GUID array.
                        long byteIndex = count * GUID_SIZE;

                        Buffer.BlockCopy(nodeGuidBytes, (int)byteIndex, guidBytes, 0, (int)GUID_SIZE);
                        nodeGuid = new Guid(guidBytes);
                    }

                    // Each pass consumes three vertices. Without normals that advances counter by
                    // 36 bytes. With normals, 12 bytes of normal are skipped after each position,
                    // so it advances by 72 bytes.
                    for (int triangleIndex = 0; triangleIndex < numTriangleIndices; triangleIndex += 3)
                    {
                        //  Position One
                        double xOne = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double yOne = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double zOne = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;

                        if (hasNormals)
                        {
                            counter += 3 * FLOAT_SIZE;
                        }

                        // Position Two
                        double xTwo = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double yTwo = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double zTwo = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;

                        if (hasNormals)
                        {
                            counter += 3 * FLOAT_SIZE;
                        }

                        // Position Three
                        double xThree = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double yThree = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;
                        double zThree = BitConverter.ToSingle(verticesBytes, (int)counter);
                        counter += FLOAT_SIZE;

                        if (hasNormals)
                        {
                            counter += 3 * FLOAT_SIZE;
                        }

                        XYZ vertexOne = new XYZ(xOne, yOne, zOne);
                        XYZ vertexTwo = new XYZ(xTwo, yTwo, zTwo);
                        XYZ vertexThree = new XYZ(xThree, yThree, zThree);

                        // Points are mapped through the caller's transform before faces are built,
                        // so the surfaces are in the transform's target coordinates.
                        vertexOne = transform.OfPoint(vertexOne);
                        vertexTwo = transform.OfPoint(vertexTwo);
                        vertexThree = transform.OfPoint(vertexThree);

                        vertices.Clear();
                        vertices.Add(vertexOne);
                        vertices.Add(vertexTwo);
                        vertices.Add(vertexThree);

                        // Each triangle becomes its own face, tagged with the caller's material
                        // id.
                        tessellatedShapeBuilder.AddFace(new TessellatedFace(vertices, material.MaterialId));
                    }

                    tessellatedShapeBuilder.CloseConnectedFaceSet();
                    tessellatedShapeBuilder.Build();
                    TessellatedShapeBuilderResult result = tessellatedShapeBuilder.GetBuildResult();
                    // An object for which the builder yields nothing produces no surface, so the
                    // returned list can be shorter than the number of counts.
                    if (result.AreObjectsAvailable)
                    {
                        IList<GeometryObject> geometryObjects = result.GetGeometricalObjects();
                        RevitSurface surface = new RevitSurface(nodeGuid, geometryObjects);
                        surfaces.Add(surface);
                    }
                }
                catch (Autodesk.Revit.Exceptions.InvalidOperationException e)
                {
                    throw new Exception(Excalibur.Resources.Localization.RevitPluginSerialisation_Exception_Load_Error_2, e);
                }
            }

            return surfaces;
        }

        /// <summary>
        /// Set by loadScene. Every later geometry request reopens the file from this path.
        /// </summary>
        private string m_FilePath;
        private SerialisationErrorEnum m_SerialisationError = SerialisationErrorEnum.SError_NoError;

        /// <summary>
        /// Tag strings expected at the start of each block. A mismatch marks the file corrupt.
        /// </summary>
        private const string strSerialiseHeader = "hdr";
        private const string strSerialiseModel = "model";
        private const string strRevitPluginSerialisation = "prf";
        private const string strSerialiseTileHierarchy = "tile_hierarchy";
        private const string strSerialiseModelHierarchy = "hierarchy";
        private const string strSerialisePropertySets = "propertysets";
        private const string strSerialiseScene = "scene";
        private const string strSerialiseIndexTable = "index_table";
        private const string strSerialiseGeometries = "geometries";
        private const string strSerialiseGeometry = "geometry";
        private const string strSerialiseVertices = "vertices";
        private const string strSerialiseCounts = "counts";
        private const string strSerialiseGuids = "guids";

        /// <summary>
        /// Compared against the header's file version by checkFileVersions, and also written to the
        /// render graph as its SoftwareVersion.
        /// </summary>
        private const string RCMR_SOFTWARE_VERSION = "1.4";

        /// <summary>
        /// Maps node GUIDs to their geometry location. It stays null until serialiseIndexTable has
        /// read every entry.
        /// </summary>
        private Dictionary<Guid, TableEntry> m_IndexTable;

        /// <summary>
        /// Index data for one node. GeometryPosition is the absolute byte offset of the node's
        /// geometry tag. ObjectCount is null for entries from a version 0 table until
        /// getObjectCount fills it in.
        /// </summary>
        private class TableEntry
        {
            private ulong m_VertexCount;
            private ulong? m_ObjectCount;
            private long m_GeometryPosition = -1;

            public TableEntry(ulong vertexCount, ulong? objectCount, long geometryPosition)
            {
                m_VertexCount = vertexCount;
                m_ObjectCount = objectCount;
                m_GeometryPosition = geometryPosition;
            }

            public ulong VertexCount
            {
                get
                {
                    return m_VertexCount;
                }
            }

            public ulong? ObjectCount
            {
                get
                {
                    return m_ObjectCount;
                }
                set
                {
                    m_ObjectCount = value;
                }
            }

            public long GeometryPosition
            {
                get
                {
                    return m_GeometryPosition;
                }
            }
        }
    }
}
