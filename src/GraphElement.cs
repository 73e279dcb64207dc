/*
 * Places a visual on a graph canvas from graph coordinates. X and Y, clamped to MinX..MaxX and
 * MinY..MaxY and reduced by OffsetX and OffsetY, are converted by the owning Graph into screen
 * positions that become Canvas.Left and Canvas.Top; optional X1 and Y1 give a second corner that
 * sets Width and Height. A Margin derived from OrigoPosition, the element's size and
 * ScreenOffsetX/Y then shifts the element so the chosen anchor point sits on that position.
 * Changes to coordinates, offsets, graph or scale recompute the screen values and the clip.
 */
using System;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Markup;
using System.ComponentModel;

namespace Seldavex.WpfGraph
{
    [ContentProperty("Content")]
    public class GraphElement : GraphVisual, INotifyPropertyChanged, IGraphChildContent
    {
        /// <summary>
        /// X and Y are coerced into the Min/Max range on each set; their change callbacks move the
        /// element only while it belongs to a Graph.
        /// </summary>
        public static readonly DependencyProperty XProperty = DependencyProperty.Register(
           "X", typeof(double), typeof(GraphElement),
           new FrameworkPropertyMetadata(0.0, OnXPropertyChangedCallback, OnXCoerceValueCallback));

        public static readonly DependencyProperty YProperty = DependencyProperty.Register(
           "Y", typeof(double), typeof(GraphElement),
           new FrameworkPropertyMetadata(0.0, OnYPropertyChangedCallback, OnYCoerceValueCallback));

        /// <summary>
        /// Defaults of double.MinValue and double.MaxValue leave X unclamped. The bound is applied
        /// when X is set; these bound properties have no callback of their own.
        /// </summary>
        public static readonly DependencyProperty MinXProperty = DependencyProperty.Register(
           "MinX", typeof(double), typeof(GraphElement),
           new PropertyMetadata(double.MinValue));

        public static readonly DependencyProperty MaxXProperty = DependencyProperty.Register(
           "MaxX", typeof(double), typeof(GraphElement),
           new PropertyMetadata(double.MaxValue));

        public static readonly DependencyProperty MinYProperty = DependencyProperty.Register(
           "MinY", typeof(double), typeof(GraphElement),
           new PropertyMetadata(double.MinValue));

        public static readonly DependencyProperty MaxYProperty = DependencyProperty.Register(
           "MaxY", typeof(double), typeof(GraphElement),
           new PropertyMetadata(double.MaxValue));

        /// <summary>
        /// Optional far corner in graph units; null means the element keeps its own width or height
        /// instead of spanning to it.
        /// </summary>
        public static readonly DependencyProperty X1Property = DependencyProperty.Register(
         "X1", typeof(double?), typeof(GraphElement),
         new FrameworkPropertyMetadata(null, OnX1PropertyChangedCallback));

        public static readonly DependencyProperty Y1Property = DependencyProperty.Register(
           "Y1", typeof(double?), typeof(GraphElement),
           new FrameworkPropertyMetadata(null, OnY1PropertyChangedCallback));

        /// <summary>
        /// Pixel shifts added into the margin after anchoring, unaffected by graph scale.
        /// </summary>
        public static readonly DependencyProperty ScreenOffsetXProperty = DependencyProperty.Register(
          "ScreenOffsetX", typeof(double), typeof(GraphElement),
          new PropertyMetadata(0.0, OnScreenOffsetChangedCallback));

        public static readonly DependencyProperty ScreenOffsetYProperty = DependencyProperty.Register(
           "ScreenOffsetY", typeof(double), typeof(GraphElement),
           new PropertyMetadata(0.0, OnScreenOffsetChangedCallback));

        /// <summary>
        /// Which point of the element sits on the computed screen position; read by UpdateMargin.
        /// </summary>
        protected OPosition m_origoPosition = OPosition.TopLeft;

        /// <summary>
        /// Last computed canvas positions; the drag code in GraphContent reads them to work out the
        /// grab offset.
        /// </summary>
        protected double m_screenX;
        protected double m_screenY;
        protected double? m_screenX1;
        protected double? m_screenY1;

