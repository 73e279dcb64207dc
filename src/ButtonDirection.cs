/*
 * Whether a mouse action was handed a button press or a release.
 */
namespace Seldavex.WpfGraph
{
	public enum ButtonDirection
	{
		Down,
		Up
	}
}
