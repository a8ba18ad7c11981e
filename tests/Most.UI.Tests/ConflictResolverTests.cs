/*
 * Tests ConflictResolver against a client whose configuration declares three conflict groups:
 * A,B,C; A,D; and E,F. SetConflict returns the names it disables or gives back for a mod,
 * TryGetConflict tells which mod disabled a name, and Reset clears everything recorded.
 */
using System.Collections.Generic;
using Most.Configuration.Model.Conflict;
using Xunit;
using Resolver = Most.UI.Services.ConflictResolver.ConflictResolver;

namespace Most.UI.Tests
{
    /// <summary>
    /// Conflict resolution: checking a modification disables the others named with it in the
    /// configuration's conflict groups, and unchecking gives them back.
    /// </summary>
    public class ConflictResolverTests
    {
        private static Engine.Model.Client Client()
        {
            var client = Engine.Model.Client.GetEmptyClient();
            // Conflict names are comma-separated; A appears in two groups, so checking it reaches
            // B, C and D.
            client.Configuration = new Configuration.Model.Configuration("1.0.0.0", Configuration.Model.Raw.Item.FormKind.AND, "Root", true)
            {
                Conflicts = new List<Conflict> { new Conflict { Names = "A,B,C" }, new Conflict { Names = "A,D" }, new Conflict { Names = "E,F" } }
            };
            return client;
        }

        [Fact]
        public void CheckingDisablesTheConflictingModsAndUncheckingReturnsThem()
        {
            var resolver = new Resolver();
            var client = Client();

            // The returned names merge both of A's groups and leave A itself out.
            Assert.Equal(new[] { "B", "C", "D" }, resolver.SetConflict(true, "A", client));
            Assert.True(resolver.TryGetConflict("D", out var by));
            Assert.Equal("A", by);
            Assert.False(resolver.TryGetConflict("E", out _));

            // Unchecking A returns the same names it disabled; a second uncheck finds nothing left
            // to return.
            Assert.Equal(new[] { "B", "C", "D" }, resolver.SetConflict(false, "A", client));
            Assert.False(resolver.TryGetConflict("B", out _));
            Assert.Empty(resolver.SetConflict(false, "A", client));
        }

        [Fact]
        public void ADisabledModDisablesNothingAndResetForgetsEverything()
        {
            var resolver = new Resolver();
            var client = Client();
            resolver.SetConflict(true, "A", client);

            // B is disabled by A, so checking B records nothing; a mod with no group neither.
            Assert.Empty(resolver.SetConflict(true, "B", client));
            // X belongs to no group.
            Assert.Empty(resolver.SetConflict(true, "X", client));
            // A second check of A also returns nothing.
            Assert.Empty(resolver.SetConflict(true, "A", client));

            resolver.Reset();
            Assert.False(resolver.TryGetConflict("B", out _));
            // After Reset the earlier state is gone and E's group acts afresh.
            Assert.Equal(new[] { "F" }, resolver.SetConflict(true, "E", client));
        }

        [Fact]
        public void WithoutConfigurationNothingConflicts()
        {
            // An empty client has no configuration, so there are no groups to consult.
            Assert.Empty(new Resolver().SetConflict(true, "A", Engine.Model.Client.GetEmptyClient()));
        }
    }
}
