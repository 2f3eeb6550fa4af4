/*
 * Nested MacrosExpander inside the partial HelperConnectionWorker that offers two SpecialName
 * getter and setter pairs. The getters return null and the setters discard their value, so a value
 * that is written is never read back.
 */
using System;
using System.Runtime.CompilerServices;
using Printer.Strategies;
using Utils;

namespace System.Workers
{
	public partial class HelperConnectionWorker : IDisposable
	{
		public class EventPredicateWrapper : MacrosExpander
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public string MapPredicate()
			{
				return null;
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			[SpecialName]
			public void RevertPredicate(string res)
			{
			}

			[SpecialName]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public string ListEvent()
			{
				return null;
			}

			[SpecialName]
			[MethodImpl(MethodImplOptions.NoInlining)]
			public void ResetEvent(string value)
			{
			}

			[MethodImpl(MethodImplOptions.NoInlining)]
			public EventPredicateWrapper()
			{
			}

			/// <summary>
			/// Private clone helper that returns null whatever reference and reg array it receives.
			/// </summary>
			[MethodImpl(MethodImplOptions.NoInlining)]
			private string ClonePredicate(string reference, string[] reg)
			{
				return null;
			}

			static EventPredicateWrapper()
			{
				DicObserverStrategy.InvokeReg();
			}
		}
	}
}
