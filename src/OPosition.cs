namespace Seldavex.WpfGraph
{
	/// <summary>
	/// The point of a GraphElement that sits on its X/Y position.
	/// </summary>
	public enum OPosition
	{
		TopLeft,
		TopCenter,
		TopRight,
		MiddleLeft,
		MiddleCenter,
		MiddleRight,
		BottomLeft,
		BottomCenter,
		BottomRight
	}
}
