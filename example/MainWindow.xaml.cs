/*
 * Builds the example window, which binds to itself and wires sample data and callbacks into the
 * named graph elements: a sampled sine curve, a snapline, a shared point collection, and handlers
 * for marker drags, clicks and pointer moves.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;

namespace Seldavex.WpfGraph.Example
{
	public partial class MainWindow : Window
	{
		public MainWindow()
		{
			InitializeComponent();
			DataContext = this;

			// There are 101 samples at X = 0, 0.1, … 10, so the curve spans X 0..10 with Y between
			// 0.5 and 4.5.
			Curve.Points = Enumerable.Range(0, 101).Select(i => new DataPoint(i / 10.0, 2.5 + 2 * Math.Sin(i / 10.0))).ToList();
			Box.VerticalSnaplines.Add(5);
			AddPoint.Points = Points;
			Marker.DragMoveAction = (point, data) => Title = $"Moved to ({point.X:0.00}, {point.Y:0.00})";
			Marker.MouseClickAction = (args, data) => Title = $"Clicked at ({Marker.X:0.00}, {Marker.Y:0.00})";
			Plot.MouseMoved = (x, y) => Pointer.X1 = Pointer.X2 = x;
		}

		public ObservableCollection<DataPoint> Points { get; } = new ObservableCollection<DataPoint> { new DataPoint(1, 1), new DataPoint(8, 4) };
	}
}
