/*
 * Immutable data point that reaches the graph through IGraphPoint.
 */
namespace Seldavex.WpfGraph.Example
{
	public class DataPoint : IGraphPoint
	{
		public DataPoint(double x, double y)
		{
			X = x;
			Y = y;
		}

		public double X { get; }
		public double Y { get; }
	}
}
