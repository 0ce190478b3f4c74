/*
 * Registers with Revit's DirectContext3D service a server that draws an externally supplied render
 * graph into views, placing the graph separately for each document. A map from document to
 * DocumentProperties decides whether the server runs for a view and how the graph is placed.
 * GetTransform builds a base placement from the positioning mode and the graph's scene offset, and
 * GetFullTransform composes the user transform on top of it. That full transform feeds both the
 * bounding box reported to Revit and the world transform set before drawing. A document gets drawn
 * only after AddDocumentProperties has registered it.
 */
using System;
using System.Collections.Generic;

using Autodesk.Revit.DB;
using Autodesk.Revit.DB.ExternalService;
using Autodesk.Revit.DB.DirectContext3D;

namespace Autodesk.TeldeVan.Excalibur
{
    class ReCapMeshDirectContext3DServer : IDirectContext3DServer
    {
        /// <summary>
        /// Revit's internal length unit is the foot, so multiplying a length in metres by this
        /// converts it to feet.
        /// </summary>
        public const double METRES_TO_FEET = 3.28083989501312335;

        private IRenderGraph m_renderGraph = null;

        /// <summary>
        /// The presence of a key, not its value, is what lets CanExecute accept a view of that
        /// document.
        /// </summary>
        private Dictionary<Document, DocumentProperties> m_DocumentProperties = null;

        Guid m_ServerId;
        readonly string m_Name = "ReCap Drawing Server";
        readonly string m_Description = "ReCap Mesh Model Renderer";
        readonly string m_VendorId = "Example Vendor, Inc.";

        public ReCapMeshDirectContext3DServer(IRenderGraph renderGraph)
        {
            // A fresh Guid is made on each construction, so every instance reports a different
            // server id.
            m_ServerId = Guid.NewGuid();

            m_DocumentProperties = null;
            m_renderGraph = renderGraph;
            m_DocumentProperties = new Dictionary<Document, DocumentProperties>();
        }

        public IRenderGraph RenderGraph
        {
            get
            {
                return m_renderGraph;
            }
        }

        public void ClearAllDocumentProperties()
        {
            m_DocumentProperties.Clear();
        }

        /// <summary>
        /// Replaces any earlier entry for the same document. A null value still registers the
        /// document, and placement then falls back to OriginToInternalOrigin.
        /// </summary>
        public void AddDocumentProperties(Document document, DocumentProperties documentProperties)
        {
            m_DocumentProperties[document] = documentProperties;
        }

        #region IExternalServer implementation

        public string GetDescription()
        {
            return m_Description;
        }

        public string GetName()
        {
            return m_Name;
        }

        public Guid GetServerId()
        {
            return m_ServerId;
        }

        public ExternalServiceId GetServiceId()
        {
            return ExternalServices.BuiltInExternalServices.DirectContext3DService;
        }

        public string GetVendorId()
        {
            return m_VendorId;
        }
        #endregion

        #region IDirectContext3DServer implementation

        /// <summary>
        /// True only for documents registered through AddDocumentProperties and not yet cleared.
        /// </summary>
        public bool CanExecute(View dBView)
        {
            Document document = dBView.Document;
            return m_DocumentProperties.ContainsKey(document);
        }



        /// <summary>
        /// The user transform is multiplied on the left, so it acts after the base placement. With
        /// no properties, only the base placement is returned.
        /// </summary>
        internal Transform GetFullTransform(Document document)
        {
            DocumentProperties documentProperties = null;
            m_DocumentProperties.TryGetValue(document, out documentProperties);


            Transform totalTransform = GetTransform(document, documentProperties);
            
            if (documentProperties != null)
            {
                totalTransform = documentProperties.UserTransform.Multiply(totalTransform);
            }

            return totalTransform;
        }

        /// <summary>
        /// Looks up the document's properties and returns the base placement without the user
        /// transform.
        /// </summary>
        Transform GetTransform(Document document)
        {
            DocumentProperties documentProperties = null;
            m_DocumentProperties.TryGetValue(document, out documentProperties);

            return GetTransform(document, documentProperties);
        }

