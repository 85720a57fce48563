/*
 * Declares creating a scanned-code history record, with success reported as a flag, and reading
 * the records for one parcel.
 */
using IxdaFen.ParcelManagement.Entities;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.Interfaces
{
    public interface IScannedCodesHistoryService
    {
        Task<bool> Create(ScannedCodesHistoryModel model);
        Task<IEnumerable<ScannedCodesHistoryModel>> GetByParcelId(Guid parcelId);
    }
}
