using System;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows;

namespace Seldavex.WpfGraph.Tests
{
	internal static class WpfTest
	{
		/// <summary>
		/// Runs the body on an STA thread, as WPF objects need, and rethrows what it threw.
		/// </summary>
		public static void Run(Action body)
		{
			Exception error = null;
			var thread = new Thread(() =>
			{
				try
				{
					body();
				}
				catch (Exception e)
				{
					error = e;
				}
			});
			thread.SetApartmentState(ApartmentState.STA);
			thread.Start();
			thread.Join();

			if (error != null)
				ExceptionDispatchInfo.Capture(error).Throw();
		}

		/// <summary>
		/// A graph laid out at the given size, with X 0..maxX and Y 0..maxY.
		/// </summary>
		public static Graph SizedGraph(double width, double height, double maxX, double maxY, double padding = 0)
		{
			var graph = new Graph { Width = width, Height = height, Padding = new Thickness(padding) };
			graph.Measure(new Size(width, height));
			graph.Arrange(new Rect(0, 0, width, height));
			graph.MaxX = maxX;
			graph.MaxY = maxY;
			return graph;
		}
	}
}
