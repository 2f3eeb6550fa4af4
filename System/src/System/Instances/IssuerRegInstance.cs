using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace System.Instances
{
    /// <summary>
    ///  Issuer .
    /// </summary>
    /// <seealso cref="Printer.Dictionaries.SystemBroadcasterDic" />
    public class IssuerRegInstance : Printer.Dictionaries.SystemBroadcasterDic
    {

        /// <summary>
        /// The rule
        /// </summary>
        private string _Rule;

        /// <summary>
        /// Gets the name of this <see cref="IssuerRegInstance" />.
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
        /// Maps the settings.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string MapAdapter()
        {
            // As shown, this returns null, so callers must handle a null string.
            return null;
        }

        /// <summary>
        /// Sets the position.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public string SetVal()
        {
            // This returns a string, not void, and the shown body gives null.
            return null;
        }

        /// <summary>
        /// Resets the position.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int ResetVal()
        {
            return 0;
        }

        /// <summary>
        /// Deletes the position.
        /// </summary>
        /// <returns>Utils.Measurement.Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Measurement.Unit DeleteVal()
        {
            // As shown, this returns the zero member of Measurement.Unit.
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Finds the position.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool FindVal()
        {
            return true;
        }

        /// <summary>
        /// Patches the position.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PatchVal()
        {
            return true;
        }

        /// <summary>
        /// Gets a value indicating whether underline.
        /// </summary>
        /// <value><c>true</c> if underline; otherwise, <c>false</c>.</value>
        public bool Underline
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                // As shown, this is constant true.
                return true;
            }
        }

        /// <summary>
        /// Adds the position.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int AssetVal()
        {
            return 0;
        }

        /// <summary>
        /// Publishes this instance.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PublishVal()
        {
            return true;
        }

        /// <summary>
        /// Compares the position.
        /// </summary>
        /// <returns>System.UInt32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint CompareVal()
        {
            // As shown, this returns unsigned zero.
            return 0;
        }

        /// <summary>
        /// Prepares this instance.
        /// </summary>
        /// <returns>uint.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public uint PrepareVal()
        {
            return 0;
        }

        /// <summary>
        /// Enables this instance.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position EnableVal()
        {
            // As shown, this returns default(Position).
            return default(Utils.Position);
        }

        /// <summary>
        /// Creates the position.
        /// </summary>
        /// <returns>Utils.Position.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Position CreateVal()
        {
            return default(Utils.Position);
        }

        /// <summary>
        /// Visits the position.
        /// </summary>
        /// <returns>Utils.Measurement.Unit.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Utils.Measurement.Unit VisitVal()
        {
            return default(Utils.Measurement.Unit);
        }

        /// <summary>
        /// Instantiates the position.
        /// </summary>
        /// <returns>int.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int InstantiateVal()
        {
            return 0;
        }

        /// <summary>
        /// Includes this instance.
        /// </summary>
        /// <returns>System.Int32.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int IncludeVal()
        {
            return 0;
        }

        /// <summary>
        /// Queries this instance.
        /// </summary>
        /// <returns>bool.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool QueryVal()
        {
            // As shown, this always returns true.
            return true;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="IssuerRegInstance"/> class.
        /// </summary>
        /// <param name="init">The settings.</param>
		[MethodImpl(MethodImplOptions.NoInlining)]
		public IssuerRegInstance(HelperConnectionWorker init) : base()
		{
		}

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="next_info">The next information.</param>
        /// <param name="visitor">The visitor.</param>
        /// <returns>RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int next_info, IniFile visitor)
        {
            // As shown, this ignores the index and the INI file and returns default(RC).
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="IssuerRegInstance"/> class.
        /// </summary>
        static IssuerRegInstance()
        {
            // This runs once, before the first use of IssuerRegInstance.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
