/*
 * Holds four doubles fixed at construction, with no setters to change them. Matrix4d.setRow copies
 * X, Y, Z and W into one row of its row-major array.
 */
namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// Vector4 with double arithmetic. Immutable.
	/// </summary>
	public class Vector4d
	{
		private double x, y, z, w;

		public Vector4d(double x, double y, double z, double w)
		{
			this.x = x; this.y = y; this.z = z; this.w = w;
		}

    public double X
    {
      get
      {
        return x;
      }
    }

    public double Y
    {
      get
      {
        return y;
      }
    }

    public double Z
    {
      get
      {
        return z;
      }
    }

    public double W
    {
      get
      {
        return w;
      }
    }
  }
}
