/*
 * Holds two unrelated checks. SessionStorage saves a session to a folder, a new instance over that
 * folder reads it back, and clearing leaves nothing to load. PowSolver must return a counter whose
 * SHA3-256 hash of the challenge string begins with Complexity zero bits, and the test rebuilds
 * that string itself, which fixes the field order and separators.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Most.Common.Services;
using Most.Common.Services.AuthenticationService;
using Most.Common.Services.AuthenticationService.Challenge;
using Xunit;

namespace Most.Common.Tests
{
    public class SessionStorageAndPowSolverTests
    {
        [Fact]
        public async Task Session_IsSavedLoadedAndCleared()
        {
            var folder = Path.Combine(Path.GetTempPath(), "most-session-" + Path.GetRandomFileName());
            try
            {
                var storage = new SessionStorage(folder) { LogFormat = "[Auth][Session]:{0}" };
                var expires = DateTime.UtcNow.AddHours(1);
                await storage.SaveSessionAsync(new UserSession
                {
                    AccessToken = "at", RefreshToken = "rt", Username = "tester", AccountID = 42, ExpiresAt = expires,
                    TankiCookies = new Dictionary<string, string> { ["sessionid"] = "s1" }
                });

                // A fresh SessionStorage over the same folder shows the session was read from disk
                // rather than from anything the first instance holds.
                var loaded = await new SessionStorage(folder).LoadSessionAsync();
                Assert.Equal("tester", loaded.Username);
                Assert.Equal("rt", loaded.RefreshToken);
                // SessionId comes back as the value saved under the sessionid cookie.
                Assert.Equal("s1", loaded.SessionId);
                Assert.Equal(expires, loaded.ExpiresAt);
                // An expiry one hour ahead makes the loaded session valid.
                Assert.True(loaded.IsValid);

                await storage.ClearSessionAsync();
                Assert.Null(await storage.LoadSessionAsync());
            }
            finally
            {
                if (Directory.Exists(folder))
                {
                    Directory.Delete(folder, true);
                }
            }
        }

        [Fact]
        public async Task PowAnswer_GivesAHashWithComplexityLeadingZeroBits()
        {
            // SHA3_256 depends on the platform's crypto support, so the test fails here first
            // where it is absent.
            Assert.True(SHA3_256.IsSupported);
            var challenge = new PowChallenge
            {
                Version = 1, Complexity = 12, Timestamp = 1700000000, Resource = "wgni", Extension = "", RandomString = "abc", Algorithm = "sha3"
            };

            var result = await new PowSolver().SolveAsync(new Dictionary<string, PowChallenge> { ["key"] = challenge });

            var counter = result.Results["key"];
            // Version, complexity, timestamp, resource, extension and random string are joined by
            // colons with the counter last, and the empty Extension leaves two colons side by
            // side.
            var hash = SHA3_256.HashData(Encoding.UTF8.GetBytes($"1:12:1700000000:wgni::abc:{counter}"));
            var bits = string.Concat(hash.Select(b => Convert.ToString(b, 2).PadLeft(8, '0')));
            // Each byte is padded to eight binary digits so leading zeros count. With Complexity
            // 12 that means one whole zero byte plus a zero high nibble in the next byte.
            Assert.StartsWith(new string('0', 12), bits);
        }
    }
}
