/*
 * Shows one view per item of ItemsSource on a canvas. Each view is built from DataTemplate and
 * gets the item as its DataContext. A dictionary maps each item to its view, so removals can find
 * the view to take away. Changing ItemsSource, DataTemplate or the visual parent rebuilds
 * everything through Init, which clears and re-adds all views. Collection change events then add
 * or remove single views. Nothing is built until the control has a Panel as its visual parent, and
 * clipping to the graph is off by default.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;

namespace Seldavex.WpfGraph
{
	public class GraphItemsControl : GraphCanvas, IGraphContent
	{
		public static readonly DependencyProperty ItemsSourceProperty;
		static GraphItemsControl()
		{
			ItemsSourceProperty = DependencyProperty.Register(nameof(ItemsSource), typeof(IEnumerable), typeof(GraphItemsControl), new FrameworkPropertyMetadata(null, OnItemsSourcePropertyChangedCallback));
		}

		/// <summary>
		/// Keyed by the item itself, so two equal items cannot both be mapped.
		/// </summary>
		private readonly Dictionary<object, FrameworkElement> m_map = new Dictionary<object, FrameworkElement>();

		private DataTemplate m_dataTemplate;
		private Panel m_parentPanel;

		public GraphItemsControl()
		{
			HorizontalAlignment = HorizontalAlignment.Stretch;
			VerticalAlignment = VerticalAlignment.Stretch;
			m_clipToGraph = false;
		}

		private static void OnItemsSourcePropertyChangedCallback(DependencyObject dependencyObject, DependencyPropertyChangedEventArgs args)
		{
			if (!(dependencyObject is GraphItemsControl itemsControl))
			{
				return;
			}

			if (args.OldValue is INotifyCollectionChanged oldCollection)
			{
				// The subscription moves from the old source to the new one, so only the current
				// source updates this control.
				oldCollection.CollectionChanged -= itemsControl.OnCollectionChanged;
			}

			if (args.NewValue is INotifyCollectionChanged collection)
			{
				collection.CollectionChanged += itemsControl.OnCollectionChanged;
			}

			itemsControl.Init();
		}

		public IEnumerable ItemsSource
		{
			get => (IEnumerable)GetValue(ItemsSourceProperty);
			set => SetValue(ItemsSourceProperty, value);
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Events raised on another thread are handed synchronously to the UI thread, because
			// Children may only be changed there.
			if (!Dispatcher.CheckAccess())
			{
				Dispatcher.Invoke(() => OnCollectionChanged(sender, e));
				return;
			}

			switch (e.Action)
			{
				case NotifyCollectionChangedAction.Add:
					foreach (object item in e.NewItems)
						AddItem(item);
					break;
				case NotifyCollectionChangedAction.Remove:
					// Items that never got a view, such as null items or items added while no
					// template was set, are passed over.
					foreach (object item in e.OldItems)
						if (m_map.TryGetValue(item, out FrameworkElement view))
						{
							Children.Remove(view);
							m_map.Remove(item);
						}

					break;
				case NotifyCollectionChangedAction.Replace:
					// Replace removes the old views first and then builds the new ones, so a
					// replaced item is not left with two views.
					foreach (object item in e.OldItems)
						if (m_map.TryGetValue(item, out FrameworkElement view))
						{
							Children.Remove(view);
							m_map.Remove(item);
						}

					foreach (object item in e.NewItems)
						AddItem(item);

					break;
				case NotifyCollectionChangedAction.Move:
					break;
				case NotifyCollectionChangedAction.Reset:
					// Reset carries no item list, so the whole set is rebuilt from ItemsSource.
					Init();
					break;
				default:
					throw new ArgumentOutOfRangeException();
			}
		}

		public DataTemplate DataTemplate
		{
			get => m_dataTemplate;
			set
			{
				m_dataTemplate = value;
				Init();
			}
		}

		public override void Clear()
		{
			try
			{
				// If clearing Children throws, the map is still emptied, and the children are
				// cleared later on the dispatcher.
				Children.Clear();
				m_map.Clear();
			}
			catch(Exception)
			{
				m_map.Clear();
				Dispatcher.BeginInvoke(new Action(() => { Children.Clear();}));
			}
		}

		private void AddItem(object item)
		{
			// Null items get no view, since a null key cannot go into the dictionary.
			if (item == null || m_dataTemplate == null)
				return;
			// LoadContent builds a fresh tree for each item, and a template whose root is not a
			// FrameworkElement shows nothing.
			if (!(m_dataTemplate.LoadContent() is FrameworkElement view))
				return;

			view.DataContext = item;
			// Mapped first, so an equal item throws before its view is shown.
			m_map.Add(item, view);
			Children.Add(view);
		}

		private void Init()
		{
			Clear();

			// Outside a Panel nothing is built; OnVisualParentChanged calls Init again when the
			// parent changes.
			if (m_parentPanel == null)
				return;

			// A missing source or template leaves the control empty after the Clear above.
			if (ItemsSource?.GetEnumerator() == null || m_dataTemplate == null)
				return;

			foreach (object item in ItemsSource)
			{
				try
				{
					AddItem(item);
				}
				catch (Exception)
				{
					// An item equal to one already shown gets no view, and views that could not be
					// added now are added on the dispatcher; the other items still get theirs.
					Dispatcher.BeginInvoke(new Action(
						() =>
						{
							foreach (FrameworkElement element in m_map.Values)
							{
								if (!Children.Contains(element))
									Children.Add(element);
							}
						}
					));
				}
			}
		}

		protected override void OnVisualParentChanged(DependencyObject oldParent)
		{
			// Views are cleared before the parent changes and rebuilt for the new parent. They
			// stay empty if that parent is not a Panel.
			Clear();
			base.OnVisualParentChanged(oldParent);
			m_parentPanel = VisualParent as Panel;
			Init();
		}
	}
}
