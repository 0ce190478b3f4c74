namespace Autodesk.TeldeVan.Excalibur
{
	using System;

	using Autodesk.Revit.DB;
	using Autodesk.Revit.DB.DirectContext3D;

	#region IVertexBufferBlock
	/**
		<type_code>Rcmr/Interface</type_code>
		*/
	#endregion

	internal interface IVertexBufferBlock : IDisposable
	{
		/// <summary>
      /// Represents the type of vertex buffer used by this block.
      /// </summary>
		VertexFormatBits VertexFormatBits { get; }

		/// <summary>
      /// Returns the bounding box for the entire vertex set, without transform.
      /// </summary>
		/// <remarks>
      /// Unit: feet
		/// </remarks>
		Outline Outline { get; }

		/// <summary>
		/// Constructs the IndexBuffer and applies the effect instance to the triangle geometry.
		/// </summary>

		void FlushBuffers(EffectInstance effect);

		/// <summary>
		/// Constructs the IndexBuffer and applies the effect instance to the triangle geometry.
		/// </summary>
		
		void FlushBuffers(EffectInstance effect, int start, int primitiveCount);
	}
}
