/*
 * Data-space coordinates of a point that can be plotted on a graph.
 */
namespace Seldavex.WpfGraph
{
	public interface IGraphPoint
	{
		double X { get; }
		double Y { get; }
	}
}
