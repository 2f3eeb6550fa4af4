/*
 * Printer subclass whose overrides do nothing observable. IsCancelling always reports true, the
 * three event hooks are empty, and GetAttachments returns a null result with a null entry list.
 * NewConnection accepts any worker by returning true.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Workers;
using Utils;
using Utils.Archive;

namespace Printer.Strategies
{
	public class CreatorObserverStrategy : global::TaskProcessor.Communicator.Printer
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool NewConnection(HelperConnectionWorker v)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override bool IsCancelling()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnWaitForTL()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnAbnormalExit(RC last, string second)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected override void OnCallback(string ident)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		protected void MoveConnection(string spec)
		{
		}

		/// <summary>
		/// The srcPwd list is passed as a readonly reference and never read; res is set to null
		/// before returning.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public override RC GetAttachments(string first, string cont, out List<Entry> res, in List<string> srcPwd)
		{
			res = null;
			return null;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public CreatorObserverStrategy()
		{
		}

		static CreatorObserverStrategy()
		{
			DicObserverStrategy.InvokeReg();
		}
	}
}
