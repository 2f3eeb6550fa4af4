using System.Workers;
using Printer.Strategies;
using Utils;
using System.Runtime.CompilerServices;

namespace Printer.Dictionaries
{
    /// <summary>
    /// Class RequestBroadcasterDic.
    /// </summary>
    /// <seealso cref="SystemBroadcasterDic" />
    public class RequestBroadcasterDic : SystemBroadcasterDic
    {

        /// <summary>
        /// The page
        /// </summary>
        private string page;

        /// <summary>
        /// Gets the name of this <see cref="RequestBroadcasterDic" />.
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
        /// Collects this <see cref="RequestBroadcasterDic" /> instance.
        /// </summary>
        /// <returns>int.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CollectAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Calculates this <see cref="RequestBroadcasterDic" /> instance.
        /// </summary>
        /// <returns>int.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private int CalculateAdapter()
        {
            return 0;
        }

        /// <summary>
        /// Gets a value indicating whether [use antialiasing].
        /// </summary>
        /// <value><c>true</c> if [use antialiasing]; otherwise, <c>false</c>.</value>
        private bool UseAntialiasing
        {
            // As shown, this is constant true.
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="RequestBroadcasterDic"/> class.
        /// </summary>
        /// <param name="i">The information.</param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public RequestBroadcasterDic(HelperConnectionWorker i) : base()
        {

        }

        /// <summary>
        /// Adds the operation settings.
        /// </summary>
        /// <param name="no__setup">The no setup.</param>
        /// <param name="ord">The ord.</param>
        /// <returns>RC.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public override RC AddOperSettings(int no__setup, IniFile ord)
        {
            // As shown, this ignores its arguments and returns default(RC).
            return default(RC);
        }

        /// <summary>
        /// Initializes the <see cref="RequestBroadcasterDic"/> class.
        /// </summary>
        static RequestBroadcasterDic()
        {
            // This runs once, before the first use of RequestBroadcasterDic, after the base class
            // static constructor.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
