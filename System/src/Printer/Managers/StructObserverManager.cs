using System.Workers;
using Utils;
using System.Runtime.CompilerServices;
using System;

namespace Printer.Managers
{
    /// <summary>
    /// Presentation.
    /// </summary>
    /// <seealso cref="Utils.Scriptable" />
    public class StructObserverManager : Utils.Scriptable
	{

        /// <summary>
        /// The parameters
        /// </summary>
        private string @params;
    
    	/// <summary>
    	/// Gets the name of this <see cref="StructObserverManager" />.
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
    	/// Initializes a new instance of the <see cref="StructObserverManager"/> class.
    	/// </summary>
    	[MethodImpl(MethodImplOptions.NoInlining)]
    	public StructObserverManager() : base()
    	{
    	}

    	/// <summary>
    	/// Calls the value.
    	/// </summary>
    	/// <returns>Decimal.</returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
    	internal decimal CallVal()
    	{
    		return 0;
    	}

    	/// <summary>
    	/// Gets the height.
    	/// </summary>
    	/// <value>The height.</value>
    	internal decimal Height
    	{
    		// As shown, this is decimal zero.
    		[MethodImpl(MethodImplOptions.NoInlining)]
    		get { return 0; }
    	}

    	/// <summary>
    	/// Changes the value.
    	/// </summary>
    	/// <returns>Utils.Measurement.Unit.</returns>
    	[MethodImpl(MethodImplOptions.NoInlining)]
    	internal Utils.Measurement.Unit ChangeVal()
    	{
            return default(Utils.Measurement.Unit);
    	}

    	/// <summary>
    	/// Initializes the <see cref="StructObserverManager"/> class.
    	/// </summary>
    	static StructObserverManager()
    	{
    		// This runs once, before the first use of StructObserverManager.
    		Printer.Strategies.DicObserverStrategy.InvokeReg();
    	}
    }
}
