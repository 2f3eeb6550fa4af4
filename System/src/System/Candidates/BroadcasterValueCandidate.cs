/*
 * The static constructor runs BaseMessage.FillRef, BaseMessage.InterruptRef and
 * PoolVisitor.FillParser, then stores in bridgeMessage the manifest module of the assembly that
 * holds a type resolved from a handle.
 */
using System;
using Printer.Items;
using Printer.Messages;
using Printer.Database;
using System.Runtime.CompilerServices;

namespace System.Candidates
{
    internal class BroadcasterValueCandidate
    {
internal static System.Reflection.Module bridgeMessage;
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static void TestParser(int typemdt)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public BroadcasterValueCandidate()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static BroadcasterValueCandidate()
        {
            BaseMessage.FillRef();
            BaseMessage.InterruptRef();
            PoolVisitor.FillParser();
            // CustomizeParser's result is used as a RuntimeTypeHandle, which GetTypeFromHandle
            // turns into a Type.
            bridgeMessage = Type.GetTypeFromHandle(ContextQueueItem.CustomizeParser(33554504)).Assembly.ManifestModule;
        }
    }
}
