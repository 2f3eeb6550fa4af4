/*
 * Extends AppLogger with strategy methods that return fixed results. The boolean methods report
 * true, every out parameter comes back null or zero, and ChangeStrategy returns null. The void
 * methods have empty bodies, so no call depends on an earlier one and no state is shared. The
 * record and its nested descriptor both call DicObserverStrategy.InvokeReg from their static
 * constructors.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Workers;
using Printer.Descriptors;
using Utils;
using Utils.Controls;
using Printer.Strategies;

namespace Printer.Records
{
	public class TaskAttributeRecord : AppLogger
	{
		private static class IdentifierInterpreterDescriptor
		{
			static IdentifierInterpreterDescriptor()
			{
				DicObserverStrategy.InvokeReg();
			}
		}

		/// <summary>
		/// Enabled always reads true, and the setter discards the value assigned, so writing false
		/// has no effect.
		/// </summary>
		internal bool Enabled
		{
			[MethodImpl(MethodImplOptions.NoInlining)]
			get
			{
				return true;
			}
			[MethodImpl(MethodImplOptions.NoInlining)]
			set
			{
			}
		}

		/// <summary>
		/// Reports success with both out strings set to null, so a true result does not mean info
		/// or reg were filled.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool VerifyStrategy(out string info, out string reg)
		{
			info = null;
			reg = null;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public bool DestroyStrategy(bool issetup, bool isb, out string state, out string def2)
		{
			state = null;
			def2 = null;
			return true;
		}

		/// <summary>
		/// Private helper that ignores init and returns true with counter null and both ulong
		/// outputs zero.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		private static bool PrintStrategy(string init, out string counter, out ulong temp, out ulong visitor2)
		{
			counter = null;
			temp = 0;
			visitor2 = 0;
			return true;
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void NewStrategy()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void MoveStrategy(string res)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void StartStrategy(string param)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void WriteStrategy(string i)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void CalcStrategy(string info)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void ReflectStrategy(string reference)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public void TestStrategy(string res)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void PushStrategy()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void OrderStrategy(IteratorInterpreterDescriptor key)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void CallStrategy(IniFile last, string result)
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void InterruptStrategy()
		{
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		internal void ExcludeStrategy(IteratorInterpreterDescriptor value)
		{
		}

		/// <summary>
		/// Ignores all its inputs; the returned list and both tuple lists are null, so a caller
		/// that iterates them needs a null check.
		/// </summary>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public static PropertyItemList ChangeStrategy(IteratorInterpreterDescriptor def, HelperConnectionWorker counter, string dir, out List<System.Tuple<string, int>> ivk2, out List<System.Tuple<string, int>> result3)
		{
			ivk2 = null;
			result3 = null;
			return null;
		}

		static TaskAttributeRecord()
		{
			DicObserverStrategy.InvokeReg();
		}
	}
}