        /// <summary>
        /// Graph-unit offsets subtracted from X, X1, Y and Y1 before conversion to the screen.
        /// </summary>
        protected double m_offsetX;
        protected double m_offsetY;

        /// <summary>
        /// A size change moves the anchor point for every OrigoPosition except top-left, so the
        /// margin is redone.
        /// </summary>
        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            UpdateMargin();
        }

        /// <summary>
        /// Not a dependency property; it raises PropertyChanged itself and redoes the margin only
        /// when the value differs.
        /// </summary>
        public OPosition OrigoPosition
        {
            get => m_origoPosition;
            set
            {
                if (value == m_origoPosition)
                    return;
                m_origoPosition = value;
                UpdateMargin();
                OnPropertyChanged();
            }
        }

        public double X
        {
            get => (double)GetValue(XProperty);
            set => SetValue(XProperty, value);
        }

        public double Y
        {
            get => (double)GetValue(YProperty);
            set => SetValue(YProperty, value);
        }

        public double? X1
        {
            get => (double?)GetValue(X1Property);
            set => SetValue(X1Property, value);
        }

        public double? Y1
        {
            get => (double?)GetValue(Y1Property);
            set => SetValue(Y1Property, value);
        }

        protected virtual double ScreenX
        {
            get => m_screenX;
            set
            {
                // Compared before the infinity conversion. An infinite value becomes
                // double.MaxValue or double.MinValue so Canvas.Left always gets a finite number.
                if (value == m_screenX)
                    return;

                if (double.IsInfinity(value))
                    value = value > 0 ? double.MaxValue : double.MinValue;

                m_screenX = value;

                Canvas.SetLeft(this, m_screenX);
                // Width is recomputed here as well as in ScreenX1, so the span stays the absolute
                // difference whichever side changes first. Example: ScreenX 40 and ScreenX1 10
                // give Width 30.
                if (m_screenX1 != null)
                    Width = Math.Abs(m_screenX1.Value - m_screenX);

                OnPropertyChanged();
            }
        }

        protected virtual double ScreenY
        {
            get => m_screenY;
            set
            {
                if (value == m_screenY)
                    return;

                // Same rule as ScreenX, feeding Canvas.Top and Height.
                if (double.IsInfinity(value))
                    value = value > 0 ? double.MaxValue : double.MinValue;

                m_screenY = value;

                Canvas.SetTop(this, m_screenY);

                if (m_screenY1 != null)
                    Height = Math.Abs(m_screenY1.Value - m_screenY);
                OnPropertyChanged();
            }
        }

        protected virtual double? ScreenX1
        {
            get => m_screenX1;
            set
            {
                if (value == m_screenX1)
                    return;
                m_screenX1 = value;
                // A null far corner sets Width to NaN, which returns the element to automatic
                // width.
                if (m_screenX1 != null)
                    Width = Math.Abs(m_screenX1.Value - m_screenX);
                else
                    Width = double.NaN;
                OnPropertyChanged();
            }
        }

