/*
 * Drives ModAutoUpdateService.RunUpdateCycleAsync against a Provider double that records each step
 * it is asked to perform. The tests check the order check, load, install, post, notify on success,
 * and that a running client or an empty result stops the cycle early. They also check that a cycle
 * started while another is pending returns false at once, and that VersionComparer orders dotted
 * versions by number.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Most.Common.Services.AutoupdateServise;
using Most.UI.Services.AutoUpdateService;
using Most.UI.Services.ModUpdateDataProvider;
using Xunit;

namespace Most.UI.Tests
{
    /// <summary>
    /// The mod auto-update cycle run by ModAutoUpdateService. ModUpdateDataProvider itself cannot be
    /// built on this machine (its ITrayService names WPF and WinForms types), so the provider's
    /// steps are played here by a recorder that answers as a provider over a local cache would.
    /// </summary>
    public class ModAutoUpdateTests
    {
        /// <summary>
        /// A logger that discards every message, since the tests inspect the Provider's steps
        /// instead.
        /// </summary>
        private sealed class Sink : IModUpdateLogger
        {
            public void Log(string message) { }
            public void LogError(string message) { }
        }

        private sealed class Provider : IModUpdateDataProvider
        {
            /// <summary>
            /// ClientRunning, Found and InstallResult are set by the tests to steer the answers the
            /// service receives.
            /// </summary>
            public bool ClientRunning;
            public List<object> Found = new List<object>();
            public bool InstallResult = true;
            public readonly List<string> Steps = new List<string>();
            public object LocalConfigurations = new object();
            /// <summary>
            /// When set, the check step waits on this task, holding a cycle open so a second cycle
            /// can overlap it.
            /// </summary>
            public TaskCompletionSource<bool> Gate;

            public async Task<List<object>> CheckForAllUpdatesAsync(CancellationToken t = default)
            {
                Steps.Add("check");
                if (Gate != null) await Gate.Task;
                return Found;
            }
            public Task ShowNotificationAsync(string title, string message) { Steps.Add("notify"); return Task.CompletedTask; }
            /// <summary>
            /// Records the step and hands back null, since no real configuration set is built here.
            /// </summary>
            public Task<Configuration.Model.Configurations> LoadLocalConfigurationsAsync(CancellationToken t = default) { Steps.Add("load"); return Task.FromResult<Configuration.Model.Configurations>(null); }
            public Task<bool> DownloadAndInstallUpdatesAsync(object local, List<object> remote, CancellationToken t = default, bool isIntra = false)
            { Steps.Add(isIntra ? "install-intra" : "install"); return Task.FromResult(InstallResult); }
            /// <summary>
            /// Not recorded, so a cycle stopped by a running client leaves Steps empty.
            /// </summary>
            public Task<bool> IsClientRunningAsync(CancellationToken t = default) => Task.FromResult(ClientRunning);
            public Task ProcessPostUpdateInstallationAsync(CancellationToken t = default) { Steps.Add("post"); return Task.CompletedTask; }
            public Task CheckAndSetClientStatusAsync(CancellationToken t) => Task.CompletedTask;
        }

        private readonly Provider _provider = new Provider();

        /// <summary>
        /// Each test builds a fresh service over the same Provider instance with the Sink logger.
        /// </summary>
        private ModAutoUpdateService Service() => new ModAutoUpdateService(_provider, new Sink(), 60000);

        [Fact]
        public async Task FoundUpdatesAreInstalledAndAnnounced()
        {
            // A version update signal makes Found non-empty, which lets the cycle go on to
            // install.
            _provider.Found.Add(new ModUpdateDataProvider.ConfigurationVersionUpdateSignal("1.2.0.0"));
            var service = Service();
            var raised = 0;
            service.UpdatesInstalled += (s, e) => raised++;

            // With false as the first argument the cycle still returns true and raises
            // UpdatesInstalled once.
            Assert.True(await service.RunUpdateCycleAsync(false, CancellationToken.None));

            Assert.Equal(new[] { "check", "load", "install", "post", "notify" }, _provider.Steps);
            Assert.Equal(1, raised);
        }

        [Fact]
        public async Task NothingIsDoneWhileTheClientRunsOrWhenNothingIsFound()
        {
            var service = Service();
            // The handler throws, so any install announced in this test fails it.
            service.UpdatesInstalled += (s, e) => throw new InvalidOperationException("no install expected");

            _provider.ClientRunning = true;
            Assert.False(await service.RunUpdateCycleAsync(false, CancellationToken.None));
            Assert.Empty(_provider.Steps);

            // Only a check asked for by the user reports that there is nothing new.
            _provider.ClientRunning = false;
            Assert.False(await service.RunUpdateCycleAsync(false, CancellationToken.None));
            // Both calls return false on an empty result, but only the second, passed true, adds
            // notify.
            Assert.False(await service.RunUpdateCycleAsync(true, CancellationToken.None));
            Assert.Equal(new[] { "check", "check", "notify" }, _provider.Steps);
        }

        [Fact]
        public async Task ASecondCycleWhileOneRunsIsSkipped()
        {
            _provider.Gate = new TaskCompletionSource<bool>();
            var service = Service();

            var first = service.RunUpdateCycleAsync(false, CancellationToken.None);
            // The first cycle is held at Gate, so this call returns false without reaching check.
            Assert.False(await service.RunUpdateCycleAsync(false, CancellationToken.None));
            _provider.Gate.SetResult(true);
            // Once released, the first cycle finds Found empty and returns false too.
            Assert.False(await first);

            Assert.Equal(new[] { "check" }, _provider.Steps);
        }

        [Fact]
        public void VersionComparer_OrdersVersionsNumerically()
        {
            var sorted = new List<string> { "1.10", "1.9", "1.1" };
            sorted.Sort(new VersionComparer());
            // Numeric order puts 1.10 after 1.9, unlike ordinal string order.
            Assert.Equal(new[] { "1.1", "1.9", "1.10" }, sorted);
        }
    }
}
