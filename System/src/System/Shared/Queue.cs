/*
 * A DatabaseOrderResolver built over a WPF RichTextBox, with fields typed for the box and a
 * TextRange. Its broadcaster members return null or zero, or do nothing. The TextPointer helpers
 * return null and 0 for any input, and the static constructor calls DicObserverStrategy.InvokeReg
 * once.
 */
using System.Windows;
using Printer.Resolver;
using System.Facades.Links;
using System.Windows.Controls;
using System.Windows.Documents;
using Printer.Strategies;
using System.Shared;
using Utils;

namespace System.Shared
{
    public class Queue : DatabaseOrderResolver
    {
        #region Queue Members
        private RichTextBox mapper; private TextRange algo;
        #endregion

        #region Constructor
        public Queue(RichTextBox info)
        {

        }
        #endregion

        #region Instance Singleton
        public string VisitBroadcaster() { return null; }

        public int SelectBroadcaster() { return 0; }

        public int InstantiateBroadcaster() { return 0; }

        public void InitBroadcaster() { }

        public void IncludeBroadcaster() { }

        public void RegisterBroadcaster(int def, int indexOfvisitor) {}


        /// <summary>
        /// Has the (object, RoutedEventArgs) signature of a WPF routed event handler, so it can be
        /// attached to a control event; its body does nothing.
        /// </summary>
        private void StartConnection(Object setup, RoutedEventArgs ivk) { }

        /// <summary>
        /// Leaves the text unchanged for any start, length or replacement string.
        /// </summary>
        public void Replace(int start, int length, String ReplaceWith){}


        /// <summary>
        /// Returns null for any pointer and offset, so chained calls on the result need a null
        /// check.
        /// </summary>
        private static TextPointer WriteConnection(TextPointer ident, int offsetmap)
        {
            return null;
        }

        /// <summary>
        /// Returns 0 for any pair of pointers, including when either is null.
        /// </summary>
        private static int CalcConnection(TextPointer spec, TextPointer pol)
        {
            return 0;
        }
        #endregion

        #region Static Dynamic Registry

        /// <summary>
        /// Runs InvokeReg once, before the first Queue is constructed.
        /// </summary>
        static Queue()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
