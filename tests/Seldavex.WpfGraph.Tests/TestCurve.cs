using System.Windows.Media;

namespace Seldavex.WpfGraph.Tests
{
	/// <summary>
	/// A curve through its points, drawn on every rescale, as a program's subclass does.
	/// </summary>
	public class TestCurve : BaseGraphCurve
	{
		public IGraphPoint[] Points { get; set; }

		public PathFigure DrawnFigure => Figure;

		protected override void OnGraphScaleChanged()
		{
			base.OnGraphScaleChanged();
			Figure.StartPoint = CalculatePoint(Points[0]);
			Figure.Segments.Clear();
			for (var i = 1; i < Points.Length; i++)
				Figure.Segments.Add(new LineSegment(CalculatePoint(Points[i]), true));
		}
	}
}
