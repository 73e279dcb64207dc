/*
 * Places and sizes itself so it covers the graph's whole data range in screen coordinates, grown
 * by Expand on every side. Each child element is then stretched to fill it. Layout is recalculated
 * when a new graph is set, when the scale changes, or when Expand changes. Clipping to the graph
 * is off by default.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
	public class GraphSizedContent : GraphCanvas
	{
		public static readonly DependencyProperty ExpandProperty = DependencyProperty.Register(nameof(Expand), typeof(double), typeof(GraphSizedContent), new FrameworkPropertyMetadata(0.0, OnExpandPropertyChanged));

		public GraphSizedContent()
		{
			m_clipToGraph = false;
		}

		protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
		{
			// Only a new graph triggers layout; removing the graph keeps the last position and
			// size.
			if (newGraph != null)
				OnGraphScaleChanged();
		}

		private static void OnExpandPropertyChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (!(dependencyObject is GraphSizedContent graphSizedContent))
				return;
			graphSizedContent.OnGraphScaleChanged();
		}

		public double Expand
		{
			get => (double)GetValue(ExpandProperty);
			set => SetValue(ExpandProperty, value);
		}

		protected override void OnGraphScaleChanged()
		{
			if (Graph == null)
				return;
			// An axis may map in reverse, so the smaller screen value is taken as the edge and the
			// difference as the size: MinY at 300, MaxY at 20 and Expand 5 give Top 15 and Height
			// 290.
			double minScreenX = Graph.CalculateScreenX(Graph.MinX);
			double maxScreenX = Graph.CalculateScreenX(Graph.MaxX);
			double minScreenY = Graph.CalculateScreenY(Graph.MinY);
			double maxScreenY = Graph.CalculateScreenY(Graph.MaxY);
			Canvas.SetLeft(this, Math.Min(minScreenX, maxScreenX) - Expand);
			Canvas.SetTop(this, Math.Min(minScreenY, maxScreenY) - Expand);
			Width = Math.Abs(maxScreenX - minScreenX) + Expand * 2;
			Height = Math.Abs(maxScreenY - minScreenY) + Expand * 2;
			// Children sit at this element's own origin, so they match its bounds exactly.
			ResizeChildren(0, 0, Width, Height);
			UpdateClip();
		}

		private void ResizeChildren(double x, double y, double width, double height)
		{
			foreach (object child in Children)
			{
				if (child is FrameworkElement element)
				{
					Canvas.SetLeft(element, x);
					Canvas.SetTop(element, y);
					element.Width = width;
					element.Height = height;
				}
			}
		}
	}
}
