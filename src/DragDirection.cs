/*
 * Flag set of the axes along which dragging is allowed; XY combines both.
 */
using System;

namespace Seldavex.WpfGraph
{
	[Flags]
	public enum DragDirection
	{
		None = 0,
		X = 1,
		Y = 2,
		XY = X | Y
	}
}