        Transform GetTransform(Document document, DocumentProperties documentProperties)
        {
            XYZ sceneOffset = m_renderGraph.SceneOffset;
            // A missing scene offset is treated as no offset.
            if (sceneOffset == null)
            {
                sceneOffset = new XYZ(0.0, 0.0, 0.0);
            }

            Transform positioningTransform;
            Transform offsetTransform;
            // Unregistered documents, or documents whose stored value is null, use
            // OriginToInternalOrigin.
            PositioningEnum positioning = (documentProperties == null) ? PositioningEnum.OriginToInternalOrigin : documentProperties.Positioning;
            switch (positioning)
            {
                case PositioningEnum.BySharedCoordinates:
                    {
                        // Uses the transform of the document's active project location, so the
                        // graph follows the shared coordinate system.
                        ProjectLocation projectLocation = document.ActiveProjectLocation;
                        positioningTransform = projectLocation.GetTransform();
                        offsetTransform = Transform.CreateTranslation(sceneOffset);
                    }
                    break;
                case PositioningEnum.CenterToCenter:
                    {
                        positioningTransform = Transform.Identity;

                        // halfExtent is half the extent, not a point. With LowerBound (0,0,0) and
                        // UpperBound (10,10,4), halfExtent is (5,5,2), so the translation is sceneOffset
                        // minus (5,5,2), which moves the box midpoint onto the internal origin. This case
                        // reads documentProperties directly, so it is reached only when properties
                        // exist.
                        XYZ halfExtent = (documentProperties.UpperBound - documentProperties.LowerBound) / 2.0;
                        offsetTransform = Transform.CreateTranslation(sceneOffset - documentProperties.LowerBound - halfExtent);
                    }                    
                    break;
                case PositioningEnum.OriginToInternalOrigin:
                default:
                    {
                        positioningTransform = Transform.Identity;
                        offsetTransform = Transform.CreateTranslation(sceneOffset);
                    }
                    break;
            }
            // The offset translation acts first and positioningTransform acts second. For shared
            // coordinates, this means the scene offset is applied in the graph's own frame before
            // the location transform.
            return positioningTransform.Multiply(offsetTransform);
        }

        /// <summary>
        /// Treats the outline as a centre plus three half-axes. For a minimum of (0,0,0) and a
        /// maximum of (2,4,6), the centre is (1,2,3) and the axes are (1,0,0), (0,2,0) and (0,0,3).
        /// The centre is mapped as a point and the axes as vectors, so a rotation in the transform
        /// turns the box instead of stretching it.
        /// </summary>
        OrientedBoundingBox getBoundingBox(Outline outline, Transform transform)
        {
            XYZ minimumPoint = outline.MinimumPoint;
            XYZ maximumPoint = outline.MaximumPoint;

            XYZ center = (minimumPoint + maximumPoint).Multiply(0.5);
            XYZ axisX = new XYZ(0.5 * (maximumPoint.X - minimumPoint.X), 0.0, 0.0);
            XYZ axisY = new XYZ(0.0, 0.5 * (maximumPoint.Y - minimumPoint.Y), 0.0);
            XYZ axisZ = new XYZ(0.0, 0.0, 0.5 * (maximumPoint.Z - minimumPoint.Z));

            center = transform.OfPoint(center);
            axisX = transform.OfVector(axisX);
            axisY = transform.OfVector(axisY);
            axisZ = transform.OfVector(axisZ);

            return new OrientedBoundingBox(center, axisX, axisY, axisZ);
        }

        /// <summary>
        /// Uses the full transform, user transform included. Revit receives the axis-aligned box
        /// that encloses the possibly rotated box.
        /// </summary>
        public Outline GetBoundingBox(View dBView)
        {
            Document document = dBView.Document;

            Transform totalTransform = GetFullTransform(document);
            Outline outline = m_renderGraph.Outline;
            OrientedBoundingBox orientedBoundingBox = getBoundingBox(outline, totalTransform);

            return orientedBoundingBox.AxisAlignedBoundingBox;
        }

        /// <summary>
        /// Leaves out the user transform, giving the box at its base placement only.
        /// </summary>
        public OrientedBoundingBox GetInitialBoundingBox(Document document)
        {
            Transform initialTransform = GetTransform(document);
            Outline outline = m_renderGraph.Outline;

            return getBoundingBox(outline, initialTransform);
        }

        public void RenderScene(View view, DisplayStyle displayStyle)
        {
            // When the license check fails, nothing is drawn and no world transform is set.
            if (!ModuleSecurity.Instance.CheckLicenseIsValid()) return;

            Document document = view.Document;
            Transform totalTransform = GetFullTransform(document);            

            // Setting the world transform before the graph draws places its geometry with the same
            // transform used by GetBoundingBox.
            DrawContext.SetWorldTransform(totalTransform);

            m_renderGraph.RenderScene(view, displayStyle);
        }

        public bool UseInTransparentPass(View dBView)
        {
            // The graph is never drawn in the transparent pass.
            return false;
        }

        public string GetApplicationId()
        {
            return "";
        }

        public string GetSourceId()
        {
            return "";
        }

        public bool UsesHandles()
        {
            return false;
        }
        #endregion

        /// <summary>
        /// Does nothing for unregistered documents or null entries. The change shows up the next
        /// time the full transform is computed for a bounding box or a render.
        /// </summary>
        internal void SetUserTransform(Document document, Transform userTransform)
        {
            DocumentProperties documentProperties = null;
            m_DocumentProperties.TryGetValue(document, out documentProperties);

            if (documentProperties == null)
            {
                return;
            }

            documentProperties.UserTransform = userTransform;
        }

    }
}
