namespace Seldavex.WpfGraph
{
	/// <summary>
	/// The bound that Graph moves to keep XtoYRatio, instead of letterboxing the plot.
	/// </summary>
	public enum FloatingDirection
	{
		None,
		MinX,
		MaxX,
		MinY,
		MaxY
	}
}
