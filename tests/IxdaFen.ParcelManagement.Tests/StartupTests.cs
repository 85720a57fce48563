/*
 * Checks that AddParcelsManagementDataAccess registers each of the four service interfaces with
 * its concrete class from the Services namespace.
 */
using IxdaFen.ParcelManagement.Interfaces;
using IxdaFen.ParcelManagement.Services;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IxdaFen.ParcelManagement.Tests;

public class StartupTests
{
    [Fact]
    public void AddParcelsManagementDataAccess_GivesTheFourServices()
    {
        // The provider is built from a bare ServiceCollection, without a web host or ValidateDb.
        using var provider = new ServiceCollection().AddParcelsManagementDataAccess().BuildServiceProvider();

        Assert.IsType<ParcelService>(provider.GetRequiredService<IParcelService>());
        Assert.IsType<ScannedCodesHistoryService>(provider.GetRequiredService<IScannedCodesHistoryService>());
        Assert.IsType<OfflineOpenBoxHistoryService>(provider.GetRequiredService<IOfflineOpenBoxHistoryService>());
        Assert.IsType<ParcelItemStatusHistoryService>(provider.GetRequiredService<IParcelItemStatusHistoryService>());
    }
}
