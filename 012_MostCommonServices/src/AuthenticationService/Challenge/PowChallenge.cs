using System.Collections.Generic;
using System.Threading.Tasks;

namespace Most.Common.Services.AuthenticationService.Challenge
{
	/// <summary>
	/// One proof-of-work task as the sign-in server hands it out.
	/// </summary>
	public class PowChallenge
	{
		public int Version { get; set; }
		public int Complexity { get; set; }
		public long Timestamp { get; set; }
		public string Resource { get; set; }
		public string Extension { get; set; }
		public string RandomString { get; set; }
		public string Algorithm { get; set; }
	}

	/// <summary>
	/// Answers of a SolveAsync call, under the keys of the challenges given.
	/// </summary>
	public class PowSolveResult
	{
		public Dictionary<string, long> Results { get; set; } = new Dictionary<string, long>();
	}

	/// <summary>
	/// Solves proof-of-work challenges, each under the key it was given with.
	/// </summary>
	public interface IPowSolver
	{
		Task<PowSolveResult> SolveAsync(Dictionary<string, PowChallenge> challenges);
	}
}
