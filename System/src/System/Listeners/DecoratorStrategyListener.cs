/*
 * A Scriptable that reports itself enabled and offers value accessors with fixed results. Bool
 * queries return true, int and decimal ones return zero, and the booklet binding is null. Its
 * static constructor calls DicObserverStrategy.InvokeReg once before first use.
 */
using Printer.Strategies;
using TaskProcessor.Communicator;
using Utils;

namespace System.Listeners
{
    public class DecoratorStrategyListener : Scriptable
    {
        private string mapping;

        public override string Name { get { return null; } protected set { } }
        /// <summary>
        /// Getter-only with a constant, so every instance reads as enabled.
        /// </summary>
        public bool Enabled { get { return true; } }

        public DecoratorStrategyListener() { }

        #region Singleton Implementation
        public bool CollectVal()
        {
            return true;
        }

        /// <summary>
        /// Returns null, so callers must check before reading any binding from the result.
        /// </summary>
        public Tp_PagesCollage.BookletBinding CalculateVal()
        {
            return null;
        }

        public int ViewVal()
        {
            return 0;
        }

        public int UpdateVal()
        {
            return 0;
        }

        /// <summary>
        /// new decimal() is decimal zero, the same as 0m; CloneVal below gives the same value.
        /// </summary>
        public decimal ConcatVal()
        {
            return new decimal();
        }

        public decimal CloneVal()
        {
            return new decimal();
        }

        public bool RevertVal()
        {
            return true;
        }

        public bool ListSingleton()
        {
            return true;
        }

        #endregion

        #region Static Dynamic Registry
        /// <summary>
        /// Runs InvokeReg once per application domain ahead of the first use of this listener.
        /// </summary>
        static DecoratorStrategyListener()
        {
            DicObserverStrategy.InvokeReg();
        }
        #endregion

    }
}