        protected virtual double? ScreenY1
        {
            get => m_screenY1;
            set
            {
                if (value == m_screenY1)
                    return;
                m_screenY1 = value;
                if (m_screenY1 != null)
                    Height = Math.Abs(m_screenY1.Value - m_screenY);
                else
                    Height = double.NaN;
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Does nothing without a Graph; OnGraphScaleChanged catches up once one is set.
        /// </summary>
        private void CalculateCanvasX()
        {
            if (Graph != null)
            {
                ScreenX = this.Graph.CalculateScreenX(X - m_offsetX);
                UpdateClip();
            }
        }

        private void CalculateCanvasY()
        {
            if (Graph != null)
            {
                ScreenY = this.Graph.CalculateScreenY(Y - m_offsetY);
                UpdateClip();
            }
        }

        private void CalculateCanvasX1()
        {
            if (Graph != null)
            {
                // The clip is refreshed only when X1 has a value; clearing it just resets the
                // width.
                if (X1 != null)
                {
                    ScreenX1 = this.Graph.CalculateScreenX(X1.Value - m_offsetX);
                    UpdateClip();
                }
                else
                    ScreenX1 = null;
            }
        }

        private void CalculateCanvasY1()
        {
            if (Graph != null)
            {
                if (Y1 != null)
                {
                    ScreenY1 = this.Graph.CalculateScreenY(Y1.Value - m_offsetY);
                    UpdateClip();
                }
                else
                    ScreenY1 = null;
            }
        }

        /// <summary>
        /// The offset shifts both X and X1 on screen, so both are recomputed.
        /// </summary>
        public double OffsetX
        {
            get => m_offsetX;
            set
            {
                if (value == m_offsetX)
                    return;
                m_offsetX = value;
                CalculateCanvasX();
                CalculateCanvasX1();
            }
        }

        public double OffsetY
        {
            get => m_offsetY;
            set
            {
                if (value == m_offsetY)
                    return;
                m_offsetY = value;
                CalculateCanvasY();
                CalculateCanvasY1();
            }
        }

        public double ScreenOffsetX
        {
            get => (double)GetValue(ScreenOffsetXProperty);
            set => SetValue(ScreenOffsetXProperty, value);
        }
        public double ScreenOffsetY
        {
            get => (double)GetValue(ScreenOffsetYProperty);
            set => SetValue(ScreenOffsetYProperty, value);
        }

        public double MinX
        {
            get => (double)GetValue(MinXProperty);
            set => SetValue(MinXProperty, value);
        }

        public double MaxX
        {
            get => (double)GetValue(MaxXProperty);
            set => SetValue(MaxXProperty, value);
        }

        public double MinY
        {
            get => (double)GetValue(MinYProperty);
            set => SetValue(MinYProperty, value);
        }

        public double MaxY
        {
            get => (double)GetValue(MaxYProperty);
            set => SetValue(MaxYProperty, value);
        }

        /// <summary>
        /// Derives the margin that moves the OrigoPosition point onto the canvas position. Example:
        /// MiddleCenter with width 40, height 20 and no screen offset gives margin (-20, -10, 0,
        /// 0), centring the element. A NaN dimension leaves that side at 0, without the screen
        /// offset.
        /// </summary>
        protected void UpdateMargin(double width, double height)
        {
            double sx = ScreenOffsetX;
            double sy = ScreenOffsetY;

            double left = 0.0;
            double top = 0.0;
            switch (m_origoPosition)
            {
                case OPosition.TopCenter:
                    if (!double.IsNaN(width))
                        left = -width / 2.0 + sx;
                    top = sy;
                    break;
                case OPosition.TopRight:
                    if (!double.IsNaN(width))
                        left = -width + sx;
                    top = sy;
                    break;
                case OPosition.MiddleRight:
                    if (!double.IsNaN(width))
                        left = -width + sx;
                    if (!double.IsNaN(height))
                        top = -height / 2.0 + sy;
                    break;
                case OPosition.BottomRight:
                    if (!double.IsNaN(width))
                        left = -width + sx;
                    if (!double.IsNaN(height))
                        top = -height + sy;
                    break;
                case OPosition.BottomCenter:
                    if (!double.IsNaN(width))
                        left = -width / 2.0 + sx;
                    if (!double.IsNaN(height))
                        top = -height + sy;
                    break;
                case OPosition.BottomLeft:
                    left = sx;
                    if (!double.IsNaN(height))
                        top = -height + sy;
                    break;
                case OPosition.MiddleLeft:
                    left = sx;
                    if (!double.IsNaN(height))
                        top = -height / 2.0 + sy;
                    break;
                case OPosition.MiddleCenter:
                    if (!double.IsNaN(width))
                        left = -width / 2.0 + sx;
                    if (!double.IsNaN(height))
                        top = -height / 2.0 + sy;
                    break;

                // TopLeft and any value not listed: only the screen offsets apply.
                default:
                    left = sx;
                    top = sy;
                    break;
            }

            var margin = new Thickness(left, top, 0, 0);
            // Skips the assignment, and the layout and clip work it would cause, when the margin
            // is unchanged.
            if (Equals(Margin, margin))
                return;

            Margin = margin;
            // The clip is computed from Margin, so it is refreshed after each change.
            UpdateClip();
        }

        protected override void OnVisibilityChanged()
        {
        }

        protected void UpdateMargin()
        {
            // An explicit Width or Height wins, including one set from X1 or Y1; otherwise the
            // child's desired size is used, and without a child the value stays NaN.
            var width = double.IsNaN(Width) ? Child?.DesiredSize.Width ?? double.NaN : Width;
            var height = double.IsNaN(Height) ? Child?.DesiredSize.Height ?? double.NaN : Height;

            // Skipped only when both sizes are unknown.
            if (!double.IsNaN(width) || !double.IsNaN(height))
                UpdateMargin(width, height);
        }

        /// <summary>
        /// Attaching to a graph recomputes all screen values; detaching leaves them as they were.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            if (newGraph != null)
                OnGraphScaleChanged();
        }

        /// <summary>
        /// Clamps X to MinX..MaxX. Example: MinX 0, MaxX 10 and a value of 12 stores 10. Owners
        /// that are not GraphElement get the value unchanged.
        /// </summary>
        private static object OnXCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            if (dependencyObject is GraphElement element)
            {
                var x = (double)baseValue;
                if (x < element.MinX)
                    x = element.MinX;

                if (x > element.MaxX)
                    x = element.MaxX;

                return x;
            }

            return baseValue;
        }

