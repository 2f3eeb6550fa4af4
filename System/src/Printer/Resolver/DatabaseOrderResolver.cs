/*
 * Resolver contract with three SpecialName-marked accessors, a ranged Replace taking start, length
 * and replacement text, and setup calls.
 */
using System.Runtime.CompilerServices;

namespace Printer.Resolver
{
	public interface DatabaseOrderResolver
	{
		[SpecialName]
		string VisitBroadcaster();

		[SpecialName]
		int SelectBroadcaster();

		[SpecialName]
		int InstantiateBroadcaster();

		void RegisterBroadcaster(int key_Low, int col_min);

		void Replace(int start, int length, string ReplaceWith);

		void InitBroadcaster();

		void IncludeBroadcaster();
	}
}
