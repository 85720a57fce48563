/*
 * These tests check each parcel delete path, and which parcels each path removes or keeps. Parcels
 * that carry status history and changed marks can still be deleted. DeleteFinishedParcels decides
 * by the statuses of a parcel's items.
 */
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static IxdaFen.ParcelManagement.Enums.ParcelItemStatusEnum;

namespace IxdaFen.ParcelManagement.Tests;

public class DeleteTests
{
    [Fact]
    public async Task Deletes_RemoveParcels_ThatHaveStatusHistoryAndChangedMarks()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var historyService = provider.GetRequiredService<IParcelItemStatusHistoryService>();
        // Five parcels, D1 to D5, each with one ReadyToPickUp item and one status-history row. All
        // but D4 are also marked changed.
        var parcels = Enumerable.Range(1, 5).Select(i => TestHost.NewParcel($"D{i}", $"C{i}", ReadyToPickUp)).ToList();
        foreach (var parcel in parcels)
        {
            Assert.True(await parcelService.CreateParcel(parcel));
            var item = parcel.ParcelItems[0];
            Assert.True(await historyService.Create(new ParcelItemStatusHistoryModel { ParcelId = parcel.Id, ParcelItemId = item.Id, BoxId = item.BoxId, Status = item.Status }));
            if (parcel.ParcelNumber != "D4")
                Assert.True(await parcelService.MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));
        }

        // Numbers are sorted so the asserts do not depend on the order GetAllParcels returns.
        async Task<string[]> Numbers() => (await parcelService.GetAllParcels()).Select(p => p.ParcelNumber).Order().ToArray();

        // D1 is removed by id, D2 through the plain Parcel overload and D3 through the
        // ParcelHistoryExt wrapper, which leaves D4 and D5.
        Assert.True(await parcelService.DeleteParcel(parcels[0].Id));
        Assert.True(await parcelService.DeleteSyncedParcels(new[] { parcels[1] }));
        Assert.True(await parcelService.DeleteSyncedParcels(new[] { new ParcelHistoryExt { Parcel = parcels[2] } }));
        Assert.Equal(new[] { "D4", "D5" }, await Numbers());
        // The deleted parcel's item can no longer be found by its box.
        Assert.Null(await parcelService.GetParcelItemByBoxId(parcels[0].ParcelItems[0].BoxId));

        // D4 is the only parcel left with no changed mark, so it alone goes.
        Assert.True(await parcelService.DeleteNotChangedParcels());
        Assert.Equal(new[] { "D5" }, await Numbers());

        Assert.True(await parcelService.DeleteAllParcels());
        Assert.Empty(await parcelService.GetAllParcels());
    }

    [Fact]
    public async Task DeleteFinishedParcels_RemovesParcelsWhoseItemsAreAllCanceledOrReceived()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        // F1 has only finished items and is removed. F2 and F3 still hold a ReadyToPickUp item and
        // stay. F4 has no items and also stays.
        var finished = TestHost.NewParcel("F1", "C1", Received, Canceled);
        Assert.True(await parcelService.CreateParcel(finished));
        Assert.True(await parcelService.CreateParcel(TestHost.NewParcel("F2", "C2", Received, ReadyToPickUp)));
        Assert.True(await parcelService.CreateParcel(TestHost.NewParcel("F3", "C3", ReadyToPickUp)));
        Assert.True(await parcelService.CreateParcelBase(TestHost.NewParcel("F4", "C4")));

        Assert.True(await parcelService.DeleteFinishedParcels());

        var left = (await parcelService.GetAllParcels()).OrderBy(p => p.ParcelNumber).ToList();
        Assert.Equal(new[] { "F2", "F3", "F4" }, left.Select(p => p.ParcelNumber));
        // F2 stays but loses its Received item, so finished items are removed even from parcels
        // that are kept.
        Assert.Equal(new[] { ReadyToPickUp }, left[0].ParcelItems.Select(i => i.Status));
        Assert.Null(await parcelService.GetParcelItemByBoxId(finished.ParcelItems[0].BoxId));
    }
}
