using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;

namespace Most.Common.Services.AuthenticationService.Challenge
{
	/// <summary>
	/// Hashcash-style solver: finds the smallest counter for which the hash of the stamp has
	/// Complexity leading zero bits. The code gives no stamp layout; this uses the challenge fields
	/// in their declared order (which is the hashcash order ver:bits:date:resource:ext:rand) joined by
	/// ':', followed by the counter. Only "sha3" (SHA3-256) is known; an unknown algorithm or a
	/// system without SHA3-256 throws, which the sign-in client logs as a failed sign-in.
	/// </summary>
	public class PowSolver : IPowSolver
	{
		public Task<PowSolveResult> SolveAsync(Dictionary<string, PowChallenge> challenges)
		{
			return Task.Run(() =>
			{
				var result = new PowSolveResult();
				foreach (var pair in challenges)
				{
					result.Results[pair.Key] = Solve(pair.Value);
				}
				return result;
			});
		}

		private static string Stamp(PowChallenge challenge, long counter)
		{
			return $"{challenge.Version}:{challenge.Complexity}:{challenge.Timestamp}:{challenge.Resource}:{challenge.Extension}:{challenge.RandomString}:{counter}";
		}

		private static int LeadingZeroBits(byte[] hash)
		{
			var bits = 0;
			foreach (var value in hash)
			{
				if (value == 0)
				{
					bits += 8;
					continue;
				}
				for (var mask = 0x80; (value & mask) == 0; mask >>= 1)
				{
					bits++;
				}
				break;
			}
			return bits;
		}

		private static long Solve(PowChallenge challenge)
		{
			if (!string.Equals(challenge.Algorithm, "sha3", StringComparison.OrdinalIgnoreCase))
			{
				throw new NotSupportedException($"Неизвестный алгоритм pow: {challenge.Algorithm}");
			}
			if (!SHA3_256.IsSupported)
			{
				throw new PlatformNotSupportedException("SHA3-256 недоступен в этой системе");
			}
			for (long counter = 0; ; counter++)
			{
				var hash = SHA3_256.HashData(Encoding.UTF8.GetBytes(Stamp(challenge, counter)));
				if (LeadingZeroBits(hash) >= challenge.Complexity)
				{
					return counter;
				}
			}
		}
	}
}
