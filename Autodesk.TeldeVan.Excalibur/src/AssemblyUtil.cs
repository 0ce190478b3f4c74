using System;
using System.Reflection;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class AssemblyUtil
  {
    private static readonly Lazy<AssemblyUtil> lazy = new Lazy<AssemblyUtil>(() => new AssemblyUtil());

    /// <summary>
    /// T picks the attribute type and the delegate picks which of its strings to return, for
    /// example AssemblyCompanyAttribute with a =&gt; a.Company.
    /// </summary>
    private static string GetAssemblyAttribute<T>(Func<T, string> value) where T : System.Attribute
    {
      T attribute = (T)System.Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(T));
      return value(attribute);
    }

    public static AssemblyUtil Instance { get { return lazy.Value; } }

    private AssemblyUtil() { }

    public string Title { get { return GetAssemblyAttribute<AssemblyTitleAttribute>(a => a.Title); } }

    public string Company { get { return GetAssemblyAttribute<AssemblyCompanyAttribute>(a => a.Company); } }

    public string Product { get { return GetAssemblyAttribute<AssemblyProductAttribute>(a => a.Product); } }

    public string Copyright { get { return GetAssemblyAttribute<AssemblyCopyrightAttribute>(a => a.Copyright); } }
  }
}
