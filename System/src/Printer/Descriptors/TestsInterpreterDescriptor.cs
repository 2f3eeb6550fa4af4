using System.Workers;
using Utils;
using System.Runtime.CompilerServices;

namespace Printer.Descriptors
{
    /// <summary>
    /// Specification.
    /// </summary>
    /// <seealso cref="Utils.Scriptable" />
    public class TestsInterpreterDescriptor : Utils.Scriptable
	{

        /// <summary>
        /// The registry
        /// </summary>
        private string m_Registry;

        /// <summary>
        /// Gets the name of this <see cref="TestsInterpreterDescriptor" />.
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
        /// Initializes a new instance of the <see cref="TestsInterpreterDescriptor"/> class.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public TestsInterpreterDescriptor() : base()
        {
        }

        /// <summary>
        /// Writes the value.
        /// </summary>
        /// <returns>string.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string WriteVal()
        {
            // As shown, this returns null.
            return null;
        }

        /// <summary>
        /// Reflects this <see cref="TestsInterpreterDescriptor" /> instance.
        /// </summary>
        /// <returns>System.String.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal string ReflectVal()
        {
            return null;
        }

        /// <summary>
        /// Pushes this <see cref="TestsInterpreterDescriptor" /> instance.
        /// </summary>
        /// <returns>System.Boolean.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal bool PushVal()
        {
            // As shown, this always returns true.
            return true;
        }

        /// <summary>
        /// Initializes the <see cref="TestsInterpreterDescriptor"/> class.
        /// </summary>
        static TestsInterpreterDescriptor()
        {
            // This runs once, before the first use of TestsInterpreterDescriptor, even though the
            // type does not derive from SystemBroadcasterDic.
            Printer.Strategies.DicObserverStrategy.InvokeReg();
        }
    }
}
