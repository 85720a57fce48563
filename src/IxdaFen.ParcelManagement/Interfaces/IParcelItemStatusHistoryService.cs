/*
 * Declares creating a parcel item status history record, with success reported as a flag, and
 * reading the records for one parcel.
 */
using IxdaFen.ParcelManagement.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.Interfaces
{
    public interface IParcelItemStatusHistoryService
    {
        Task<bool> Create(ParcelItemStatusHistoryModel model);
        Task<IEnumerable<ParcelItemStatusHistoryModel>> GetByParcelId(Guid parcelId);
    }
}
