/*
 * Draws a polyline through its points each time the graph rescales, rebuilding the path figure
 * from scratch.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;

namespace Seldavex.WpfGraph.Example
{
	/// <summary>
	/// Joins its points with straight lines.
	/// </summary>
	public class PointCurve : BaseGraphCurve
	{
		public IEnumerable<IGraphPoint> Points { get; set; }

		protected override void OnGraphScaleChanged()
		{
			base.OnGraphScaleChanged();
			// Segments are cleared before the empty check, so a null or empty Points leaves no
			// segments drawn.
			Figure.Segments.Clear();
			if (Points == null || !Points.Any())
				return;

			Figure.StartPoint = CalculatePoint(Points.First());
			foreach (var point in Points.Skip(1))
				Figure.Segments.Add(new LineSegment(CalculatePoint(point), true));
		}
	}
}
