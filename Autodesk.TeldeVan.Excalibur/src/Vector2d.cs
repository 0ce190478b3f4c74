/*
 * Holds two doubles fixed at construction; MetaDataTable and MetaProperty accept it as a property
 * value.
 */
namespace Autodesk.TeldeVan.Excalibur
{
	/// <summary>
	/// Vector2 with double arithmetic. Immutable.
	/// </summary>
	public class Vector2d
	{
		private double x, y;

		public Vector2d(double x, double y)
		{
			this.x = x; this.y = y;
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
  }
}
