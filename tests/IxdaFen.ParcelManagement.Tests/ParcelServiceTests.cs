/*
 * These tests check how IParcelService writes and reads parcels with their items. They cover
 * creation with and without items, lookups by box, date reading, customer-code recognition, and
 * updates that may add a changed mark. Each test starts on a fresh database and asserts through
 * the service's own reads.
 */
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.Extensions.DependencyInjection;
using Xunit;
using static IxdaFen.ParcelManagement.Enums.ParcelItemStatusEnum;

namespace IxdaFen.ParcelManagement.Tests;

public class ParcelServiceTests
{
    [Fact]
    public async Task CreateParcel_StoresItsItems_CreateParcelBaseOnlyTheParcel_AndAParcelWithoutNumberIsRefused()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();

        // P1 is stored with both items, and P2 through CreateParcelBase without its item. P3 has a
        // null number, and the service reports the failure with false instead of throwing.
        Assert.True(await parcelService.CreateParcel(TestHost.NewParcel("P1", "C1", ReadyToPickUp, New)));
        Assert.True(await parcelService.CreateParcelBase(TestHost.NewParcel("P2", "C2", ReadyToPickUp)));
        Assert.False(await parcelService.CreateParcel(TestHost.NewParcel(null!, "C3", ReadyToPickUp)));

        var parcels = (await parcelService.GetAllParcels()).OrderBy(p => p.ParcelNumber).ToList();
        Assert.Equal(new[] { "P1", "P2" }, parcels.Select(p => p.ParcelNumber));
        // Item statuses are sorted because the test does not rely on the order items come back in.
        Assert.Equal(new[] { New, ReadyToPickUp }, parcels[0].ParcelItems.Select(i => i.Status).Order());
        Assert.Empty(parcels[1].ParcelItems);
    }

    [Fact]
    public async Task Reads_FindParcelsWithTheirItems_ByBox()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var parcel = TestHost.NewParcel("P1", "C1", ReadyToPickUp, Received);
        Assert.True(await parcelService.CreateParcel(parcel));
        var item = parcel.ParcelItems[1];

        var all = Assert.Single(await parcelService.GetAllParcels());
        Assert.Equal(("P1", "C1"), (all.ParcelNumber, all.CustomerCode));
        Assert.Equal(parcel.ParcelItems.Select(i => i.BoxId).Order(), all.ParcelItems.Select(i => i.BoxId).Order());

        // The lookup uses the second item's box but returns the whole parcel with both items; an
        // unknown box gives null.
        var byBox = await parcelService.GetParcelByBoxId(item.BoxId);
        Assert.Equal(parcel.Id, byBox.Id);
        Assert.Equal(2, byBox.ParcelItems.Count);
        Assert.Null(await parcelService.GetParcelByBoxId(Guid.NewGuid()));

        var itemByBox = await parcelService.GetParcelItemByBoxId(item.BoxId);
        Assert.Equal((item.Id, parcel.Id, item.StackId, Received), (itemByBox.Id, itemByBox.ParcelId, itemByBox.StackId, itemByBox.Status));

        // Dates stored as seconds since 1970, as DateTimeTypeHandler writes them, read back as dates.
        var repository = provider.GetRequiredService<IParcelManagementSqLiteRepository>();
        // The .5 fraction of a second must come back as 500 milliseconds.
        await repository.ExecuteNonQueryAsync("UPDATE Parcels SET CreatedAt = @Seconds", new { Seconds = 1796983200.5 });
        Assert.Equal(new DateTime(2026, 12, 11, 10, 0, 0, 500), Assert.Single(await parcelService.GetAllParcels()).CreatedAt);
    }

    [Fact]
    public async Task RecognizeCustomerCode_GivesTheParcel_OnlyWhenAllItsItemsAreReadyToPickUp()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        // C1 has two ReadyToPickUp items and is recognised. C2 has a Received item, C3 has no
        // items and C9 matches no parcel, so each gives null.
        Assert.True(await parcelService.CreateParcel(TestHost.NewParcel("P1", "C1", ReadyToPickUp, ReadyToPickUp)));
        Assert.True(await parcelService.CreateParcel(TestHost.NewParcel("P2", "C2", ReadyToPickUp, Received)));
        Assert.True(await parcelService.CreateParcelBase(TestHost.NewParcel("P3", "C3")));

        Assert.Equal("P1", (await parcelService.RecognizeCustomerCode("C1")).ParcelNumber);
        Assert.Null(await parcelService.RecognizeCustomerCode("C2"));
        Assert.Null(await parcelService.RecognizeCustomerCode("C3"));
        Assert.Null(await parcelService.RecognizeCustomerCode("C9"));
    }

    [Fact]
    public async Task Updates_ChangeParcelsAndItems_AndMarkThemChangedWhenAsked()
    {
        using var provider = await TestHost.StartAsync();
        var parcelService = provider.GetRequiredService<IParcelService>();
        var updated = TestHost.NewParcel("P1", "C1", ReadyToPickUp);
        var inserted = TestHost.NewParcel("P2", "C2", ReadyToPickUp);
        var unmarked = TestHost.NewParcel("P3", "C3", ReadyToPickUp);
        Assert.True(await parcelService.CreateParcel(updated));

        updated.CustomerCode = "C1b";
        updated.ParcelItems[0].Status = Received;
        // With markAsChanged, Update writes both the parcel's customer code and its item's status,
        // and adds a mark.
        Assert.True(await parcelService.Update(updated, markAsChanged: true));
        // InsertOrUpdate inserts P2 because no parcel has its id yet.
        Assert.True(await parcelService.InsertOrUpdate(inserted, markAsChanged: true));
        inserted.ParcelNumber = "P2b";
        // The second call updates the number without a mark, but the mark from the first call
        // stays, so P2b is listed.
        Assert.True(await parcelService.InsertOrUpdate(inserted));
        Assert.True(await parcelService.InsertOrUpdate(unmarked));
        unmarked.ParcelItems[0].Status = Canceled;
        // UpdateParcelItem writes only the item and adds no mark, so P3 stays off the changed
        // list.
        Assert.True(await parcelService.UpdateParcelItem(unmarked.ParcelItems[0]));

        var parcels = (await parcelService.GetAllParcels()).OrderBy(p => p.ParcelNumber).ToList();
        Assert.Equal(new[] { ("P1", "C1b", Received), ("P2b", "C2", ReadyToPickUp), ("P3", "C3", Canceled) },
            parcels.Select(p => (p.ParcelNumber, p.CustomerCode, Assert.Single(p.ParcelItems).Status)));
        Assert.Equal(new[] { "P1", "P2b" }, (await parcelService.GetAllChangedParcels()).Select(p => p.ParcelNumber).Order());
    }
}
