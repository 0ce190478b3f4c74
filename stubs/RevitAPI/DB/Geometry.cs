// Stand-in for the CAD host's API (Autodesk.Revit.*): plain, with real behaviour only where the plug-in's logic runs through it.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.DB
{
    public class XYZ
    {
        public XYZ() { }
        public XYZ(double x, double y, double z) { X = x; Y = y; Z = z; }

        public double X { get; }
        public double Y { get; }
        public double Z { get; }

        public XYZ Multiply(double value) { return new XYZ(X * value, Y * value, Z * value); }

        public static XYZ operator +(XYZ a, XYZ b) { return new XYZ(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
        public static XYZ operator -(XYZ a, XYZ b) { return new XYZ(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
        public static XYZ operator *(XYZ a, double value) { return a.Multiply(value); }
        public static XYZ operator /(XYZ a, double value) { return new XYZ(a.X / value, a.Y / value, a.Z / value); }
    }

    public class Transform
    {
        private Transform(XYZ basisX, XYZ basisY, XYZ basisZ, XYZ origin)
        {
            BasisX = basisX; BasisY = basisY; BasisZ = basisZ; Origin = origin;
        }

        public Transform(Transform source) : this(source.BasisX, source.BasisY, source.BasisZ, source.Origin) { }

        // A fresh instance on each call.
        public static Transform Identity
        {
            get { return new Transform(new XYZ(1, 0, 0), new XYZ(0, 1, 0), new XYZ(0, 0, 1), new XYZ()); }
        }

        public static Transform CreateTranslation(XYZ vector)
        {
            Transform transform = Identity;
            transform.Origin = vector;
            return transform;
        }

        public XYZ BasisX { get; set; }
        public XYZ BasisY { get; set; }
        public XYZ BasisZ { get; set; }
        public XYZ Origin { get; set; }

        // this·right: right is applied first.
        public Transform Multiply(Transform right)
        {
            return new Transform(OfVector(right.BasisX), OfVector(right.BasisY), OfVector(right.BasisZ), OfPoint(right.Origin));
        }

        public XYZ OfPoint(XYZ point) { return Origin + OfVector(point); }
        public XYZ OfVector(XYZ vector) { return BasisX * vector.X + BasisY * vector.Y + BasisZ * vector.Z; }
    }

    public class Outline : IDisposable
    {
        public Outline(XYZ minimumPoint, XYZ maximumPoint) { MinimumPoint = minimumPoint; MaximumPoint = maximumPoint; }

        public XYZ MinimumPoint { get; }
        public XYZ MaximumPoint { get; }

        public void Dispose() { }
    }

    public abstract class GeometryObject
    {
        internal GeometryObject() { }
    }

    public abstract class Curve : GeometryObject
    {
        internal Curve() { }
    }

    public class Line : Curve
    {
        private Line() { }

        /// <summary>
        /// Both endpoints are ignored; the host's line keeps them and throws when they are too
        /// close together.
        /// </summary>
        public static Line CreateBound(XYZ endpoint1, XYZ endpoint2) { return new Line(); }
    }

    public class GeometryElement : GeometryObject, IEnumerable<GeometryObject>
    {
        private readonly List<GeometryObject> m_Objects;

        internal GeometryElement(IEnumerable<GeometryObject> objects) { m_Objects = objects.ToList(); }

        public IEnumerator<GeometryObject> GetEnumerator() { return m_Objects.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }

    public class GeometryInstance : GeometryObject
    {
        private readonly Transform m_Transform;

        public GeometryInstance(Transform transform) { m_Transform = new Transform(transform); }

        // A copy on each call, as in the host.
        public Transform Transform { get { return new Transform(m_Transform); } }
    }

    // One per connected face set built by TessellatedShapeBuilder.
    public class Mesh : GeometryObject
    {
        internal Mesh(IList<XYZ> vertices) { Vertices = vertices; }

        // Three vertices per triangle.
        public IList<XYZ> Vertices { get; }
    }

    public class Options
    {
    }

    public class Color
    {
        /// <summary>
        /// Green and blue are dropped and only Red is kept; the host's Color keeps all three
        /// channels.
        /// </summary>
        public Color(byte red, byte green, byte blue) { Red = red; }

        public byte Red { get; }
    }

    public class TessellatedFace
    {
        // The loop is copied: callers reuse their list.
        public TessellatedFace(IList<XYZ> outerLoopVertices, ElementId materialId)
        {
            OuterLoop = outerLoopVertices.ToList();
            MaterialId = materialId;
        }

        internal List<XYZ> OuterLoop { get; }
        internal ElementId MaterialId { get; }
    }

    public class TessellatedShapeBuilder
    {
        private readonly List<List<XYZ>> m_FaceSets = new List<List<XYZ>>();
        private List<XYZ> m_OpenFaceSet;
        private TessellatedShapeBuilderResult m_Result;

        /// <summary>
        /// isSolid is ignored here; in the host it marks a face set that should close into a solid.
        /// </summary>
        public void OpenConnectedFaceSet(bool isSolid)
        {
            if (m_OpenFaceSet != null) throw new Exceptions.InvalidOperationException("A face set is already open.");
            m_OpenFaceSet = new List<XYZ>();
        }

        public void AddFace(TessellatedFace face)
        {
            if (m_OpenFaceSet == null) throw new Exceptions.InvalidOperationException("No face set is open.");
            // Triangles (the plug-in's only use) are kept as they are; larger loops are fanned.
            for (int i = 1; i + 1 < face.OuterLoop.Count; i++)
            {
                m_OpenFaceSet.Add(face.OuterLoop[0]);
                m_OpenFaceSet.Add(face.OuterLoop[i]);
                m_OpenFaceSet.Add(face.OuterLoop[i + 1]);
            }
        }

        public void CloseConnectedFaceSet()
        {
            if (m_OpenFaceSet == null) throw new Exceptions.InvalidOperationException("No face set is open.");
            m_FaceSets.Add(m_OpenFaceSet);
            m_OpenFaceSet = null;
        }

        public void Build()
        {
            if (m_OpenFaceSet != null) throw new Exceptions.InvalidOperationException("A face set is still open.");
            // The host builds solids or meshes according to the builder's Target and Fallback
            // settings and can report issues; this stub ignores materials and makes one Mesh from
            // each non-empty face set.
            m_Result = new TessellatedShapeBuilderResult(m_FaceSets.Where(s => s.Count > 0).Select(s => (GeometryObject)new Mesh(s)).ToList());
        }

        public TessellatedShapeBuilderResult GetBuildResult()
        {
            if (m_Result == null) throw new Exceptions.InvalidOperationException("Build has not been called.");
            return m_Result;
        }
    }

    public class TessellatedShapeBuilderResult
    {
        private readonly IList<GeometryObject> m_Objects;

        internal TessellatedShapeBuilderResult(IList<GeometryObject> objects) { m_Objects = objects; }

        public bool AreObjectsAvailable { get { return m_Objects.Count > 0; } }

        public IList<GeometryObject> GetGeometricalObjects() { return m_Objects.ToList(); }
    }
}
