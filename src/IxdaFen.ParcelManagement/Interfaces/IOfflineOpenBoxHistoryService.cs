/*
 * Declares creating an offline open-box history record, with success reported as a flag, and
 * reading the records for one parcel.
 */
using IxdaFen.ParcelManagement.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.Interfaces
{
    public interface IOfflineOpenBoxHistoryService
    {
        Task<bool> Create(OfflineOpenBoxHistoryModel model);
        Task<IEnumerable<OfflineOpenBoxHistoryModel>> GetByParcelId(Guid parcelId);
    }
}
