// Stand-in for the maker's helper library Seldavex.MvvmTools, which no registry serves: only the
// member this project calls.
using System;
using System.Windows;
using System.Windows.Input;

namespace Seldavex.MvvmTools.Helpers.Implementations
{
	public static class MouseHelper
	{
		/// <summary>
		/// While set, the element's MouseEnter calls the action with true and MouseLeave with false.
		/// </summary>
		public static readonly DependencyProperty MouseOverActionProperty = DependencyProperty.RegisterAttached("MouseOverAction", typeof(Action<bool>), typeof(MouseHelper), new PropertyMetadata(null, OnMouseOverActionChanged));

		public static void SetMouseOverAction(UIElement element, Action<bool> value) => element.SetValue(MouseOverActionProperty, value);

		private static void OnMouseOverActionChanged(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (!(dependencyObject is UIElement element))
				return;

			element.MouseEnter -= OnMouseEnter;
			element.MouseLeave -= OnMouseLeave;

			if (args.NewValue != null)
			{
				element.MouseEnter += OnMouseEnter;
				element.MouseLeave += OnMouseLeave;
			}
		}

		private static void OnMouseEnter(object sender, MouseEventArgs args) => ((Action<bool>)((UIElement)sender).GetValue(MouseOverActionProperty))(true);

		private static void OnMouseLeave(object sender, MouseEventArgs args) => ((Action<bool>)((UIElement)sender).GetValue(MouseOverActionProperty))(false);
	}
}
