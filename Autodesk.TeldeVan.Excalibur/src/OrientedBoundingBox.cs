using System;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// A box given by its centre and three half-extent axes: it spans Centre plus or minus each axis.
  /// </summary>
  internal class OrientedBoundingBox
  {
    private XYZ m_Centre;
    private XYZ m_XAxis;
    private XYZ m_YAxis;
    private XYZ m_ZAxis;

    internal OrientedBoundingBox(XYZ center, XYZ axisX, XYZ axisY, XYZ axisZ)
    {
      m_Centre = center;
      m_XAxis = axisX;
      m_YAxis = axisY;
      m_ZAxis = axisZ;
    }

    internal XYZ Centre
    {
      get
      {
        return m_Centre;
      }
    }

    internal XYZ XAxis
    {
      get
      {
        return m_XAxis;
      }
    }

    internal XYZ YAxis
    {
      get
      {
        return m_YAxis;
      }
    }

    internal XYZ ZAxis
    {
      get
      {
        return m_ZAxis;
      }
    }

    /// <summary>
    /// The axis-aligned box around the 8 corners: per coordinate, the centre plus or minus the sum
    /// of the axes' absolute components.
    /// </summary>
    internal Outline AxisAlignedBoundingBox
    {
      get
      {
        XYZ extent = new XYZ(
          Math.Abs(m_XAxis.X) + Math.Abs(m_YAxis.X) + Math.Abs(m_ZAxis.X),
          Math.Abs(m_XAxis.Y) + Math.Abs(m_YAxis.Y) + Math.Abs(m_ZAxis.Y),
          Math.Abs(m_XAxis.Z) + Math.Abs(m_YAxis.Z) + Math.Abs(m_ZAxis.Z));
        return new Outline(m_Centre - extent, m_Centre + extent);
      }
    }
  }
}
