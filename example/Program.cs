/*
 * Starts a WPF application showing the example window on an STA thread.
 */
using System;
using System.Windows;

namespace Seldavex.WpfGraph.Example
{
	public static class Program
	{
		[STAThread]
		public static void Main()
		{
			new Application().Run(new MainWindow());
		}
	}
}
