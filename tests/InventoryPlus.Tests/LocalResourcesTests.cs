/*
 * Checks that the resource classes return the texts the code reads, and that Wo_Ready is missing
 * from the tooltips, where GetString gives null.
 */
using Xunit;

namespace InventoryPlus.Tests
{
    public class LocalResourcesTests
    {
        [Fact]
        public void ResourcesTheCodeReadsReturnTheirValues()
        {
            Assert.Equal("Refreshed On", LocalResources.LabelResources.Refreshed_On);
            Assert.Equal("Do you want to Update...", LocalResources.MessageResources.Do_you_want_to_Update);
            Assert.Equal("In Progress", LocalResources.TitleResources.Wo_InProgress);
            Assert.Null(LocalResources.TooltipResources.ResourceManager.GetString("Wo_Ready"));
        }
    }
}
