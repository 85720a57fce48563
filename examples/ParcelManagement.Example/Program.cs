// The host's part: wire the module, make the database, store one parcel and recognise a code.
// Usage: dotnet run --project examples/ParcelManagement.Example -- <parcel number> <customer code> <code to recognise>
using IxdaFen.ParcelManagement;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Enums;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddParcelsManagementDataAccess();
var app = builder.Build();
app.UseParcelsManagementHubs();
await DbStructureManagement.ValidateDb();

var parcelService = app.Services.GetRequiredService<IParcelService>();

var parcel = new Parcel { Id = Guid.NewGuid(), ParcelNumber = args[0], CustomerCode = args[1] };
parcel.ParcelItems = new List<ParcelItem>
{
    new() { Id = Guid.NewGuid(), ParcelId = parcel.Id, StackId = Guid.NewGuid(), BoxId = Guid.NewGuid(), Status = ParcelItemStatusEnum.ReadyToPickUp }
};
await parcelService.CreateParcel(parcel);

var recognized = await parcelService.RecognizeCustomerCode(args[2]);
Console.WriteLine(recognized?.ParcelNumber ?? $"No parcel is ready for code {args[2]}.");
