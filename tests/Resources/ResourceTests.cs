using System;
using System.ComponentModel;
using System.Data;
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

      Assert.Equal(120, keys.Length);
      Assert.All(keys, p => Assert.False(string.IsNullOrEmpty((string)p.GetValue(null)), p.Name));
      // Texts keep their XML escapes and line breaks undone.
      Assert.Equal("<None>", Localization.ConvertToFamilyDialog_Level_None);
      Assert.Equal("{0} - [{1}]", Localization.RenderGraphNode_Name);
      Assert.Equal("ReCap Mesh Model Loading Exception:\n\n{0}", Localization.RevitPluginSerialisation_Exception_Load_Error_1.Replace("\r\n", "\n"));
    }

    [Theory]
    [InlineData(PositioningEnum.CenterToCenter, "Center to Center")]
    [InlineData(PositioningEnum.OriginToInternalOrigin, "Origin to Origin")]
    [InlineData(PositioningEnum.BySharedCoordinates, "By Shared Coordinates")]
    [InlineData(LoadedEnum.UnLoaded, "Unloaded")]
    [InlineData(LoadedEnum.Loaded, "Loaded")]
    public void EnumDescription_ConverterAndExtensionGiveTheLocalizedText(Enum value, string text)
    {
      TypeConverter converter = TypeDescriptor.GetConverter(value.GetType());

      Assert.IsType<EnumDescriptionTypeConverter>(converter);
      Assert.Equal(text, converter.ConvertToString(value));
      Assert.Equal(text, value.GetDescription());
    }

    [Fact]
    public void EnumDescription_EveryValueNamesAnExistingKey()
    {
      foreach (Type type in new[] { typeof(PositioningEnum), typeof(LoadedEnum) })
      {
        foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
        {
          DescriptionAttribute description = field.GetCustomAttribute<DescriptionAttribute>();
          Assert.NotNull(description);
          Assert.NotNull(Localization.ResourceManager.GetString(description.Description));
        }
      }
    }

    [Fact]
    public void FileDialogFilters_AreLabelPatternPairs()
    {
      var patterns = new[]
      {
        Tuple.Create(FileDialogFilters.RCMR_Filter, "*.rcmr"),
        Tuple.Create(FileDialogFilters.PRF_Filter, "*.prf"),
        Tuple.Create(FileDialogFilters.PFX_Filter, "*.pxf"),
        Tuple.Create(FileDialogFilters.RFT_Filter, "*.rft"),
        // The Import/Export Transform commands offer CSV, then TXT.
        Tuple.Create(FileDialogFilters.CSV_Filter + "|" + FileDialogFilters.TXT_Filter, "*.csv|*.txt"),
      };
      foreach (var filter in patterns)
      {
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
      Assert.Equal(BuiltInCategoryMapper.GENERIC_MODELS, mapper.GetMapping("Unknown", "", ""));
      // Every category named is one the host category list offers.
      Assert.All(table.Rows.Cast<DataRow>(), row =>
        Assert.Contains((string)row[CategoryManager.CATEGORY_COLUMN_NAME], BuiltInCategoryMapper.Instance.RevitCategories));
    }

    [Fact]
    public void IconProviders_EveryResourceNameTheyBuildIsEmbedded()
    {
      // The base names IconProvider's constructor loads.
      string[] baseNames = { "Link_PointFuse_Mesh", "Show_All", "Hide_All", "Settings", "Add_to_Document", "Convert_to_Family",
        "Show_Panel", "Hide_Panel", "Reset_Transform", "Import_Transform", "Export_Transform", "Mesh_model",
        "Unclassified_mesh_data", "Tile_Payload_Group", "Mesh_Tile", "Classified_mesh_data",
        "Classification_Layer_Group", "Classification_Layer", "Warning", "Get_Return_License" };
      Type manager = typeof(IconProviderManager);
      Type theme = manager.GetNestedType("IconProviderManager_Theme", BindingFlags.NonPublic);
      Type size = manager.GetNestedType("IconProviderManager_Size", BindingFlags.NonPublic);
      string path = constant(manager, "RESOURCE_PATH") + constant(manager, "ICON_SCALE_400_RESOURCE_SUB_PATH");
      string[] expected = (from t in new[] { constant(theme, "DARK_RESOURCE_SUB_PATH"), constant(theme, "LIGHT_RESOURCE_SUB_PATH") }
                           from b in baseNames
                           from s in new[] { constant(size, "FILE_SUFFIX_16"), constant(size, "FILE_SUFFIX_32") }
                           select path + t + b + s).ToArray();
      string[] embedded = manager.Assembly.GetManifestResourceNames();

      Assert.Equal(80, expected.Length);
      Assert.Empty(expected.Except(embedded));
      Assert.Equal(80, embedded.Count(n => n.EndsWith(".png")));
    }

    private static string constant(Type type, string name)
    {
      return (string)type.GetField(name, BindingFlags.NonPublic | BindingFlags.Static).GetRawConstantValue();
    }
  }
}
