/*
 * SingletonStrategy subclass whose predicate methods have fixed results. Each boolean one,
 * including the TestBroadcaster override, returns true for any argument, and each void one has an
 * empty body.
 */
using System.Runtime.CompilerServices;
using Printer.Dictionaries;
using Printer.Strategies;

namespace System.Templates
{
	public class PolicyStrategy : SingletonStrategy
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool SetupPredicate(bool writeres)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void LoginPredicate(bool islast)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal bool FillPredicate()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void SearchPredicate()
		{
		}

		/// <summary>
		/// The display mode passed in is not read, so every ValidationSummaryDisplayMode value
		/// behaves the same.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private void FlushPredicate(ValidationSummaryDisplayMode last)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private bool DisablePredicate()
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override bool TestBroadcaster(string i)
		{
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void VerifyPredicate()
		{
		}

		static PolicyStrategy()
		{
			DicObserverStrategy.InvokeReg();
		}
	}
}
