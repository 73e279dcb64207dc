/*
 * Mouse action for tests that appends, in order, each press or release direction it is handed.
 */
using System.Collections.Generic;
using System.Windows.Input;

namespace Seldavex.WpfGraph.Tests
{
	public class RecordingMouseAction : GraphMouseAction
	{
		public List<ButtonDirection> Directions { get; } = new List<ButtonDirection>();

		public override void Handle(MouseButtonEventArgs args, ButtonDirection direction) => Directions.Add(direction);
	}
}
