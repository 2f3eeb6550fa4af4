using Printer.Strategies;
using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace Printer.Records
{
    /// <summary>
    /// Consumer.
    /// </summary>
    /// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
    public class Consumer : Printer.Dictionaries.SystemBroadcasterDic
	{

        /// <summary>
        /// The m class
        /// </summary>
        private string m_Class;
    
        /// <summary>
        /// Gets the name of this <see cref="Consumer" />.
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
        /// Flushes this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string FlushAdapter()
        {
            // As shown, this returns null, so callers must handle a null string.
            return null;
        }

        /// <summary>
        /// Verifies this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int VerifyAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Prints this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position PrintAdapter()
        {
            // As shown, this returns default(Position).
            return default(Utils.Position);
        }

        /// <summary>
        /// Moves this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position MoveAdapter()
        {
            return default(Utils.Position);
        }

        /// <summary>
        /// Writes this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>Utils.Measurement.Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Measurement.Unit WriteAdapter()
        {
            // As shown, this returns the zero member of Measurement.Unit.
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Reflects this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReflectAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Pushes this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PushAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Calls this <see cref="Consumer" /> instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int CallAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Excludes the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ExcludeAdapter()
        {
            // As shown, this always returns true.
            return true;
        }

        /// <summary>
        /// Stops the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool StopAdapter()
        {
            // As shown, this always returns true, even if nothing was stopped.
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Consumer"/> class.
        /// </summary>
        /// <param name="setup">
        /// The setup.
        /// </param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Consumer(HelperConnectionWorker setup) : base()
        {

        }

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="info_Position">The information position.</param>
        /// <param name="cfg">The configuration.</param>
        /// <returns>Utils.RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int info_Position, IniFile cfg)
        {
            // As shown, this returns default(RC) and leaves the INI file untouched.
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="Consumer"/> class.
        /// </summary>
        static Consumer()
        {
            // This runs once, before the first use of Consumer.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
