namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// Matrix internally represented by row major format.
	/// </summary>
	public class Matrix4d
	{
    /// <summary>
    /// r must be 0 to 3; the components land at r, r+4, r+8 and r+12.
    /// </summary>
    public void setRow(int r, Vector4d vector4d)
    {
      m_values[r    ] = vector4d.X;
      m_values[r + 4] = vector4d.Y;
      m_values[r + 8] = vector4d.Z;
      m_values[r + 12] = vector4d.W;
    }

    // Values of the matrix row major.
		private double[] m_values = new double[16];
	}
}