        private static void OnXPropertyChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as GraphElement;
            if (element == null)
                return;

            if (element.Graph != null)
                element.CalculateCanvasX();
        }

        /// <summary>
        /// Same clamping as for X, against MinY and MaxY.
        /// </summary>
        private static object OnYCoerceValueCallback(DependencyObject dependencyObject, object baseValue)
        {
            if (dependencyObject is GraphElement element)
            {
                var y = (double)baseValue;
                if (y < element.MinY)
                    y = element.MinY;

                if (y > element.MaxY)
                    y = element.MaxY;

                return y;
            }

            return baseValue;
        }

        private static void OnYPropertyChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as GraphElement;
            if (element == null)
                return;

            if (element.Graph != null)
                element.CalculateCanvasY();
        }

        private static void OnX1PropertyChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as GraphElement;
            if (element == null)
                return;

            if (element.Graph != null)
                element.CalculateCanvasX1();
        }

        private static void OnY1PropertyChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as GraphElement;
            if (element == null)
                return;

            if (element.Graph != null)
                element.CalculateCanvasY1();
        }

        /// <summary>
        /// Both screen offsets only feed the margin, so no coordinate conversion is needed.
        /// </summary>
        private static void OnScreenOffsetChangedCallback(DependencyObject dependencyObject,
           DependencyPropertyChangedEventArgs args)
        {
            var element = dependencyObject as GraphElement;
            if (element == null)
                return;

            element.UpdateMargin();
        }

        /// <summary>
        /// Recomputes every screen coordinate after the graph scale changes, less the offsets as in
        /// CalculateCanvasX/Y.
        /// </summary>
        protected override void OnGraphScaleChanged()
        {
            // Without a Graph the screen values stay as they were, but the clip below is still
            // cleared.
            if (Graph != null)
            {
                this.ScreenX = this.Graph.CalculateScreenX(this.X - m_offsetX);
                this.ScreenY = this.Graph.CalculateScreenY(this.Y - m_offsetY);

                if (this.X1 != null)
                    this.ScreenX1 = this.Graph.CalculateScreenX(this.X1.Value - m_offsetX);
                else
                    this.ScreenX1 = null;

                if (this.Y1 != null)
                    this.ScreenY1 = this.Graph.CalculateScreenY(this.Y1.Value - m_offsetY);
                else
                    this.ScreenY1 = null;
            }
            UpdateClip();
        }

        /// <summary>
        /// Clears the clip unless m_clipToGraph is set and the graph has a clip geometry; otherwise
        /// passes the offsets and the negated canvas top-left, screen position plus margin, to the
        /// graph.
        /// </summary>
        protected override void UpdateClip()
        {
            if (!m_clipToGraph || Graph?.ClipGeometry == null)
                Clip = null;
            else
                Clip = Graph.CalculateClipGeometry(m_offsetX, m_offsetY,
                    -(ScreenX + Margin.Left), -(ScreenY + Margin.Top));
        }
    }
}
