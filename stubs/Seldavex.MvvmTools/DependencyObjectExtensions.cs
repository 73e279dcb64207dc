// Stand-in for the maker's helper library Seldavex.MvvmTools, which no registry serves: only the
// member this project calls.
using System.Windows;
using System.Windows.Media;

namespace Seldavex.MvvmTools.Extensions
{
	public static class DependencyObjectExtensions
	{
		/// <summary>
		/// The first T among the object itself and its visual ancestors, or null.
		/// </summary>
		public static T FindAncestor<T>(this DependencyObject dependencyObject) where T : DependencyObject
		{
			while (dependencyObject != null && !(dependencyObject is T))
				dependencyObject = VisualTreeHelper.GetParent(dependencyObject);

			return (T)dependencyObject;
		}
	}
}
