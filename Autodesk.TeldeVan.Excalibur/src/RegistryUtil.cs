using System;
using Microsoft.Win32;

namespace Autodesk.TeldeVan.Excalibur
{
  /// <summary>
  /// Per-user settings under HKEY_CURRENT_USER. Every accessor swallows registry errors: reads fall
  /// back to the property's default, and failed writes are silently lost.
  /// </summary>
  internal class RegistryUtil
  {
    private static readonly Lazy<RegistryUtil> lazy = new Lazy<RegistryUtil>(() => new RegistryUtil());

    // Don't change these values, they are used to store registry entries.
    const int FALSE = 0;                                                // Don't change!
    const int TRUE = 1;                                                 // Don't change! 

    // Don't change these path strings, they are used to store registry entries.
    const string applicationKeyPath = @"HKEY_CURRENT_USER\SOFTWARE\Autodesk\ReCapMeshRevitApp";  
    /// <summary>
    /// Dialog settings live in subkeys of the application key. SetValue creates a missing key on
    /// the first write.
    /// </summary>
    const string convertToFamilyDialogKeyPath = applicationKeyPath + @"\ConvertToFamilyDialog";
    const string coordinationModelDialogKeyPath = applicationKeyPath + @"\CoordinationModelDialog";

    // Don't change these key strings, they are used to store registry entries.
    const string familyTemplateKey = "FamilyTemplateFile";              // Don't change!
    const string useDirectShapeCategoryKey = "UseDirectShapeCategory";  // Don't change!
    const string replaceElementKey = "ReplaceElement";                  // Don't change!
    const string rcmrDirectoryKey = "PrfDirectory";                     // Don't change!
    const string positioningKey = "Positioning";                        // Don't change!
    const string showEmptyLayersKey = "ShowEmptyLayers";                // Don't change!

    /// <summary>
    /// These are our SINGLETON constructors.
    /// </summary>
    public static RegistryUtil Instance { get { return lazy.Value; } }

    private RegistryUtil() { }

    /// <summary>
    /// Returns the path string for our application key.
    /// </summary>
    public string ApplicationKeyPath
    {
      get { return applicationKeyPath; }
    }

    /// <summary>
    /// This is the family template file to be used in the ConvertToFamilyDialog class.
    /// </summary>
    public string FamilyTemplateFile
    {
      get
      {
        object result;
        try
        {
          result = Registry.GetValue(convertToFamilyDialogKeyPath, familyTemplateKey, null);
        }
        catch
        {
          result = null;
        }
        // GetValue returns null both when the key is missing and when the value is missing. A
        // stored value of any non-string kind is also treated as unset.
        return (result != null && result.GetType() == typeof(string)) ? result as string : null;
      }
      set
      {
        // Null is ignored rather than deleting the stored value, so this setter cannot clear the
        // setting.
        if (value == null)
        {
          return;
        }
        try
        {
          Registry.SetValue(convertToFamilyDialogKeyPath, familyTemplateKey, value, RegistryValueKind.String);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// This toggles our default setting for using the family category or the DirectShapes category.
    /// Uses the family category if the DWORD registry value is .FALSE., uses the DirectShapes cetogory
    /// if the registry value is .TRUE..  Default value is .FALSE..
    /// </summary>
    public Boolean UseDirectShapeCategory
    {
      get
      {
        object result;
        try
        {
          result = Registry.GetValue(convertToFamilyDialogKeyPath, useDirectShapeCategoryKey, null);
        }
        catch
        {
          result = null;
        }
        // Defaults to false. Only an existing DWORD other than 0 gives true, so a stored 5 reads
        // as true and a string reads as false.
        return (result != null && result.GetType() == typeof(int) && (int)result != FALSE);
      }
      set
      {
        try
        {
          // Writes 1 or 0 as a DWORD, which matches the int check in the getter.
          Registry.SetValue(convertToFamilyDialogKeyPath, useDirectShapeCategoryKey, value ? TRUE : FALSE, RegistryValueKind.DWord);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// This toggles the default behavior in the ConvertToFamilyDialog class of replacing an existing Revit 
    /// element or starting a new one.  Revit will replace the existing element if this DWORD value is set to
    /// .TRUE. , or it will start a new Revit element if this DWORD value is set to .FALSE. .  Default behaviour
    /// is to replace an existing Revit element, so this property will return .TRUE. if the registry entry is nil.
    /// </summary>
    public Boolean ReplaceElement
    {
      get
      {
        object result;
        try
        {
          result = Registry.GetValue(convertToFamilyDialogKeyPath, replaceElementKey, null);
        }
        catch
        {
          result = null;
        }
        // The opposite default: true unless a DWORD holding exactly 0 is stored. A missing or
        // wrongly typed value yields true.
        return (result == null || result.GetType() != typeof(int) || (int)result != FALSE);
      }
      set
      {
        try
        {
          Registry.SetValue(convertToFamilyDialogKeyPath, replaceElementKey, value ? TRUE : FALSE, RegistryValueKind.DWord);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// Registry value holding the last-used target directory in which an RCMR file was created.
    /// </summary>
    public string RcmrDirectory
    {
      get
      {
        object result;
        try
        {
          result = Registry.GetValue(coordinationModelDialogKeyPath, rcmrDirectoryKey, null);
        }
        catch
        {
          result = null;
        }
        return (result != null && result.GetType() == typeof(string)) ? result as string : null;
      }
      set
      {
        if (value == null)
        {
          return;
        }
        try
        {
          Registry.SetValue(coordinationModelDialogKeyPath, rcmrDirectoryKey, value, RegistryValueKind.String);
        }
        catch
        {
        }
      }
    }

    public PositioningEnum Positioning
    {
      get
      {
        PositioningEnum positioning = PositioningEnum.BySharedCoordinates;
        try
        {
          object result = Registry.GetValue(coordinationModelDialogKeyPath, positioningKey, null);
          if (result != null && result.GetType() == typeof(string))
          {
            // The stored string is the enum member name written by the setter. A missing or
            // non-string value keeps BySharedCoordinates.
            Enum.TryParse(result as string, out positioning);
          }
        }
        catch
        {
          positioning = PositioningEnum.BySharedCoordinates;
        }
        return positioning;
      }
      set
      {
        try
        {
          // With the String value kind, the enum is stored as its name via ToString, which the
          // getter parses back.
          Registry.SetValue(coordinationModelDialogKeyPath, positioningKey, value, RegistryValueKind.String);
        }
        catch
        {
        }
      }
    }

    /// <summary>
    /// This toggles whether the AddToDocumentDialog class shows empty layers in the RCMD file schema.
    /// Shows empty layers if the DWORD registry value is .TRUE., doesn't show empty layers
    /// if the registry value is .FALSE..  Default value is .TRUE..
    /// </summary>
    public bool ShowEmptyLayers
    {
      get
      {
        object result;
        try
        {
          // Stored directly under the application key, not in a dialog subkey. Like
          // ReplaceElement, it defaults to true unless a DWORD 0 is stored.
          result = Registry.GetValue(applicationKeyPath, showEmptyLayersKey, null);
        }
        catch
        {
          result = null;
        }
        return (result == null || result.GetType() != typeof(int) || (int)result != FALSE);
      }
      set
      {
        try
        {
          Registry.SetValue(applicationKeyPath, showEmptyLayersKey, value ? TRUE : FALSE, RegistryValueKind.DWord);
        }
        catch
        {
        }
      }
    }
  }
}
