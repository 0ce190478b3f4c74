namespace Autodesk.TeldeVan.Excalibur
{
	#region NodeVisibilityChangedEventHandler
	/**
		<summary>  A delegate for handling a ReCap Mesh Revit node visibility change.  </summary>

		<type_code>Rcmr/Delegate</type_code>
	*/
	#endregion
	internal delegate void NodeVisibilityChangedEventHandler(object sender, NodeVisibilityChangedEventArgs e);


	#region SceneVisibilityChangedEventHandler
	/**
		<summary>  A delegate for handling a ReCap Mesh Revit Scene visibility change.  </summary>

		<param name="sender">
		A reference to the object initiated the event.
		</param>

		<param name="e">
		Passed metadata for the event.
		</param>

		<type_code>Rcmr/Delegate</type_code>
	*/
	#endregion
	internal delegate void SceneVisibilityChangedEventHandler(object sender, SceneVisibilityChangedEventArgs e);


	#region INotifySceneChanged
	/**
		<summary>  An interface for ReCap Mesh Revit Scene visibility changes.  </summary>

		<type_code>Rcmr/Interface</type_code>
	*/
	#endregion
	internal interface INotifySceneChanged
	{
		event SceneVisibilityChangedEventHandler SceneVisibilityChanged;
	}
}
