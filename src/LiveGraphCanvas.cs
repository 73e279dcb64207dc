using System.Windows;
using System.Windows.Controls;
using System.Diagnostics.CodeAnalysis;

namespace Seldavex.WpfGraph
{
    /// <summary>
    /// Graph canvas created in live mode.
    /// </summary>
    public class LiveGraphCanvas : GraphCanvas
    {
        public LiveGraphCanvas() : base(live: true)
        {
        }
    }
}
