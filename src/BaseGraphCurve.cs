/*
 * Hosts a single Path whose geometry holds one PathFigure, so derived curves draw by filling
 * Figure with segments placed at screen points from CalculatePoint. Stroke and Fill are dependency
 * properties whose change callbacks copy the new brush onto the path. The other stroke settings
 * read and write the path directly. The clip comes from GraphClip when one is set, otherwise from
 * the base class.
 */
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Seldavex.WpfGraph
{
	public class BaseGraphCurve : GraphCanvas, IGraphContent
	{
		public BaseGraphCurve()
		{
			// The curve and its path are left out of hit testing, so mouse input reaches the
			// elements beneath it.
			IsHitTestVisible = false;
			HorizontalAlignment = HorizontalAlignment.Stretch;
			VerticalAlignment = VerticalAlignment.Stretch;
			// Figure is created once and kept, so derived classes change its segments rather than
			// swapping the geometry, and the path's Data stays the same object.
			Figure = new PathFigure();
			PathGeometry line = new PathGeometry();
			line.Figures.Add(Figure);
			m_path.Data = line;
			Children.Add(m_path);
		}

		public BaseGraphCurve(bool dynamicCurve)
			: this()
		{
			if (dynamicCurve)
			{
				// Only the dynamic variant changes these two settings; the parameterless
				// constructor leaves both at their inherited values.
				SnapsToDevicePixels = false;
				UseLayoutRounding = true;
			}
		}

		private static void OnStrokePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (dependencyObject is BaseGraphCurve curve)
			{
				curve.m_path.Stroke = (Brush)args.NewValue;
			}
		}

		private static void OnFillPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (dependencyObject is BaseGraphCurve curve)
			{
				curve.m_path.Fill = (Brush)args.NewValue;
			}
		}

		public Brush Stroke
		{
			get => (Brush)GetValue(StrokeProperty);
			set => SetValue(StrokeProperty, value);
		}

		public Brush Fill
		{
			get => (Brush)GetValue(FillProperty);
			set => SetValue(FillProperty, value);
		}

		public double StrokeThickness
		{
			get => m_path.StrokeThickness;
			set => m_path.StrokeThickness = value;
		}

		public DoubleCollection StrokeDashArray
		{
			get => m_path.StrokeDashArray;
			set => m_path.StrokeDashArray = value;
		}

		public PenLineCap StrokeEndLineCap
		{
			get => m_path.StrokeEndLineCap;
			set => m_path.StrokeEndLineCap = value;
		}

		public PenLineCap StrokeStartLineCap
		{
			get => m_path.StrokeStartLineCap;
			set => m_path.StrokeStartLineCap = value;
		}

		public PenLineJoin StrokeLineJoin
		{
			get => m_path.StrokeLineJoin;
			set => m_path.StrokeLineJoin = value;
		}

		public RectangleGeometry GraphClip
		{
			get => m_graphClip;
			set
			{
				// Setting an equal value again skips the clip update.
				if (Equals(m_graphClip, value))
					return;
				m_graphClip = value;
				UpdateClip();
			}
		}

		protected override void UpdateClip()
		{
			// A GraphClip set on the curve takes the place of the graph's clip.
			if (m_graphClip != null)
				Clip = m_graphClip;
			else
				base.UpdateClip();
		}

		/// <summary>
		/// These overloads all map graph coordinates to screen coordinates through the single x, y
		/// version below.
		/// </summary>
		protected Point CalculatePoint(Point point)
		{
			return CalculatePoint(point.X, point.Y);
		}

		protected Point CalculatePoint(IGraphPoint graphPoint)
		{
			return CalculatePoint(graphPoint.X, graphPoint.Y);
		}

		protected Point CalculatePoint(double x, double y)
		{
			// Without a graph there is no scale, so every point falls at the origin: x 5, y 2
			// gives (0, 0).
			if (Graph == null)
				return new Point();
			return new Point(Graph.CalculateScreenX(x), Graph.CalculateScreenY(y));
		}

		protected PathFigure Figure { get; }

		protected Path Path => m_path;

		public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(nameof(Stroke), typeof(Brush), typeof(BaseGraphCurve), new PropertyMetadata(null, OnStrokePropertyChangedCallback));
		public static readonly DependencyProperty FillProperty = DependencyProperty.Register(nameof(Fill), typeof(Brush), typeof(BaseGraphCurve), new PropertyMetadata(null, OnFillPropertyChangedCallback));

		protected RectangleGeometry m_graphClip;

		protected readonly Path m_path = new Path();
	}
}
