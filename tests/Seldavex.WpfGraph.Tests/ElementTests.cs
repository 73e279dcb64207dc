using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;
using Xunit;

namespace Seldavex.WpfGraph.Tests
{
	public class ElementTests
	{
		[Fact]
		public void PlacesElementsAtDataPointsAndKeepsTheOffsetOnRescale() => WpfTest.Run(() =>
		{
			// 20 px per unit on both axes, the plot shifted 50 px right.
			var graph = WpfTest.SizedGraph(300, 100, 10, 5);
			graph.XtoYRatio = 1;
			var span = new GraphElement { X = 2, Y = 1, X1 = 4, Y1 = 0 };
			var anchored = new GraphElement { Width = 40, Height = 20, OrigoPosition = OPosition.BottomRight };
			var shifted = new GraphElement { X = 2, OffsetX = 1, ClipToGraph = true };
			graph.Children.Add(span);
			graph.Children.Add(anchored);
			graph.Children.Add(shifted);

			Assert.Equal(90, Canvas.GetLeft(span), 2);
			Assert.Equal(80, Canvas.GetTop(span), 2);
			Assert.Equal(40, span.Width, 2);
			Assert.Equal(20, span.Height, 2);
			Assert.Equal(new Thickness(-40, -20, 0, 0), anchored.Margin);

			// Without a far end the size is left to layout again.
			span.X1 = null;
			span.Y1 = null;
			Assert.True(double.IsNaN(span.Width));
			Assert.True(double.IsNaN(span.Height));

			span.Transparency = 0.25;
			Assert.Equal(0.75, span.Opacity, 6);

			// Now 15 px per unit with no shift: drawn at X - OffsetX = 1, the clip moving with it.
			graph.MaxX = 20;

			Assert.Equal(15, Canvas.GetLeft(shifted), 2);
			Assert.Equal(-30, ((RectangleGeometry)shifted.Clip).Rect.X, 2);
		});

		[Fact]
		public void ShortensALineAtBothEnds() => WpfTest.Run(() =>
		{
			// 1 px per unit with Y = 100 at the top, so (0,100)-(30,60) is (0,0)-(30,40) on screen.
			var graph = WpfTest.SizedGraph(300.001, 100.001, 300, 100);
			var graphLine = new GraphLine { X1 = 0, Y1 = 100, X2 = 30, Y2 = 60, Shorten = 5 };
			graph.Children.Add(graphLine);

			var line = (Line)graphLine.Child;
			Assert.Equal(3, line.X1, 6);
			Assert.Equal(4, line.Y1, 6);
			Assert.Equal(27, line.X2, 6);
			Assert.Equal(36, line.Y2, 6);

			// Moving the first end 30 px right makes the line vertical.
			graphLine.X1PixelOffset = 30;
			Assert.Equal(30, line.X1, 6);
			Assert.Equal(5, line.Y1, 6);
		});

		[Fact]
		public void ResizeableBoxFillsThePlotAndHidesLockedHandles() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300.001, 100.001, 300, 100);
			var box = new GraphResizeableContent { IsResizeable = true, Content = "text" };
			graph.Children.Add(box);

			// The box and its eight handles.
			Assert.Equal(9, graph.Children.Count);
			var text = (TextBlock)box.Child;
			Assert.Equal(0, Canvas.GetTop(box), 6);
			Assert.Equal(300, text.Width, 6);
			Assert.Equal(100, text.Height, 6);

			box.LockedResizeDirections = ResizeDirection.Top;

			Assert.Equal(6, graph.Children.Count);
			Assert.DoesNotContain(graph.Children.OfType<Rectangle>(), handle => ((ResizeDirection)handle.Tag & ResizeDirection.Top) != 0);

			// Content that is itself a rectangle is dragged, not taken for a handle.
			box.IsDraggable = true;
			box.Content = new Rectangle();
			box.Child.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
			Assert.False(box.IsResizing);

			// Moved to another graph, the box takes its handles along.
			var other = new Graph();
			graph.Children.Remove(box);
			other.Children.Add(box);
			Assert.Empty(graph.Children);
			Assert.Equal(6, other.Children.Count);
		});

		[Fact]
		public void SizedContentCoversThePlotGrownByExpand() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300, 100, 10, 5, padding: 10);
			var background = new Rectangle();
			var sized = new GraphSizedContent { Expand = 5 };
			sized.Children.Add(background);
			graph.Children.Add(sized);

			Assert.Equal(5, Canvas.GetLeft(sized), 2);
			Assert.Equal(5, Canvas.GetTop(sized), 2);
			Assert.Equal(290, background.Width, 2);
			Assert.Equal(90, background.Height, 2);
		});

		[Fact]
		public void ItemsControlKeepsOneViewPerItem() => WpfTest.Run(() =>
		{
			var graph = new Graph();
			var items = new ObservableCollection<string> { "a", "b" };
			var template = (DataTemplate)XamlReader.Parse("<DataTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'><Border /></DataTemplate>");
			var itemsControl = new GraphItemsControl { DataTemplate = template, ItemsSource = items };
			graph.Children.Add(itemsControl);
			Assert.Equal(2, itemsControl.Children.Count);

			items.Add("c");
			items.Remove("a");
			Assert.Equal(new[] { "b", "c" }, itemsControl.Children.Cast<FrameworkElement>().Select(view => (string)view.DataContext));

			items.Clear();
			Assert.Empty(itemsControl.Children);

			// An equal item gets no second view, and the items after it still get theirs.
			itemsControl.ItemsSource = new[] { "a", "a", "b" };
			Assert.Equal(new[] { "a", "b" }, itemsControl.Children.Cast<FrameworkElement>().Select(view => (string)view.DataContext));
		});

		[Fact]
		public void ContentReportsEachPressAndReleaseOnce() => WpfTest.Run(() =>
		{
			var clicks = 0;
			// As in XAML, the action is set before the content.
			var content = new GraphContent { MouseClickAction = (args, data) => clicks++ };
			content.Content = "text";
			new Graph().Children.Add(content);

			content.Child.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseDownEvent });
			Assert.Equal(1, clicks);

			content.Child.RaiseEvent(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left) { RoutedEvent = UIElement.MouseUpEvent });
			Assert.Equal(2, clicks);
		});

		[Fact]
		public void CurveDrawsItsPointsOnRescale() => WpfTest.Run(() =>
		{
			var graph = WpfTest.SizedGraph(300.001, 100.001, 300, 100);
			var curve = new TestCurve { Points = new IGraphPoint[] { new TestPoint { X = 0, Y = 100 }, new TestPoint { X = 30, Y = 60 } }, Stroke = Brushes.Red };
			graph.Children.Add(curve);

			// Half a pixel per unit on X.
			graph.MaxX = 600;

			Assert.Equal(new Point(0, 0), curve.DrawnFigure.StartPoint);
			var end = ((LineSegment)Assert.Single(curve.DrawnFigure.Segments)).Point;
			Assert.Equal(15, end.X, 6);
			Assert.Equal(40, end.Y, 6);
			Assert.Same(Brushes.Red, ((Path)curve.Children[0]).Stroke);
			Assert.Same(graph.ClipGeometry, curve.Clip);

			var clip = new RectangleGeometry(new Rect(0, 0, 10, 10));
			curve.GraphClip = clip;
			Assert.Same(clip, curve.Clip);
			graph.MaxX = 300;
			Assert.Same(clip, curve.Clip);
		});
	}
}
