using System.Workers;
using Printer.Strategies;
using Utils;
using System.Runtime.CompilerServices;

namespace Printer.Database
{
    /// <summary>
    /// Error.
    /// </summary>
    /// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
    public class Error : Printer.Dictionaries.SystemBroadcasterDic
	{

        /// <summary>
        /// The my helper
        /// </summary>
        private string m_Helper;

        /// <summary>
        /// Gets the name of this <see cref="Error" />.
        /// </summary>
        /// <value>The name.</value>
        public override string Name
        {
            // NoInlining keeps this accessor a real call, so a body supplied at run time is
            // reached instead of being inlined into callers as this constant.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return null; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            protected set { }
        }

        /// <summary>
        /// Collect error.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string CollectStrategy()
        {
            // As shown, this returns null, so callers must accept a null string.
            return null;
        }

        /// <summary>
        /// Calculate error.
        /// </summary>
        /// <returns>Utils.BarcodeFormat.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.BarcodeFormat CalculateStrategy()
        {
            // As shown, this returns the default BarcodeFormat value, the enum member equal to
            // zero.
            return default(Utils.BarcodeFormat);
        }

        /// <summary>
        /// View error.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string ViewStrategy()
        {
            return null;
        }

        /// <summary>
        /// Update error.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int UpdateStrategy()
        {
            // new int() is zero, the same value as the literal 0 used by the other adapters.
            return new int();
        }

        /// <summary>
        /// Concatenate error.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool ConcatStrategy()
        {
            // As shown, this always reports true, so a caller cannot tell success from failure by
            // this result.
            return true;
        }

        /// <summary>
        /// Clone error.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool CloneStrategy()
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether underline.
        /// </summary>
        /// <value><c>true</c> if underline; otherwise, <c>false</c>.</value>
        public System.Boolean Underline
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // As shown, this is constant true whatever the instance state.
                return true;
            }
        }

        /// <summary>
        /// Sets the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Boolean SetAdapter()
        {
            return true;
        }

        /// <summary>
        /// Resets the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Boolean ResetAdapter()
        {
            return true;
        }

        /// <summary>
        /// Deletes the adapter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int DeleteAdapter()
        {
            // As shown, this returns zero, so a caller cannot use it to tell whether anything was
            // removed.
            return new int();
        }

        /// <summary>
        /// Finds the adapter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Int32 FindAdapter()
        {
            // As shown, this returns zero, which a caller cannot tell apart from a real result of
            // zero.
            return 0;
        }

        /// <summary>
        /// Patches the adapter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int PatchAdapter()
        {
            return new int();
        }

        /// <summary>
        /// Adds the adapter.
        /// </summary>
        /// <returns>System.UInt32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.UInt32 AddAdapter()
        {
            // The unsigned return type rules out negative error codes, and the shown body gives
            // zero.
            return 0;
        }

        /// <summary>
        /// Connects the adapter.
        /// </summary>
        /// <returns>System.UInt32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint ConnectAdapter()
        {
            return new uint();
        }

        /// <summary>
        /// Resolves the adapter.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position ResolveAdapter()
        {
            // As shown, this returns default(Position), which is all fields zeroed if Position is
            // a struct and null if it is a class.
            return default(Utils.Position);
        }

        /// <summary>
        /// Invokes the adapter.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position InvokeAdapter()
        {
            return default(Utils.Position);
        }

        /// <summary>
        /// Defines the adapter.
        /// </summary>
        /// <returns>Utils.Measurement.Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Measurement.Unit DefineAdapter()
        {
            // As shown, this returns the zero member of Measurement.Unit.
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Reads the adapter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ReadAdapter()
        {
            return new int();
        }

        /// <summary>
        /// Logouts the adapter.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public System.Int32 LogoutAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Selects the adapter.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool SelectAdapter()
        {
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="Error"/> class.
        /// </summary>
        /// <param name="spec">The specifier.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Error(HelperConnectionWorker spec) : base()
        {
        }

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="instance_end">The instance end.</param>
        /// <param name="visitor">The visitor.</param>
        /// <returns>Utils.RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int instance_end, IniFile visitor)
        {
            // As shown, this ignores both the index and the INI file and returns default(RC), so
            // no settings are read here.
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="Error"/> class.
        /// </summary>
        static Error()
        {
            // The static constructor runs once, before first use of this type, so InvokeReg runs
            // before any instance or static member of Error is used.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
