namespace Seldavex.WpfGraph
{
	/// <summary>
	/// A DataContext that is one gets the Graph's actual size on every rescale.
	/// </summary>
	public interface IObservableActualSize
	{
		double ActualWidth { get; set; }
		double ActualHeight { get; set; }
	}
}
