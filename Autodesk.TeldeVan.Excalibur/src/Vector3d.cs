/*
 * Holds three doubles fixed at construction and read through X, Y and Z; MetaDataTable and
 * MetaProperty accept it as a property value.
 */
namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// Vector3 with double arithmetic. Immutable.
	/// </summary>
	public class Vector3d
	{
		private double x, y, z;

		public Vector3d(double x, double y, double z)
		{
			this.x = x; this.y = y; this.z = z;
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
  }
}
