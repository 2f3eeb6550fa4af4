using System.Workers;
using Printer.Strategies;
using Utils;
using System.Runtime.CompilerServices;

namespace System.Exceptions
{
    /// <summary>
    /// Mock adapter.
    /// </summary>
    /// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
    public class MockAdapterException : Printer.Dictionaries.SystemBroadcasterDic
    {

        /// <summary>
        /// The field
        /// </summary>
        private string _Field;

        /// <summary>
        /// Gets the name of this <see cref="MockAdapterException" />.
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
        /// Cancels this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CancelVal()
        {
            return 0;
        }


        /// <summary>
        /// Gets the height.
        /// </summary>
        /// <value>The height.</value>
        private int Height
        {
            // As shown, this is zero.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return 0; }
        }

        /// <summary>
        /// Sets this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Utils.Measurement.Unit SetupVal()
        {
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Fills this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>FitMode.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Utils.FitMode FillVal()
        {
            // As shown, this returns the zero member of FitMode.
            return default(Utils.FitMode);
        }

        /// <summary>
        /// Flushes this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Utils.Position FlushVal()
        {
            return default(Utils.Position);
        }

        /// <summary>
        /// Verifies this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns><c>true</c> if this instance can verify, <c>false</c> otherwise.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool VerifyVal()
        {
            // As shown, this always returns true.
            return true;
        }

        /// <summary>
        /// Prints this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>ScaleType.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private Utils.ScaleType PrintVal()
        {
            // As shown, this returns the zero member of ScaleType.
            return default(Utils.ScaleType);
        }

        /// <summary>
        /// Moves this <see cref="MockAdapterException" /> instance.
        /// </summary>
        /// <returns>uint.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private uint MoveVal()
        {
            return new uint();
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MockAdapterException"/> class.
        /// </summary>
        /// <param name="spec">The specifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public MockAdapterException(HelperConnectionWorker spec) : base()
        {

        }


        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="end_value">The end value.</param>
        /// <param name="b">The b.</param>
        /// <returns>RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int end_value, IniFile b)
        {
            // As shown, this returns default(RC) and reads nothing from the file.
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="MockAdapterException"/> class.
        /// </summary>
        static MockAdapterException()
        {
            // This runs once, before the first use of MockAdapterException.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
