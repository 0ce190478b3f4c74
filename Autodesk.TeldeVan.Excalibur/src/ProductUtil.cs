/*
 * A singleton holds the set of product names treated as supported: the current assembly's Product
 * attribute plus three fixed plugin names.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class ProductUtil
  {
    public static ProductUtil Instance { get { return lazy.Value; } }

    /// <summary>
    /// The static name fields are initialized before the Lazy runs this constructor, and the
    /// HashSet drops a duplicate if the assembly's product equals one of them.
    /// </summary>
    private ProductUtil()
    {
      m_SupportedProducts.Add(AssemblyUtil.Instance.Product);
      m_SupportedProducts.Add(POINTFUSE);
      m_SupportedProducts.Add(RECAP_MESH);
	  m_SupportedProducts.Add(RECAP_MESH_DOTNET_8);
    }

    public HashSet<string> SupportedProducts { get { return m_SupportedProducts; } }

    // Private instance variables
    private static readonly Lazy<ProductUtil> lazy = new Lazy<ProductUtil>(() => new ProductUtil());
    private readonly HashSet<string> m_SupportedProducts = new HashSet<string>();
          
    static readonly string POINTFUSE = "PointFuse Revit Plugin";
    static readonly string RECAP_MESH = "ReCap Mesh Revit Plugin";
	static readonly string RECAP_MESH_DOTNET_8 = "ReCap Mesh Revit Plugin (.NET Core 8.0)";

  }
}
