using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// Provides the GUID associated with a Revit Document.
  /// </summary>
  internal class DocumentGuidGenerator
  {
    /// <summary>
    /// This Dictionary associates a GUID with a Revit Document.
    /// </summary>
    Dictionary<Document, Guid> m_DocumentGuids = new Dictionary<Document, Guid>();

    /// <summary>
    /// Returns the GUID associated with the <see cref="Document"/>.  Creates a GUID
    /// if it does not already exist.
    /// </summary>
    /// <param name="document"></param>
    /// <returns>The Guid associated with the <paramref name="document"/>.</returns>
    public Guid GetOrCreateGuid(Document document)
    {
      Guid guid;
      // GUIDs are held only in this generator's dictionary and are never stored in the document.
      // Another generator instance, or a new session, gives the same document a different GUID.
      if (!m_DocumentGuids.TryGetValue(document, out guid))
      {
        guid = System.Guid.NewGuid();
        m_DocumentGuids[document] = guid;
      }
      return guid;
    }
  }
}
