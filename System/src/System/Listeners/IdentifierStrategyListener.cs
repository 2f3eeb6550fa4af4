using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace System.Listeners
{
    /// <summary>
    /// Identifier.
    /// </summary>
    /// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
    public class IdentifierStrategyListener : Printer.Dictionaries.SystemBroadcasterDic
    {

        /// <summary>
        /// The m process
        /// </summary>
        private string m_Process;

        /// <summary>
        /// Gets the name of this <see cref="IdentifierStrategyListener" />.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            // NoInlining keeps the getter a separate call, so a body supplied at run time replaces
            // the null shown here.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set { }
        }

        /// <summary>
        /// Runs the adapter.
        /// </summary>
        /// <returns>Decimal.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public decimal RunAdapter()
        {
            // As shown, this returns decimal zero.
            return 0;
        }

        /// <summary>
        /// Sorts the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SortAdapter()
        {
            // As shown, this always returns true.
            return true;
        }

        /// <summary>
        /// Restarts this <see cref="IdentifierStrategyListener" /> instance.
        /// </summary>
        /// <returns>UInt64.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong RestartAdapter()
        {
            return 0;
        }


        /// <summary>
        /// Initializes a new instance of the <see cref="IdentifierStrategyListener"/> class.
        /// </summary>
        /// <param name="instance">The instance.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IdentifierStrategyListener(HelperConnectionWorker instance) : base()
		{
		}

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="i_X">The index x.</param>
        /// <param name="col">The col.</param>
        /// <returns>RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int i_X, IniFile col)
        {
            // As shown, this returns default(RC) for any index and file.
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="IdentifierStrategyListener"/> class.
        /// </summary>
        static IdentifierStrategyListener()
        {
            // This runs once, before the first use of IdentifierStrategyListener.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
