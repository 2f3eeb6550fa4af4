/*
 * Implements DatabaseOrderResolver for a WPF TextBox. Its broadcaster queries return fixed values:
 * null for the string result and zero for the int results. Its void members, Replace among them,
 * leave everything as it was. The static constructor calls DicObserverStrategy.InvokeReg before
 * the type is first used.
 */
using System;
using System.Windows.Controls;
using Printer.Resolver;
using Printer.Strategies;
using Utils;

namespace Printer.Database
{
    public class Tag : DatabaseOrderResolver
    {
        #region Class Members
        private TextBox _Ref;
        #endregion

        #region Constructor

        public Tag(TextBox i)
        {

        }
        #endregion

        #region Instance Singleton

        public string VisitBroadcaster() { return null; }

        public int SelectBroadcaster() { return 0; }

        public int InstantiateBroadcaster() { return 0; }

        public void InitBroadcaster() {  }

        public void IncludeBroadcaster() { }

        public void RegisterBroadcaster(int reference_high, int b_counter) { }

        public void Replace(int start, int length, String ReplaceWith) { }

        #endregion

        #region Static Dynamic Registry

        /// <summary>
        /// Runs once per application domain, before the first Tag is built or a static member is
        /// reached, so registration precedes any instance call.
        /// </summary>
        static Tag()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
