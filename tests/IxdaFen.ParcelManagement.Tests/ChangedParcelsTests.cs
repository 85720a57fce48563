/*
 * These tests check how changed-parcel marks decide which parcels the service lists as changed. A
 * mark can be written through ChangedParcelsDataController or through
 * IParcelService.MarkAsChangedParcel. Each test starts on a fresh database and creates its parcels
 * before it marks them.
 */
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

        // Writing the mark straight through the data controller, without going through the
        // service, is enough for the parcel to be listed.
        Assert.True(await changedParcels.CreateAsync(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));

        // The service returns whole parcels, so their Id is the parcel id; the controller returns
        // mark rows, which point at the parcel through ParcelId.
        Assert.Equal(parcel.Id, Assert.Single(await parcelService.GetAllChangedParcels()).Id);
        Assert.Equal(parcel.Id, Assert.Single(await changedParcels.GetAllAsync()).ParcelId);
    }

    [Fact]
    public async Task MarkAsChangedParcel_ListsTheParcelUntilSyncedOrItsMarksAreDeleted()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var changedParcels = provider.GetRequiredService<ChangedParcelsDataController>();
        var changed = TestHost.NewParcel("P1", "C1", ReadyToPickUp);
        var synced = TestHost.NewParcel("P2", "C2", ReadyToPickUp);
        Assert.True(await parcelService.CreateParcel(changed));
        Assert.True(await parcelService.CreateParcel(synced));
        // P3 has no items and no mark, so it must never appear in the changed list.
        Assert.True(await parcelService.CreateParcelBase(TestHost.NewParcel("P3", "C3")));

        Assert.True(await parcelService.MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = changed.Id }));
        // A mark with IsSync set is stored, but GetAllChangedParcels leaves its parcel out.
        Assert.True(await parcelService.MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = synced.Id, IsSync = true }));

        var listed = Assert.Single(await parcelService.GetAllChangedParcels());
        Assert.Equal(changed.Id, listed.Id);
        // The listed parcel comes back with its item rows.
        Assert.Equal(changed.ParcelItems[0].Id, Assert.Single(listed.ParcelItems).Id);
        // The mark table still holds both marks, synced or not; both sides are sorted because the
        // test does not rely on row order.
        Assert.Equal(new[] { changed.Id, synced.Id }.Order(), (await changedParcels.GetAllAsync()).Select(c => c.ParcelId).Order());

        // Deleting by parcel id removes only that parcel's marks, so the synced mark for P2 stays.
        Assert.True(await changedParcels.DeleteByParcelId(changed.Id));
        Assert.Empty(await parcelService.GetAllChangedParcels());
        Assert.Equal(synced.Id, Assert.Single(await changedParcels.GetAllAsync()).ParcelId);
    }
}
