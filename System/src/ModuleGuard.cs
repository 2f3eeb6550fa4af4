/*
 * Runs DicObserverStrategy.InvokeReg once, when ModuleGuard's type is first initialized.
 */
using Printer.Strategies;

internal sealed class ModuleGuard
{
	static ModuleGuard()
	{
		DicObserverStrategy.InvokeReg();
	}
}
