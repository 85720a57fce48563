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
        var parcels = Enumerable.Range(1, 5).Select(i => TestHost.NewParcel($"D{i}", $"C{i}", ReadyToPickUp)).ToList();
        foreach (var parcel in parcels)
        {
            Assert.True(await parcelService.CreateParcel(parcel));
            var item = parcel.ParcelItems[0];
            Assert.True(await historyService.Create(new ParcelItemStatusHistoryModel { ParcelId = parcel.Id, ParcelItemId = item.Id, BoxId = item.BoxId, Status = item.Status }));
            if (parcel.ParcelNumber != "D4")
                Assert.True(await parcelService.MarkAsChangedParcel(new ChangedParcelModel { Id = Guid.NewGuid(), ParcelId = parcel.Id }));
        }

        async Task<string[]> Numbers() => (await parcelService.GetAllParcels()).Select(p => p.ParcelNumber).Order().ToArray();

        Assert.True(await parcelService.DeleteParcel(parcels[0].Id));
        Assert.True(await parcelService.DeleteSyncedParcels(new[] { parcels[1] }));
        Assert.True(await parcelService.DeleteSyncedParcels(new[] { new ParcelHistoryExt { Parcel = parcels[2] } }));
        Assert.Equal(new[] { "D4", "D5" }, await Numbers());
        Assert.Null(await parcelService.GetParcelItemByBoxId(parcels[0].ParcelItems[0].BoxId));

        Assert.True(await parcelService.DeleteNotChangedParcels());
        Assert.Equal(new[] { "D5" }, await Numbers());

        Assert.True(await parcelService.DeleteAllParcels());
        Assert.Empty(await parcelService.GetAllParcels());
    }
}
