/*
 * Builds and caches icon providers in three levels, keyed by display scale, then UI theme, then
 * icon size, behind a lazily created singleton. Each level looks up its key with TryGetValue and
 * yields null when the key is absent, so an unregistered scale, theme or size gives a null
 * provider rather than an exception. Only scale 400 is registered, with the Dark and Light themes
 * and the 16 and 32 px sizes. The first Instance access therefore constructs four IconProviders
 * and loads 80 images.
 */
using System;
using System.Collections.Generic;

namespace Autodesk.TeldeVan.Excalibur
{ 
  internal class IconProviderManager
  {
    private const string RESOURCE_PATH = "Autodesk.TeldeVan.Excalibur.Resources.Images.";
    private const string ICON_SCALE_100_RESOURCE_SUB_PATH = "_100.";
    private const string ICON_SCALE_150_RESOURCE_SUB_PATH = "_150.";
    private const string ICON_SCALE_200_RESOURCE_SUB_PATH = "_200.";
    private const string ICON_SCALE_300_RESOURCE_SUB_PATH = "_300.";
    private const string ICON_SCALE_400_RESOURCE_SUB_PATH = "_400.";

    class IconProviderManager_Size
    {
      private const string FILE_SUFFIX_32 = "_32.png";
      private const string FILE_SUFFIX_16 = "_16.png";

      /// <summary>
      /// Both sizes share the theme's resource prefix and differ only by file suffix.
      /// </summary>
      internal IconProviderManager_Size(string resource_path)
      {
        m_IconProviders[IconSizeEnum.IconSize_16] = new IconProvider(resource_path, FILE_SUFFIX_16);
        m_IconProviders[IconSizeEnum.IconSize_32] = new IconProvider(resource_path, FILE_SUFFIX_32);
      }

      public IIconProvider GetIconProvider(IconSizeEnum iconSize)
      {
        IconProvider prov = null;
        m_IconProviders.TryGetValue(iconSize, out prov);
        return (prov);
      }

      private Dictionary<IconSizeEnum, IconProvider> m_IconProviders = new Dictionary<IconSizeEnum, IconProvider>();
    }

    class IconProviderManager_Theme
    {
      private const string LIGHT_RESOURCE_SUB_PATH = "light.";
      private const string DARK_RESOURCE_SUB_PATH = "dark.";

      /// <summary>
      /// Appends "dark." or "light." to the scale prefix; any other theme value has no entry and
      /// leads to a null provider.
      /// </summary>
      internal IconProviderManager_Theme(string resource_path)
      {
        m_SizeManagers[Autodesk.Revit.UI.UITheme.Dark] = new IconProviderManager_Size(resource_path + DARK_RESOURCE_SUB_PATH);
        m_SizeManagers[Autodesk.Revit.UI.UITheme.Light] = new IconProviderManager_Size(resource_path + LIGHT_RESOURCE_SUB_PATH);
      }

      public IIconProvider GetIconProvider(Autodesk.Revit.UI.UITheme theme, IconSizeEnum iconSize)
      {
        IconProviderManager_Size mgr = null;
        m_SizeManagers.TryGetValue(theme, out mgr);
        if (mgr != null) 
          return (mgr.GetIconProvider(iconSize));

        return (null);
      }

      private Dictionary<Autodesk.Revit.UI.UITheme, IconProviderManager_Size> m_SizeManagers = new Dictionary<Autodesk.Revit.UI.UITheme, IconProviderManager_Size>();
    }

    #region public implementation 

    public static IconProviderManager Instance
    {
      // Lazy<T> in its default mode creates the instance once, even when it is first accessed from
      // several threads.
      get { return lazy.Value; }
    }
    private static readonly Lazy<IconProviderManager> lazy = new Lazy<IconProviderManager>(() => new IconProviderManager());
    
    /// <summary>
    /// Pins the scale to 400, so callers choose only the theme and size.
    /// </summary>
    public IIconProvider GetIconProvider(Autodesk.Revit.UI.UITheme theme, IconSizeEnum iconSize)
    {
      return (GetIconProvider(IconScaleEnum.IconScale_400, theme, iconSize));
    }

    #endregion

    #region private implementation

    private IconProviderManager()
    {
      // The prefix built here, RESOURCE_PATH + "_400.", is the first segment of every embedded
      // image name the providers look up.
      m_ThemeManagers[IconScaleEnum.IconScale_400] = new IconProviderManager_Theme(RESOURCE_PATH + ICON_SCALE_400_RESOURCE_SUB_PATH);
    }

    private IIconProvider GetIconProvider(IconScaleEnum iconScale, Autodesk.Revit.UI.UITheme theme, IconSizeEnum iconSize)
    {
      IIconProvider iconProv = null;
      IconProviderManager_Theme mgr = null;
      m_ThemeManagers.TryGetValue(iconScale, out mgr);
      if (mgr != null)
      {
        iconProv = mgr.GetIconProvider(theme, iconSize);
      }
      return (iconProv);
    }
    
    private Dictionary<IconScaleEnum, IconProviderManager_Theme> m_ThemeManagers = new Dictionary<IconScaleEnum, IconProviderManager_Theme>();
    #endregion
	}
}
