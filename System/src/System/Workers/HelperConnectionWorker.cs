/*
 * Declares one part of the partial HelperConnectionWorker class and its nested helper types, and
 * every method body yields a fixed result: void methods do nothing, and the rest return true,
 * zero, null or the default of their return type, with out parameters set to null or default
 * first. The outer class and each nested class have a static constructor that calls
 * DicObserverStrategy.InvokeReg, so that call runs once per type before the type is first used.
 * CandidateObserverStrategy also runs ForgotReg and MethodAdapter.RunIssuer before it creates its
 * shared instance. Collaborator references are kept in instance fields, plus the static _Val
 * shared by all instances. Every method and instance constructor is marked NoInlining, so each
 * call keeps its own stack frame.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
//
using System.Writers;
using System.Exceptions;
using System.Listeners;
using System.Roles;
using System.Shared;
using System.Templates;
using System.Expressions;
//
using Printer;
using Printer.Strategies;
using Printer.Managers;
using Printer.Dictionaries;
using Printer.Descriptors;
using TaskProcessor;
using TaskProcessor.Communicator;
//
using Utils;

namespace System.Workers
{
    public partial class HelperConnectionWorker : System.IDisposable
    {
        /// <summary>
        /// The runtime runs this once, before the first instance is created or any static member is
        /// touched, so InvokeReg always comes before any use of this class.
        /// </summary>
        static HelperConnectionWorker() { DicObserverStrategy.InvokeReg(); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CalcReponse()
        { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void ReflectReponse(bool addi)
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public HelperConnectionWorker() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public RC SetReponse(string[] key)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        RC ListReponse(string[] param)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        RC ResetReponse(string[] instance, int flags_attr, int indexOf_dir)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        RC AwakeReponse(IteratorInterpreterDescriptor def, int flags_result, int min_serv, string selection2, string ident3, string reference4, SinglePrintJob asset5)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        string DeleteReponse(string[] spec, int ord_start)
        { return null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        RC GetReponse(string asset)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void FindReponse() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void PopReponse() { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC PatchReponse() { return default(RC); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC ForgotReponse() { return default(RC); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC AddReponse(CmdLineWrapper asset)
        { return default(RC); }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC AssetReponse(CmdLineWrapper instance)
        { return default(RC); }
        /// <summary>
        /// Returns 0 for any wrapper, null included.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int ConnectReponse(CmdLineWrapper item)
        { return 0; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void PublishReponse() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal void ResolveReponse(string info)
        { }
        /// <summary>
        /// The signature matches UnhandledExceptionEventHandler, so it can be attached to
        /// AppDomain.UnhandledException. On .NET Framework, HandleProcessCorruptedStateExceptions
        /// with SecurityCritical lets a method see corrupted-state exceptions such as access
        /// violations, which are otherwise not handed to managed code. The body is empty, so
        /// nothing is logged or handled.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SecurityCritical]
        [HandleProcessCorruptedStateExceptions]
        void CompareReponse(object sender, UnhandledExceptionEventArgs ord)
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void InvokeReponse()
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void PrepareReponse()
        { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void DefineReponse()
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC EnableReponse()
        { return default(RC); }
        /// <summary>
        /// Returns true every time, independent of any field.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool ReadReponse()
        { return true; }
        /// <summary>
        /// Returns null, so the PolicyStrategy result must be null-checked before use.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal PolicyStrategy CreateReponse()
        { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        void LogoutReponse()
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal int VisitReponse()
        { return 0; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void SelectReponse(int value)
        { }
        /// <summary>
        /// Every ident value gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        SystemBroadcasterDic InstantiateReponse(SystemBroadcasterDic.Type ident)
        { return null; }
        /// <summary>
        /// For every input, null included, pred is set to default(SystemBroadcasterDic.Type) and
        /// true is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool InitReponse(string v, out SystemBroadcasterDic.Type pred)
        { pred = default(SystemBroadcasterDic.Type); return true; }
        /// <summary>
        /// The StringBuilder is not appended to, so its content is unchanged after the call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC IncludeReponse(string param, ScriptItem pol, StringBuilder field)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void RegisterReponse(CmdLineWrapper cmdLine)
        { }

        /// <summary>
        /// Keeps one shared instance in printerStrategy and a set of static delegate fields whose
        /// shapes match the instance methods below. For example FindEvent fits
        /// Func&lt;IteratorInterpreterDescriptor, string&gt;, PatchEvent fits the
        /// DateTime-returning delegates and ConnectEvent the long ones. Serializable marks
        /// instances for runtime serializers, but static fields are never part of serialized data.
        /// </summary>
        [Serializable]
        private sealed class CandidateObserverStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            static CandidateObserverStrategy()
            {
                // InvokeReg, ForgotReg and RunIssuer run in this order before printerStrategy is
                // assigned, so reading any static member of this class first triggers all three.
                DicObserverStrategy.InvokeReg();
                DicObserverStrategy.ForgotReg();
                MethodAdapter.RunIssuer();
                // printerStrategy is static readonly, so this is its only assignment and every
                // user shares this single instance.
                printerStrategy = new CandidateObserverStrategy();
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            public CandidateObserverStrategy() { }
            /// <summary>
            /// Both DeleteEvent and GetEvent accept every CmdLineItem, null included, and return
            /// true.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool DeleteEvent(CmdLineItem x)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool GetEvent(CmdLineItem x)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string FindEvent(IteratorInterpreterDescriptor x)
            { return null; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string PopEvent(IteratorInterpreterDescriptor x)
            { return null; }

            /// <summary>
            /// PatchEvent and ForgotEvent return default(DateTime), which is DateTime.MinValue, for
            /// any descriptor.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal DateTime PatchEvent(IteratorInterpreterDescriptor x)
            { return default(DateTime); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal DateTime ForgotEvent(IteratorInterpreterDescriptor x)
            { return default(DateTime); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string AddEvent(IteratorInterpreterDescriptor x)
            { return null; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string AssetEvent(IteratorInterpreterDescriptor x)
            { return null; }

            /// <summary>
            /// ConnectEvent and PublishEvent return 0 for any descriptor.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal long ConnectEvent(IteratorInterpreterDescriptor x)
            { return 0L; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal long PublishEvent(IteratorInterpreterDescriptor x)
            { return 0L; }

            /// <summary>
            /// ResolveEvent and CompareEvent return null, not the descriptor passed in.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal IteratorInterpreterDescriptor ResolveEvent(IteratorInterpreterDescriptor x)
            { return null; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal IteratorInterpreterDescriptor CompareEvent(IteratorInterpreterDescriptor x)
            { return null; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool InvokeEvent(StatisticPrnItem x)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool PrepareEvent(StatisticPrnItem x)
            { return true; }

            /// <summary>
            /// Its shape fits Comparison&lt;PrinterWrapper.PrinterInfo&gt;. Returning 0 for every
            /// pair reports all printers as equal, so a List.Sort using it gives no particular
            /// order, because that sort is not stable.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal int DefineEvent(PrinterWrapper.PrinterInfo a, PrinterWrapper.PrinterInfo b)
            { return 0; }

            /// <summary>
            /// Fits readerStrategy's Func&lt;string, string[], string&gt;; it returns null for any
            /// macro and parameter array.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string EnableEvent(string macro, string[] param)
            { return null; }

            /// <summary>
            /// ReadEvent and CreateEvent fit the Func&lt;string, bool&gt; fields m_ConsumerStrategy
            /// and _StatusStrategy and accept every string.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool ReadEvent(string x)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool CreateEvent(string line)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal string LogoutEvent(IteratorInterpreterDescriptor x)
            { return null; }

            /// <summary>
            /// Fits m_ParamStrategy's Func&lt;string, IteratorInterpreterDescriptor&gt; and returns
            /// null.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal IteratorInterpreterDescriptor VisitEvent(string x)
            { return null; }

            /// <summary>
            /// These public static delegates start out null; invoking one before it is assigned
            /// throws NullReferenceException.
            /// </summary>
            public static Func<IteratorInterpreterDescriptor, string> _TemplateStrategy;
            public static Func<IteratorInterpreterDescriptor, string> listenerStrategy;
            public static Func<IteratorInterpreterDescriptor, DateTime> m_WatcherStrategy;
            public static Func<IteratorInterpreterDescriptor, DateTime> _ProccesorStrategy;
            public static Func<IteratorInterpreterDescriptor, string> recordStrategy;
            public static Func<IteratorInterpreterDescriptor, string> _MockStrategy;
            public static Func<IteratorInterpreterDescriptor, long> _InterceptorStrategy;
            public static Func<IteratorInterpreterDescriptor, long> _CollectionStrategy;
            public static Func<IteratorInterpreterDescriptor, IteratorInterpreterDescriptor> _RulesStrategy;
            public static Func<IteratorInterpreterDescriptor, IteratorInterpreterDescriptor> m_SpecificationStrategy;
            public static Func<string, string[], string> readerStrategy;
            public static Func<string, bool> m_ConsumerStrategy;
            public static Func<string, bool> _StatusStrategy;
            public static Func<IteratorInterpreterDescriptor, string> classStrategy;
            public static Func<string, IteratorInterpreterDescriptor> m_ParamStrategy;
            public static readonly CandidateObserverStrategy printerStrategy;
        }

        /// <summary>
        /// Static, so one value is shared by every instance and every thread, and it starts out
        /// null.
        /// </summary>
        internal static HelperConnectionWorker _Val;
        internal StrategySingletonWriter singleton;
        internal WPFConsoleApp m_Connection;
        /// <summary>
        /// volatile makes each read see the latest write from any thread and stops reads and writes
        /// from being reordered around it, but read-then-write updates are still not atomic.
        /// </summary>
        private volatile bool _Event;
        internal ToPrinter.Options annotation;

        private InterceptorAdapterException m_Attribute;
        private InitializerObserverStrategy m_Broadcaster;
        private DecoratorStrategyListener m_Interpreter;

        private AdvisorRole m_Struct;
        private StructObserverManager m_Order;

        private Tests _Invocation;

        /// <summary>
        /// readonly fixes only the reference; the list's contents can still change. _Global, by
        /// contrast, can be swapped for another list.
        /// </summary>
        private readonly List<SystemBroadcasterDic> m_Parameter;
        private List<SystemBroadcasterDic> _Global;

#pragma warning disable CS0169

        /// <summary>
        /// Links back to its owning worker through m_CustomerStrategy and carries a command line,
        /// an int and a string predicate.
        /// </summary>
        private sealed class SerializerStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC SelectEvent()
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC InstantiateEvent()
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC InitEvent()
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC IncludeEvent()
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC RegisterEvent()
            { return default(RC); }

            /// <summary>
            /// Routine is not invoked; default(RC) comes back without running it.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC QueryEvent(Func<RC> Routine)
            { return default(RC); }

            /// <summary>
            /// Takes the same four parameters, ProcId, string, int and Tp_Base, as
            /// ParamsStrategy.FillEvent and RefStrategy.StartEvent, and returns true.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool ComputeEvent(ProcId procId, string sect, int idx, Tp_Base tpObj)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool RateEvent(string file)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void InsertEvent()
            { }

            /// <summary>
            /// The succeed flag, the file list and the post-process action do not affect the
            /// default(RC) result.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC ValidateEvent(bool succeed, List<StatisticPrnItem> flist, Tp_PostProcessFilesAction ppfa)
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void CountEvent()
            { }

            /// <summary>
            /// result is null on return even though true is returned, so a caller must null-check
            /// before enumerating it; CheckEvent behaves the same.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool CancelEvent(out HashSet<string> result)
            { result = null; return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool CheckEvent(out HashSet<string> result)
            { result = null; return true; }

            public HelperConnectionWorker m_CustomerStrategy;
            public CmdLineWrapper pageStrategy;
            public int _ProcessStrategy;
            public Func<string, bool> _RuleStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public SerializerStrategy() { }

            /// <summary>
            /// Like every nested class here, its static constructor calls InvokeReg before first
            /// use.
            /// </summary>
            static SerializerStrategy() { DicObserverStrategy.InvokeReg(); }
        }

        /// <summary>
        /// CustomizeEvent returns default(RC) without calling the stored m_ExpressionStrategy
        /// delegate.
        /// </summary>
        private sealed class FactoryInterpreterDescriptor
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC CustomizeEvent()
            { return default(RC); }

            public Func<RC> m_ExpressionStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public FactoryInterpreterDescriptor() { }

            static FactoryInterpreterDescriptor() { DicObserverStrategy.InvokeReg(); }
        }

        /// <summary>
        /// Holds two ints and a reference to a SerializerStrategy; SetupEvent accepts any subfolder
        /// and LoginEvent returns null.
        /// </summary>
        private sealed class ItemAttributeRecord
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool SetupEvent(string subfolder)
            { return true; }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal IteratorInterpreterDescriptor LoginEvent(string x)
            { return null; }

            public int m_ModelStrategy;
            public int _FieldStrategy;
            public SerializerStrategy registryStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ItemAttributeRecord() { }

            static ItemAttributeRecord() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class ParamsStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool FillEvent(ProcId pid, string section, int idx, Tp_Base data)
            { return true; }

            /// <summary>
            /// Starts out null, since the constructor creates no set.
            /// </summary>
            public HashSet<string> m_MappingStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ParamsStrategy() { }

            static ParamsStrategy() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class ComposerStrategyListener
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void SearchEvent(StatisticPrnItem x)
            { }

            /// <summary>
            /// Full qualification stops Printer from resolving to the top-level Printer namespace
            /// that this file also imports.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC FlushEvent(bool skipPatagames, TaskProcessor.Communicator.Printer.PrintFileParam pfp)
            { return default(RC); }

            [MethodImpl(MethodImplOptions.NoInlining)]
            internal RC DisableEvent()
            { return default(RC); }

            /// <summary>
            /// stateStrategy links back to the owning worker.
            /// </summary>
            public HelperConnectionWorker stateStrategy;
            public IteratorInterpreterDescriptor m_ImporterStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ComposerStrategyListener() { }

            static ComposerStrategyListener() { DicObserverStrategy.InvokeReg(); }
        }

        /// <summary>
        /// IteratorStrategy, ConfigPredicateStruct and RegPredicateWrapper share one shape: a
        /// string field plus a bool method over a string that returns true for any input.
        /// </summary>
        private sealed class IteratorStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool VerifyEvent(string x)
            { return true; }

            public string _MethodStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IteratorStrategy() { }

            static IteratorStrategy() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class ConfigPredicateStruct
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool DestroyEvent(string x)
            { return true; }

            public string _TestsStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ConfigPredicateStruct() { }

            static ConfigPredicateStruct() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class RegPredicateWrapper
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool PrintEvent(string x)
            { return true; }

            public string m_FactoryStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RegPredicateWrapper() { }

            static RegPredicateWrapper() { DicObserverStrategy.InvokeReg(); }
        }

        /// <summary>
        /// Pairs a worker reference with a flag; NewEvent does nothing.
        /// </summary>
        private sealed class IdentifierStrategy
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal void NewEvent()
            { }

            public HelperConnectionWorker m_DecoratorStrategy;
            public bool _ComposerStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public IdentifierStrategy() { }

            static IdentifierStrategy() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class ParamsAnnotationFilter
        {
            /// <summary>
            /// Fits Predicate&lt;SystemBroadcasterDic&gt;, and used as a filter it keeps every
            /// element.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool MoveEvent(SystemBroadcasterDic x)
            { return true; }

            public string m_PropertyStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public ParamsAnnotationFilter() { }

            static ParamsAnnotationFilter() { DicObserverStrategy.InvokeReg(); }
        }

        private sealed class RefStrategy
        {
            /// <summary>
            /// Returns true for any process id, section, index and object.
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            internal bool StartEvent(ProcId procId, string sect, int idx, Tp_Base tpObj)
            { return true; }

            public IteratorInterpreterDescriptor m_ConfigurationStrategy;

            [MethodImpl(MethodImplOptions.NoInlining)]
            public RefStrategy() { }

            static RefStrategy() { DicObserverStrategy.InvokeReg(); }
        }

#pragma warning restore CS0169

        /// <summary>
        /// LayoutKind.Auto lets the runtime lay out fields as it likes, so the struct cannot be
        /// marshaled to unmanaged code. The static methods below take it by ref so they share one
        /// CmdLineWrapper slot without copying the struct.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct BaseStrategy
        {
            public CmdLineWrapper m_TagStrategy;
        }

        /// <summary>
        /// v is set to null before default(RC) is returned, for every cover page type.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC QueryReponse(CoverPageType init, out string v)
        { v = null; return default(RC); }
        /// <summary>
        /// files is null on return, not an empty list.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC ComputeReponse(string msg, out List<IteratorInterpreterDescriptor> files)
        { files = null; return default(RC); }
        /// <summary>
        /// Returns true while setting files to null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool RateReponse(string v, out List<IteratorInterpreterDescriptor> files)
        { files = null; return true; }
        /// <summary>
        /// res is passed by ref so the callee could replace the caller's list; here the reference
        /// is left as it was.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC InsertReponse(ref List<IteratorInterpreterDescriptor> res)
        { return default(RC); }

        [MethodImpl(MethodImplOptions.NoInlining)]
        RC ValidateReponse(List<StatisticPrnItem> files)
        { return default(RC); }
        /// <summary>
        /// The caller name and both lists are ignored; the result is default(RC).
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC CountReponse(string caller, List<StatisticPrnItem> flist, List<StatisticPrnItem> ppfa)
        { return default(RC); }

        /// <summary>
        /// writeinit defaults to true when left out; either value gives null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        string CancelReponse(bool writeinit = true)
        { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        string CheckReponse(string caller)
        { return null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CustomizeReponse(string res, string pol)
        { return null; }
        /// <summary>
        /// Static, so it needs no instance and returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string SetupReponse()
        { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string LoginReponse()
        { return null; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FillReponse(string key)
        { return null; }
        /// <summary>
        /// Both the default text and the caller name are ignored, and null is returned rather than
        /// def.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SearchReponse(string def, string caller)
        { return null; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        void FlushReponse()
        { }
        /// <summary>
        /// The state struct is passed by ref but not changed, so the caller's copy stays as it was;
        /// the same holds for VerifyReponse, DestroyReponse and PrintReponse.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DisableReponse(string first, string cont, string pool, ref BaseStrategy state)
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void VerifyReponse(string ident, string counter, string role, ref BaseStrategy state)
        { }
        /// <summary>
        /// Eight strings and the state are accepted, and none is read.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void DestroyReponse(string item, string invoker, string component, string result, string config, string reference, string connection, string info, ref BaseStrategy state)
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void PrintReponse(string res, string cfg, string rule, string[] init, string[] pol, string caller, ref BaseStrategy state)
        { }
        [MethodImpl(MethodImplOptions.NoInlining)]
        string NewReponse(CoverPageType instance)
        { return null; }
        /// <summary>
        /// Neither result nor temp is changed, and true is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        bool MoveReponse(string asset, List<IteratorInterpreterDescriptor> result, HashSet<string> temp)
        { return true; }
        [MethodImpl(MethodImplOptions.NoInlining)]
        RC StartReponse(string text)
        { return default(RC); }
        /// <summary>
        /// files is set to null and the count returned is 0.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        int WriteReponse(string info, out List<IteratorInterpreterDescriptor> files)
        { files = null; return 0; }
    } // class
} // namespace
