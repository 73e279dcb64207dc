using System.Collections.Generic;
using System.Windows.Input;

namespace Seldavex.WpfGraph.Example
{
	/// <summary>
	/// Adds a point where the left button is pressed on the graph.
	/// </summary>
	public class AddPointAction : GraphMouseAction
	{
		public IList<DataPoint> Points { get; set; }

		public override void Handle(MouseButtonEventArgs args, ButtonDirection direction)
		{
			if (args.ChangedButton == MouseButton.Left && direction == ButtonDirection.Down && Graph != null)
				Points?.Add(new DataPoint(Graph.LastMousePosition.X, Graph.LastMousePosition.Y));
		}
	}
}
