/*
 * Checks the plug-in's shipped resources without WPF. The localized texts, the enum description
 * converter, the file-dialog filter strings and the default category mapping table are each read
 * and tested. The category test also writes a user mapping file into the product app-data folder
 * and puts back whatever was there before.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using Autodesk.TeldeVan.Excalibur.Resources;
using Xunit;

namespace Autodesk.TeldeVan.Excalibur.Tests.PluginResources
{
  /// <summary>
  /// The resources shipped in the plug-in assembly, read without WPF.
  /// </summary>
  public class ResourceTests
  {
    [Fact]
    public void Localization_EveryKeyResolvesToText()
    {
      PropertyInfo[] keys = typeof(Localization).GetProperties(BindingFlags.Public | BindingFlags.Static)
        .Where(p => p.PropertyType == typeof(string)).ToArray();

      // The property name is the assertion message, so a failure names the empty key.
      Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
      // Texts keep their XML escapes and line breaks undone.
      Assert.Equal("<None>", Localization.ConvertToFamilyDialog_Level_None);
      Assert.Equal("{0} - [{1}]", Localization.RenderGraphNode_Name);
      // Replace turns CRLF into LF so the check holds for either line ending in the resource.
      Assert.Equal("ReCap Mesh Model Loading Exception:\n\n{0}", Localization.RevitPluginSerialisation_Exception_Load_Error_1.Replace("\r\n", "\n"));
    }

    [Fact]
    public void EnumDescription_ConverterAndExtensionGiveTheLocalizedText()
    {
      TypeConverter converter = TypeDescriptor.GetConverter(typeof(PositioningEnum));

      Assert.IsType<EnumDescriptionTypeConverter>(converter);
      Assert.Equal("By Shared Coordinates", converter.ConvertToString(PositioningEnum.BySharedCoordinates));
      // The type converter and the GetDescription extension must give the same text.
      Assert.Equal("By Shared Coordinates", PositioningEnum.BySharedCoordinates.GetDescription());
    }

    [Fact]
    public void FileDialogFilters_AreLabelPatternPairs()
    {
      var patterns = new[]
      {
        Tuple.Create(FileDialogFilters.RCMR_Filter, "*.rcmr"),
        Tuple.Create(FileDialogFilters.PRF_Filter, "*.prf"),
        Tuple.Create(FileDialogFilters.PXF_Filter, "*.pxf"),
        Tuple.Create(FileDialogFilters.RFT_Filter, "*.rft"),
        // The Import/Export Transform commands offer CSV, then TXT.
        Tuple.Create(FileDialogFilters.CSV_Filter + "|" + FileDialogFilters.TXT_Filter, "*.csv|*.txt"),
      };
      foreach (var filter in patterns)
      {
        // Filters alternate label and pattern. For the CSV and TXT pair, four parts give "*.csv"
        // and "*.txt" at odd indexes.
        string[] parts = filter.Item1.Split('|');
        Assert.Equal(0, parts.Length % 2);
        Assert.Equal(filter.Item2, string.Join("|", parts.Where((part, i) => i % 2 == 1)));
      }
    }

    [Fact]
    public void CategoryManager_ReadsTheShippedMappings()
    {
      DataTable table = CategoryManager.Instance.DefaultDataTable;
      CategoryMapper mapper = CategoryMapperConverter.FromDataTable(table);

      Assert.NotNull(mapper);
      Assert.Equal("Walls", mapper.GetMapping("Wall", "", ""));
      Assert.Equal("Doors", mapper.GetMapping("Door", "DoorType", "GATE"));
      Assert.Equal("Roofs", mapper.GetMapping("Slab", "SlabType", "ROOF"));
      Assert.Equal("Floors", mapper.GetMapping("Slab", "SlabType", ""));
      // An element with no mapping falls back to GENERIC_MODELS.
      Assert.Equal(BuiltInCategoryMapper.GENERIC_MODELS, mapper.GetMapping("Unknown", "", ""));
      // Every category named is one the host category list offers.
      Assert.All(table.Rows.Cast<DataRow>(), row =>
        Assert.Contains((string)row[CategoryManager.CATEGORY_COLUMN_NAME], BuiltInCategoryMapper.Instance.RevitCategories));

      // A user mapping file without the category column gives way to the shipped mappings.
      string userFile = Path.Combine(AppDataUtil.Instance.GetOrCreateProductAppDataDirectory(), "revitCategoryMappings.csv");
      // Any existing user file is saved so the finally block can restore it.
      string kept = File.Exists(userFile) ? File.ReadAllText(userFile) : null;
      try
      {
        // The header has no category column.
        File.WriteAllLines(userFile, new[] { "IFC Element,IFC Type,Instance", "Wall,,," });
        // The non-public constructor is invoked to make a fresh manager that reads the file now,
        // rather than the cached Instance.
        var manager = (CategoryManager)Activator.CreateInstance(typeof(CategoryManager), true);
        Assert.Equal("Walls", manager.GetMapping("Wall", "", ""));
      }
      finally
      {
        // The user file is deleted if none existed before, or its earlier text is written back.
        if (kept == null) File.Delete(userFile); else File.WriteAllText(userFile, kept);
      }
    }
  }
}
