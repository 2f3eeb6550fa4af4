/*
 * A Scriptable whose Name reads null. It asks for a cover page but gives no template, and it calls
 * DicObserverStrategy.InvokeReg once when the type loads.
 */
using System.Shared;
using Utils;

namespace Printer.Strategies
{
    public class InitializerObserverStrategy : Scriptable
    {
        #region Class Members

        private string iterator;
        /// <summary>
        /// The protected setter discards its value, so Name stays null even after an assignment.
        /// </summary>
        public override string Name { get { return null; } protected set { } }
        public InitializerObserverStrategy()
        {

        }

        #endregion

        public bool PrintCoverPage => true;
        public string CoverPageTemplate => null;

        static InitializerObserverStrategy()
        {
            DicObserverStrategy.InvokeReg();
        }
    }
}
