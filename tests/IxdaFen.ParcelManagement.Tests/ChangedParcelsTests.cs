using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static IxdaFen.ParcelManagement.Enums.ParcelItemStatusEnum;

namespace IxdaFen.ParcelManagement.Tests;

public class ChangedParcelsTests
{
    [Fact]
    public async Task ParcelMarkedThroughCreateAsync_IsListedAsChanged()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var changedParcels = provider.GetRequiredService<ChangedParcelsDataController>();
        var parcel = TestHost.NewParcel("P1", "C1", ReadyToPickUp);
        Assert.True(await parcelService.CreateParcel(parcel));

        Assert.True(await changedParcels.CreateAsync(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));

        Assert.Equal(parcel.Id, Assert.Single(await parcelService.GetAllChangedParcels()).Id);
        Assert.Equal(parcel.Id, Assert.Single(await changedParcels.GetAllAsync()).ParcelId);
    }
}
