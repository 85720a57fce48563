using IxdaFen.ParcelManagement.Helpers;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class SmokeTests
{
    [Fact]
    public async Task Validate() => Assert.True(await DbStructureManagement.ValidateDb());
}
