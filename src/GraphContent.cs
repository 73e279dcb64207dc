/*
 * Turns a graph element into something the user can click and drag, converting pointer positions
 * back into graph coordinates. Setting Draggable, IsDraggable, MouseClickAction or Child leads to
 * UpdateMouseEvents, which attaches the press, release and move handlers to the child, or to this
 * element when it has no child, only while dragging or click reporting is wanted. A press captures
 * the mouse and records the grab offset, each move turns the pointer into clamped graph X and Y
 * that a preview callback may replace, and a release ends the drag. Separately, an attached
 * property lets any UIElement forward wheel turns to a callback.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Markup;

namespace Seldavex.WpfGraph
{
    [ContentProperty("Content")]
    public class GraphContent : GraphElement
    {
        /// <summary>
        /// Which axes a drag may move, tested with bitwise AND against X and Y, so XY enables both
        /// axes; a change rewires the mouse handlers.
        /// </summary>
        public static readonly DependencyProperty DraggableProperty = DependencyProperty.Register(nameof(Draggable),
            typeof(DragDirection), typeof(GraphContent),
            new PropertyMetadata(DragDirection.None, OnDraggablePropertyChangedCallback));

        private static void OnDraggablePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not GraphContent content)
                return;

            content.UpdateMouseEvents();
        }

        public DragDirection Draggable
        {
            get => (DragDirection)GetValue(DraggableProperty);
            set => SetValue(DraggableProperty, value);
        }

        /// <summary>
        /// Boolean shortcut for Draggable: true maps to XY and false to None.
        /// </summary>
        public static readonly DependencyProperty IsDraggableProperty = DependencyProperty.Register(nameof(IsDraggable),
          typeof(bool), typeof(GraphContent),
          new PropertyMetadata(false, OnIsDraggablePropertyChangedCallback));

        private static void OnIsDraggablePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not GraphContent content) 
                return;
      
            // Writing Draggable fires its own callback, which already calls UpdateMouseEvents when
            // the value actually changes.
            content.Draggable = (bool)args.NewValue ? DragDirection.XY : DragDirection.None;

            content.UpdateMouseEvents();
        }

        public bool IsDraggable
        {
            get => (bool)GetValue(IsDraggableProperty);
            set => SetValue(IsDraggableProperty, value);
        }

        /// <summary>
        /// Called with true and the current X and Y when a drag starts, and with false and the
        /// final X and Y when it ends; the last argument is the DataContext.
        /// </summary>
        public static readonly DependencyProperty DragEventActionProperty = DependencyProperty
          .Register(nameof(DragEventAction), typeof(Action<bool, Point, object>), typeof(GraphContent));

        public Action<bool, Point, object> DragEventAction
        {
            get => (Action<bool, Point, object>)GetValue(DragEventActionProperty);
            set => SetValue(DragEventActionProperty, value);
        }

        /// <summary>
        /// Called after every move during a drag with the X and Y held at that point, even when the
        /// move changed nothing.
        /// </summary>
        public static readonly DependencyProperty DragMoveActionProperty = DependencyProperty
          .Register(nameof(DragMoveAction), typeof(Action<Point, object>), typeof(GraphContent));

        public Action<Point, object> DragMoveAction
        {
            get => (Action<Point, object>)GetValue(DragMoveActionProperty);
            set => SetValue(DragMoveActionProperty, value);
        }

        /// <summary>
        /// Receives the clamped graph X and Y a move would apply, null for an axis the drag does
        /// not move. Returning null keeps those values; returning a pair applies only its non-null
        /// members, so a pair of two nulls leaves the element where it is for that move.
        /// </summary>
        public static readonly DependencyProperty DragPreviewMoveActionProperty = DependencyProperty
          .Register(nameof(DragPreviewMoveAction), typeof(Func<double?, double?, (double? X, double? Y)?>),
            typeof(GraphContent));

        /// <summary>
        /// Registered as attached so it can sit on any UIElement, not only GraphContent; the public
        /// Get and Set methods are the way to reach it.
        /// </summary>
        private static readonly DependencyProperty MouseWheelActionProperty = DependencyProperty.RegisterAttached(
            "MouseWheelAction", typeof(Action<int, object>), typeof(GraphContent),
            new PropertyMetadata(null, OnMouseWheelActionPropertyChanged));

        public Func<double?, double?, (double? X, double? Y)?> DragPreviewMoveAction
        {
            get => (Func<double?, double?, (double? X, double? Y)?>)GetValue(DragPreviewMoveActionProperty);
            set => SetValue(DragPreviewMoveActionProperty, value);
        }

        private static void OnMouseWheelActionPropertyChanged(DependencyObject dependencyObject,
            DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not UIElement element)
                return;

            // Removing before adding keeps exactly one wheel handler when one action replaces
            // another, and clearing to null leaves none.
            if (args.OldValue != null)
                element.MouseWheel -= OnUiElementMouseWheel;

            if (args.NewValue != null)
                element.MouseWheel += OnUiElementMouseWheel;
        }

        private static void OnUiElementMouseWheel(object sender, System.Windows.Input.MouseWheelEventArgs args)
        {
            var action = GetMouseWheelAction((UIElement)sender);
            // Passes the wheel delta and the sender's DataContext, or null when the sender is not
            // a FrameworkElement.
            action.Invoke(args.Delta, (sender as FrameworkElement)?.DataContext);
        }

        public static void SetMouseWheelAction(UIElement element, Action<int, object> value) => element
            .SetValue(MouseWheelActionProperty, value);

        public static Action<int, object> GetMouseWheelAction(UIElement element) => (Action<int, object>)element
            .GetValue(MouseWheelActionProperty);

        /// <summary>
        /// Invoked on a press and again on a release, so the handler sees both and the event args
        /// tell them apart. Setting it attaches the mouse handlers even when dragging is off.
        /// </summary>
        public static readonly DependencyProperty MouseClickActionProperty = DependencyProperty.Register(
            nameof(MouseClickAction), typeof(Action<MouseButtonEventArgs, object>), typeof(GraphContent),
            new PropertyMetadata(null, OnMouseClickActionChangedCallback));

        private static void OnMouseClickActionChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
        {
            if (dependencyObject is not GraphContent content)
                return;

            content.UpdateMouseEvents();
        }

        public Action<MouseButtonEventArgs, object> MouseClickAction
        {
            get => (Action<MouseButtonEventArgs, object>)GetValue(MouseClickActionProperty);
            set => SetValue(MouseClickActionProperty, value);
        }
        /// <summary>
        /// Element that receives the handlers and the mouse capture: the child when there is one,
        /// else this element.
        /// </summary>
        private UIElement DragTarget => Child ?? this;

        private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // Runs before the drag check, so clicks are reported even on elements that cannot be
            // dragged.
            MouseClickAction?.Invoke(args, DataContext);
            if (Draggable == DragDirection.None)
                return;
            DragTarget.CaptureMouse();

            // The grab offset is the stored screen position minus the pointer, both relative to
            // the parent. Example: element at screen X 100, pointer pressed at 110, m_diffX
            // becomes -10; a later pointer at 150 places the element at screen 140, keeping the
            // grab point under the pointer.
            var p = args.GetPosition((IInputElement)Parent);

            if ((Draggable & DragDirection.X) != 0)
                m_diffX = m_screenX - p.X;

            if ((Draggable & DragDirection.Y) != 0)
                m_diffY = m_screenY - p.Y;

            // Makes DragEventAction report the start only once per drag.
            if (!m_isBeingDragged)
            {
                m_isBeingDragged = true;
                DragEventAction?.Invoke(true, new Point(X, Y), DataContext);
            }

            // Marked handled only on the drag path, so a press on a non-draggable element still
            // bubbles on.
            args.Handled = true;
        }

        private void OnMouseUp(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            if (DragTarget.IsMouseCaptured)
                DragTarget.ReleaseMouseCapture();

            if (m_isBeingDragged)
            {
                m_isBeingDragged = false;
                DragEventAction?.Invoke(false, new Point(X, Y), DataContext);
            }

            // Reported after the drag end, so a handler sees the element already released.
            MouseClickAction?.Invoke(args, DataContext);
        }

        private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs args)
        {
            // Moves are ignored unless a press started a drag and the element sits in a graph that
            // can convert coordinates.
            if (!m_isBeingDragged || Graph == null)
                return;

            var p = args.GetPosition((IInputElement)Parent);

            double? graphX = null;
            double? graphY = null;

            if ((Draggable & DragDirection.X) != 0)
            {
                // m_offsetX is added back because the screen position was computed from X minus
                // the offset; the result is then clamped to MinX..MaxX.
                graphX = Graph.CalculateGraphX(p.X + m_diffX) + m_offsetX;
                if (graphX < MinX)
                    graphX = MinX;
                if (graphX > MaxX)
                    graphX = MaxX;
            }

            if ((Draggable & DragDirection.Y) != 0)
            {
                graphY = Graph.CalculateGraphY(p.Y + m_diffY) + m_offsetY;
                if (graphY < MinY)
                    graphY = MinY;
                if (graphY > MaxY)
                    graphY = MaxY;
            }

            // Axes the drag does not move stay null, so X or Y keep their values. Assigning X and
            // Y below goes through their coerce callbacks and moves the element on screen.
            var res = DragPreviewMoveAction?.Invoke(graphX, graphY);
            if (res != null)
            {
                if (res.Value.X != null)
                    X = res.Value.X.Value;
                if (res.Value.Y != null)
                    Y = res.Value.Y.Value;
            }
            else
            {
                if (graphX != null)
                    X = graphX.Value;
                if (graphY != null)
                    Y = graphY.Value;
            }

            DragMoveAction?.Invoke(new Point(X, Y), DataContext);
        }

        public override UIElement Child
        {
            get => base.Child;
            set
            {
                // Unhooks from the current drag target first (the old child, or this element while
                // it had none), otherwise it would keep firing drag handlers after being replaced.
                DragTarget.MouseDown -= OnMouseDown;
                DragTarget.MouseUp -= OnMouseUp;
                DragTarget.MouseMove -= OnMouseMove;
                base.Child = value;
                // Reattaches to the new drag target, which is this element when the new child is
                // null.
                UpdateMouseEvents();
            }
        }

        /// <summary>
        /// Releases any capture and clears the drag flag, so a drag under way when settings change
        /// ends without a DragEventAction call with false.
        /// </summary>
        private void UpdateMouseEvents()
        {
            this.DragTarget.ReleaseMouseCapture();
            m_isBeingDragged = false;

            // Detaching first means the handlers are never attached twice however often this runs;
            // removing a handler that is not attached does nothing.
            DragTarget.MouseDown -= OnMouseDown;
            DragTarget.MouseUp -= OnMouseUp;
            DragTarget.MouseMove -= OnMouseMove;

            // Handlers stay off when neither dragging nor click reporting is wanted.
            if (Draggable != DragDirection.None || MouseClickAction != null)
            {
                DragTarget.MouseDown += OnMouseDown;
                DragTarget.MouseUp += OnMouseUp;
                DragTarget.MouseMove += OnMouseMove;
            }
        }

        /// <summary>
        /// Set on a press and cleared on release or rewiring; moves do nothing while it is false.
        /// </summary>
        private bool m_isBeingDragged;
        /// <summary>
        /// Grab offsets in screen units, set on press and added to the pointer on each move.
        /// </summary>
        private double m_diffX;
        private double m_diffY;

    }
}
