/*
 * Draws a straight line on a graph: it hosts a WPF Line as its content, takes endpoints in graph
 * coordinates and keeps the Line's pixel endpoints in step with them. Recalculate converts the
 * four coordinates through the owning Graph's CalculateScreenX and CalculateScreenY, adds the
 * horizontal pixel offsets and can pull both ends inward when Shorten is set. Coordinate and
 * offset changes, a new graph, a graph scale change and a change to Shorten all lead to
 * Recalculate. Brush, caps, dash pattern and margin are copied straight to the inner Line by their
 * change callbacks. Recalculate does nothing while Graph is null, so values set earlier take
 * effect when OnGraphChanged runs.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// PropertyChanged is raised for the coordinate and offset properties, StrokeThickness and
    /// Shorten, but the Stroke, cap and dash callbacks raise nothing.
    /// </summary>
    public class GraphLine : GraphVisual, INotifyPropertyChanged, IGraphContent
    {
        /// <summary>
        /// The single drawn element; every stroke setting ends up on this Line rather than on the
        /// GraphLine itself.
        /// </summary>
        private readonly Line m_line = new Line();
        /// <summary>
        /// The last computed screen coordinates, kept so the Scaled setters can skip writing
        /// unchanged values to m_line.
        /// </summary>
        private double m_scaledX1;
        private double m_scaledY1;
        private double m_scaledX2;
        private double m_scaledY2;
        /// <summary>
        /// Null means no shortening; otherwise it is the pixel distance to trim from each end.
        /// </summary>
        private double? m_shorten;

        #region Dependency Properties

        public static readonly DependencyProperty X1Property;

        public static readonly DependencyProperty Y1Property;

        public static readonly DependencyProperty X2Property;

        public static readonly DependencyProperty Y2Property;

        public static readonly DependencyProperty StrokeProperty;

        public static readonly DependencyProperty StrokeEndLineCapProperty;

        public static readonly DependencyProperty StrokeStartLineCapProperty;

        public static readonly DependencyProperty StrokeDashArrayProperty;

        public static readonly DependencyProperty X1PixelOffsetProperty;

        public static readonly DependencyProperty X2PixelOffsetProperty;

        static GraphLine()
        {
            // X1, Y1, X2, Y2 and both pixel offsets share OnPropertyChangedCallback, so any of
            // them recomputes the screen position and raises PropertyChanged under the registered
            // name.
            X1Property = DependencyProperty.Register("X1", typeof(double),
                typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

            Y1Property = DependencyProperty.Register("Y1", typeof (double), typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

            X2Property = DependencyProperty.Register("X2", typeof (double), typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

            Y2Property = DependencyProperty.Register("Y2", typeof (double), typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

            // The default is null, and the callback ignores null, so until a brush is set the Line
            // keeps the black brush from the constructor even though Stroke reads null.
            StrokeProperty = DependencyProperty.Register("Stroke", typeof (Brush), typeof (GraphLine),
                new FrameworkPropertyMetadata(null, OnStrokePropertyChangedCallback));

            StrokeEndLineCapProperty = DependencyProperty.Register("StrokeEndLineCap", typeof (PenLineCap),
                typeof (GraphLine), new PropertyMetadata(PenLineCap.Flat, OnStrokeEndLineCapPropertyChangedCallback));


            StrokeStartLineCapProperty = DependencyProperty.Register("StrokeStartLineCap", typeof (PenLineCap),
                typeof (GraphLine),
                new PropertyMetadata(PenLineCap.Flat, OnStrokeStartLineCapPropertyChangedCallback));

            StrokeDashArrayProperty = DependencyProperty.Register("StrokeDashArray", typeof (DoubleCollection),
                typeof (GraphLine),
                new PropertyMetadata(null, OnStrokeDashArrayPropertyChangedCallback));

            // The offsets are added in pixels after the X conversion, so they shift an end
            // sideways by a fixed number of pixels at any zoom; there is no Y counterpart.
            X1PixelOffsetProperty = DependencyProperty.Register("X1PixelOffset", typeof (double), typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));
            X2PixelOffsetProperty = DependencyProperty.Register("X2PixelOffset", typeof (double), typeof (GraphLine),
                new FrameworkPropertyMetadata(0.0, OnPropertyChangedCallback));

            // The Margin override copies the GraphLine's margin onto the inner Line as well.
            MarginProperty.OverrideMetadata(typeof (GraphLine), new FrameworkPropertyMetadata(new Thickness(),
                OnMarginPropertyChangedCallback));
        }

        #endregion


        #region ctors

        /// <summary>
        /// Starts with a one-pixel black stroke so the line is visible before Stroke or
        /// StrokeThickness is set.
        /// </summary>
        public GraphLine()
        {
            m_line.StrokeThickness = 1;
            m_line.Stroke = Brushes.Black;

            Content = m_line;
        }

        /// <summary>
        /// Passing true turns device-pixel snapping off on the inner Line; passing false turns it
        /// on.
        /// </summary>
        public GraphLine(bool dynamicLine)
            : this()
        {
            if (dynamicLine)
            {
                m_line.SnapsToDevicePixels = false;
            }
            else
            {
                m_line.SnapsToDevicePixels = true;
            }
        }

        #endregion ctors


        #region static methods

        public double X1PixelOffset
        {
            get { return (double) GetValue(X1PixelOffsetProperty); }
            set { SetValue(X1PixelOffsetProperty, value); }
        }

        public double X2PixelOffset
        {
            get { return (double) GetValue(X2PixelOffsetProperty); }
            set { SetValue(X2PixelOffsetProperty, value); }
        }

        private static void OnStrokeStartLineCapPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            graphLine.m_line.StrokeStartLineCap = (PenLineCap) args.NewValue;
        }

        private static void OnStrokeDashArrayPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            graphLine.m_line.StrokeDashArray = (DoubleCollection) args.NewValue;
        }

        private static void OnStrokeEndLineCapPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            graphLine.m_line.StrokeEndLineCap = (PenLineCap) args.NewValue;
        }

        private static void OnStrokePropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            // A null or non-Brush value is skipped, leaving the previous brush on the Line.
            var brush = args.NewValue as Brush;
            if (brush != null)
            {
                graphLine.m_line.Stroke = brush;
            }
        }

        private static void OnMarginPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            graphLine.m_line.Margin = (Thickness) args.NewValue;
        }

        /// <summary>
        /// Recalculate runs before the notification, so listeners see the Line already moved.
        /// </summary>
        private static void OnPropertyChangedCallback(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            var graphLine = (GraphLine) dependencyObject;
            graphLine.Recalculate();
            graphLine.OnPropertyChanged(args.Property.Name);
        }

        #endregion static methods


        #region public properties

        public double X1
        {
            get { return (double) GetValue(X1Property); }
            set { SetValue(X1Property, value); }
        }

        public double Y1
        {
            get { return (double) GetValue(Y1Property); }
            set { SetValue(Y1Property, value); }
        }

        public double X2
        {
            get { return (double) GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public double Y2
        {
            get { return (double) GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        public PenLineCap StrokeEndLineCap
        {
            get { return (PenLineCap) GetValue(StrokeEndLineCapProperty); }
            set { SetValue(StrokeEndLineCapProperty, value); }
        }

        public PenLineCap StrokeStartLineCap
        {
            get { return (PenLineCap) GetValue(StrokeStartLineCapProperty); }
            set { SetValue(StrokeStartLineCapProperty, value); }
        }

        public DoubleCollection StrokeDashArray
        {
            get { return (DoubleCollection) GetValue(StrokeDashArrayProperty); }
            set { SetValue(StrokeDashArrayProperty, value); }
        }

        public Brush Stroke
        {
            get { return (Brush) GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// Stored on the inner Line and not registered as a dependency property, so it cannot be
        /// the target of a binding or a style setter.
        /// </summary>
        public double StrokeThickness
        {
            get { return m_line.StrokeThickness; }
            set
            {
                if (m_line.StrokeThickness == value)
                {
                    return;
                }
                m_line.StrokeThickness = value;
                OnPropertyChanged("StrokeThickness");
            }
        }

        /// <summary>
        /// A plain property as well; setting the same value, including null again, does nothing.
        /// </summary>
        public double? Shorten
        {
            get { return m_shorten; }
            set
            {
                if (m_shorten == value)
                {
                    return;
                }
                m_shorten = value;
                Recalculate();
                OnPropertyChanged("Shorten");
            }
        }

        #endregion


        #region methods

        /// <summary>
        /// The clip is updated before recalculating so the new graph's coordinates are applied
        /// right away.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            UpdateClip();
            Recalculate();
        }

        /// <summary>
        /// Visibility needs no recomputation here, so this override is left empty.
        /// </summary>
        protected override void OnVisibilityChanged()
        {
        }

        protected override void OnGraphScaleChanged()
        {
            Recalculate();
        }

        private void Recalculate()
        {
            // Without a graph there is no conversion to screen space, so the Line keeps its last
            // endpoints.
            if (Graph == null)
            {
                return;
            }

            // shortening is kind of hacky at the moment, but the overall approach is this:
            // take the normal line and shorten on both ends with a shortening factor

            if (Shorten == null)
            {
                ScaledX1 = Graph.CalculateScreenX(X1) + X1PixelOffset;
                ScaledY1 = Graph.CalculateScreenY(Y1);
                ScaledX2 = Graph.CalculateScreenX(X2) + X2PixelOffset;
                ScaledY2 = Graph.CalculateScreenY(Y2);
            }
            else
            {
                // The same unshortened screen endpoints as the branch above, held in locals so
                // they can be trimmed.
                var tmpX1 = Graph.CalculateScreenX(X1) + X1PixelOffset;
                var tmpY1 = Graph.CalculateScreenY(Y1);
                var tmpX2 = Graph.CalculateScreenX(X2) + X2PixelOffset;
                var tmpY2 = Graph.CalculateScreenY(Y2);

                var deltaX = tmpX2 - tmpX1;
                var deltaY = tmpY2 - tmpY1;

                // The line's length in pixels, after the pixel offsets have been applied.
                var distance = Math.Sqrt(Math.Pow(deltaY, 2) + Math.Pow(deltaX, 2));
                // 0.5 moves both ends to the midpoint, used when the line is no longer than twice
                // Shorten; a zero-length line also lands here, so no division by zero occurs.
                double distanceFactor = 0.5;

                // Example: ends at (0,0) and (100,0) with Shorten 10 give distance 100 > 20, so
                // the factor is 0.1; with ends 15 pixels apart the factor stays 0.5 and both ends
                // meet at 7.5.
                if (distance > Shorten*2)
                {
                    distanceFactor = (double) Shorten/distance;
                }

                // Moving each end by factor times the delta moves it Shorten pixels along the line
                // toward the other end; in the first example this gives X1 10 and X2 90.
                ScaledX1 = tmpX1 + deltaX*distanceFactor;
                ScaledX2 = tmpX2 - deltaX*distanceFactor;
                ScaledY1 = tmpY1 + deltaY*distanceFactor;
                ScaledY2 = tmpY2 - deltaY*distanceFactor;
            }
        }

        #endregion

        #region private properties

        /// <summary>
        /// Write-only setters; each skips an unchanged value and otherwise pushes the new
        /// coordinate onto the inner Line.
        /// </summary>
        private double ScaledX1
        {
            set
            {
                if (value == m_scaledX1)
                {
                    return;
                }
                m_scaledX1 = value;
                m_line.X1 = m_scaledX1;
            }
        }

        private double ScaledY1
        {
            set
            {
                if (value == m_scaledY1)
                {
                    return;
                }
                m_scaledY1 = value;
                m_line.Y1 = m_scaledY1;
            }
        }

        private double ScaledX2
        {
            set
            {
                if (value == m_scaledX2)
                {
                    return;
                }
                m_scaledX2 = value;
                m_line.X2 = m_scaledX2;
            }
        }

        private double ScaledY2
        {
            set
            {
                if (value == m_scaledY2)
                {
                    return;
                }
                m_scaledY2 = value;
                m_line.Y2 = m_scaledY2;
            }
        }

        #endregion
    }
}
