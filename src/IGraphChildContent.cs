namespace Seldavex.WpfGraph
{
	/// <summary>
	/// Marks an element placed on a graph by data coordinates.
	/// </summary>
	public interface IGraphChildContent
	{
	}
}
