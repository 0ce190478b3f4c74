/*
 * Loads one WPF resource dictionary per Revit UI theme from the assembly's Themes folder at
 * construction, and swaps it into a caller's resources on request. Each UITheme value X maps to
 * ThemeX.xaml under a relative path. Themes whose file fails to load are left out, and SetTheme
 * ignores them.
 */
using Autodesk.Revit.UI;
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Windows;

namespace Autodesk.TeldeVan.Excalibur
{
  internal class Themes
  {
    /// <summary>
    /// Built on first access to Instance; the constructor is public, so any other instance loads
    /// the dictionaries again.
    /// </summary>
    static readonly Lazy<Themes> lazy = new Lazy<Themes>(() => new Themes());
    public static Themes Instance { get { return lazy.Value; } }

    const string THEME_EXTENSION = ".xaml";

    // members
    private Dictionary<UITheme, ResourceDictionary> m_Themes = new Dictionary<UITheme, ResourceDictionary>();

    public Themes()
    {
      string locationBaseUri = getURILocationForThemes();
      // Load all possible themes
      foreach (UITheme themeItem in Enum.GetValues(typeof(Autodesk.Revit.UI.UITheme)))
      {
        string resourceName = "Theme" + themeItem.ToString() + THEME_EXTENSION;

        string uriString = locationBaseUri + resourceName;

        ResourceDictionary themeDictionary = loadTheme(uriString);

        if (themeDictionary != null)
        {
          m_Themes.Add(themeItem, themeDictionary);
        }
      }


    }

    private string getURILocationForThemes()
    {
      Assembly thisAssembly = Assembly.GetExecutingAssembly();
      string name = thisAssembly.GetName().Name;
      // Gives /AssemblyName;component/Themes/, the relative form WPF uses for resources compiled
      // into that assembly.
      return "/" + name + ";component" + "/Themes" + "/";
    }

    private ResourceDictionary loadTheme(string theme_url)
    {
      ResourceDictionary dictionary = null;
      try
      {
        dictionary = new ResourceDictionary()
        {
          Source = new Uri(theme_url, UriKind.Relative)
        };
      }
      catch (Exception)
      {
        dictionary = null;
      }
      return dictionary;
    }

    internal void SetTheme(ResourceDictionary resources, UITheme theme)
    {
      if (!m_Themes.ContainsKey(theme))
        return;

      ResourceDictionary theme_dictionary = m_Themes[theme];

      // Clearing first removes any earlier theme and any other merged dictionaries.
      resources.MergedDictionaries.Clear();
      resources.MergedDictionaries.Add(theme_dictionary);
    }
  }
}
