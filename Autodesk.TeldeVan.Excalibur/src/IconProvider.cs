/*
 * Loads one set of toolbar and tree icons from images embedded in the assembly and hands them out
 * through read-only properties. Each image's manifest resource name joins the constructor's path
 * prefix, a fixed base name and the size suffix, so one instance covers one prefix and suffix
 * pair. All 20 images are decoded eagerly in the constructor, and afterwards the properties just
 * return the stored objects. A resource that fails to load does not stop construction; that
 * property returns an empty BitmapImage instead.
 */
using System;
using System.IO;
using System.Windows.Media.Imaging;
using System.Reflection;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class IconProvider : IIconProvider
  {
    /// <summary>
    /// With the prefix IconProviderManager builds for the dark theme and the "_16.png" suffix, the
    /// warning image is looked up as RESOURCE_PATH + "_400." + "dark." + "Warning" + "_16.png". The
    /// prefix must therefore end with a dot, and the suffix must carry the extension.
    /// </summary>
    internal IconProvider(string recapResourcePath, string fileSuffix)
    {
      linkMeshModelIcon = loadRecapBitmapImage(recapResourcePath, "Link_PointFuse_Mesh" + fileSuffix);
      showAllIcon = loadRecapBitmapImage(recapResourcePath, "Show_All" + fileSuffix);
      hideAllIcon = loadRecapBitmapImage(recapResourcePath, "Hide_All" + fileSuffix);
      settingsIcon = loadRecapBitmapImage(recapResourcePath, "Settings" + fileSuffix); 
      addToDocumentIcon = loadRecapBitmapImage(recapResourcePath, "Add_to_Document" + fileSuffix); 
      convertToFamilyIcon = loadRecapBitmapImage(recapResourcePath, "Convert_to_Family" + fileSuffix); 
      showDockingPanelIcon = loadRecapBitmapImage(recapResourcePath, "Show_Panel" + fileSuffix); 
      hideDockingPanelIcon = loadRecapBitmapImage(recapResourcePath, "Hide_Panel" + fileSuffix);
      resetTransformIcon = loadRecapBitmapImage(recapResourcePath, "Reset_Transform" + fileSuffix);
      importTransformIcon = loadRecapBitmapImage(recapResourcePath, "Import_Transform" + fileSuffix);
      exportTransformIcon = loadRecapBitmapImage(recapResourcePath, "Export_Transform" + fileSuffix);
      rootIcon            = loadRecapBitmapImage(recapResourcePath, "Mesh_model" + fileSuffix);
      tileRootIcon        = loadRecapBitmapImage(recapResourcePath, "Unclassified_mesh_data" + fileSuffix);
      tileGroupIcon       = loadRecapBitmapImage(recapResourcePath, "Tile_Payload_Group" + fileSuffix); 
      tileIcon            = loadRecapBitmapImage(recapResourcePath, "Mesh_Tile" + fileSuffix);
      modelRootIcon       = loadRecapBitmapImage(recapResourcePath, "Classified_mesh_data" + fileSuffix);
      modelGroupIcon      = loadRecapBitmapImage(recapResourcePath, "Classification_Layer_Group" + fileSuffix); 
      modelLayerIcon      = loadRecapBitmapImage(recapResourcePath, "Classification_Layer" + fileSuffix);
      warningIcon         = loadRecapBitmapImage(recapResourcePath, "Warning" + fileSuffix); 
      getLicenceIcon      = loadRecapBitmapImage(recapResourcePath, "Get_Return_License" + fileSuffix);
      // No separate image is loaded for returning a licence, so both licence properties give the
      // same BitmapImage object.
      returnLicenceIcon = getLicenceIcon;
    }

    public BitmapImage ResetTransformIcon
    {
      get
      {
        return resetTransformIcon;
      }
    }
    public BitmapImage ImportTransformIcon
    {
      get
      {
        return importTransformIcon;
      }
    }
    public BitmapImage ExportTransformIcon
    {
      get
      {
        return exportTransformIcon;
      }
    }
    public BitmapImage ShowDockingPanelIcon
    {
      get
      {
        return showDockingPanelIcon;
      }
    }
    public BitmapImage HideDockingPanelIcon
    {
      get
      {
        return hideDockingPanelIcon;
      }
    }
    public BitmapImage ConvertToFamilyIcon
    {
      get
      {
        return convertToFamilyIcon;
      }
    }
    public BitmapImage AddToDocumentIcon
    {
      get
      {
        return addToDocumentIcon;
      }
    }
    public BitmapImage SettingsIcon
    {
      get
      {
        return settingsIcon;
      }
    }
    public BitmapImage LinkMeshModelIcon
    {
      get
      {
        return (linkMeshModelIcon);
      }
    }
    public BitmapImage ShowAllIcon
    {
      get
      {
        return (showAllIcon);
      }
    }
    public BitmapImage HideAllIcon
    {
      get
      {
        return (hideAllIcon);
      }
    }
    /// <summary>
    /// Backed by the "Mesh_model" image.
    /// </summary>
    public BitmapImage RootIcon
    {
      get
      {
        return (rootIcon);
      }
    }
    
    /// <summary>
    /// Backed by the "Unclassified_mesh_data" image.
    /// </summary>
    public BitmapImage TileRootIcon
    {
      get
      {
        return (tileRootIcon);
      }
    }
    public BitmapImage TileGroupIcon
    {
      get
      {
        return (tileGroupIcon);
      }
    }
    /// <summary>
    /// Backed by the tileIcon field, loaded from the "Mesh_Tile" image.
    /// </summary>
    public BitmapImage TileLayerIcon
    {
      get
      {
        return (tileIcon);
      }
    }
    
    /// <summary>
    /// Backed by the "Classified_mesh_data" image.
    /// </summary>
    public BitmapImage ModelRootIcon
    {
      get
      {
        return (modelRootIcon);
      }
    }
    /// <summary>
    /// Backed by the "Classification_Layer_Group" image.
    /// </summary>
    public BitmapImage ModelGroupIcon
    {
      get
      {
        return (modelGroupIcon);
      }
    }
    /// <summary>
    /// Backed by the "Classification_Layer" image.
    /// </summary>
    public BitmapImage ModelLayerIcon
    {
      get
      {
        return (modelLayerIcon);
      }
    }
    
    /// <summary>
    /// CoordinationModelWrapper uses this as its initial status icon.
    /// </summary>
    public BitmapImage WarningIcon
    {
      get
      {
        return (warningIcon);
      }
    }

    public BitmapImage GetLicenceIcon
    {
      get
      {
        return (getLicenceIcon);
      }
    }

    public BitmapImage ReturnLicenceIcon
    {
      get
      {
        return (returnLicenceIcon);
      }
    }

    /// <summary>
    /// Resource names must match exactly, since GetManifestResourceStream looks them up by full
    /// name and returns null when none matches.
    /// </summary>
    private BitmapImage loadRecapBitmapImage(string resourcePath, string filename)
    {
      Stream bitmapStream = Assembly.GetExecutingAssembly().GetManifestResourceStream(resourcePath + filename);
      BitmapImage bitmapImage = new BitmapImage();

      // Any exception from BeginInit, assigning the stream or EndInit is swallowed. The method
      // therefore always returns a BitmapImage, possibly one without decoded content.
      try
      {
        bitmapImage.BeginInit();
        bitmapImage.StreamSource = bitmapStream;
        bitmapImage.EndInit();
      }
      catch (Exception)
      {
      }
      return (bitmapImage);
    }

    /// <summary>
    /// These null initialisers run before the constructor body, which then assigns every one of the
    /// fields below.
    /// </summary>
    private BitmapImage linkMeshModelIcon = null;
    private BitmapImage showAllIcon = null;
    private BitmapImage hideAllIcon = null;
    private BitmapImage settingsIcon = null;
    private BitmapImage addToDocumentIcon = null;
    private BitmapImage convertToFamilyIcon = null;
    private BitmapImage showDockingPanelIcon = null;
    private BitmapImage hideDockingPanelIcon = null;
    private BitmapImage resetTransformIcon = null;
    private BitmapImage exportTransformIcon = null;
    private BitmapImage importTransformIcon = null;
    private BitmapImage rootIcon = null;
    private BitmapImage tileRootIcon = null;
    private BitmapImage tileGroupIcon = null;
    private BitmapImage tileIcon = null;
    private BitmapImage modelRootIcon = null;
    private BitmapImage modelGroupIcon = null;
    private BitmapImage modelLayerIcon = null;
    private BitmapImage warningIcon = null;
    private BitmapImage getLicenceIcon = null;
    private BitmapImage returnLicenceIcon = null;
  }
}
