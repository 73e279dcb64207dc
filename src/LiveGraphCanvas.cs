/*
 * A GraphCanvas built in live mode, adding nothing else.
 */
namespace Seldavex.WpfGraph
{
    public class LiveGraphCanvas : GraphCanvas
    {
        public LiveGraphCanvas() : base(live: true)
        {
        }
    }
}
