/*
 * Maps data coordinates to screen coordinates on a canvas, keeping a linear or logarithmic
 * transform per axis that callers use through CalculateScreenX/Y and CalculateGraphX/Y.
 * RecalculateScale rebuilds the offsets, factors and clip rectangle when the size, data range,
 * padding, ratio, floating direction or log settings change. It then refreshes the scale-down
 * factors, raises ScaleChanged and recomputes the mouse position in data units. Mouse moves and
 * the first touch report that position through LastMousePosition and MouseMoved, and presses are
 * forwarded to GraphMouseAction children. A second touch becomes TouchScroll calls carrying the
 * movement in data units.
 */
using Seldavex.MvvmTools.Extensions;
using Seldavex.MvvmTools.Helpers.Implementations;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace Seldavex.WpfGraph
{
	/// <summary>
	/// Raises PropertyChanged for its CLR properties and, through the sizing callback, for the
	/// dependency properties that drive the scale.
	/// </summary>
	public class Graph : Canvas, INotifyPropertyChanged
	{
		/// <summary>
		/// Screen X is m_offsetX plus the value (or its logarithm) times m_factorX. Screen Y is
		/// m_offsetY minus the value times m_factorY, so larger Y values sit higher. Only
		/// RecalculateScale writes these four fields.
		/// </summary>
		private double m_offsetX;
		private double m_offsetY;
		private double m_factorX;
		private double m_factorY;
		private bool m_isXaxisLogarithmic;
		/// <summary>
		/// Log bases default to 10 and are used only while the matching log flag is set.
		/// </summary>
		private double m_logXBase = 10;
		private bool m_isYaxisLogarithmic;
		private double m_logYBase = 10;
		private Thickness m_padding;
		private readonly List<GraphMouseAction> m_mouseActions = new List<GraphMouseAction>();
		/// <summary>
		/// Ids of touch devices currently down, in order of arrival. Index 0 drives the pointer
		/// position and index 1 drives scrolling; when an earlier touch lifts, later ones shift
		/// down an index.
		/// </summary>
		private readonly List<int> m_touchPoints = new List<int>();
		private RectangleGeometry m_clipGeometry;
		private FloatingDirection m_floatingDirection;
		/// <summary>
		/// Screen position of the scrolling touch at its last event, used to compute the next
		/// scroll delta.
		/// </summary>
		private Point m_lastTouchScrollPosition;
		/// <summary>
		/// A data point below the lower bound on both axes, written to LastMousePosition when the
		/// pointer leaves so consumers see it as outside the range.
		/// </summary>
		private Point m_pointOutside;
		/// <summary>
		/// Keyed by element type; each value is a List of that type, created on first use by
		/// GetGroup.
		/// </summary>
		private Dictionary<object, object> m_elementGroup;

		/// <summary>
		/// When set, the scale keeps this ratio between the axes, ignoring its sign. It does so
		/// either by moving the bound named by FloatingDirection or by letterboxing.
		/// </summary>
		public static readonly DependencyProperty XtoYRatioProperty = DependencyProperty.Register(nameof(XtoYRatio), typeof(double?), typeof(Graph), new FrameworkPropertyMetadata((double?)null, OnSizingPropertyChangedCallback));
		public static readonly DependencyProperty MouseMovedProperty = DependencyProperty.Register(nameof(MouseMoved), typeof(Action<double, double>), typeof(Graph), new PropertyMetadata(null));
		public static readonly DependencyProperty TouchScrollProperty = DependencyProperty.Register(nameof(TouchScroll), typeof(Action<double, double>), typeof(Graph), new PropertyMetadata(null));
		/// <summary>
		/// Attached to the context menu, it holds the data point under the pointer when the menu
		/// opened.
		/// </summary>
		public static readonly DependencyProperty MousePostionAtContextMenuOpenProperty = DependencyProperty.RegisterAttached("MousePostionAtContextMenuOpen", typeof(Point), typeof(Graph), new PropertyMetadata(default(Point)));

		public static Graph FindGraph(DependencyObject visualParent) => visualParent.FindAncestor<Graph>();
		
		public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(nameof(MinX), typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0, OnSizingPropertyChangedCallback));
		public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(nameof(MaxX), typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0, OnSizingPropertyChangedCallback));
		public static readonly DependencyProperty MinYProperty = DependencyProperty.Register(nameof(MinY), typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0, OnSizingPropertyChangedCallback));
		public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register(nameof(MaxY), typeof(double), typeof(Graph), new FrameworkPropertyMetadata(0.0, OnSizingPropertyChangedCallback));
		public static readonly DependencyProperty LastMousePositionProperty = DependencyProperty.Register(nameof(LastMousePosition), typeof(Point), typeof(Graph), new PropertyMetadata(default(Point)));
		/// <summary>
		/// Setting this to a callback hands that callback the graph's screen-distance function,
		/// once per value change.
		/// </summary>
		public static readonly DependencyProperty GetDistanceCalculatorProperty = DependencyProperty.Register(nameof(GetDistanceCalculator), typeof(Action<Func<double, double, double, double, double>>), typeof(Graph), new PropertyMetadata(null, OnGetDistanceCalculatorPropertyChangedCallback));
		public static readonly DependencyProperty UnclipPaddingProperty = DependencyProperty.Register(nameof(UnclipPadding), typeof(bool), typeof(Graph), new FrameworkPropertyMetadata(false, OnSizingPropertyChangedCallback));


		public Action<Func<double, double, double, double, double>> GetDistanceCalculator
		{
			get => (Action<Func<double, double, double, double, double>>)GetValue(GetDistanceCalculatorProperty); set => SetValue(GetDistanceCalculatorProperty, value);
		}

		/// <summary>
		/// Only a change of value triggers the callback, so re-assigning the same delegate does not
		/// call it again.
		/// </summary>
		private static void OnGetDistanceCalculatorPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (args.NewValue is Action<Func<double, double, double, double, double>> setter 
			 && dependencyObject is Graph g)
			{
				setter(g.CalculateDistance);
			}
		}

		/// <summary>
		/// Euclidean distance in screen pixels between two data points. Example on linear axes with
		/// both factors 40: (0,0) and (3,4) are 120 px apart in X and 160 px in Y, giving 200.
		/// </summary>
		private double CalculateDistance(double x1, double y1, double x2, double y2)
		{
			return Math.Sqrt(Math.Pow(CalculateScreenX(x1) - CalculateScreenX(x2), 2) + Math.Pow(CalculateScreenY(y1) - CalculateScreenY(y2), 2));
		}

		/// <summary>
		/// Shared by the range, ratio and UnclipPadding properties. It uses the current actual
		/// size, recomputes the outside point from the new range, and re-raises the change as
		/// PropertyChanged with the property name.
		/// </summary>
		private static void OnSizingPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			var graph = (Graph)dependencyObject;
			graph.RecalculateScale(graph.ActualWidth, graph.ActualHeight);
			graph.UpdatePointOutside(); 
			graph.OnPropertyChanged(args.Property.Name);
		}
		
		/// <summary>
		/// With createList true the group is created on demand and never null; with false, a
		/// missing group returns null instead of being created. The cast relies on this method
		/// being the only writer of the List&lt;T&gt; stored under typeof(T).
		/// </summary>
		public IList<T> GetGroup<T>(bool createList = true)
		{
			if (createList)
			{
				if (m_elementGroup == null)
					m_elementGroup = new Dictionary<object, object>();
			
				if (!m_elementGroup.Keys.Contains(typeof(T)))
					m_elementGroup[typeof(T)] = new List<T>();

				return (IList<T>)m_elementGroup[typeof(T)];
			}
			
			if (m_elementGroup == null || !m_elementGroup.TryGetValue(typeof(T), out var v))
				return null;
			
			return (IList<T>)v;
		}

		/// <summary>
		/// Adds to the group for T, creating the dictionary and list if needed, and returns that
		/// list.
		/// </summary>
		public IList<T> AddToGroup<T>(T element)
		{
			if (m_elementGroup == null)
				m_elementGroup = new Dictionary<object, object>();
			
			var group = GetGroup<T>();
			group.Add(element);
			return group;
		}
		
		/// <summary>
		/// Returns false both when no group for T exists and when the element was not in it.
		/// </summary>
		public bool RemoveFromGroup<T>(T element) => GetGroup<T>(false)?.Remove(element) == true;

		/// <summary>
		/// Replaces infinite coordinates with the largest finite double of the same sign; NaN
		/// passes through unchanged.
		/// </summary>
		private static Point Validate(Point point)
		{
			if (double.IsInfinity(point.X))
			{
				if (double.IsNegativeInfinity(point.X))
					point.X = double.MinValue;
				else if (double.IsPositiveInfinity(point.X))
					point.X = double.MaxValue;
			}

			if (double.IsInfinity(point.Y))
			{
				if (double.IsNegativeInfinity(point.Y))
					point.Y = double.MinValue;
				else if (double.IsPositiveInfinity(point.Y))
					point.Y = double.MaxValue;
			}

			return point;
		}

		public Graph()
		{
			// A transparent rather than null background makes the whole canvas hit-testable, so
			// mouse events arrive over empty space too.
			Background = Brushes.Transparent;
			SnapsToDevicePixels = true;
			// Manipulation events are off; the touch overrides below handle raw touch instead.
			IsManipulationEnabled = false;
			MouseHelper.SetMouseOverAction(this, IsMouseOverChanged);
		}
		
		private void IsMouseOverChanged(bool isMouseOver)
		{
			if (!isMouseOver && LastMousePosition != m_pointOutside)
				LastMousePosition = m_pointOutside;
		}

		/// <summary>
		/// Uses the smaller of each pair of bounds minus one, so the point lies outside the range
		/// whichever way the axis runs. Example: MinX 0, MaxX 10, MinY 5, MaxY -5 gives (-1, -6).
		/// </summary>
		private void UpdatePointOutside()
		{
			if (MaxX > MinX)
				if (MaxY > MinY)
					m_pointOutside = new Point(MinX - 1, MinY - 1);
				else
					m_pointOutside = new Point(MinX - 1, MaxY - 1);
			else if (MaxY > MinY)
				m_pointOutside = new Point(MaxX - 1, MinY - 1);
			else
				m_pointOutside = new Point(MaxX - 1, MaxY - 1);

			// If the pointer is already away, the stored position follows the new outside point.
			if (!IsMouseOver && LastMousePosition != m_pointOutside)
				LastMousePosition = m_pointOutside;
		}
		
		public RectangleGeometry CalculateClipGeometry(double graphOffsetX = 0, double graphOffsetY = 0, double screenOffsetX = 0, double screenOffsetY = 0)
		{
			// With no offsets this returns the shared instance, which is null until a first
			// successful scale. Otherwise it is the clip rectangle shifted in data and screen
			// units. Both data offsets are subtracted, as GraphElement draws at X - OffsetX and
			// Y - OffsetY.
			if (graphOffsetX == 0 && graphOffsetY == 0 && screenOffsetX == 0 && screenOffsetY == 0)
				return ClipGeometry;
			
			// On linear axes the X term reduces to -graphOffsetX × factorX and the Y term to
			// +graphOffsetY × factorY. Example: factors 40 and 2 with data offsets (2, 10) move
			// the rectangle 80 px left and 20 px down.
			return new RectangleGeometry(new Rect(ClipGeometry.Rect.X + CalculateScreenX(MinX - graphOffsetX) - CalculateScreenX(MinX) + screenOffsetX, 
			                                      ClipGeometry.Rect.Y + CalculateScreenY(MaxY - graphOffsetY) - CalculateScreenY(MaxY) + screenOffsetY, 
			                                      ClipGeometry.Rect.Width, 
												  ClipGeometry.Rect.Height), 5, 5);
		}

		/// <summary>
		/// Keeps m_mouseActions in step with the children, so presses reach each GraphMouseAction
		/// currently in the canvas.
		/// </summary>
		protected override void OnVisualChildrenChanged(DependencyObject visualAdded, DependencyObject visualRemoved)
		{
			base.OnVisualChildrenChanged(visualAdded, visualRemoved);

			if (visualAdded is GraphMouseAction mouseActionAdded)
				m_mouseActions.Add(mouseActionAdded);

			if (visualRemoved is GraphMouseAction mouseActionRemoved)
				m_mouseActions.Remove(mouseActionRemoved);
		}
		
		protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
		{
			base.OnRenderSizeChanged(sizeInfo);

			RecalculateScale(sizeInfo.NewSize.Width, sizeInfo.NewSize.Height);
		}

		/// <summary>
		/// Leaves the previous transform in place when either data range is empty (equal bounds).
		/// Otherwise the drawable area is the size minus padding and a further 0.001.
		/// </summary>
		private void RecalculateScale(double width, double height)
		{
			if (MinX == MaxX || MinY == MaxY)
				return;
			
			var xPad = Padding.Left + Padding.Right;
			var yPad = Padding.Top + Padding.Bottom;
			
			width  -= xPad + 0.001;
			height -= yPad + 0.001;
			
			m_offsetX = Padding.Left;
			m_offsetY = Padding.Top;
			
			// Working copies of the bounds; the floating direction may move one of them while the
			// properties keep their values.
			var minX = MinX;
			var maxX = MaxX;
			var minY = MinY;
			var maxY = MaxY;

			if (XtoYRatio.HasValue)
			{
				var ratio = Math.Abs(XtoYRatio.Value);
				var letterbox = false;

				// MaxX example: width 400, height 200 and a Y span of 10 give 20 px per Y unit, so
				// with ratio 1 maxX becomes minX + 400 × (1/20) = minX + 20. The result is clamped
				// so it never passes the real bound; if it reaches that bound, letterboxing is
				// used instead.
				switch (m_floatingDirection)
				{
				case FloatingDirection.None:
					letterbox = true;
					break;
				case FloatingDirection.MinX:
					minX = maxX - width * (ratio / (height / Math.Abs(maxY - minY)));
					// Clamping follows axis direction: on a reversed axis (MinX > MaxX) Min and
					// Max swap roles.
					minX = MinX < MaxX ? Math.Max(minX, MinX) : Math.Min(minX, MinX);
					letterbox = minX == MinX;
					break;
				case FloatingDirection.MaxX:
					maxX = minX + width * (ratio / (height / Math.Abs(maxY - minY)));
					maxX = MinX < MaxX ? Math.Min(maxX, MaxX) : Math.Max(maxX, MaxX);
					letterbox = maxX == MaxX;
					break;
				case FloatingDirection.MinY:
					minY = maxY - height / (width / Math.Abs(maxX - minX) * ratio);
					minY = MinY < MaxY ? Math.Max(minY, MinY) : Math.Min(minY, MinY);
					letterbox = minY == MinY;
					break;
				case FloatingDirection.MaxY:
					maxY = minY + height / (width / Math.Abs(maxX - minX) * ratio);
					maxY = MinY < MaxY ? Math.Min(maxY, MaxY) : Math.Max(maxY, MaxY);
					letterbox = maxY == MaxY;
					break;
				}

				// Letterboxing shrinks the width or height to keep the ratio and centres the
				// leftover space. Example: ratio 1, equal X and Y spans, width 400, height 200:
				// spanRatio 1 is below 400/200, so width becomes 200 and the X offset grows by
				// 100.
				if (letterbox)
				{
					var xPart = m_isXaxisLogarithmic ? Math.Log(maxX, m_logXBase) - Math.Log(minX, m_logXBase) : maxX - minX;
					var yPart = m_isYaxisLogarithmic ? Math.Log(maxY, m_logYBase) - Math.Log(minY, m_logYBase) : maxY - minY;
					
					var spanRatio = Math.Abs(xPart / yPart);
					
					if (spanRatio / ratio < Math.Abs(width / height))
					{
						var newWidth = height / (ratio / spanRatio);
						m_offsetX += (width - newWidth) / 2;
						width = newWidth;
					}
					else
					{
						var newHeight = width * (ratio / spanRatio);
						m_offsetY += (height - newHeight) / 2;
						height = newHeight;
					}
				}
			}

			// Bounds at or below zero count as a logarithm of 0 here. Example: base 10, minX 1,
			// maxX 1000, width 300 gives factorX 100 and no extra offset, so 100 lands 200 px
			// right of the left padding.
			if (m_isXaxisLogarithmic)
			{
				m_factorX = width / ((maxX > 0 ? Math.Log(maxX, m_logXBase) : 0) - (minX > 0 ? Math.Log(minX, m_logXBase) : 0));
				m_offsetX += (minX > 0 ? Math.Log(minX, m_logXBase) : 0) * -m_factorX;
			}
			else
			{
				// Example: width 400 and X range 0 to 10 give factorX 40 and offsetX equal to the
				// left padding, so x = 5 lands 200 px right of it.
				m_factorX = width / (maxX - minX);
				m_offsetX += minX * -m_factorX;
			}

			if (m_isYaxisLogarithmic)
			{
				m_factorY = height / ((maxY > 0 ? Math.Log(maxY, m_logYBase) : 0) - (minY > 0 ? Math.Log(minY, m_logYBase) : 0));
				m_offsetY += (maxY > 0 ? Math.Log(maxY, m_logYBase) : 0) * m_factorY;
			}
			else
			{
				m_factorY = height / (maxY - minY);
				// The Y origin sits at maxY because screen Y grows downward. With height 200 and Y
				// range 0 to 100, factorY is 2 and offsetY is top padding + 200, so MaxY maps to
				// the top padding and 0 maps 200 px below it.
				m_offsetY += maxY * m_factorY;
			}

			// Non-finite factors or offsets are replaced with 1.0 so later conversions of finite
			// values stay finite.
			if (double.IsInfinity(m_factorX) || double.IsNaN(m_factorX))
				m_factorX = 1.0;

			if (double.IsInfinity(m_factorY) || double.IsNaN(m_factorY))
				m_factorY = 1.0;

			if (double.IsInfinity(m_offsetX) || double.IsNaN(m_offsetX))
				m_offsetX = 1.0;

			if (double.IsInfinity(m_offsetY) || double.IsNaN(m_offsetY))
				m_offsetY = 1.0;

			// The clip covers the plotted area from (minX, maxY) and, with UnclipPadding, extends
			// over the padding. When the area has no positive size, the previous clip stays.
			if (width > 0 && height > 0)
				ClipGeometry = new RectangleGeometry(
					new Rect(
						CalculateScreenX(minX) - (UnclipPadding ? Padding.Left : 0.0),
						CalculateScreenY(maxY) - (UnclipPadding ? Padding.Top  : 0.0),
						width  + (UnclipPadding ? xPad : 0.0),
						height + (UnclipPadding ? yPad : 0.0)
					), 5, 5);
			
			OnScaleUpdated();

			// Pushes the control's actual size to a data context that implements
			// IObservableActualSize.
			if (DataContext is IObservableActualSize size)
			{
				size.ActualWidth = ActualWidth;
				size.ActualHeight = ActualHeight;
			}

			// The pointer may now sit over a different data point even though it did not move, so
			// the position is recomputed and reported.
			var mousePos = Mouse.GetPosition(this);
			LastMousePosition = Validate(new Point(CalculateGraphX(mousePos.X), CalculateGraphY(mousePos.Y)));
			MouseMoved?.Invoke(LastMousePosition.X, LastMousePosition.Y);
		}

		/// <summary>
		/// On a log axis, values at or below zero map to screen 0 instead of producing a logarithm.
		/// </summary>
		public double CalculateScreenX(double x)
		{
			if (!m_isXaxisLogarithmic)
				return m_offsetX + x * m_factorX;

			return x <= 0 ? 0 : m_offsetX + Math.Log(x, m_logXBase) * m_factorX;
		}
		
		public double CalculateScreenY(double y)
		{
			if (!m_isYaxisLogarithmic)
				return m_offsetY - y * m_factorY;

			return y <= 0 ? 0 : m_offsetY - Math.Log(y, m_logYBase) * m_factorY;
		}
		
		/// <summary>
		/// Inverse of CalculateScreenX. On a log axis it raises the base to the linear position, so
		/// the result is always positive.
		/// </summary>
		public double CalculateGraphX(double x)
		{
			if (!m_isXaxisLogarithmic)
				return (x - m_offsetX) / m_factorX;
			
			return Math.Pow(m_logXBase, (x - m_offsetX) / m_factorX);
		}
		
		public double CalculateGraphY(double y)
		{
			if (!m_isYaxisLogarithmic)
				return (m_offsetY - y) / m_factorY;
			
			return Math.Pow(m_logYBase, (m_offsetY - y) / m_factorY);
		}

		/// <summary>
		/// Receives the change in data units between two moves of the second touch, computed as old
		/// minus new.
		/// </summary>
		public Action<double, double> TouchScroll { get => (Action<double, double>)GetValue(TouchScrollProperty); set => SetValue(TouchScrollProperty, value); }

		public double MinX { get => (double)GetValue(MinXProperty); set => SetValue(MinXProperty, value); }
		public double MaxX { get => (double)GetValue(MaxXProperty); set => SetValue(MaxXProperty, value); }
		public double MinY { get => (double)GetValue(MinYProperty); set => SetValue(MinYProperty, value); }
		public double MaxY { get => (double)GetValue(MaxYProperty); set => SetValue(MaxYProperty, value); }

		/// <summary>
		/// Field-backed rather than a dependency property; a change rescales with the current
		/// actual size.
		/// </summary>
		public Thickness Padding
		{
			get => m_padding;
			set
			{
				if (SetProperty(value, ref m_padding))
					RecalculateScale(ActualWidth, ActualHeight);
			}
		}

		public bool UnclipPadding { get => (bool)GetValue(UnclipPaddingProperty); set => SetValue(UnclipPaddingProperty, value); }

		public bool IsXaxisLogarithmic
		{
			get => m_isXaxisLogarithmic;
			set
			{
				if (SetProperty(value, ref m_isXaxisLogarithmic))
					RecalculateScale(ActualWidth, ActualHeight);
			}
		}

		/// <summary>
		/// A new base also turns the log axis on by writing the field directly, so only
		/// AxisXLogarithmBase is raised, not IsXaxisLogarithmic.
		/// </summary>
		public double AxisXLogarithmBase
		{
			get => m_logXBase;
			set
			{
				if (value == m_logXBase) return;
				m_logXBase = value;
				m_isXaxisLogarithmic = true;

				RecalculateScale(ActualWidth, ActualHeight);
				OnPropertyChanged(nameof(AxisXLogarithmBase));
			}
		}

		public bool IsYaxisLogarithmic
		{
			get => m_isYaxisLogarithmic;
			set
			{
				if (SetProperty(value, ref m_isYaxisLogarithmic))
					RecalculateScale(ActualWidth, ActualHeight);
			}
		}

		public double AxisYLogarithmBase
		{
			get => m_logYBase;
			set
			{
				if (value == m_logYBase) return;
				m_logYBase = value;
				m_isYaxisLogarithmic = true;

				RecalculateScale(ActualWidth, ActualHeight);
				OnPropertyChanged(nameof(AxisYLogarithmBase));
			}
		}

		/// <summary>
		/// Written by RecalculateScale; raises PropertyChanged so bound clips pick up the new
		/// rectangle.
		/// </summary>
		public RectangleGeometry ClipGeometry
		{
			get => m_clipGeometry;
			set => SetProperty(value, ref m_clipGeometry);
		}

		public double? XtoYRatio
		{
			get => (double?)GetValue(XtoYRatioProperty);
			set => SetValue(XtoYRatioProperty, value);
		}

		public Action<double, double> MouseMoved { get => (Action<double, double>)GetValue(MouseMovedProperty); set => SetValue(MouseMovedProperty, value); }

		/// <summary>
		/// Chooses which bound may move to keep XtoYRatio; None always letterboxes.
		/// </summary>
		public FloatingDirection FloatingDirection
		{
			get => m_floatingDirection;
			set
			{
				if (SetProperty(value, ref m_floatingDirection))
					RecalculateScale(ActualWidth, ActualHeight);
			}
		}

		/// <summary>
		/// Held in data units; values from pointer or touch input have passed through Validate.
		/// </summary>
		public Point LastMousePosition { get => (Point)GetValue(LastMousePositionProperty); set => SetValue(LastMousePositionProperty, value); }

		/// <summary>
		/// In design mode the conversion and callbacks are skipped.
		/// </summary>
		protected override void OnMouseMove(MouseEventArgs e)
		{
			base.OnMouseMove(e);

			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			var mousePos = e.GetPosition(this);
			LastMousePosition = Validate(new Point(CalculateGraphX(mousePos.X), CalculateGraphY(mousePos.Y)));

			MouseMoved?.Invoke(LastMousePosition.X, LastMousePosition.Y);
		}

		/// <summary>
		/// Every GraphMouseAction child sees each press and release, in the order the children were
		/// added.
		/// </summary>
		protected override void OnMouseDown(MouseButtonEventArgs e)
		{
			base.OnMouseDown(e);

			foreach (var mouseAction in m_mouseActions)
				mouseAction.Handle(e, ButtonDirection.Down);
		}

		protected override void OnMouseUp(MouseButtonEventArgs e)
		{
			base.OnMouseUp(e);

			foreach (var mouseAction in m_mouseActions)
				mouseAction.Handle(e, ButtonDirection.Up);
		}

		/// <summary>
		/// Stores the position on the menu before the base call, so handlers of the opening already
		/// see it.
		/// </summary>
		protected override void OnContextMenuOpening(ContextMenuEventArgs e)
		{
			if (ContextMenu != null)
				SetMousePostionAtContextMenuOpen(ContextMenu, LastMousePosition);
			base.OnContextMenuOpening(e);
		}

		/// <summary>
		/// Marking touch events handled keeps WPF from promoting them to mouse events. The first
		/// touch acts as a left-button press for the mouse actions; the second only records where
		/// scrolling starts.
		/// </summary>
		protected override void OnTouchDown(TouchEventArgs e)
		{
			e.Handled = true;
			
			base.OnTouchDown(e);

			m_touchPoints.Add(e.TouchDevice.Id);
			switch (m_touchPoints.Count)
			{
			case 1:
				foreach (var mouseAction in m_mouseActions)
					mouseAction.Handle(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left), ButtonDirection.Down);
				
				break;

			case 2:
				m_lastTouchScrollPosition = e.GetTouchPoint(this).Position;
				break;
			}
		}

		/// <summary>
		/// The left-button release is sent only once every touch has lifted.
		/// </summary>
		protected override void OnTouchUp(TouchEventArgs e)
		{
			e.Handled = true;

			base.OnTouchUp(e);

			m_touchPoints.Remove(e.TouchDevice.Id);

			switch (m_touchPoints.Count)
			{
			case 0:
				foreach (var mouseAction in m_mouseActions)
					mouseAction.Handle(new MouseButtonEventArgs(Mouse.PrimaryDevice, 0, MouseButton.Left), ButtonDirection.Up);
				
				break;
			}
		}

		protected override void OnTouchMove(TouchEventArgs e)
		{
			e.Handled = true;

			base.OnTouchMove(e);

			if (DesignerProperties.GetIsInDesignMode(this))
				return;

			// Only the first touch moves the pointer position; the second touch scrolls.
			if (m_touchPoints.Count > 0 && e.TouchDevice.Id == m_touchPoints[0])
			{
				var position = e.TouchDevice.GetTouchPoint(this).Position;
				LastMousePosition = Validate(new Point(CalculateGraphX(position.X), CalculateGraphY(position.Y)));
				MouseMoved?.Invoke(LastMousePosition.X, LastMousePosition.Y);
			}

			// Example: with factorX 40 on a linear axis, moving the scrolling finger 80 px right
			// passes -2 as the X delta.
			if (m_touchPoints.Count > 1 && e.TouchDevice.Id == m_touchPoints[1])
			{
				var touchScrollPosition = e.TouchDevice.GetTouchPoint(this).Position;

				if (TouchScroll != null)
				{
					var oldTouchScrollPosition = new Point(CalculateGraphX(m_lastTouchScrollPosition.X), CalculateGraphY(m_lastTouchScrollPosition.Y));
					var newTouchScrollPosition = new Point(CalculateGraphX(touchScrollPosition.X), CalculateGraphY(touchScrollPosition.Y));

					TouchScroll(oldTouchScrollPosition.X - newTouchScrollPosition.X, oldTouchScrollPosition.Y - newTouchScrollPosition.Y);
				}

				m_lastTouchScrollPosition = touchScrollPosition;
			}
		}

		/// <summary>
		/// X reaches 1.0 at a 384 px wide clip (4 × 96) and bottoms out at 0.5 from 192 px. Y
		/// reaches 1.0 at 192 px high and bottoms out at 0.75 from 144 px. Example: a 288 px wide
		/// clip gives 0.75. With no clip, both are 1.0.
		/// </summary>
		protected virtual void OnScaleUpdated()
		{
			if (ClipGeometry == null)
				ScaleDownFactorX = ScaleDownFactorY = 1.0;
			else
			{
				var scaleDown = ClipGeometry.Bounds.Width / 96.0 / 4.0;
				ScaleDownFactorX = Math.Min(Math.Max(scaleDown, 0.5), 1.0);
			
				scaleDown = ClipGeometry.Bounds.Height / 96.0 / 2.0;
				ScaleDownFactorY = Math.Min(Math.Max(scaleDown, 0.75), 1.0);
			}

			ScaleChanged?.Invoke();
		}
		
		public static void SetMousePostionAtContextMenuOpen(UIElement element, Point value)
		{
			element.SetValue(MousePostionAtContextMenuOpenProperty, value);
		}

		public static Point GetMousePostionAtContextMenuOpen(UIElement element)
		{
			return (Point)element.GetValue(MousePostionAtContextMenuOpenProperty);
		}

		public event Action ScaleChanged;

		/// <summary>
		/// The smaller of the two directional factors.
		/// </summary>
		public double ScaleDownFactor => Math.Min(m_scaleDownFactorX, m_scaleDownFactorY);

		private double m_scaleDownFactorX = 1.0;
		/// <summary>
		/// Raises ScaleDownFactor only when the minimum changes; e.g. X going from 1.0 to 0.9 while
		/// Y is 0.75 raises only ScaleDownFactorX.
		/// </summary>
		public double ScaleDownFactorX
		{
			get => m_scaleDownFactorX;
			set
			{
				if (value == m_scaleDownFactorX) return;

				var oldScaleDownFactor = ScaleDownFactor;

				m_scaleDownFactorX = value;
				OnPropertyChanged(nameof(ScaleDownFactorX));

				if (ScaleDownFactor != oldScaleDownFactor)
					OnPropertyChanged(nameof(ScaleDownFactor));
			}
		}

		private double m_scaleDownFactorY = 1.0;
		public double ScaleDownFactorY
		{
			get => m_scaleDownFactorY;
			set
			{
				if (value == m_scaleDownFactorY) return;

				var oldScaleDownFactor = ScaleDownFactor;

				m_scaleDownFactorY = value;
				OnPropertyChanged(nameof(ScaleDownFactorY));

				if (ScaleDownFactor != oldScaleDownFactor)
					OnPropertyChanged(nameof(ScaleDownFactor));
			}
		}

		/// <summary>
		/// Device pixels per inch from the composition transform; 96 on each axis when the graph
		/// has no presentation source.
		/// </summary>
		public Size DPI
		{
			get
			{
				var source = PresentationSource.FromVisual(this);
				if (source == null) return new Size(96, 96);

				var m = source.CompositionTarget.TransformToDevice;
				return new Size(96.0 * m.M11, 96.0 * m.M22);
			}
		}

		/// <summary>
		/// Matches are collected into a list before removal, so the child collection is not changed
		/// while being enumerated. Returns the number removed, or 0 when there are no children.
		/// </summary>
		public int RemoveAll(Func<UIElement,bool> predicate)
		{
			if (Children == null || Children.Count == 0)
				return 0;

			int count = 0;
			var toRemove = Children.Cast<UIElement>().Where(predicate).ToList();
			
			foreach (var element in toRemove)
			{
				Children.Remove(element);
				count++;
			}
			return count;
		}

		/// <summary>
		/// Elements of toRemove that are not among the children are skipped and not counted.
		/// </summary>
		public int RemoveAll(UIElementCollection toRemove)
		{
			if (Children == null || Children.Count == 0)
				return 0;

			int count = 0;
			for (int i = 0; i < toRemove.Count; i++)
			{
				var index = Children.IndexOf(toRemove[i]);
				if (index >= 0)
				{
					Children.RemoveAt(index);
					count++;
				}
			}
			return count;
		}

		#region PropertyChange Stuff

		public event PropertyChangedEventHandler PropertyChanged;

		public virtual void OnPropertyChanged([CallerMemberName]string propertyName = null)
		{
			PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Compares with object.Equals, so value types compare by value. Returns true and raises
		/// PropertyChanged only on an actual change.
		/// </summary>
		protected bool SetProperty<T>(T value, ref T prop, [CallerMemberName]string propName = null)
		{
			if (Equals(prop, value))
				return false;

			prop = value;
			OnPropertyChanged(propName);
			return true;
		}

		#endregion
	}
}
