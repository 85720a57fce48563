using IxdaFen.ParcelManagement;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Enums;
using IxdaFen.ParcelManagement.Helpers;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

// The database is one fixed file, so the tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace IxdaFen.ParcelManagement.Tests;

/// <summary>
/// Joins the module as a host does, on a database made anew by ValidateDb.
/// </summary>
internal static class TestHost
{
    /// <summary>
    /// Deleting this file is how each test starts empty, so it must be the file ValidateDb uses.
    /// </summary>
    public static readonly string DbFile = Path.Combine(AppContext.BaseDirectory, "ParcelsManagement_DBSQLite.db");

    public static async Task<ServiceProvider> StartAsync()
    {
        // File.Delete does nothing when the file is missing, so the first test starts the same way
        // as the rest.
        File.Delete(DbFile);
        var provider = new ServiceCollection().AddParcelsManagementDataAccess().BuildServiceProvider();
        await DbStructureManagement.ValidateDb();
        return provider;
    }

    /// <summary>
    /// Each status becomes one item with fresh Ids, all pointing at this parcel. With no statuses
    /// the parcel has no items.
    /// </summary>
    public static Parcel NewParcel(string parcelNumber, string customerCode, params ParcelItemStatusEnum[] itemStatuses)
    {
        var parcel = new Parcel { Id = Guid.NewGuid(), ParcelNumber = parcelNumber, CustomerCode = customerCode };
        parcel.ParcelItems = itemStatuses
            .Select(status => new ParcelItem { Id = Guid.NewGuid(), ParcelId = parcel.Id, StackId = Guid.NewGuid(), BoxId = Guid.NewGuid(), Status = status })
            .ToList();
        return parcel;
    }
}
