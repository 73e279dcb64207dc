/*
 * xUnit tests for how Graph maps data to screen coordinates, both linearly and with a logarithmic
 * Y axis. They also cover aspect-ratio handling, the clip geometry and scale-down factors, child
 * grouping and removal, mouse forwarding, pointer tracking, and a live canvas following the clip.
 * Each test runs on an STA thread through WpfTest.Run, and most start from WpfTest.SizedGraph, a
 * laid-out graph with X from 0 to maxX and Y from 0 to maxY.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Xunit;

namespace Seldavex.WpfGraph.Tests
{
	public class GraphTests
	{
		[Fact]
		public void MapsDataToThePaddedPlotAndBack() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 100, 10, 5, padding: 10);

			// With 10 px padding the plot is 280 x 80. X 0..10 maps to 10..290 and Y 5..0 maps to
			// 10..90, so Y grows downward on screen.
			Assert.Equal(10, graph.CalculateScreenX(0), 2);
			Assert.Equal(10, graph.CalculateScreenY(5), 2);
			Assert.Equal(290, graph.CalculateScreenX(10), 2);
			Assert.Equal(90, graph.CalculateScreenY(0), 2);
			// Mapping a value to screen and back returns the original data value.
			Assert.Equal(10, graph.CalculateGraphX(graph.CalculateScreenX(10)), 6);
			Assert.Equal(0, graph.CalculateGraphY(graph.CalculateScreenY(0)), 6);
		});

		[Fact]
		public void LogarithmicYAxisDrawsMaxYAtTheTopAndMapsBack() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 200, 10, 100);
			graph.MinY = 1;
			graph.IsYaxisLogarithmic = true;

			// On a log scale, Y 1..100 spans two decades over 200 px, so each decade is 100 px and
			// Y = 10 lands at 100.
			Assert.Equal(0, graph.CalculateScreenY(100), 2);
			Assert.Equal(100, graph.CalculateScreenY(10), 2);
			Assert.Equal(200, graph.CalculateScreenY(1), 2);
			Assert.Equal(10, graph.CalculateGraphY(graph.CalculateScreenY(10)), 6);
			Assert.Equal(0, graph.ClipGeometry.Rect.Top, 2);
		});

		[Fact]
		public void KeepsTheXtoYRatioByLetterboxOrByAFloatingBound() => WpfTest.Run(() =>
		{
			// X 0..10 and Y 0..5 in 300 x 100: 20 px per unit on both axes, shifted 50 px right.
			var letterboxed = WpfTest.SizedGraph(300, 100, 10, 5);
			letterboxed.XtoYRatio = 1;

			Assert.Equal(50, letterboxed.CalculateScreenX(0), 2);
			Assert.Equal(250, letterboxed.CalculateScreenX(10), 2);
			Assert.Equal(20, letterboxed.CalculateScreenY(4) - letterboxed.CalculateScreenY(5), 2);

			Func<double, double, double, double, double> distance = null;
			// GetDistanceCalculator hands back a function. At 20 px per unit, the 5-unit distance
			// from (0,0) to (3,4) reads 100.
			letterboxed.GetDistanceCalculator = calculator => distance = calculator;
			Assert.Equal(100, distance(0, 0, 3, 4), 2);

			// X 0..20 with MaxX floating: MaxX moves to 15, so the plot keeps its full width.
			var floating = WpfTest.SizedGraph(300, 100, 20, 5);
			floating.FloatingDirection = FloatingDirection.MaxX;
			floating.XtoYRatio = 1;

			Assert.Equal(0, floating.CalculateScreenX(0), 2);
			// Y 0..5 in 100 px gives 20 px per unit, and 300 / 20 = 15 units, so X = 15 reaches
			// the right edge.
			Assert.Equal(300, floating.CalculateScreenX(15), 2);
		});

		[Fact]
		public void ClipsToThePlotAreaAndScalesDownFromItsSize() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 100, 10, 5, padding: 10);
			var scaleChanges = 0;
			graph.ScaleChanged += () => scaleChanges++;

			var clip = graph.ClipGeometry.Rect;
			Assert.Equal(10, clip.X, 2);
			Assert.Equal(10, clip.Y, 2);
			Assert.Equal(280, clip.Width, 2);
			Assert.Equal(80, clip.Height, 2);
			// The overall factor here matches the X factor, which is the smaller of the two.
			Assert.Equal(280 / 384.0, graph.ScaleDownFactorX, 3);
			Assert.Equal(0.75, graph.ScaleDownFactorY, 3);
			Assert.Equal(280 / 384.0, graph.ScaleDownFactor, 3);

			graph.UnclipPadding = true;

			// Turning UnclipPadding on raises ScaleChanged once and widens the clip to the whole
			// 300 x 100 control.
			Assert.Equal(1, scaleChanges);
			clip = graph.ClipGeometry.Rect;
			Assert.Equal(0, clip.X, 2);
			Assert.Equal(0, clip.Y, 2);
			Assert.Equal(300, clip.Width, 2);
			Assert.Equal(100, clip.Height, 2);
		});

		[Fact]
		public void GroupsByExactTypeAndRemovesChildrenByPredicate() => WpfTest.Run(() =>
		{
			var graph = new Graph();
			var border = new Border();

			graph.AddToGroup<UIElement>(border);
			// AddToGroup<UIElement> files the border under UIElement only, so no Border group
			// exists and GetGroup<Border>(false) gives null.
			Assert.Null(graph.GetGroup<Border>(false));
			Assert.Same(border, Assert.Single(graph.GetGroup<UIElement>()));
			Assert.True(graph.RemoveFromGroup<UIElement>(border));
			// After the removal the group still exists, empty rather than null.
			Assert.Empty(graph.GetGroup<UIElement>(false));

			graph.Children.Add(new Border());
			graph.Children.Add(new TextBlock());
			graph.Children.Add(new Border());

			// RemoveAll returns the count of matching children, here two Borders, and leaves only
			// the TextBlock.
			Assert.Equal(2, graph.RemoveAll(element => element is Border));
			Assert.IsType<TextBlock>(Assert.Single(graph.Children.Cast<UIElement>()));
		});

		[Fact]
		public void ForwardsPressesToMouseActionChildren() => WpfTest.Run(() =>
		{
			var graph = new Graph();
			var action = new RecordingMouseAction();
			graph.Children.Add(action);

			// Raising the events on the graph itself reaches the action child, which records Down
			// and then Up.
			graph.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
			graph.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseUpEvent });

			Assert.Equal(new[] { ButtonDirection.Down, ButtonDirection.Up }, action.Directions);
		});

		[Fact]
		public void PointerAwayReadsAsThePointBelowBothLowerBounds() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 100, 10, 5, padding: 10);
			// Away from the plot, the position reads one unit below MinX and MinY: (-1, -1) for
			// zero minimums, and (1, -1) once MinX is 2.
			Assert.Equal(new Point(-1, -1), graph.LastMousePosition);

			graph.MinX = 2;
			Assert.Equal(new Point(1, -1), graph.LastMousePosition);

			graph.LastMousePosition = new Point(5, 2);
			// Leaving the graph resets a set position back to that away value.
			graph.RaiseEvent(new MouseEventArgs(Mouse.PrimaryDevice, 0) { RoutedEvent = UIElement.MouseLeaveEvent });
			Assert.Equal(new Point(1, -1), graph.LastMousePosition);

			// A finger that touched down elsewhere and slides on is not the pointer.
			graph.RaiseEvent(new TouchEventArgs(new TestTouchDevice(1), 0) { RoutedEvent = UIElement.TouchMoveEvent });
			Assert.Equal(new Point(1, -1), graph.LastMousePosition);
		});

		[Fact]
		public void LiveCanvasFollowsTheGraphClipAndTheViewModelGetsTheSize() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 100, 10, 5, padding: 10);
			var model = new SizeModel();
			// The DataContext implements IObservableActualSize, so a rescale writes the graph's
			// 300 x 100 size into it.
			graph.DataContext = model;
			var live = new LiveGraphCanvas();
			graph.Children.Add(live);

			// Adding the canvas to Children sets its Graph through the visual-parent hook.
			Assert.Same(graph, live.Graph);
			Assert.Same(graph.ClipGeometry, live.Clip);

			graph.MaxX = 20;

			// After MaxX changes, the canvas clip is still the graph's current ClipGeometry.
			Assert.Same(graph.ClipGeometry, live.Clip);
			Assert.Equal(300, model.ActualWidth);
			Assert.Equal(100, model.ActualHeight);
		});
	}
}
