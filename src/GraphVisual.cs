/*
 * A Border that ties its content to a Graph. When it is placed in the visual tree, it looks up a
 * Graph from its visual parent and subscribes to that graph's scale and property change events. It
 * also passes the graph to Content when Content implements IGraphContent. Content may be a
 * UIElement, shown as it is, or a string, shown in a TextBlock. The border's visibility is copied
 * onto its child. Graph, scale and ClipGeometry changes all end in UpdateClip by default, and
 * derived classes override these virtual hooks.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
	public class GraphVisual : Border, INotifyPropertyChanged, IGraphContent
	{
		public event PropertyChangedEventHandler PropertyChanged;
		protected object m_content;

		public override UIElement Child
		{
			get => base.Child;
			set
			{
				// Assigning the same child again does nothing, so its graph and visibility are not
				// pushed a second time.
				if (base.Child == value)
					return;
				base.Child = value;
				if (value is IGraphContent content)
				{
					// A child set here gets the current graph at once.
					content.Graph = Graph;
				}

				if (Child != null)
				{
					// The child follows the border's visibility, here and in the visibility
					// callback.
					base.Child.Visibility = Visibility;
				}
			}
		}

		public object ContentTag { get; set; }

		public object Content
		{
			get => m_content;
			set
			{
				if (Equals(m_content, value))
					return;
				m_content = value;

				// Content of any other type is stored in m_content but leaves the current Child in
				// place.
				if (m_content == null)
				{
					Child = null;
				}
				else if (m_content is UIElement element)
				{
					Child = element;
				}
				else if (m_content is string text)
				{
					Child = new TextBlock
					{
						Text = text,
						SnapsToDevicePixels = true
					};
				}
			}
		}

		public bool IsShown
		{
			get => Visibility == Visibility.Visible;
			// Hiding uses Collapsed, so a hidden visual takes no layout space.
			set => Visibility = value ? Visibility.Visible : Visibility.Collapsed;
		}

		public Graph Graph
		{
			get => (Graph)GetValue(GraphProperty);
			set => SetValue(GraphProperty, value);
		}

		public int ZIndex
		{
			get => Panel.GetZIndex(this);
			set
			{
				if (ZIndex == value)
					return;
				// The value is stored as the Panel attached property, and PropertyChanged is
				// raised only when it really changes.
				Panel.SetZIndex(this, value);
				OnPropertyChanged();
			}
		}

		protected bool m_clipToGraph;

		public bool ClipToGraph
		{
			get => m_clipToGraph;
			set
			{
				if (m_clipToGraph == value)
					return;
				m_clipToGraph = value;
				UpdateClip();
			}
		}

		public static readonly DependencyProperty GraphProperty;
		public static readonly DependencyProperty TransparencyProperty;

		static GraphVisual()
		{
			GraphProperty = DependencyProperty.Register(nameof(Graph), typeof(Graph), typeof(GraphVisual), new FrameworkPropertyMetadata(null, OnGraphPropertyChangedCallback));
			TransparencyProperty = DependencyProperty.Register(nameof(Transparency), typeof(double), typeof(GraphVisual), new PropertyMetadata(0.0, OnTransparencyPropertyChangedCallback));
			// The metadata is overridden for this type so that visibility changes reach the child.
			VisibilityProperty.OverrideMetadata(typeof(GraphVisual), new FrameworkPropertyMetadata(Visibility.Visible, OnVisibilityPropertyChangedCallback));
		}

		private static void OnGraphPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (!(dependencyObject is GraphVisual graphVisual))
				return;

			// Handlers move from the old graph to the new one, so the visual reacts only to its
			// current graph.
			if (args.OldValue is Graph oldGraph)
			{
				oldGraph.ScaleChanged -= graphVisual.OnGraphScaleChanged;
				oldGraph.PropertyChanged -= graphVisual.OnGraphPropertyChanged;
			}

			if (args.NewValue is Graph newGraph)
			{
				newGraph.ScaleChanged += graphVisual.OnGraphScaleChanged;
				newGraph.PropertyChanged += graphVisual.OnGraphPropertyChanged;
			}

			if (graphVisual.m_content is IGraphContent content)
			{
				content.Graph = graphVisual.Graph;
			}

			graphVisual.OnGraphChanged(args.OldValue as Graph, args.NewValue as Graph);
		}

		private static void OnTransparencyPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (dependencyObject is GraphElement graphElement)
			{
				// Transparency is the complement of Opacity: 0.25 gives an Opacity of 0.75.
				graphElement.Opacity = 1.0 - (double)args.NewValue;
				graphElement.OnOpacityChanged((double)args.NewValue);
			}
		}

		public double Transparency
		{
			get => (double)GetValue(TransparencyProperty);
			set => SetValue(TransparencyProperty, value);
		}

		private static void OnVisibilityPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			// With no child there is nothing to copy, and OnVisibilityChanged is not called
			// either.
			if (!(dependencyObject is GraphVisual graphVisual) || graphVisual.Child == null)
				return;
			graphVisual.Child.Visibility = (Visibility)args.NewValue;
			graphVisual.OnVisibilityChanged();
		}

		protected virtual void OnGraphPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			switch (e.PropertyName)
			{
				// Only a change of the graph's clip geometry needs a new clip here; other graph
				// properties are ignored.
				case nameof(Graph.ClipGeometry):
					UpdateClip();
					break;
			}
		}

		protected virtual void OnGraphChanged(Graph oldGraph, Graph newGraph)
		{
			UpdateClip();
		}

		protected virtual void OnGraphScaleChanged()
		{
			UpdateClip();
		}

		protected virtual void OnVisibilityChanged()
		{
		}

		protected virtual void OnOpacityChanged(double transparency)
		{
		}

		protected virtual void UpdateClip()
		{
			// Without ClipToGraph, a graph, or a graph clip geometry, the visual is left
			// unclipped.
			if (!m_clipToGraph || Graph == null || Graph.ClipGeometry == null)
			{
				Clip = null;
				return;
			}

			Clip = Graph.CalculateClipGeometry(0, 0, 0, 0);
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			base.OnVisualParentChanged(oldParent);
			// The graph is looked up again from the new parent on each reparenting. Assigning it
			// runs the graph change callback only when the value differs.
			Graph = Graph.FindGraph(VisualParent);
		}

		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// The name defaults to the calling member, so ZIndex raises its own name.
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}
	}
}
