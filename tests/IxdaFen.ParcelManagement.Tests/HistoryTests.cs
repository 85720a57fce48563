/*
 * These tests check the three history stores: parcel-item status, scanned codes and offline box
 * openings. The first test goes through the service interfaces and checks that each history is
 * read back per parcel and joined to changed parcels by the matching GetAllChangedParcelsWith
 * method. The second test goes through the data controllers and checks how the IsSync flag hides
 * rows from the not-synced queries, and that deleting by id removes them.
 */
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Enums;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static IxdaFen.ParcelManagement.Enums.ParcelItemStatusEnum;

namespace IxdaFen.ParcelManagement.Tests;

public class HistoryTests
{
    [Fact]
    public async Task Histories_AreStoredPerParcel_AndListedWithTheChangedParcels()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var statusHistory = provider.GetRequiredService<IParcelItemStatusHistoryService>();
        var scannedCodes = provider.GetRequiredService<IScannedCodesHistoryService>();
        var openBoxHistory = provider.GetRequiredService<IOfflineOpenBoxHistoryService>();
        var parcel = TestHost.NewParcel("P1", "C1", ReadyToPickUp);
        var item = parcel.ParcelItems[0];
        Assert.True(await parcelService.CreateParcel(parcel));
        // The parcel must carry a changed mark for the GetAllChangedParcelsWith queries at the end
        // to return it.
        Assert.True(await parcelService.MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));

        var scanned = new ScannedCodesHistoryModel { Id = Guid.NewGuid(), ParcelId = parcel.Id, Code = "C1" };
        Assert.True(await statusHistory.Create(new ParcelItemStatusHistoryModel { ParcelId = parcel.Id, ParcelItemId = item.Id, BoxId = item.BoxId, Status = Received }));
        Assert.True(await scannedCodes.Create(scanned));
        // Creating the same scanned-code model again, with the same Id, returns false rather than
        // adding a second row.
        Assert.False(await scannedCodes.Create(scanned));
        Assert.True(await openBoxHistory.Create(new OfflineOpenBoxHistoryModel { Id = Guid.NewGuid(), ParcelId = parcel.Id, BoxId = item.BoxId, Action = OpenBoxHistoryActions.Opened }));

        var status = Assert.Single(await statusHistory.GetByParcelId(parcel.Id));
        // Item id and status are compared as a tuple, so the stored row must keep both.
        Assert.Equal((item.Id, Received), (status.ParcelItemId, status.Status));
        Assert.Equal("C1", Assert.Single(await scannedCodes.GetByParcelId(parcel.Id)).Code);
        var opening = Assert.Single(await openBoxHistory.GetByParcelId(parcel.Id));
        Assert.Equal((item.BoxId, OpenBoxHistoryActions.Opened), (opening.BoxId, opening.Action));

        // Each query pairs a changed parcel, along with its items, with one kind of history.
        var withStatus = Assert.Single(await parcelService.GetAllChangedParcelsWithParcelItemStatusHistory());
        Assert.Equal(item.Id, Assert.Single(withStatus.Parcel.ParcelItems).Id);
        Assert.Equal(Received, Assert.Single(withStatus.ParcelItemHistory).Status);
        var withCodes = Assert.Single(await parcelService.GetAllChangedParcelsWithScanedCodeHistory());
        // The scanned-code row keeps the Id given at creation.
        Assert.Equal((parcel.Id, scanned.Id), (withCodes.Parcel.Id, Assert.Single(withCodes.ScannedCodesHistory).Id));
        var withOpenings = Assert.Single(await parcelService.GetAllChangedParcelsWithOpenBoxHistory());
        Assert.Equal((parcel.Id, item.BoxId), (withOpenings.Parcel.Id, Assert.Single(withOpenings.OfflineOpenBoxHistory).BoxId));
    }

    [Fact]
    public async Task SyncFlags_HideSyncedRows_AndDeleteByIdRemovesThem()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var scannedCodes = provider.GetRequiredService<ScannedCodesHistoryDataController>();
        var openBoxHistory = provider.GetRequiredService<OfflineOpenBoxHistoryDataController>();
        var statusHistory = provider.GetRequiredService<ParcelItemStatusHistoryDataController>();
        var parcel = TestHost.NewParcel("P1", "C1", ReadyToPickUp);
        var item = parcel.ParcelItems[0];
        Assert.True(await parcelService.CreateParcel(parcel));
        var codeIds = new[] { Guid.NewGuid(), Guid.NewGuid() };
        var openingIds = new[] { Guid.NewGuid(), Guid.NewGuid() };
        foreach (var id in codeIds)
            Assert.True(await scannedCodes.CreateAsync(new ScannedCodesHistoryModel { Id = id, ParcelId = parcel.Id, Code = "C1" }));
        foreach (var id in openingIds)
            Assert.True(await openBoxHistory.CreateAsync(new OfflineOpenBoxHistoryModel { Id = id, ParcelId = parcel.Id, BoxId = item.BoxId }));
        Assert.True(await statusHistory.CreateAsync(new ParcelItemStatusHistoryModel { ParcelId = parcel.Id, ParcelItemId = item.Id, BoxId = item.BoxId }));

        Assert.True(await scannedCodes.MarkIsSyncAsync(codeIds[0]));
        // Marking an id that has no row returns false.
        Assert.False(await scannedCodes.MarkIsSyncAsync(Guid.NewGuid()));
        // The first code is now synced, so only the second is still listed as not synced.
        Assert.Equal(codeIds[1], Assert.Single(await scannedCodes.GetNotSyncAsync()).Id);
        // Deleting the unsynced row by id empties the not-synced list.
        Assert.True(await scannedCodes.DeleteById(codeIds[1]));
        Assert.Empty(await scannedCodes.GetNotSyncAsync());

        // Opening history follows the same pattern: sync one row, then delete the other by id.
        Assert.True(await openBoxHistory.MarkIsSyncAsync(openingIds[0]));
        Assert.Equal(openingIds[1], Assert.Single(await openBoxHistory.GetNotSyncAsync()).Id);
        Assert.True(await openBoxHistory.DeleteById(openingIds[1]));
        Assert.Empty(await openBoxHistory.GetNotSyncAsync());

        var status = Assert.Single(await statusHistory.GetNotSyncParcelItemsStatusHistoryAsync());
        Assert.True(await statusHistory.MarkIsSyncAsync(status.Id));
        Assert.Empty(await statusHistory.GetNotSyncParcelItemsStatusHistoryAsync());
        // Syncing hides the row only from the not-synced query. A read by parcel id still returns
        // it, with IsSync true.
        Assert.True(Assert.Single(await statusHistory.GetByParcelIdAsync(parcel.Id)).IsSync);
    }
}
