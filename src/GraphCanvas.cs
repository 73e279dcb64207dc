/*
 * Canvas that tracks a Graph and clips itself to that graph's clip geometry. Each time the canvas
 * is reparented, the Graph property is looked up again from the new visual parent. The property's
 * change callback moves the rescale and property-change subscriptions to the new graph, then calls
 * OnGraphChanged. Rescales, a new graph and ClipGeometry changes all lead to UpdateClip, which
 * subclasses can override.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
	/// <summary>
	/// Canvas counterpart of GraphVisual: follows the Graph found among its visual ancestors and
	/// clips to its plot area.
	/// </summary>
	public class GraphCanvas : Canvas, IGraphContent
	{
		public static readonly DependencyProperty GraphProperty = DependencyProperty.Register(nameof(Graph), typeof(Graph), typeof(GraphCanvas), new FrameworkPropertyMetadata(null, OnGraphPropertyChangedCallback));

		/// <summary>
		/// When false, UpdateClip clears Clip instead of taking the graph's clip geometry.
		/// </summary>
		protected bool m_clipToGraph = true;

		public GraphCanvas()
		{
		}

		public GraphCanvas(bool live)
		{
			// Live content moves all the time, so it is not snapped to device pixels.
			if (live)
			{
				SnapsToDevicePixels = false;
				UseLayoutRounding = true;
			}
		}

		public Graph Graph
		{
			get => (Graph)GetValue(GraphProperty);
			set => SetValue(GraphProperty, value);
		}

		/// <summary>
		/// The handlers are detached from the old graph before they are attached to the new one, so
		/// the canvas stops reacting to a graph it has left.
		/// </summary>
		private static void OnGraphPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var canvas = (GraphCanvas)dependencyObject;

			if (args.OldValue is Graph oldGraph)
			{
				oldGraph.ScaleChanged -= canvas.OnGraphScaleChanged;
				oldGraph.PropertyChanged -= canvas.OnGraphPropertyChanged;
			}

			if (args.NewValue is Graph newGraph)
			{
				newGraph.ScaleChanged += canvas.OnGraphScaleChanged;
				newGraph.PropertyChanged += canvas.OnGraphPropertyChanged;
			}

			canvas.OnGraphChanged(args.OldValue as Graph, args.NewValue as Graph);
		}

		private void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only a new ClipGeometry matters here; other property changes are ignored.
			if (e.PropertyName == nameof(Graph.ClipGeometry))
				UpdateClip();
		}

		protected virtual void OnGraphChanged(Graph oldGraph, Graph newGraph)
		{
			UpdateClip();
		}

		protected virtual void OnGraphScaleChanged()
		{
			UpdateClip();
		}

		protected virtual void UpdateClip()
		{
			Clip = m_clipToGraph ? Graph?.ClipGeometry : null;
		}

		public virtual void Clear()
		{
			Children.Clear();
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			// Resolving Graph again on each parent change makes the canvas follow the graph of
			// whatever tree it joins, and the property callback then rewires the events.
			Graph = Graph.FindGraph(VisualParent);
		}
	}
}
