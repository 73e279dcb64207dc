/*
 * Plain view model that stores the size a graph writes into it.
 */
namespace Seldavex.WpfGraph.Tests
{
	public class SizeModel : IObservableActualSize
	{
		public double ActualWidth { get; set; }
		public double ActualHeight { get; set; }
	}
}
