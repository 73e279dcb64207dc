/*
 * Point with settable coordinates for building test curves.
 */
namespace Seldavex.WpfGraph.Tests
{
	public class TestPoint : IGraphPoint
	{
		public double X { get; set; }
		public double Y { get; set; }
	}
}
