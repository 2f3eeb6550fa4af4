/*
 * Defines Interpreter, an Expression subclass whose methods return fixed results, and
 * VisitorPublisherWatcher, a WPF window with a rich text box and Cancel and Ok buttons. The window
 * implements IComponentConnector so the XAML loader can pass it named elements through Connect.
 * Its private methods have the signatures of routed, size-changed and command event handlers. Both
 * types call BaseMessage.FillRef in a static constructor before first use.
 */
using Printer.Serialization;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Bridges;
using Printer.Messages;
using Utils;

namespace System.Watchers
{
    internal class Interpreter : System.Bridges.Expression
    {
        /// <summary>
        /// Every out parameter must be assigned, so key, connection and second4 become null and res
        /// false; the result is true on every call.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool CompareSetter(out UserResourceShareMode key, out UserResourceShareMode connection, out bool res, UserResourceShareMode ivk2, UserResourceShareMode cust3, out string second4)
        {
            key = null;
            connection = null;
            res = false;
            second4 = null;
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool ReflectSetter(string key, string result)
        {
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void EnableSetter(CEF def)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool MapSetter(UserResourceShareMode info)
        {
            return true;
        }

        static Interpreter()
        {
            BaseMessage.FillRef();
        }
    }
}

namespace System.Watchers
{
    /// <summary>
    /// Window supplies the WPF top-level window; IComponentConnector is the interface the markup
    /// loader uses to attach XAML-named elements to fields such as Text_edt, Cancel_btn and Ok_btn.
    /// </summary>
    public class VisitorPublisherWatcher : Window, System.Windows.Markup.IComponentConnector
    {
        private string broadcasterMessage;

        public WrapperValueSerializer m_QueueMessage;

        private bool _PageMessage;

        internal System.Windows.Controls.RichTextBox Text_edt;

        internal System.Windows.Controls.Button Cancel_btn;

        internal System.Windows.Controls.Button Ok_btn;

        [SpecialName, MethodImpl(MethodImplOptions.NoInlining)]
        public bool RateSetter()
        {
            return true;
        }

        [SpecialName, MethodImpl(MethodImplOptions.NoInlining)]
        public void VisitSetter(bool isconfig)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public VisitorPublisherWatcher(string first)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FillSetter(object sender, RoutedEventArgs pred)
        {
        }

        /// <summary>
        /// The signature fits a SizeChangedEventHandler, whose args carry the element's previous
        /// and new size.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void TestSetter(object res, SizeChangedEventArgs vis)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CountSetter(object instance, EventArgs reg)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ConnectSetter()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void CollectSetter(object param, RoutedEventArgs result)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InvokeSetter(object v, RoutedEventArgs reg)
        {
        }

        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), MethodImpl(MethodImplOptions.NoInlining)]
        public void InitializeComponent()
        {
        }

        /// <summary>
        /// As an explicit interface implementation, this is reachable only through an
        /// IComponentConnector reference; the loader passes a connection id and the element created
        /// for it.
        /// </summary>
        [DebuggerNonUserCode, GeneratedCode("PresentationBuildTasks", "4.0.0.0"), EditorBrowsable(EditorBrowsableState.Never), MethodImpl(MethodImplOptions.NoInlining)]
        void System.Windows.Markup.IComponentConnector.Connect(int start_info, object visitor)
        {
        }

        /// <summary>
        /// ExecutedRoutedEventArgs is the argument type of a command's Executed handler, carrying
        /// the Command that ran and its Parameter.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void ExcludeSetter(object ident, System.Windows.Input.ExecutedRoutedEventArgs connection)
        {
        }

        static VisitorPublisherWatcher()
        {
            BaseMessage.FillRef();
        }

        private bool m_AuthenticationMessage;
    }
}
