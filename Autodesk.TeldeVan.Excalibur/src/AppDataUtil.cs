/*
 * A lazily created singleton builds the per-user local application data path from the assembly's
 * Company and Product attributes, creates that folder, and caches the path for later calls.
 */
using System;
using System.IO;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class AppDataUtil
  {
    private static readonly Lazy<AppDataUtil> lazy = new Lazy<AppDataUtil>(() => new AppDataUtil());

    public static AppDataUtil Instance { get { return lazy.Value; } }

    private AppDataUtil() { }

    private string m_ProductAppDataDirectory;

    public string GetOrCreateProductAppDataDirectory()
    {
      if (m_ProductAppDataDirectory == null)
      {
        string appDataFolder = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        string companyName = AssemblyUtil.Instance.Company;
        string productName = AssemblyUtil.Instance.Product;
        string appDataPath = Path.Combine(appDataFolder, companyName);
        appDataPath = Path.Combine(appDataPath, productName);
        // CreateDirectory also creates missing parent folders and does nothing if the folder
        // already exists.
        Directory.CreateDirectory(appDataPath);
        m_ProductAppDataDirectory = appDataPath;
      }
      return m_ProductAppDataDirectory;
    }
  }
}
