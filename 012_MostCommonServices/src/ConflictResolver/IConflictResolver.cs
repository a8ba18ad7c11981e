/*
 * Contract that records modification conflicts per Client, reports which modification conflicts
 * with another, and clears everything.
 */
using Most.Engine.Model;
using System.Collections.Concurrent;

namespace Most.Common.Services.ConflictResolver
{
	public interface IConflictResolver
	{
		string[] SetConflict(bool isChecked, string modificationName, Client client);
		bool TryGetConflict(string modificationName, out string conflictedBy);
		void Reset();
	}
}
