using System.Windows;
using System.Windows.Input;

namespace Seldavex.WpfGraph.Tests
{
	/// <summary>
	/// A finger at the top-left corner, for raising touch events.
	/// </summary>
	public class TestTouchDevice : TouchDevice
	{
		public TestTouchDevice(int id) : base(id)
		{
		}

		public override TouchPoint GetTouchPoint(IInputElement relativeTo) => new TouchPoint(this, new Point(), new Rect(), TouchAction.Move);

		public override TouchPointCollection GetIntermediateTouchPoints(IInputElement relativeTo) => new TouchPointCollection();
	}
}
