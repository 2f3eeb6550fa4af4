using System.Exceptions;
using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace System.Listeners
{
	/// <summary>
	/// Factory.
	/// </summary>
	/// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
	public class FactoryStrategyListener : Printer.Dictionaries.SystemBroadcasterDic
	{

        /// <summary>
        /// The reader
        /// </summary>
        private string _Reader;

        /// <summary>
        /// Gets the name of this <see cref="FactoryStrategyListener" />.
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
        /// Initializes this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int InitAdapter()
        {
            return 0;
        }
        
        /// <summary>
        /// Gets the left.
        /// </summary>
        /// <value>The left.</value>
        private int Left
        {
            // Left, Top, Right and Height are all zero as shown, so any rectangle built from them
            // is empty.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }

        /// <summary>
        /// Gets the top.
        /// </summary>
        /// <value>The top.</value>
        private int Top
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }

        /// <summary>
        /// Gets the right.
        /// </summary>
        /// <value>The right.</value>
        private int Right
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }

        /// <summary>
        /// Rates this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int RateAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Validates this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int ValidateAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        private int Height
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }

        /// <summary>
        /// Checks this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>System.UInt64.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ulong CheckAdapter()
        {
            // As shown, this always returns zero.
            return 0;
        }

        /// <summary>
        /// Sets up this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>System.Decimal.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private decimal SetupAdapter()
        {
            // As shown, this returns decimal zero.
            return 0;
        }

        /// <summary>
        /// Fills this <see cref="FactoryStrategyListener" /> instance.
        /// </summary>
        /// <returns>Utils.Measurement.Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Utils.Measurement.Unit FillAdapter()
        {
            // As shown, this returns the zero member of Measurement.Unit.
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="FactoryStrategyListener"/> class.
        /// </summary>
        /// <param name="config">
        /// The settings.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public FactoryStrategyListener(HelperConnectionWorker config) : base()
        {

        }

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="max_info">The maximum information.</param>
        /// <param name="visitor">The visitor.</param>
        /// <returns>RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int max_info, IniFile visitor)
        {
            // As shown, this reads nothing from the INI file and returns default(RC) for any
            // index.
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="FactoryStrategyListener"/> class.
        /// </summary>
        static FactoryStrategyListener()
        {
            // This runs once per AppDomain, before the first use of FactoryStrategyListener.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
