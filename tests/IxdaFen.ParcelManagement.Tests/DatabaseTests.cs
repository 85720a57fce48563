/*
 * These tests check that both ValidateDb entry points build the same schema on a missing file and
 * leave an existing database and its data in place.
 */
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace IxdaFen.ParcelManagement.Tests;

public class DatabaseTests
{
    [Fact]
    public async Task ValidateDb_CreatesTheDatabase_AndOpensItAgainWhenItExists()
    {
        using var provider = await TestHost.StartAsync();
        var repository = provider.GetRequiredService<IParcelManagementSqLiteRepository>();
        var parcelService = provider.GetRequiredService<IParcelService>();

        // The static helper and the repository method go through identical checks.
        foreach (var validateDb in new Func<Task>[] { DbStructureManagement.ValidateDb, repository.ValidateDb })
        {
            // Deleting the file makes ValidateDb take its create path.
            File.Delete(TestHost.DbFile);
            await validateDb();

            Assert.Equal(
                new[] { "ChangedParcels", "OfflineOpenBoxHistory", "ParcelItemStatusHistory", "ParcelItems", "Parcels", "ScannedCodesHistory", "Versions" },
                await repository.GetManyAsync<string>("SELECT name FROM sqlite_master WHERE type='table' ORDER BY name"));
            // The Versions table must hold exactly this fixed Id after creation.
            Assert.Equal("A1316B31-1756-469C-8964-8572E385E8C7", await repository.GetOneAsync<string>("SELECT Id FROM Versions"));

            Assert.True(await parcelService.CreateParcelBase(TestHost.NewParcel("P1", "C1")));
            // The second call finds the file present, and the parcel stored before it must
            // survive.
            await validateDb();
            Assert.Single(await parcelService.GetAllParcels());
        }
    }
}
