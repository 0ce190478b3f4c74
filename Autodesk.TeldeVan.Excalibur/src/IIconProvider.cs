/*
 * Declares read-only bitmap icons that an implementer must supply: some for commands such as the
 * transform, docking panel, settings and licence actions, and some for kinds of tree node.
 */
using System.Windows.Media.Imaging;

namespace Autodesk.TeldeVan.Excalibur
{
	#region IIconProvider
	/**
		<type_code>Rcmr/Interface</type_code>
	*/
	#endregion
	internal interface IIconProvider
	{
		/// <summary>
		/// Getter-only, so callers cannot replace icons through this interface.
		/// </summary>
		BitmapImage ResetTransformIcon { get; }

		BitmapImage ImportTransformIcon { get; }

		BitmapImage ExportTransformIcon { get; }

		BitmapImage ShowDockingPanelIcon { get; }

		BitmapImage HideDockingPanelIcon { get; }

		BitmapImage ConvertToFamilyIcon { get; }

		BitmapImage AddToDocumentIcon { get; }

		BitmapImage SettingsIcon { get; }

		BitmapImage LinkMeshModelIcon { get; }

		BitmapImage ShowAllIcon { get; }

		BitmapImage HideAllIcon { get; }

		/// <summary>
		/// Root through ModelLayer match the members of RcmrRenderGraphNodeTypeEnum other than
		/// Unknown by name, one icon for each.
		/// </summary>
		BitmapImage RootIcon { get; }

		BitmapImage TileRootIcon { get; }

		BitmapImage TileGroupIcon { get; }

		BitmapImage TileLayerIcon { get; }

		BitmapImage ModelRootIcon { get; }

		BitmapImage ModelGroupIcon { get; }

		BitmapImage ModelLayerIcon { get; }

		BitmapImage WarningIcon { get; }

		BitmapImage GetLicenceIcon { get; }

		BitmapImage ReturnLicenceIcon { get; }
	}
}
