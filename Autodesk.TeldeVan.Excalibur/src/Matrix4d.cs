namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// Matrix internally represented by row major format.
	/// </summary>
	public class Matrix4d
	{
    /// <summary>
    /// r must be 0 to 3; the components land at 4r to 4r+3.
    /// </summary>
    public void setRow(int r, Vector4d vector4d)
    {
      m_values[4 * r    ] = vector4d.X;
      m_values[4 * r + 1] = vector4d.Y;
      m_values[4 * r + 2] = vector4d.Z;
      m_values[4 * r + 3] = vector4d.W;
    }

    // Values of the matrix row major.
		private double[] m_values = new double[16];
	}
}
