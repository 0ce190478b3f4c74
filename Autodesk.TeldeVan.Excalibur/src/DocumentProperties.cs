using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// How one render graph is placed in one document.
  /// </summary>
  internal class DocumentProperties
  {
    private Transform m_UserTransform = Transform.Identity;

    internal PositioningEnum Positioning { get; set; }

    /// <summary>
    /// Lower corner of the document's shared-coordinates scene; null when it has none.
    /// </summary>
    internal XYZ LowerBound { get; set; }

    internal XYZ UpperBound { get; set; }

    /// <summary>
    /// The user's move of the model; the identity until one is set.
    /// </summary>
    internal Transform UserTransform
    {
      get
      {
        return m_UserTransform;
      }
      set
      {
        m_UserTransform = value;
      }
    }
  }
}
