using System;

namespace Autodesk.TeldeVan.Excalibur
{
	using Autodesk.Revit.DB;

	#region IRenderGraph
	/**
		<type_code>Rcmr/Interface</type_code>
	*/
	#endregion
	internal interface IRenderGraph : INotifySceneChanged, IDisposable
	{
		/// <summary>
		/// Implementers also own unmanaged or disposable resources, since the interface extends
		/// IDisposable.
		/// </summary>
		string FilePath { get; }

		/// <summary>
		/// The Instance XYZ translation.
		/// </summary>
		XYZ SceneOffset { get; }

		/// <summary>
		/// The scene outline
		/// </summary>
		Outline Outline { get; }

		RenderGraphNode SceneRoot { get; }

		/// <summary>
		/// Takes a Revit View and a DisplayStyle so one graph can be drawn in several views with
		/// different styles.
		/// </summary>
		void RenderScene(View view, DisplayStyle displayStyle);
	}
}
