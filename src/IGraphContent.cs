/*
 * Element that holds a reference to the Graph it draws on.
 */
namespace Seldavex.WpfGraph
{
	public interface IGraphContent
	{
		Graph Graph { get; set; }
	}
}
