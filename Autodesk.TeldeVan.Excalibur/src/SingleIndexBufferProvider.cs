/*
 * Per-block index provider; FinalizeBuffer creates one sized to the block's vertex count.
 */
using Autodesk.Revit.DB.DirectContext3D;


namespace Autodesk.TeldeVan.Excalibur
{
  internal class SingleIndexBufferProvider : IndexBufferProvider
  {
    internal SingleIndexBufferProvider(long nNumIndices)
      : base(nNumIndices)
    {
    }
  }
}
