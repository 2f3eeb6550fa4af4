/*
 * A Scriptable whose Name reads null and whose single RegisterConnection returns null. Loading the
 * type calls DicObserverStrategy.InvokeReg once through the static constructor.
 */
using Printer.Strategies;
using Utils;

namespace System.Shared
{
    public class Tests : Scriptable
    {
        #region Class Members

        private string factory;
        /// <summary>
        /// The protected setter discards its value, so assignments from derived types never change
        /// Name.
        /// </summary>
        public override string Name { get { return null; } protected set { } }
        #endregion

        #region Constructor

        public Tests() { }
        #endregion

        #region Instance Singleton

        public string RegisterConnection() { return null; }

        #endregion

        #region Static Dynamic Registry

        static Tests()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion
    }
}
