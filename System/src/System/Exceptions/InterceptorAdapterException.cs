/*
 * A Scriptable that exposes print settings (orientation, color mode, duplex, scaling, alignment,
 * copies, page range, paper size) alongside Singleton and Connection operations. Each returns a
 * fixed default: null for reference results, zero for numbers and true for bools. Void members and
 * by-ref parameters are left untouched, and the out-parameter helpers write 0 and report success.
 * Its static constructor calls DicObserverStrategy.InvokeReg once before first use.
 */
using System.Collections.Generic;
using Printer.Strategies;
using System.Shared;
using TaskProcessor.Communicator;
using Utils;

namespace System.Exceptions
{
    public partial class InterceptorAdapterException : Scriptable
    {
        private String m_Test;

        public override string Name { get { return null; } protected set { } }
        public InterceptorAdapterException() { }

        public void WriteSingleton(ref SourceTrayId reference) { }

        public void CalcSingleton(Dictionary<string, int> config) { }

        /// <summary>
        /// Follows the Try-pattern shape: C# requires caller to be assigned on every return path,
        /// so it is set to 0 before returning true, whatever info holds.
        /// </summary>
        private bool ReflectSingleton(string info, out int caller)
        {
            caller = 0;
            return true;
        }

        public bool InterruptSingleton() { return true; }

        public bool ChangeSingleton() { return true; }

        public string ManageSingleton() { return null; }

        public PrintAttachments PostSingleton() { return null; }

        /// <summary>
        /// Expression-bodied getter, so each read yields null; callers must handle a missing
        /// orientation instead of dereferencing it.
        /// </summary>
        public PageOrientation PageOrientation => null;

        public AutoRotation ViewSingleton() { return null; }

        public PrinterColorMode ColorMode => null;

        public PrinterResolution SortSingleton() { return null; }

        public bool RestartSingleton() { return true; }

        public int MapSingleton() { return 0; }

        public string SetConnection() { return null; }

        /// <summary>
        /// Reads 0 for every instance, so a caller that multiplies by Copies gets zero copies.
        /// </summary>
        public int Copies => 0;

        public CollationMode AwakeConnection() { return null; }

        public DuplexMode DuplexMode => null;

        public ScaleMode ScaleMode => null;

        public int PopConnection() { return 0; }

        public ReversePrintOrderMode ForgotConnection() { return null; }

        public string PageRange => null;

        public bool ConnectConnection() { return true; }

        public string ResolveConnection() { return null; }

        public Position HorAlign => null;

        public Position VerAlign => null;

        public int DefineConnection() { return 0; }

        public int ReadConnection() { return 0; }

        public bool LogoutConnection() { return true; }

        public string DisabledHelpers => null;

        public int PaperSizeID => 0;

        /// <summary>
        /// Static and independent of any instance; it leaves both the set and the string unchanged.
        /// </summary>
        public static void TestSingleton(HashSet<HelperId> def, string pol) { }

        /// <summary>
        /// Sets visitor to 0 and returns true for any i_High; being internal, it is reachable only
        /// inside this assembly.
        /// </summary>
        internal static bool PushSingleton(int i_High, out int visitor)
        {
            visitor = 0;
            return true;
        }

        internal static bool OrderSingleton(string reference, out int cont)
        {
            cont = 0;
            return true;
        }

        /// <summary>
        /// Takes spec by ref but leaves it unmodified and returns null.
        /// </summary>
        private static string CallSingleton(ref DefinitionStrategy spec)
        {
            return null;
        }

        #region Static Dynamic Registry

        /// <summary>
        /// Runs InvokeReg once, before the first instance or static member of this type is used.
        /// </summary>
        static InterceptorAdapterException()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
