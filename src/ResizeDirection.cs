using System;

namespace Seldavex.WpfGraph
{
	/// <summary>
	/// Edge bits of a resize handle. Center places a handle in the horizontal middle of the box,
	/// Middel in the vertical middle.
	/// </summary>
	[Flags]
	public enum ResizeDirection
	{
		None = 0,
		Top = 1,
		Bottom = 2,
		Left = 4,
		Right = 8,
		Center = 16,
		Middel = 32,
		N = Top | Center,
		S = Bottom | Center,
		E = Right | Middel,
		W = Left | Middel,
		Ne = Top | Right,
		Nw = Top | Left,
		Se = Bottom | Right,
		Sw = Bottom | Left
	}
}
