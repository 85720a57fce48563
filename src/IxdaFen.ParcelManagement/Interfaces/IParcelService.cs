/*
 * Declares parcel storage operations: creating, inserting or updating and deleting parcels and
 * their items, looking them up by box, and tracking which parcels changed. It also declares
 * reading changed parcels together with their status, scanned-code or open-box histories. Most
 * members report success as a boolean.
 */
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.Interfaces
{
    public interface IParcelService
    {
        Task<bool> CreateParcelBase(Parcel parcel);

        Task<bool> CreateParcel(Parcel parcel);
        Task<bool> InsertOrUpdate(Parcel parcel, bool markAsChanged = false);
        Task<bool> Update(Parcel parcel, bool markAsChanged = false);
        Task<Parcel> GetParcelByBoxId(Guid boxId);
        Task<IEnumerable<Parcel>> GetAllParcels();
        Task<bool> DeleteParcel(Guid parcelId);
        Task<bool> DeleteFinishedParcels();
        Task<bool> DeleteNotChangedParcels();
        /// <summary>
        /// The two overloads accept either plain parcels or parcels with status history, so the
        /// result of either GetAllChangedParcels or GetAllChangedParcelsWithParcelItemStatusHistory
        /// can be passed back for deletion.
        /// </summary>
        Task<bool> DeleteSyncedParcels(IEnumerable<Parcel> parcels);
        Task<bool> DeleteSyncedParcels(IEnumerable<ParcelHistoryExt> parcels);
        Task<bool> DeleteAllParcels();
        Task<bool> UpdateParcelItem(ParcelItem parcelItem);
        Task<ParcelItem> GetParcelItemByBoxId(Guid boxId);
        Task<bool> MarkAsChangedParcel(ChangedParcelModel changedParcel);
        Task<IEnumerable<Parcel>> GetAllChangedParcels();
        Task<IEnumerable<ParcelHistoryExt>> GetAllChangedParcelsWithParcelItemStatusHistory();
        Task<IEnumerable<ParcelScanedCodeHistory>> GetAllChangedParcelsWithScanedCodeHistory();
        Task<IEnumerable<ParcelOpenBoxHistory>> GetAllChangedParcelsWithOpenBoxHistory();
        Task<Parcel> RecognizeCustomerCode(string code);
    }
}
