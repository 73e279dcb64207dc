using System.Windows.Input;

namespace Seldavex.WpfGraph
{
	/// <summary>
	/// A child of the Graph that is handed every mouse press and release on it, and the first
	/// finger's touch.
	/// </summary>
	public abstract class GraphMouseAction : GraphVisual
	{
		public abstract void Handle(MouseButtonEventArgs args, ButtonDirection direction);
	}
}
