/*
 * Checks that SiteAppData returns resource ids filtered by type, keeping list order and
 * duplicates, and returns an empty result for a fresh SiteAppData.
 */
using System.Collections.Generic;
using Xunit;

namespace psa9dumpagent.Tests
{
    public class SiteAppDataTests
    {
        [Fact]
        public void ResourcesAreListedByTypeInOrder()
        {
            SiteAppData app = new SiteAppData();
            app.resources = new List<SiteAppDataResource> {
                new SiteAppDataResource { type = SiteAppDataResourceType.database, res_id = "1" },
                new SiteAppDataResource { type = SiteAppDataResourceType.custom_button, res_id = "2" },
                new SiteAppDataResource { type = SiteAppDataResourceType.dbuser, res_id = "3" },
                new SiteAppDataResource { type = SiteAppDataResourceType.database, res_id = "1" } };

            // The database entry with id 1 appears twice and both copies are expected, while the
            // dbuser entry is left out.
            Assert.Equal(new[] { "1", "1" }, app.GetDatabaseResources());
            Assert.Equal(new[] { "2" }, app.GetCustomButtonResources());
            Assert.Empty(new SiteAppData().GetDatabaseResources());
        }
    }
}
