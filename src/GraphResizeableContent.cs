/*
 * Places a box on a graph by two opposite corners, X and Y and X2 and Y2. Its content fills the
 * box, and the user can move it by dragging the content or reshape it with eight small handles.
 * The handles are separate rectangles added to the graph's own Children, not to this element, and
 * they are positioned on the canvas whenever a screen edge changes. Mouse down captures the mouse
 * and records offsets and start values; mouse move turns the pointer back into graph coordinates,
 * clamps them and, for handles, snaps them; mouse up releases capture. Graph coordinates reach
 * screen values through the property callbacks and the scale handler, and screen values set the
 * child's size and the handle positions.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Shapes;

namespace Seldavex.WpfGraph
{
    [ContentProperty("Content")]
    public class GraphResizeableContent : GraphElement
    {
        /// <summary>
        /// Screen position of the X2 edge; together with m_screenX from the base it gives the
        /// width.
        /// </summary>
        private double m_scaledX2;
        private double m_scaledY2;
        private double m_scaledWidth;
        private double m_scaledHeight;
        private bool m_isDraggable;
        private bool m_isBeingDragged;
        /// <summary>
        /// Offsets from the pointer at press to the left and top screen edges, added to later
        /// pointer positions so the box keeps its place under the pointer instead of jumping to it.
        /// </summary>
        private double m_diffX;
        private double m_diffY;
        /// <summary>
        /// The same offsets for the X2 and Y2 screen edges, used by handles that move those edges.
        /// </summary>
        private double m_diffX2;
        private double m_diffY2;

        /// <summary>
        /// Graph coordinates at press; while resizing, snap lines equal to any of them on the same
        /// axis are ignored.
        /// </summary>
        private double m_startX;
        private double m_startY;
        private double m_startX2;
        private double m_startY2;

        /// <summary>
        /// One handle per entry of m_resizeDirections, each with its direction in Tag; the shared
        /// handlers tell a handle from the content by membership in this list.
        /// </summary>
        private readonly List<Rectangle> m_resizers = new List<Rectangle>();

        private readonly List<ResizeDirection> m_resizeDirections = new List<ResizeDirection>
        {
            ResizeDirection.N, ResizeDirection.S, ResizeDirection.E, ResizeDirection.W, ResizeDirection.Ne, ResizeDirection.Nw, ResizeDirection.Se, ResizeDirection.Sw
        };

        public GraphResizeableContent()
        {
            // The registered default is null, so each instance starts with its own empty
            // collections here.
            HorizontalSnaplines = new ObservableCollection<double>();
            VerticalSnaplines = new ObservableCollection<double>();

            foreach (var resizeDirection in m_resizeDirections)
            {
                var resizer = new Rectangle
                {
                    Fill = Brushes.LightBlue,
                    Stroke = Brushes.LightGray,
                    Width = 10,
                    Height = 10,
                    Cursor = GetCursor(resizeDirection),
                    Tag = resizeDirection
                };

                // Handles share the down and up handlers with the content but have their own move
                // handler, which resizes instead of moving.
                resizer.MouseDown += OnChildMouseDown;
                resizer.MouseUp += OnChildMouseUp;
                resizer.MouseMove += OnResizerMouseMove;
                m_resizers.Add(resizer);
            }
        }

        /// <summary>
        /// Opposite handles share a cursor; any other value, such as None, gets the normal arrow.
        /// </summary>
        private Cursor GetCursor(ResizeDirection resizeDirection)
        {
            switch (resizeDirection)
            {
                case ResizeDirection.N:
                case ResizeDirection.S:
                    return Cursors.SizeNS;
                case ResizeDirection.W:
                case ResizeDirection.E:
                    return Cursors.SizeWE;
                case ResizeDirection.Nw:
                case ResizeDirection.Se:
                    return Cursors.SizeNWSE;
                case ResizeDirection.Ne:
                case ResizeDirection.Sw:
                    return Cursors.SizeNESW;
                default:
                    return Cursors.Arrow;
            }
        }

        public override UIElement Child
        {
            get { return base.Child; }
            set
            {
                // Setting the same child again does nothing, so its handlers are never hooked
                // twice.
                if (Child == value) return;

                // The old child loses the drag handlers and the move cursor, so it no longer moves
                // this box.
                if (Child != null)
                {
                    Child.MouseDown -= OnChildMouseDown;
                    Child.MouseMove -= OnChildMouseMove;
                    Child.MouseUp -= OnChildMouseUp;

                    if (Child is FrameworkElement toRemove)
                        toRemove.Cursor = Cursors.Arrow;
                }

                base.Child = value;

                if (Child != null)
                {
                    // A new child takes the current screen size at once; later changes reach it
                    // through ScaledWidth and ScaledHeight.
                    if (Child is FrameworkElement child)
                    {
                        child.Height = m_scaledHeight;
                        child.Width = m_scaledWidth;
                    }
                   

                    // Drag handlers go on only when dragging is enabled; IsDraggable hooks or
                    // unhooks them later for the child in place.
                    if (m_isDraggable)
                    {
                        value.MouseDown += OnChildMouseDown;
                        value.MouseMove += OnChildMouseMove;
                        value.MouseUp += OnChildMouseUp;

                        if (Child is FrameworkElement toMove)
                            toMove.Cursor = Cursors.SizeAll;
                    }
                }
            }
        }

        /// <summary>
        /// A release on a resize handle ends resizing; a release anywhere else, the content too,
        /// ends a drag.
        /// </summary>
        private void OnChildMouseUp(object sender, MouseButtonEventArgs args)
        {
            ((UIElement)sender).ReleaseMouseCapture();

            if (m_resizers.Contains(sender as Rectangle))
                IsResizing = false;
            else
                m_isBeingDragged = false;
        }

        /// <summary>
        /// Moves the whole box with the pointer while keeping its width and height; each axis is
        /// clamped by shifting the box back, not by shrinking it. Example: X=2, X2=6, MaxX=10 and a
        /// pointer giving newX=7; 7+4 exceeds 10, so X becomes 6 and X2 becomes 10.
        /// </summary>
        private void OnChildMouseMove(object sender, MouseEventArgs args)
        {
            if (!m_isBeingDragged)
                return;

            // Same reference element as at mouse down, so adding m_diffX gives the new left screen
            // edge.
            var mousePosition = args.GetPosition((IInputElement)Parent);

            var newX = Graph.CalculateGraphX(mousePosition.X + m_diffX);
            var diffX = X2 - X;

            if (newX < MinX)
                newX = MinX;
            if (newX + diffX > MaxX)
                newX = MaxX - diffX;

            X = newX;
            X2 = newX + diffX;

            // Y is the top edge, so it is clamped to MaxY first and the bottom edge then to MinY.
            var newY = Graph.CalculateGraphY(mousePosition.Y + m_diffY);
            var diffY = Y2 - Y;

            // Example: Y=8 and Y2=5 give diffY -3; with MinY 0, a computed newY of 2 would put the
            // bottom at -1, so Y becomes 3 and Y2 becomes 0.
            if (newY > MaxY)
                newY = MaxY;
            if (newY + diffY < MinY)
                newY = MinY - diffY;

            Y = newY;
            Y2 = newY + diffY;
        }

        /// <summary>
        /// Starts either a drag or a resize; capture keeps move and up events coming to the sender
        /// even after the pointer leaves it, as fast moves do.
        /// </summary>
        private void OnChildMouseDown(object sender, MouseButtonEventArgs args)
        {
            ((UIElement)sender).CaptureMouse();
            var position = args.GetPosition((IInputElement)Parent);
            // Edge minus pointer, e.g. left edge 100 and pointer 130 give -30, so a later pointer
            // at 150 puts the edge at 120.
            m_diffX = m_screenX - position.X;
            m_diffY = m_screenY - position.Y;
            m_diffX2 = m_scaledX2 - position.X;
            m_diffY2 = m_scaledY2 - position.Y;

            m_startX = X;
            m_startY = Y;
            m_startX2 = X2;
            m_startY2 = Y2;

            // A handle sets IsResizing and leaves m_isBeingDragged false, so the content's move
            // handler stays idle; anything else starts a drag.
            if (m_resizers.Contains(sender as Rectangle))
                IsResizing = true;
            else
                m_isBeingDragged = true;

            // Marked handled so the press does not also reach elements further up the tree.
            args.Handled = true;
        }

        /// <summary>
        /// The default of double.MaxValue is coerced into MinX..MaxX, so an unset right edge ends
        /// at MaxX.
        /// </summary>
        public static readonly DependencyProperty X2Property = DependencyProperty.Register(
            "X2", typeof(double), typeof(GraphResizeableContent), new FrameworkPropertyMetadata(double.MaxValue, X2PropertyChangedCallback, X2CoerceValueCallback));

        public double X2
        {
            get { return (double)GetValue(X2Property); }
            set { SetValue(X2Property, value); }
        }

        public static readonly DependencyProperty Y2Property = DependencyProperty.Register(
            "Y2", typeof(double), typeof(GraphResizeableContent), new PropertyMetadata(double.MaxValue, Y2PropertyChangedCallback, Y2CoerceValueCallback));

        public double Y2
        {
            get { return (double)GetValue(Y2Property); }
            set { SetValue(Y2Property, value); }
        }

        /// <summary>
        /// Clamps into MinX..MaxX; if MinX exceeds MaxX the result is MaxX, because that check runs
        /// last.
        /// </summary>
        private static object X2CoerceValueCallback(DependencyObject d, object baseValue)
        {
            var elem = (GraphResizeableContent)d;

            var value = (double)baseValue;

            if (value < elem.MinX)
                value = elem.MinX;

            if (value > elem.MaxX)
                value = elem.MaxX;

            return value;
        }

        private double Snap(double value, IEnumerable<double> snapLines)
        {
            if (snapLines == null)
                return value;

            var diff = double.MaxValue;
            var result = value;

            foreach (var snapLine in snapLines)
            {
                var newDiff = Math.Abs(snapLine - value);

                // The strict comparison keeps the first of equally near lines.
                if (newDiff < diff)
                {
                    diff = newDiff;
                    result = snapLine;
                }
                    
            }

            if (diff < 5)
                return result;
            return value;
        }

        /// <summary>
        /// Converts the new graph coordinate to the right screen edge, which moves the handles and
        /// resizes the child; without a graph only the change notice is raised.
        /// </summary>
        private static void X2PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var content = d as GraphResizeableContent;
            if (content is null)
                return;

            if (content.Graph != null)
                content.ScaledX2 = content.Graph.CalculateScreenX((double)e.NewValue);

            content.OnPropertyChanged("X2");
        }

        private static void Y2PropertyChangedCallback(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var content = d as GraphResizeableContent;
            if (content is null)
                return;

            if (content.Graph != null)
                content.ScaledY2 = content.Graph.CalculateScreenY((double)e.NewValue);

            content.OnPropertyChanged("Y2");
        }

        /// <summary>
        /// Same clamping as X2, on MinY..MaxY; for an object of another type the value passes
        /// through unchanged.
        /// </summary>
        private static object Y2CoerceValueCallback(DependencyObject d, object baseValue)
        {
            var content = d as GraphResizeableContent;
            if (content is null)
                return baseValue;

            var value = (double)baseValue;

            if (value < content.MinY)
                value = content.MinY;

            if (value > content.MaxY)
                value = content.MaxY;

            return value;
        }

        /// <summary>
        /// Turning this on shows the unlocked handles on the current graph; turning it off removes
        /// all of them.
        /// </summary>
        public static readonly DependencyProperty IsResizeableProperty = DependencyProperty.Register(
            "IsResizeable", typeof(bool), typeof(GraphResizeableContent), new PropertyMetadata(false, IsResizeablePropertyChangedCallback));

        public bool IsResizeable
        {
            get { return (bool)GetValue(IsResizeableProperty); }
            set { SetValue(IsResizeableProperty, value); }
        }

        public static readonly DependencyProperty VerticalSnaplinesProperty = DependencyProperty.Register(
            "VerticalSnaplines", typeof(ObservableCollection<double>), typeof(GraphResizeableContent), new PropertyMetadata(null));

        public ObservableCollection<double> VerticalSnaplines
        {
            get { return (ObservableCollection<double>)GetValue(VerticalSnaplinesProperty); }
            set { SetValue(VerticalSnaplinesProperty, value); }
        }

        public static readonly DependencyProperty HorizontalSnaplinesProperty = DependencyProperty.Register(
            "HorizontalSnaplines", typeof(ObservableCollection<double>), typeof(GraphResizeableContent), new PropertyMetadata(null));

        public ObservableCollection<double> HorizontalSnaplines
        {
            get { return (ObservableCollection<double>)GetValue(HorizontalSnaplinesProperty); }
            set { SetValue(HorizontalSnaplinesProperty, value); }
        }

        public static readonly DependencyProperty IsResizingProperty = DependencyProperty.Register(
            "IsResizing", typeof(bool), typeof(GraphResizeableContent), new PropertyMetadata(false));

        public bool IsResizing
        {
            get { return (bool)GetValue(IsResizingProperty); }
            set { SetValue(IsResizingProperty, value); }
        }

        /// <summary>
        /// Flags value; a handle is hidden when its direction shares any bit with it, and the
        /// default None keeps every handle shown.
        /// </summary>
        public static readonly DependencyProperty LockedResizeDirectionsProperty = DependencyProperty.Register(
            "LockedResizeDirections", typeof(ResizeDirection), typeof(GraphResizeableContent), new PropertyMetadata(ResizeDirection.None, OnLockedResizeDirectionsPropertyChangedCallback));

        public ResizeDirection LockedResizeDirections
        {
            get { return (ResizeDirection)GetValue(LockedResizeDirectionsProperty); }
            set { SetValue(LockedResizeDirectionsProperty, value); }
        }

        /// <summary>
        /// Brings the graph's handles in line with IsResizeable and LockedResizeDirections; before
        /// the box has a graph nothing happens here, and OnGraphChanged adds them then.
        /// </summary>
        private static void IsResizeablePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var elem = dependencyObject as GraphResizeableContent;
            if (elem is null)
                return;

            if (elem.Graph != null)
            {
                foreach (var resizer in elem.m_resizers)
                {
                    if (elem.IsResizeable && (((ResizeDirection)resizer.Tag) & elem.LockedResizeDirections) == 0)
                    {
                        // The Contains check keeps a handle from being added twice, which a panel
                        // refuses for an element it already holds.
                        if (!elem.Graph.Children.Contains(resizer))
                            elem.Graph.Children.Add(resizer);
                    }
                    else
                        elem.Graph.Children.Remove(resizer);
                }
            }
        }

        /// <summary>
        /// Same sync as the IsResizeable callback, so locking or unlocking a direction adds or
        /// removes just that handle.
        /// </summary>
        private static void OnLockedResizeDirectionsPropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            var elem = dependencyObject as GraphResizeableContent;
            if (elem is null)
                return;

            if (elem.Graph != null)
            {
                foreach (var resizer in elem.m_resizers)
                {
                    if (elem.IsResizeable && (((ResizeDirection)resizer.Tag) & elem.LockedResizeDirections) == 0)
                    {
                        if (!elem.Graph.Children.Contains(resizer))
                            elem.Graph.Children.Add(resizer);
                    }
                    else
                        elem.Graph.Children.Remove(resizer);
                }
            }
        }

        /// <summary>
        /// With resizing on, moving to a new graph resets the box to that graph's full extent and
        /// adds the unlocked handles there.
        /// </summary>
        protected override void OnGraphChanged(Graph oldGraph, Graph newGraph)
        {
            base.OnGraphChanged(oldGraph, newGraph);

            // Removal from the old graph is posted to the dispatcher rather than done at once, and is
            // skipped if the box is back on that graph by then; the list is copied first so the
            // loop does not walk m_resizers directly.
            if (oldGraph != null && IsResizeable)
            {
                oldGraph.Dispatcher.BeginInvoke(new Action(() =>
                {
                    if (Graph == oldGraph)
                        return;
                    var resizers = m_resizers.ToList();
                    foreach (var resizer in resizers)
                    {
                        oldGraph.Children.Remove(resizer);
                    }
                }));
            }

            if (newGraph != null && IsResizeable)
            {
                // Y takes MaxY and Y2 takes MinY, so here Y is the top edge and Y2 the bottom.
                X = newGraph.MinX;
                Y = newGraph.MaxY;
                X2 = newGraph.MaxX;
                Y2 = newGraph.MinY;

                foreach (var resizer in m_resizers)
                {
                    if (((ResizeDirection)resizer.Tag & LockedResizeDirections) == 0)
                    {
                        // A handle whose removal from the old graph is still queued leaves it now.
                        (resizer.Parent as Panel)?.Children.Remove(resizer);
                        newGraph.Children.Add(resizer);
                    }
                }
            }
        }

        /// <summary>
        /// Left screen edge; after the base setter runs, the width and the left-side and centred
        /// handles follow.
        /// </summary>
        protected override double ScreenX
        {
            get { return m_screenX; }
            set
            {
                if (value == m_screenX)
                    return;

                base.ScreenX = value;
                ScaledWidth = m_scaledX2 - m_screenX;

                // Handles carrying the Left flag sit on the left edge.
                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Left) == ResizeDirection.Left))
                {
                    Canvas.SetLeft(resizer, m_screenX);
                }

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Center) == ResizeDirection.Center))
                {
                    // Centred handles sit halfway along the width; with width 100 and 10-pixel
                    // handles they start 45 pixels right of the left edge.
                    Canvas.SetLeft(resizer, m_screenX + (m_scaledWidth / 2 - resizer.Height / 2));
                }
            }
        }

        /// <summary>
        /// Top screen edge; mirrors ScreenX for the height and for the Top and Middel handles.
        /// </summary>
        protected override double ScreenY
        {
            get { return m_screenY; }
            set
            {
                if (value == m_screenY)
                    return;

                base.ScreenY = value;
                ScaledHeight = m_scaledY2 - m_screenY;

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Top) == ResizeDirection.Top))
                {
                    Canvas.SetTop(resizer, m_screenY);
                }

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Middel) == ResizeDirection.Middel))
                {
                    Canvas.SetTop(resizer, m_screenY + (m_scaledHeight / 2 - resizer.Width / 2));
                }
            }
        }

        /// <summary>
        /// Recomputes all four screen edges from the graph coordinates after the graph's scale
        /// changes, then updates the clip; without a graph nothing changes.
        /// </summary>
        protected override void OnGraphScaleChanged()
        {
            if (Graph != null)
            {
                ScreenX = Graph.CalculateScreenX(X);
                ScreenY = Graph.CalculateScreenY(Y);
                ScaledX2 = Graph.CalculateScreenX(X2);
                ScaledY2 = Graph.CalculateScreenY(Y2);

                UpdateClip();
            }
        }

        /// <summary>
        /// Moves only the edges named by the handle's direction flags, each checked on its own, so
        /// a corner handle sets two edges.
        /// </summary>
        private void OnResizerMouseMove(object sender, MouseEventArgs args)
        {
            if (!IsResizing)
                return;

            if (args.LeftButton == MouseButtonState.Pressed)
            {
                var mousePos = args.GetPosition((IInputElement)Parent);
                var dir = (ResizeDirection)((Rectangle)sender).Tag;

                // Each edge is clamped to the graph range and then snapped; the filter drops the
                // start values of both edges on this axis, so an edge is not pulled back to where
                // the box began.
                if ((dir & ResizeDirection.Left) == ResizeDirection.Left)
                {
                    var newX = Graph.CalculateGraphX(mousePos.X + m_diffX);
                    if (newX < MinX)
                        newX = MinX;
                    if (newX > MaxX)
                        newX = MaxX;

                    X = Snap(newX, VerticalSnaplines.Where(n => n != m_startX && n != m_startX2));
                }

                // Horizontal snap lines serve the top and bottom edges, vertical ones the left and
                // right.
                if ((dir & ResizeDirection.Top) == ResizeDirection.Top)
                {
                    var newY = Graph.CalculateGraphY(mousePos.Y + m_diffY);
                    if (newY < MinY)
                        newY = MinY;
                    if (newY > MaxY)
                        newY = MaxY;

                    Y = Snap(newY, HorizontalSnaplines.Where(n => n != m_startY && n != m_startY2));
                }

                if ((dir & ResizeDirection.Right) == ResizeDirection.Right)
                {
                    // The right edge uses the offset to X2 that was taken at press.
                    var newX2 = Graph.CalculateGraphX(mousePos.X + m_diffX2);
                    if (newX2 < MinX)
                        newX2 = MinX;
                    if (newX2 > MaxX)
                        newX2 = MaxX;

                    X2 = Snap(newX2, VerticalSnaplines.Where(n => n != m_startX && n != m_startX2));
                }
                    

                if ((dir & ResizeDirection.Bottom) == ResizeDirection.Bottom)
                {
                    var newY2 = Graph.CalculateGraphY(mousePos.Y + m_diffY2);
                    if (newY2 < MinY)
                        newY2 = MinY;
                    if (newY2 > MaxY)
                        newY2 = MaxY;

                    Y2 = Snap(newY2, HorizontalSnaplines.Where(n => n != m_startY && n != m_startY2));
                }
            }
        }

        /// <summary>
        /// Right screen edge; infinity becomes double.MaxValue, then the width and the right-side
        /// and centred handles follow.
        /// </summary>
        public double ScaledX2
        {
            get { return m_scaledX2; }
            set
            {
                if (m_scaledX2 == value)
                    return;

                if (double.IsInfinity(value))
                    value = double.MaxValue;

                m_scaledX2 = value;

                ScaledWidth = m_scaledX2 - m_screenX;

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Right) == ResizeDirection.Right))
                {
                    // A right-side handle ends at the edge, so its left is the edge minus its
                    // width.
                    Canvas.SetLeft(resizer, m_scaledX2 - resizer.Width);
                }

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Center) == ResizeDirection.Center))
                {
                    Canvas.SetLeft(resizer, m_screenX + (m_scaledWidth / 2 - resizer.Height / 2));
                }

                OnPropertyChanged("ScaledX2");
            }
        }

        public double ScaledY2
        {
            get { return m_scaledY2; }
            set
            {
                if (m_scaledY2 == value)
                    return;

                if (double.IsInfinity(value))
                    value = double.MaxValue;

                m_scaledY2 = value;

                ScaledHeight = m_scaledY2 - m_screenY;

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Bottom) == ResizeDirection.Bottom))
                {
                    Canvas.SetTop(resizer, m_scaledY2 - resizer.Height);
                }

                foreach (var resizer in m_resizers.Where(n => ((ResizeDirection)n.Tag & ResizeDirection.Middel) == ResizeDirection.Middel))
                {
                    Canvas.SetTop(resizer, m_screenY + (m_scaledHeight / 2 - resizer.Width / 2));
                }

                OnPropertyChanged("ScaledY2");
            }
        }

        /// <summary>
        /// Screen width passed to the child; negative or infinite values become 0, e.g. when X2
        /// lies left of X.
        /// </summary>
        public double ScaledWidth
        {
            get { return m_scaledWidth; }
            set
            {
                if (value == m_scaledWidth)
                    return;

                if (value < 0 || double.IsInfinity(value))
                    value = 0;

                m_scaledWidth = value;

                if (Child is FrameworkElement child)
                    child.Width = m_scaledWidth;

                OnPropertyChanged("ScaledWidth");
            }
        }

        public double ScaledHeight
        {
            get { return m_scaledHeight; }
            set
            {
                if (value == m_scaledHeight)
                    return;

                if (value < 0 || double.IsInfinity(value))
                    value = 0;

                m_scaledHeight = value;

                if (Child is FrameworkElement child)
                    child.Height = m_scaledHeight;

                OnPropertyChanged("ScaledHeight");
            }
        }

        /// <summary>
        /// Enabling hooks the drag handlers to the current child and shows the move cursor;
        /// disabling unhooks them, releases capture and ends any drag in progress. Without a
        /// FrameworkElement child only the flag changes, and the Child setter uses it later.
        /// </summary>
        public bool IsDraggable
        {
            get { return m_isDraggable; }
            set
            {
                if (m_isDraggable.Equals(value))
                    return;

                m_isDraggable = value;

                if (Child is FrameworkElement content)
                {
                    if (m_isDraggable)
                    {
                        content.MouseDown += OnChildMouseDown;
                        content.MouseMove += OnChildMouseMove;
                        content.MouseUp += OnChildMouseUp;
                        content.Cursor = Cursors.SizeAll;
                        
                    }
                    else
                    {
                        content.ReleaseMouseCapture();
                        content.MouseDown -= OnChildMouseDown;
                        content.MouseMove -= OnChildMouseMove;
                        content.MouseUp -= OnChildMouseUp;
                        m_isBeingDragged = false;
                        content.Cursor = Cursors.Arrow;
                    }
                }
            }
        }
    }
}
