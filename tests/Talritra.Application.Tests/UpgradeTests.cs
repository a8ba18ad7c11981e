/*
 * Checks that Upgrade.Apply copies another Upgrade's values and raises the matching changed event
 * only for the fields whose value differs.
 */
using System.Collections.Generic;
using Talritra.Application.Model;
using Xunit;

namespace Talritra.Application.Tests
{
    public class UpgradeTests
    {
        [Fact]
        public void Apply_raises_only_for_fields_that_change()
        {
            var upgrade = new Upgrade { Version = "1.0", Url = "http://127.0.0.1/a" };
            var raised = new List<string>();
            upgrade.VersionChanged += (s, e) => raised.Add("Version " + e);
            upgrade.UrlChanged += (s, e) => raised.Add("Url " + e);
            upgrade.SizeChanged += (s, e) => raised.Add("Size " + e);
            upgrade.PathChanged += (s, e) => raised.Add("Path " + e);

            upgrade.Apply(new Upgrade { Version = "1.1", Url = "http://127.0.0.1/a", Size = 5 });

            // Url is equal on both sides and Path is unset on both, so only Version and Size fire;
            // each handler records the field name with the event argument.
            Assert.Equal(new[] { "Version 1.1", "Size 5" }, raised);
        }
    }
}
