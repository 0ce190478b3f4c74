/*
 * Reads a binary scene file into a render graph, or into a collection of geometry buckets, through
 * one shared BinaryReader. Every block in the stream begins with a length-prefixed UTF-8 tag and a
 * UInt32 version, which serialiseObjectNameAndVersion checks before the block's fields are read.
 * The readers call each other in the same nested order as the blocks appear: header, then the
 * geometry bucket collection, then the node tree. Each step returns false on failure and records
 * the cause in m_SerialisationError, and an exception inside a step is caught there and reported
 * as a corrupt file. Despite the serialise names, nothing is written.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Autodesk.TeldeVan.Excalibur.Mathematics;

namespace Autodesk.TeldeVan.Excalibur.Pvg
{
    /// <summary>
    /// Holds the state for a load: the reader set by a load method, the last recorded error and the
    /// running index total. All helpers share these fields, so two concurrent loads on one instance
    /// would share one reader.
    /// </summary>
    internal class RenderGraphSerialisation
    {
        /// <summary>
        /// Block tags: each must equal the tag read from the file at the matching point exactly, or
        /// serialiseObjectNameAndVersion reports SError_FormatVersion.
        /// </summary>
        private const string strRenderGraphSerialisation         = "rgs";
        private const string strSerialiseHeader                  = "hdr";
        private const string strSerialiseRenderGraph             = "rg";
        private const string strSerialiseRenderGraphGroupNode    = "rggrp";
        private const string strSerialiseRenderGraphGeometryNode = "rggn";
        private const string strSerialiseRenderGraphNode         = "rgn";
        private const string strSerialiseRenderingPreferences    = "rpr";
        private const string strSerialiseMetaDataTable            = "mdt";
        private const string strSerialiseGeometryModel           = "gm";
        private const string strSerialiseGeometryCollection      = "gc";
        private const string strSerialiseGeometrySet             = "gs";
        private const string strSerialiseGeometryMetaData        = "gmd";
        private const string strSerialiseGeometryBucketCollection= "gbc";
        private const string strSerialiseGeometryBucket          = "gb";
        private const string strSerialiseGeometryBucketData      = "gbd";
        private const string strSerialiseTextureSet              = "ts";

        /// <summary>
        /// Newest file version this reader accepts; checkFileVersions compares only its first two
        /// dot-separated numbers with the file's.
        /// </summary>
        private const string PVG_SOFTWARE_VERSION = "1.3";

        /// <summary>
        /// SError_NoError is 6, not 0, so a default enum value would read as SError_FileMissing;
        /// the field below is therefore given NoError explicitly.
        /// </summary>
        public enum SerialisationErrorEnum
        {
	        SError_FileMissing    = 0,
	        SError_FileCorrupt    = 1,
	        SError_ProductVersion = 2,
	        SError_FileVersion    = 3,
	        SError_FormatVersion  = 4,
	        SError_BadFormat      = 5,
	        SError_NoError        = 6
        };

        /// <summary>
        /// Set by loadScene or loadGeometryBucketCollection before any read helper runs, and every
        /// helper reads through it. After the load returns, it refers to a reader that has been
        /// disposed.
        /// </summary>
        private System.IO.BinaryReader m_BinaryReader;
        /// <summary>
        /// Only failures write this field; a successful load leaves it as it was.
        /// </summary>
        private SerialisationErrorEnum m_SerialisationError  = SerialisationErrorEnum.SError_NoError;
        /// <summary>
        /// Shared across the recursion so that each geometry metadata entry can add to one total.
        /// </summary>
        private UInt64                 m_IndicesCount       = 0;

        // Construction
        //
        internal RenderGraphSerialisation()
        {
        }

        // Public properties
        //
        public RenderGraphSerialisation.SerialisationErrorEnum SerialisationError
        {
            get { return m_SerialisationError; }
        }

        /// <summary>
        /// Summed by serialiseGeometryMetaData across the whole tree during loadScene; loading a
        /// bucket collection neither resets it nor adds to it.
        /// </summary>
        public UInt64 IndicesCount
        {
            get { return m_IndicesCount; }
        }


        // Public methods
        //
        public bool loadScene(PvgRenderGraph renderGraph)
        {
            // Returns true only if the whole scene was read; on false, SerialisationError tells
            // why.
            bool bRetValue = false;

            try
            {
                // The reader wraps the file stream and disposes it when the using block ends, so
                // all reading must finish inside serialise.
                using (BinaryReader binaryReader = new (File.OpenRead(renderGraph.FilePath)))
                {
                    // Must be set before serialise, since every helper reads m_BinaryReader.
                    m_BinaryReader = binaryReader;
                    bRetValue = serialise(renderGraph);
                }
            }
            catch (System.IO.FileNotFoundException)
	        {
                // Only a missing file is caught here, and other exceptions from opening the file
                // pass to the caller. Exceptions raised while reading are turned into
                // SError_FileCorrupt inside serialise.
                m_SerialisationError = SerialisationErrorEnum.SError_FileMissing;
                return false;
            }

            return bRetValue;
        }

        public bool loadGeometryBucketCollection(String filePath, GeometryBucketCollection geometryBucketCollection)
        {
            // Same pattern as loadScene, but the path is given directly and each bucket receives
            // its geometry arrays.
            bool bRetValue = false;

            try
            {
                using (BinaryReader binaryReader = new (File.OpenRead(filePath)))
                {
                    m_BinaryReader = binaryReader;
                    bRetValue = serialise(geometryBucketCollection);
                }
            }
            catch (System.IO.FileNotFoundException)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileMissing;
                return false;
            }

            return bRetValue;
        }


        // Private methods
        //
        private bool serialise(GeometryBucketCollection geometryBucketCollection)
        {
            bool bRetValue = false;

            try
            {
                // Passing null tables reads and discards both header metadata tables and skips the
                // product-version check, which runs only when metadata is supplied.
                if (!serialiseHeader(null, null))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // The top-level block accepts only version 0.
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strRenderGraphSerialisation, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // True makes each bucket receive its vertex, normal and index arrays instead of
                // seeking past them.
                bool bLoadGeometryData = true;
                bRetValue = serialiseGeometryBucketCollection(geometryBucketCollection, bLoadGeometryData);
            }
            catch (System.Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return bRetValue;
        }

        private bool serialise(PvgRenderGraph renderGraph)
        {
            // Reads the header into the graph's metadata tables, passes over the bucket collection
            // to obtain its scene offset, then reads the node tree into SceneRoot.
            bool bRetValue = false;

            try
            {
                // The header tables fill renderGraph.MetaData and AttributeExtents, and because
                // metadata is supplied the file version is checked against PVG_SOFTWARE_VERSION.
                if (!serialiseHeader(renderGraph.MetaData, renderGraph.AttributeExtents))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strRenderGraphSerialisation, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // A temporary collection: with loadData false the buckets still get offsets,
                // traits and texture sets, but their geometry arrays are skipped by seeking, so
                // only the stream position advances.
                GeometryBucketCollection geometryBucketCollection = new GeometryBucketCollection();
                bool bLoadGeometryData = false;
                bRetValue = serialiseGeometryBucketCollection(geometryBucketCollection, bLoadGeometryData);
                if (bRetValue)
                {
                    // Deserialised into the GeometryBucketCollection class
                    //
                    Autodesk.Revit.DB.XYZ sceneOffset = geometryBucketCollection.SceneOffset * ReCapMeshDirectContext3DServer.METRES_TO_FEET;

                    // The offset stored on the graph is the collection's SceneOffset scaled by
                    // METRES_TO_FEET.
                    renderGraph.SceneOffset = sceneOffset;
                    // The node tree follows the bucket collection in the stream, so it can only be
                    // read after the buckets have been passed over.
                    bRetValue = serialiseRenderGraph(renderGraph.SceneRoot, renderGraph.VertexBufferBlocks);
                }
            }
            catch (System.Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return bRetValue;
        }

        private bool serialiseGeometryBucketCollection(GeometryBucketCollection geometryBucketCollection, bool loadData)
        {
            // Reads the bucket count and then each bucket in turn, adding a bucket to the
            // collection only once it has been read without error.
            try 
	        {	        
                // Files up to version 1 are accepted. After the call this holds the file's own
                // version, which decides the layout below.
                UInt32 nSerializeVersion = 1;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryBucketCollection, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt64 nCountOfGeometryBuckets = 0;
                // Version 0 files have no count field and hold exactly one bucket.
                if (nSerializeVersion < 1)
                {
                    nCountOfGeometryBuckets = 1;
                }
                else
                {
                    nCountOfGeometryBuckets = m_BinaryReader.ReadUInt64();
                }

                for (UInt64 i = 0; i < nCountOfGeometryBuckets; ++i)
                {
                    GeometryBucket geometryBucket = geometryBucketCollection == null ? null : new GeometryBucket();

                    if (!serialiseGeometryBucket(geometryBucket, loadData))
                    {
                        // M_SerialisationError has been set already...
                        //
                        return false;
                    }

                    if (geometryBucket != null)
                    {
                        geometryBucketCollection.AddGeometryBucket(geometryBucket);
                    }
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }
            
            return true;
        }

        private bool serialiseGeometryBucket(GeometryBucket geometryBucket, bool loadData)
        {
            // Reads one bucket in stream order: scene offset, geometry type, texture set, then the
            // geometry data block.
            try 
	        {	        
                UInt32 nSerializeVersion = 1;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryBucket, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }


                // Get the scene Offset for this bucket...
                //
                double x = m_BinaryReader.ReadDouble();
                double y = m_BinaryReader.ReadDouble();
                double z = m_BinaryReader.ReadDouble();

                // x, y and z are three doubles (24 bytes) taken as stored; the unit scaling is
                // applied later, in serialise(PvgRenderGraph).
                Autodesk.Revit.DB.XYZ sceneOffset = new Autodesk.Revit.DB.XYZ(x, y, z);


                // Get the type of geometry in this bucket
                //
                RenderGraphGeometryTypeEnum geometryType;
                // Version 0 buckets have no type field and are always surfaces. From version 1 the
                // Int32 is cast straight to the enum.
                if (nSerializeVersion < 1)
                {
                    geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Surfaces;
                }
                else
                {
                    geometryType = (RenderGraphGeometryTypeEnum)m_BinaryReader.ReadInt32();
                }

                // Setup the surface traits
                //
                GeometryTraits geometryTraits = new GeometryTraits(geometryType);


                // Serialise the global texture set
                //
                GlobalTextureSet globalTextureSet = new GlobalTextureSet();

                // The texture block is read only to move past it; serialiseGlobalTextureSet does
                // not modify the set passed in.
                if (!serialiseGlobalTextureSet(globalTextureSet))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }


                // Populate the supplied bucket...
                //
                geometryBucket.SceneOffset     = sceneOffset;
                geometryBucket.Traits          = new GeometryTraits(geometryType);
                geometryBucket.GlobalTextureSet= globalTextureSet;


                // Serialise the geometry...
                //
                GeometryBucket receivingBucket = loadData == true ? geometryBucket : null;

                // With a null bucket, serialiseGeometryBucketData seeks past every array, so the
                // stream ends at the same position whether or not data is loaded.
                if (!serialiseGeometryBucketData(receivingBucket))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseRenderGraph(RenderGraphNode sceneRoot, List<IVertexBufferBlock> vertexBufferBlocks)
        {
            // Reads a tagged block carrying a descendant total, then the scene root as a group
            // node whose children are read recursively.
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                // The tag expected here is the header tag, the same one serialiseHeader checks,
                // with version 0.
                if (!serialiseObjectNameAndVersion(strSerialiseHeader, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt64 nCountOfDescendants = m_BinaryReader.ReadUInt64();
                // Reset so that IndicesCount reflects only this tree; serialiseGeometryMetaData
                // adds to it for every geometry entry.
                m_IndicesCount = 0;

                // The root is always read as a group node: its block must start with the group
                // tag, with no node-type code before it.
                if (!serialiseRenderGraphGroupNode(sceneRoot, vertexBufferBlocks))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }


            return true;
        }

        private bool serialiseHeader(PointfuseMetaData pointfuseMetaData, MetaDataTable attributeExtents)
        {
            // Header layout: tag block, product version string, the metadata table, then the
            // attribute extents table.
            bool bRetValue = false;

            try
            {
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseHeader, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                String strProductVersion = readUTF8String();

                // Each table is filled if it is non-null and otherwise read and discarded, so the
                // stream stays aligned either way.
                bRetValue = serialiseMetaDataTable(pointfuseMetaData);

                if (bRetValue)
                {
                    bRetValue = serialiseMetaDataTable(attributeExtents);
                }


                // The version check runs after both tables are read, and only when a metadata
                // object was given.
                if (bRetValue && pointfuseMetaData != null)
                {
                    String strFileVersion = pointfuseMetaData.getFileVersion();
                    // With PVG_SOFTWARE_VERSION at 1.3, file version 1.2 or 0.9 passes, while 1.4
                    // or 2.0 fails with SError_ProductVersion.
                    if (!checkFileVersions(RenderGraphSerialisation.PVG_SOFTWARE_VERSION, strFileVersion))
                    {
                        m_SerialisationError = SerialisationErrorEnum.SError_ProductVersion;
                        return false;
                    }
                }
            }
            catch (System.Exception)
            {
                // A version string that cannot be parsed, or that has fewer than two parts, throws
                // in checkFileVersions and ends up here as SError_FileCorrupt.
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return bRetValue;
        }

        private bool serialiseObjectNameAndVersion(String strFunctionSerialiseName, ref UInt32 nFunctionSerialiseVersion)
        {
            // The caller passes the highest version it can read, and on success the ref value is
            // replaced by the file's version so the caller can pick an older or newer layout. For
            // example, called with 1 when the file holds 0, the caller gets 0; if the file holds
            // 2, the result is SError_FormatVersion.
            String strRetrievedFunctionSerialiseName = readUTF8String();

            // A tag mismatch means the stream is out of step with the expected block order, and it
            // is reported with the same code as a too-new version.
            if (strRetrievedFunctionSerialiseName != strFunctionSerialiseName)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FormatVersion;
                return false;
            }

            // There is no try block here, so a read past the end throws to the calling method's
            // catch.
            UInt32 nRetrievedFunctionSerialiseVersion = m_BinaryReader.ReadUInt32();

            if (nRetrievedFunctionSerialiseVersion > nFunctionSerialiseVersion)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FormatVersion;
                return false;
            }
            nFunctionSerialiseVersion = nRetrievedFunctionSerialiseVersion;

            return true;
        }

        private void extractFileVersionNumbers(String strFileVersion, List<UInt32> fileVersions)
        {
            // Each dot-separated part goes through UInt32.Parse, which throws on an empty or
            // non-numeric part, as in "1..2" or "1.a".
            String[] numbers = strFileVersion.Split('.');
            foreach (String number in numbers)
            {
                fileVersions.Add(UInt32.Parse(number));
            }
        }

        private void extractFileVersionNumbers(String strCurrentFileVersion, String strLoadedFileVersion, List<UInt32> currentFileVersions, List<UInt32> loadedFileVersions )
        {
            // Fills both lists; checkFileVersions then indexes the first two entries of each.
            extractFileVersionNumbers(strCurrentFileVersion, currentFileVersions);
            extractFileVersionNumbers(strLoadedFileVersion, loadedFileVersions);
        }

        private bool checkFileVersions(String strCurrentFileVersion, String strLoadedFileVersion)
        {
            List<UInt32> currentFileVersions = new List<UInt32>();
            List<UInt32> loadedFileVersions = new List<UInt32>();

            // The loaded version must not be newer than the current version
            extractFileVersionNumbers(strCurrentFileVersion, strLoadedFileVersion, currentFileVersions, loadedFileVersions);

            // Only the first two numbers count, so "1.3.9" is treated as "1.3". A larger current
            // major accepts any loaded minor: current 1.3 accepts 0.9.
            if (currentFileVersions[0] > loadedFileVersions[0])     // Major Version
                return true;
            // With equal majors the minor decides: current 1.3 accepts 1.3 and 1.0 but rejects
            // 1.4.
            if (currentFileVersions[0] == loadedFileVersions[0] &&  // Major Version
                currentFileVersions[1] >= loadedFileVersions[1])    // Minor Version
                return true;
            return false;
        }

        private byte[] readBytes(Int32 nByteCount)
        {
            // Clamps the request to the bytes left in the stream. With length 100, position 90 and
            // a request of 16, only 10 bytes are read, so a short file yields a short array
            // instead of an exception. A negative request still makes ReadBytes throw.
            Stream baseStream = m_BinaryReader.BaseStream;
            long nRemaining = Math.Max(0L, baseStream.Length - baseStream.Position);
            return m_BinaryReader.ReadBytes(nByteCount > nRemaining ? (int)nRemaining : nByteCount);
        }

        private String readASCIIString()
        {
            // Strings are prefixed by a four-byte Int32 byte count, not by the 7-bit encoded
            // length that BinaryReader.ReadString expects.
            Int32 nCharacterBytes = m_BinaryReader.ReadInt32();
            byte[] betString = readBytes(nCharacterBytes);
            // Encoding.ASCII turns any byte above 127 into "?".
            return Encoding.ASCII.GetString(betString);
        }

        private String readUTF8String()
        {
            // Same prefix as readASCIIString. The count is in bytes, so multi-byte characters make
            // the string shorter than the count.
            Int32 nCharacterBytes = m_BinaryReader.ReadInt32();
            byte[] betString = readBytes(nCharacterBytes);
            return Encoding.UTF8.GetString(betString);
        }

        private Guid readGuid()
        {
            // Reads 16 bytes in the field order of the Guid(int, short, short, byte[])
            // constructor. If fewer than 8 bytes remain for the last part, that constructor
            // throws.
            Int32   nData1 = m_BinaryReader.ReadInt32();
            Int16   nData2 = m_BinaryReader.ReadInt16();
            Int16   nData3 = m_BinaryReader.ReadInt16();
            byte[]  betData4 = m_BinaryReader.ReadBytes(8);

            return new Guid(nData1, nData2, nData3, betData4);
        }

        private bool serialiseMetaDataTable(MetaDataTable metaDataTable)
        {
            // There is no try block, so exceptions reach the caller's catch. With a null table
            // every value is still read to keep the stream position right, but nothing is stored.
            UInt32 nSerializeVersion = 0;
            if (!serialiseObjectNameAndVersion(strSerialiseMetaDataTable, ref nSerializeVersion))
            {
                // M_SerialisationError has been set already...
                //
                return false;
            }

            // A zero or negative count reads no elements.
            Int32 numMetaDataElements = m_BinaryReader.ReadInt32();
            for (int i = 0; i < numMetaDataElements; ++i)
            {
                String                  strName = readASCIIString();
                // Each element is an ASCII name, an Int32 type code and a value whose size depends
                // on that code.
                MetaAttributeValueTypeEnum   eType = (MetaAttributeValueTypeEnum)m_BinaryReader.ReadInt32();

                switch (eType)
                {
                    case MetaAttributeValueTypeEnum.PROPTYPE_INTEGER32:
                        {
                            Int32 iVal = m_BinaryReader.ReadInt32();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, iVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_INTEGER64:
                        {
                            Int64 iiVal = m_BinaryReader.ReadInt64();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, iiVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_BOOL:
                        {
                            bool bVal = m_BinaryReader.ReadBoolean();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, bVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_ASCII:
                        {
                            String strVal = readASCIIString();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, strVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_SINGLE:
                        {
                            float sVal = m_BinaryReader.ReadSingle();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, sVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_DOUBLE:
                        {
                            double dVal = m_BinaryReader.ReadDouble();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, dVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_VECTOR3D:
                        {
                            // Three doubles, 24 bytes.
                            double x = m_BinaryReader.ReadDouble();
                            double y = m_BinaryReader.ReadDouble();
                            double z = m_BinaryReader.ReadDouble();

                            Vector3d v = new Vector3d(x, y, z);

                            if (metaDataTable != null) metaDataTable.setProperty(strName, v);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_UINTEGER32:
                        {
                            uint uVal = m_BinaryReader.ReadUInt32();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, uVal);
                        }
                        break;
                    
                    case MetaAttributeValueTypeEnum.PROPTYPE_UINTEGER64:
                        {
                            UInt64 uuVal = m_BinaryReader.ReadUInt64();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, uuVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_MATRIX4X4:
                        {
                            Matrix4d m = new Matrix4d();

                            // Sixteen doubles, read one row of four at a time, 128 bytes in all.
                            for (int row = 0; row < 4; ++row)
                            {
                                double r1 = m_BinaryReader.ReadDouble();
                                double r2 = m_BinaryReader.ReadDouble();
                                double r3 = m_BinaryReader.ReadDouble();
                                double r4 = m_BinaryReader.ReadDouble();

                                m.setRow(row, new Vector4d(r1, r2, r3, r4));
                            }

                            if (metaDataTable != null) metaDataTable.setProperty (strName, m);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_VECTOR2D:
                        {
                            double x = m_BinaryReader.ReadDouble();
                            double y = m_BinaryReader.ReadDouble();

                            Vector2d v = new Vector2d(x, y);

                            if (metaDataTable != null) metaDataTable.setProperty(strName, v);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_UNICODE:
                        {
                            String strVal = readUTF8String();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, strVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_ASCII_ENCRYPTED:
                        {
                            // Read and stored exactly like PROPTYPE_ASCII, with no further
                            // handling of the string here.
                            String strVal = readASCIIString();

                            if (metaDataTable != null) metaDataTable.setProperty(strName, strVal);
                        }
                        break;

                    case MetaAttributeValueTypeEnum.PROPTYPE_GUID:
                        {
                            // Sixteen bytes, read by readGuid.
                            Guid    guid = readGuid();
                            
                            if (metaDataTable != null) metaDataTable.setProperty(strName, guid);
                        }
                        break;

                    default:
                        // An unknown type code has no known value size, so reading cannot stay in
                        // step with the stream and the table read stops with false.
                        return false;
                }
            }

            return true;
        }

        private bool serialiseGlobalTextureSet(GlobalTextureSet globalTextureSet)
        {
            // Reads past a texture set block without keeping any of its contents. Each texture has
            // an Int32 id and a mip-level count, and each level has its dimensions followed by raw
            // pixel bytes.
            try 
	        {	        
                UInt32 nSerializeVersion = 1;
                if (!serialiseObjectNameAndVersion(strSerialiseTextureSet, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt64  nCount = m_BinaryReader.ReadUInt64();
                for (ulong i = 0; i < nCount; ++i)
                {
                    int     textureId = m_BinaryReader.ReadInt32();

                    UInt64  nNumMipMaps = 0;
                    // Version 0 stores one level per texture and has no count field.
                    if (nSerializeVersion < 1)
                    {
                        nNumMipMaps = 1;
                    }
                    else
                    {
                        nNumMipMaps = m_BinaryReader.ReadUInt64();
                    }
                    for (ulong mipMap = 0; mipMap < nNumMipMaps; ++mipMap)
                    {
                        // From version 1 each level starts with an extra UInt64, which this loop
                        // reads only to move past it.
                        if (nSerializeVersion >= 1)
                        {
                            UInt64 nDataSize = m_BinaryReader.ReadUInt64();
                        }
                        UInt32  textureHeight       = m_BinaryReader.ReadUInt32();
                        UInt32  textureWidth        = m_BinaryReader.ReadUInt32();
                        UInt16  bytesPerPixel       = m_BinaryReader.ReadUInt16();

                        // Pixel bytes are height × width × bytesPerPixel; for example, 256 × 128
                        // at 4 bytes per pixel is 131072 bytes.
                        UInt32  numBytes = textureHeight * textureWidth * (UInt32)bytesPerPixel;

                        // Seeks instead of reading, so pixel data is never loaded into memory.
                        m_BinaryReader.BaseStream.Position += numBytes;
                    }
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseGeometryBucketData(GeometryBucket geometryBucket)
        {
            // Reads six counts, then six arrays in a fixed order: vertices, normals, UV pairs,
            // vertex indices, normal indices and UV indices. When a bucket is given its arrays are
            // loaded as raw bytes, and otherwise they are seeked past. Both UV arrays are always
            // seeked past.
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryBucketData, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // Get the index counts...
                //
                UInt64  numVertices                 = m_BinaryReader.ReadUInt64();
                // These are element counts, not byte counts; the byte sizes are worked out below
                // from each element's size.
                UInt64  numNormals                  = m_BinaryReader.ReadUInt64();
                UInt64  numUvPairs                  = m_BinaryReader.ReadUInt64();
                UInt64  numVertexIndices            = m_BinaryReader.ReadUInt64();
                UInt64  numNormalIndices            = m_BinaryReader.ReadUInt64();
                UInt64  numUvIndices                = m_BinaryReader.ReadUInt64();


                // Extract the vertices if the wrapper has supplied a destination (i.e. not null)
                //
                if (geometryBucket != null)
                {
                    // Each vertex is three floats, 12 bytes, so 1000 vertices give 12000 bytes.
                    // readBytes clamps to the rest of the stream, so a truncated file gives a
                    // shorter array rather than an exception.
                    geometryBucket.Vertices = readBytes((int)(numVertices * sizeof(Single) * 3));
                }
                else
                {
                    // Seeking past the end of the file does not throw, but the next read does, and
                    // the catch below then reports SError_FileCorrupt.
                    m_BinaryReader.BaseStream.Position += (long)numVertices * sizeof(Single) * 3;
                }


                // Extract the normals if the wrapper has supplied a destination (i.e. not null)
                //
                if (geometryBucket != null)
                {
                    // Normals use the same 12-byte layout as vertices.
                    geometryBucket.Normals = readBytes((int)(numNormals * sizeof(Single) * 3));
                }
                else
                {
                    m_BinaryReader.BaseStream.Position += (long)numNormals * sizeof(Single) * 3;
                }

                // Skip the uv coordinates...
                //
                m_BinaryReader.BaseStream.Position += (long)numUvPairs * sizeof(Single) * 2;

                // Extract the vertex indices if the wrapper has supplied a destination (i.e. not null)
                //
                if (geometryBucket != null)
                {
                    // Indices are UInt32, four bytes each, so 300 indices take 1200 bytes.
                    geometryBucket.VertexIndices = readBytes((int)(numVertexIndices * sizeof(UInt32)));
                }
                else
                {
                    m_BinaryReader.BaseStream.Position += (long)numVertexIndices * sizeof(UInt32);
                }


                // Extract the normal indices if the wrapper has supplied a destination (i.e. not null)
                //
                if (geometryBucket != null)
                {
                    geometryBucket.NormalIndices = readBytes((int)(numNormalIndices * sizeof(UInt32)));
                }
                else
                {
                    m_BinaryReader.BaseStream.Position += (long)numNormalIndices * sizeof(UInt32);
                }

                // Skip the uv index array...
                //
                m_BinaryReader.BaseStream.Position += (long)numUvIndices * sizeof(UInt32);
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseRenderGraphNode(RenderGraphNode renderGraphNode)
        {
            // Reads the fields common to group and geometry nodes in this order: name, a boolean
            // flag consumed to keep the stream in step, the node's metadata table and its
            // rendering preferences.
            bool bRetValue = false;

            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseRenderGraphNode, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                renderGraphNode.Name = readUTF8String();

                bool bPlaceholder = m_BinaryReader.ReadBoolean();

                // Unlike the tables inside geometry metadata, which are discarded, node metadata
                // is kept on the node.
                bRetValue = serialiseMetaDataTable(renderGraphNode.MetaData);
                if (bRetValue)
                {
                    bRetValue = serialiseRenderingPreferences(renderGraphNode);
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }
            return bRetValue;
        }

        private bool serialiseRenderGraphGroupNode(RenderGraphNode renderGraphNode, List<IVertexBufferBlock> vertexBufferBlocks)
        {
            try 
	        {	        
                // Throws InsufficientExecutionStackException when the stack is nearly exhausted,
                // so very deep nesting ends in the catch below as SError_FileCorrupt instead of a
                // stack overflow that would end the process.
                RuntimeHelpers.EnsureSufficientExecutionStack();

                UInt32 nSerializeVersion = 0;
                // A group block wraps the common node block: group tag, node tag and node fields,
                // then the child count.
                if (!serialiseObjectNameAndVersion(strSerialiseRenderGraphGroupNode, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                if (!serialiseRenderGraphNode(renderGraphNode))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt64 countOfChildren = m_BinaryReader.ReadUInt64();
                
                for (int childNo = 0; childNo < (int)countOfChildren; ++childNo)
		        {
                    // Each child is linked to its parent and to the shared vertexBufferBlocks
                    // list, and it is added to Children before its type and contents are read.
                    RenderGraphNode childNode = new PvgRenderGraphNode(renderGraphNode, vertexBufferBlocks);
                    renderGraphNode.Children.Add(childNode);
			
                    // The child's Int32 type code comes before its block and decides which reader
                    // handles it; the same PvgRenderGraphNode object serves both kinds.
                    NodeTypeEnum   renderGraphNodeType = (NodeTypeEnum)m_BinaryReader.ReadInt32();
			
			        if (renderGraphNodeType == NodeTypeEnum.GroupNode)
			        {
                        // The recursion mirrors the nesting in the file, and its depth is limited
                        // only by the stack check at the top.
                        if (!serialiseRenderGraphGroupNode(childNode, vertexBufferBlocks))
                        {
                            // M_SerialisationError has been set already...
                            //
                            return false;
                        }
			        }
			        else if (renderGraphNodeType == NodeTypeEnum.GeometryNode)
			        {
                        if (!serialiseRenderGraphGeometryNode(childNode))
                        {
                            // M_SerialisationError has been set already...
                            //
                            return false;
                        }
			        }
			        else
			        {
                        // Unknown node type...
                        //
                        return false;
			        }
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseRenderingPreferences(RenderGraphNode renderGraphNode)
        {
            // Reads three optional parts, each behind a boolean presence flag: surface colour,
            // line colour and line thickness. An absent part leaves the node's current value.
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseRenderingPreferences, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                if (m_BinaryReader.ReadBoolean())
                {
                    // Colour channels are floats scaled by 255 and truncated to bytes: 0.5 becomes
                    // 127 and 1.0 becomes 255.
                    float r = m_BinaryReader.ReadSingle();
                    float g = m_BinaryReader.ReadSingle();
                    float b = m_BinaryReader.ReadSingle();
                    float a = m_BinaryReader.ReadSingle();

                    // Alpha is read to keep the stream in step but dropped, since the colour is
                    // built from three channels.
                    renderGraphNode.SurfaceColor = new Autodesk.Revit.DB.Color((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
                }

                if (m_BinaryReader.ReadBoolean())
                {
                    float r = m_BinaryReader.ReadSingle();
                    float g = m_BinaryReader.ReadSingle();
                    float b = m_BinaryReader.ReadSingle();
                    float a = m_BinaryReader.ReadSingle();
                    
                    renderGraphNode.LineColor = new Autodesk.Revit.DB.Color((byte)(r * 255), (byte)(g * 255), (byte)(b * 255));
                }

                if (m_BinaryReader.ReadBoolean())
                {
                    // Thickness is stored as read, with no scaling.
                    renderGraphNode.LineThickness = m_BinaryReader.ReadSingle();
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseRenderGraphGeometryNode(RenderGraphNode renderGraphNode)
        {
            // Layout: geometry-node tag, the common node block, then the geometry model. The order
            // matches serialiseRenderGraphGroupNode, except that a geometry model takes the place
            // of the child list.
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseRenderGraphGeometryNode, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                if (!serialiseRenderGraphNode(renderGraphNode))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }
                
                if (!serialiseGeometryModel(renderGraphNode))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }

        private bool serialiseGeometryModel(RenderGraphNode renderGraphNode)
        {
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryModel, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // Zero means the model has no geometry collection and nothing more follows; any
                // other value means a collection block comes next.
                UInt64 placeholder = m_BinaryReader.ReadUInt64();
                if (placeholder != 0)
                {
                    if (!serialiseGeometryCollection(renderGraphNode))
                    {
                        // M_SerialisationError has been set already...
                        //
                        return false;
                    }
                }
	        }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }
        
        private bool serialiseGeometryCollection(RenderGraphNode renderGraphNode)
        {
            try 
	        {	        
                UInt32 nSerializeVersion = 0;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryCollection, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                // Every set adds its kept geometry to the same node, so the node's Geometry list
                // spans all of its sets.
                UInt64 countOfGeometrySets = m_BinaryReader.ReadUInt64();

                for (UInt64 i = 0; i < countOfGeometrySets; ++i)
                {
                    if (!serialiseGeometrySet(renderGraphNode))
                    {
                        // M_SerialisationError has been set already...
                        //
                        return false;
                    }
                }
            }
	        catch (System.Exception)
	        {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
	        }

            return true;
        }        

        private bool serialiseGeometrySet(RenderGraphNode renderGraphNode)
        {
            try
            {
                // Accepts up to version 1. Version 0 encodes the geometry type differently and
                // lacks a field in each array entry.
                UInt32 nSerializeVersion = 1;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometrySet, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return false;
                }

                UInt32 geometryTypeNumber = (UInt32)m_BinaryReader.ReadInt32();
                RenderGraphGeometryTypeEnum geometryType;
                // Version 0 codes are mapped one by one and followed by a textures flag; from
                // version 1 the Int32 is the enum value itself.
                if (nSerializeVersion < 1)
                {
                    switch (geometryTypeNumber)
                    {
                        case 0:     geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Lines; break;
                        case 1:     geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Surfaces; break;
                        case 2:     geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Points; break;
                        case 3:     geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Text; break;
                        default:    geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Unknown; break;
                    }
                    bool    containsTextures        = m_BinaryReader.ReadBoolean();
                    // Textures upgrade surfaces to textured surfaces: code 1 with the flag set
                    // gives Textured_Surfaces, while code 0 with the flag set gives Unknown.
                    if (containsTextures)
                    {
                        if (geometryType == RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Surfaces)
                        {
                            geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Textured_Surfaces;
                        }
                        else
                        {
                            geometryType = RenderGraphGeometryTypeEnum.RenderGraphGeometryType_Unknown; // invalid combination
                        }
                    }
                }
                else
                {
                    geometryType = (RenderGraphGeometryTypeEnum)geometryTypeNumber;
                }

                // Setup the surface traits
                //
                GeometryTraits geometryTraits = new GeometryTraits(geometryType);


                // Serialise the metadata for all the array formats...
                //
                Int32 arrayMetaDataSize = m_BinaryReader.ReadInt32();
                // Each array entry is an Int32, plus a UInt64 from version 1, and all of them are
                // read and discarded, so n entries take 4n or 12n bytes.
                for (int i = 0; i < arrayMetaDataSize; ++i)
                {
                    m_BinaryReader.ReadInt32();
                    if (nSerializeVersion >= 1)
                    {
                        m_BinaryReader.ReadUInt64();
                    }
                }


                // Serialise the geometry metadata bucket information...
                //
                UInt64 geometryMetaDataCount = m_BinaryReader.ReadUInt64();

                // Every entry is read in full even when its geometry is discarded below, which
                // keeps the stream position right for the next block.
                for (UInt64 i = 0; i < geometryMetaDataCount; ++i)
                {
                    RenderGraphGeometry renderGraphGeometry = null;

                    if (!serialiseGeometryMetaData(renderGraphNode, out renderGraphGeometry))
                    {
                        // M_SerialisationError has been set already...
                        //
                        return false;
                    }

                    // Keep only surface geometry whose index count is a multiple of three...
                    //
                    if (!geometryTraits.containsSurfaces() || renderGraphGeometry == null || renderGraphGeometry.Count % 3 != 0)
                    {
                        continue;
                    }

                    // An entry with Count 9 is added and one with Count 10 is skipped, as is every
                    // entry when containsSurfaces() is false.
                    renderGraphNode.Geometry.Add(renderGraphGeometry);

                }
            }
            catch (System.Exception)
            {
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
                return false;
            }

            return true;
        }

        private bool serialiseGeometryMetaData(RenderGraphNode renderGraphNode, out RenderGraphGeometry renderGraphGeometry)
        {
            bool bRetValue = false;
            // The out value must be assigned before any return, and it stays null if the tag check
            // fails.
            renderGraphGeometry = null;

            try
            {
                // There are three layouts: version 2 uses doubles for the extents, version 1 uses
                // floats, and version 0 uses floats plus two extra UInt32 fields.
                UInt32 nSerializeVersion = 2;
                if (!serialiseObjectNameAndVersion(strSerialiseGeometryMetaData, ref nSerializeVersion))
                {
                    // M_SerialisationError has been set already...
                    //
                    return bRetValue;
                }

                // Extraction of bucket extents
                //
                if (nSerializeVersion < 2)
                {
                    // Old format before geometry offset reduced sizes of files.
                    //
                    m_BinaryReader.ReadSingle();
                    // Six floats, 24 bytes, read only to move past the extents.
                    m_BinaryReader.ReadSingle();
                    m_BinaryReader.ReadSingle();
                    m_BinaryReader.ReadSingle();
                    m_BinaryReader.ReadSingle();
                    m_BinaryReader.ReadSingle();

                }
                else
                {
                    // Current format when geometry offset was introduced.
                    //
                    m_BinaryReader.ReadDouble();
                    // Six doubles, 48 bytes, likewise discarded.
                    m_BinaryReader.ReadDouble();
                    m_BinaryReader.ReadDouble();
                    m_BinaryReader.ReadDouble();
                    m_BinaryReader.ReadDouble();
                    m_BinaryReader.ReadDouble();
                }

                UInt32 numberFaceSetIndices = m_BinaryReader.ReadUInt32();

                // If we are loading version 0 of the serialisation then a few more datum need to be at this point...
                //
                if (nSerializeVersion == 0)
                {
                    // Two UInt32 fields that only version 0 has, passed over.
                    m_BinaryReader.ReadUInt32();
                    m_BinaryReader.ReadUInt32();
                }
                    
                UInt32 indexCount = m_BinaryReader.ReadUInt32();
                // Every entry read adds to the total here, whether or not serialiseGeometrySet
                // keeps it.
                m_IndicesCount += indexCount;

                // Built from the two counts read above; the rest of this block holds only array
                // names and a metadata table.
                renderGraphGeometry = new RenderGraphGeometry(numberFaceSetIndices, indexCount);
                

                // Serialise a set of array names...
                //
                UInt64 arrayNameCount = m_BinaryReader.ReadUInt64();
                // Array names are ASCII strings, read and discarded.
                for (UInt64 nameNo=0; nameNo < arrayNameCount; ++nameNo)
                {
                    readASCIIString();
                }


                // Serialise a set of metadata...
                //
                bRetValue = serialiseMetaDataTable(null);
            }
            catch (System.Exception)
            {
                // Unlike the other readers, this catch does not return directly. bRetValue is
                // still false at that point, so the method returns false.
                m_SerialisationError = SerialisationErrorEnum.SError_FileCorrupt;
            }

            return bRetValue;
        }
    }
}
