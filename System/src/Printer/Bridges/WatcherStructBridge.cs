/*
 * Bridge deriving from ServerRegInstance; its user-agent override and SetupStrategy both return
 * null whatever is passed, and its static constructor calls InvokeReg.
 */
using System.Instances;
using System.Runtime.CompilerServices;
using Printer.Strategies;
using Utils;

namespace Printer.Bridges
{
	public class WatcherStructBridge : ServerRegInstance
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		internal override string GetUserAgent()
		{
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public RC SetupStrategy(bool removev)
		{
			return null;
		}

		static WatcherStructBridge()
		{
			DicObserverStrategy.InvokeReg();
		}
	}
}
