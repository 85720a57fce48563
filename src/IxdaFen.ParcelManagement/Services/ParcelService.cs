/*
 * Stores and loads parcels across six data controllers. Writes save a parcel and then each of its
 * items in separate awaited calls, and can add a change record. Reads load parcels, then run one
 * extra query per parcel for its items, and for some methods a history list. One changed-parcels
 * query feeds GetAllNotSyncParcels, GetAllChangedParcels and the three history-bundle methods, so
 * all of them see the same parcels. Errors are logged with caller details; create, update and mark
 * methods then return false, the GetAllChanged* methods and GetAllParcelItemsStatusHistory return
 * null, and the other readers and all deletes rethrow.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Enums;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using ILogger = Serilog.ILogger;

namespace IxdaFen.ParcelManagement.Services;

public class ParcelService : IParcelService
{
    private readonly ParcelDataController _parcelDataController;
    private readonly ParcelItemDataController _parcelItemDataController;
    private readonly ChangedParcelsDataController _changedParcelsDataController;
    private readonly ParcelItemStatusHistoryDataController _parcelItemStatusHistoryDataController;
    private readonly ScannedCodesHistoryDataController _scannedCodesHistoryDataController;
    private readonly OfflineOpenBoxHistoryDataController _offlineOpenBoxHistoryDataController;
    /// <summary>
    /// Builds a new contextual logger from the global Serilog logger on every access, so it follows
    /// any later reassignment of Log.Logger.
    /// </summary>
    private static ILogger Logger => Serilog.Log.Logger.ForContext<ParcelService>();

    /// <summary>
    /// The controllers are stored as given, with no null checks, so a missing one only shows up
    /// when a method uses it.
    /// </summary>
    public ParcelService(ChangedParcelsDataController changedParcelsDataController,
        ParcelItemDataController parcelItemDataController,
        ParcelDataController parcelDataController,
        ParcelItemStatusHistoryDataController parcelItemStatusHistoryDataController,
        ScannedCodesHistoryDataController scannedCodesHistoryDataController,
        OfflineOpenBoxHistoryDataController offlineOpenBoxHistoryDataController)
    {
        _changedParcelsDataController = changedParcelsDataController;
        _parcelItemDataController = parcelItemDataController;
        _parcelDataController = parcelDataController;
        _parcelItemStatusHistoryDataController = parcelItemStatusHistoryDataController;
        _scannedCodesHistoryDataController = scannedCodesHistoryDataController;
        _offlineOpenBoxHistoryDataController = offlineOpenBoxHistoryDataController;
    }

    /// <summary>
    /// Writes only the parcel row; unlike CreateParcel it never touches ParcelItems. Any exception
    /// is logged and becomes false.
    /// </summary>
    public async Task<bool> CreateParcelBase(Parcel parcel)
    {
        try
        {
            var res = await _parcelDataController.CreateAsync(parcel);
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    public async Task<bool> CreateParcel(Parcel parcel)
    {
        try
        {
            // This result is what the method returns; the item writes below do not affect it.
            var res = await _parcelDataController.CreateAsync(parcel);

            // Items are created one at a time after the parcel. A null ParcelItems throws here and
            // is caught as false even though the parcel write has already run, and each item's own
            // result is discarded.
            foreach (var parcelItem in parcel.ParcelItems)
            {
                await _parcelItemDataController.CreateAsync(parcelItem);
            }

            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Upserts the parcel and then each item, in that order, and returns only the parcel's result;
    /// a null ParcelItems ends in false after the parcel upsert has already run.
    /// </summary>
    public async Task<bool> InsertOrUpdate(Parcel parcel, bool markAsChanged = false)
    {
        try
        {
            var res = await _parcelDataController.InsertOrUpdateAsync(parcel);
            
            foreach (var parcelItem in parcel.ParcelItems)
            {
                await _parcelItemDataController.InsertOrUpdateAsync(parcelItem);
            }

            // The change record is written only after the parcel and all its items went through;
            // an exception earlier skips it and returns false.
            if (markAsChanged)
            {
                // Each call builds a record with a fresh Id and IsSync false. Both timestamps come
                // from separate local DateTime.Now reads, so they can differ by a few ticks.
                await _changedParcelsDataController.InsertOrUpdateAsync(new ChangedParcelModel
                {
                    Id = Guid.NewGuid(),
                    ParcelId = parcel.Id,
                    IsSync = false,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                });
            }
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }
    
    /// <summary>
    /// Same flow as InsertOrUpdate, but it uses the controllers' update calls, so rows that don't
    /// exist yet are not inserted here.
    /// </summary>
    public async Task<bool> Update(Parcel parcel, bool markAsChanged = false)
    {
        try
        {
            var res = await _parcelDataController.UpdateAsync(parcel);
            
            foreach (var parcelItem in parcel.ParcelItems)
            {
                // Each item's update result is ignored; only the parcel update decides the
                // returned value.
                await _parcelItemDataController.UpdateAsync(parcelItem);
            }

            if (markAsChanged)
            {
                await _changedParcelsDataController.InsertOrUpdateAsync(new ChangedParcelModel
                {
                    Id = Guid.NewGuid(),
                    ParcelId = parcel.Id,
                    IsSync = false,
                    CreatedAt = DateTime.Now,
                    UpdatedAt = DateTime.Now,
                });
            }
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Runs one item query per parcel: 50 parcels cost 51 queries. The parcels are changed in
    /// place, so the returned sequence must be a materialized collection; a lazily re-evaluated one
    /// would hand the caller fresh objects without items.
    /// </summary>
    public async Task<IEnumerable<Parcel>> GetAllParcels()
    {
        try
        {
            var parcels = await _parcelDataController.GetAllAsync();

            foreach (var parcel in parcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                // The cast needs the controller to return an actual List<ParcelItem>; any other
                // sequence throws InvalidCastException, which is rethrown. A null result just
                // leaves ParcelItems null.
                parcel.ParcelItems = (List<ParcelItem>)parcelItems;
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns null when no parcel matches the box; exceptions are logged and rethrown.
    /// </summary>
    public async Task<Parcel?> GetParcelByBoxId(Guid boxId)
    {
        try
        {
            var parcel = await _parcelDataController.GetParcelByBoxIdAsync(boxId);
            if(parcel == null)
                return null;
            
            var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);

            // With no items found, the parcel is returned with ParcelItems as the parcel
            // controller left it, not replaced with an empty list.
            if (parcelItems == null || !parcelItems.Any()) return parcel;
            
            parcel.ParcelItems = (List<ParcelItem>)parcelItems;

            return parcel;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Uses the same query as GetAllChangedParcels, but rethrows on error instead of returning
    /// null.
    /// </summary>
    public async Task<IEnumerable<Parcel>> GetAllNotSyncParcels()
    {
        try
        {
            var parcels = await _changedParcelsDataController.GetAllParcelsAsync();

            // The null-forgiving return lets null through the non-nullable signature, so callers
            // must still check for it.
            if (parcels == null)
                return null!;
            
            foreach (var parcel in parcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                parcel.ParcelItems = (List<ParcelItem>)parcelItems;
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Passes the controller's deletion result through; exceptions are logged and rethrown.
    /// </summary>
    public async Task<bool> DeleteParcel(Guid parcelId)
    {
        try
        {
            var isDeleted = await _parcelDataController.DeleteParcelByIdAsync(parcelId);
            return isDeleted;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Which parcels count as not changed is decided entirely by the controller; this only passes
    /// its result through or logs and rethrows.
    /// </summary>
    public async Task<bool> DeleteNotChangedParcels()
    {
        try
        {
            var isDeleted = await _parcelDataController.DeleteNotChangedParcelsAsync();
            return isDeleted;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Pass-through to the controller's finished-parcel deletion, logging and rethrowing on
    /// failure.
    /// </summary>
    public async Task<bool> DeleteFinishedParcels()
    {
        try
        {
            var isDeleted = await _parcelDataController.DeleteFinishedParcels();
            return isDeleted;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Pass-through to the controller's delete-all call, logging and rethrowing on failure.
    /// </summary>
    public async Task<bool> DeleteAllParcels()
    {
        try
        {
            var isDeleted = await _parcelDataController.DeleteAllParcels();
            return isDeleted;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Deletes each parcel by Id in its own call and ignores each result, so it returns true
    /// whenever the loop finishes, including for an empty input or when nothing matched. If one
    /// delete throws, the earlier ones stay done and the exception is rethrown.
    /// </summary>
    public async Task<bool> DeleteSyncedParcels(IEnumerable<Parcel> parcels)
    {
        try
        {
            foreach (var parcel in parcels)
            {
                await _parcelDataController.DeleteParcelByIdAsync(parcel.Id);
            }
            
            return true;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Same as the overload above, but reads the Id from each wrapper's Parcel; a null Parcel
    /// throws NullReferenceException, which is rethrown.
    /// </summary>
    public async Task<bool> DeleteSyncedParcels(IEnumerable<ParcelHistoryExt> parcels)
    {
        try
        {
            foreach (var parcel in parcels)
            {
                await _parcelDataController.DeleteParcelByIdAsync(parcel.Parcel.Id);
            }
            
            return true;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Updates one item only; no change record is written, unlike Update with markAsChanged.
    /// </summary>
    public async Task<bool> UpdateParcelItem(ParcelItem parcelItem)
    {
        try
        {
            var res = await _parcelItemDataController.UpdateAsync(parcelItem);
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// The caller supplies the whole record, including Id and IsSync, unlike InsertOrUpdate and
    /// Update, which build one themselves.
    /// </summary>
    public async Task<bool> MarkAsChangedParcel(ChangedParcelModel changedParcel)
    {
        try
        {
            var res = await _changedParcelsDataController.InsertOrUpdateAsync(changedParcel);
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// A null from the controller and any exception both yield null, so callers can't tell "no
    /// data" from a failure.
    /// </summary>
    public async Task<IEnumerable<Parcel>?> GetAllChangedParcels()
    {
        try
        {
            var parcels = await _changedParcelsDataController.GetAllParcelsAsync();

            if (parcels == null)
                return null;
            
            foreach (var parcel in parcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);
                parcel.ParcelItems = (List<ParcelItem>)parcelItems;
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return null;
        }
    }

    /// <summary>
    /// Builds one ParcelHistoryExt per changed parcel, in query order, at two extra queries per
    /// parcel. Status history uses the plain by-parcel lookup, while the scanned-code and open-box
    /// variants use not-synced lookups.
    /// </summary>
    public async Task<IEnumerable<ParcelHistoryExt>?> GetAllChangedParcelsWithParcelItemStatusHistory()
    {
        try
        {
            var parcels = new List<ParcelHistoryExt>();
            
            var changedParcels = await _changedParcelsDataController.GetAllParcelsAsync();
            
            if (changedParcels == null)
                return null;
            
            foreach (var changedParcel in changedParcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(changedParcel.Id);
                // Items are attached before wrapping, so each wrapper's Parcel carries its items.
                changedParcel.ParcelItems = (List<ParcelItem>)parcelItems;
                var parcelItemHistory = await _parcelItemStatusHistoryDataController.GetByParcelIdAsync(changedParcel.Id);
                
                var parcel = new ParcelHistoryExt()
                {
                    Parcel = changedParcel,
                    ParcelItemHistory = parcelItemHistory
                };

                parcels.Add(parcel);
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return null;
        }
    }
    
    /// <summary>
    /// Same loop as the status-history variant, but pairs each parcel with
    /// GetNotSyncByParcelIdAsync scanned-code records.
    /// </summary>
    public async Task<IEnumerable<ParcelScanedCodeHistory>?> GetAllChangedParcelsWithScanedCodeHistory()
    {
        try
        {
            var parcels = new List<ParcelScanedCodeHistory>();
            
            var changedParcels = await _changedParcelsDataController.GetAllParcelsAsync();
            
            if (changedParcels == null)
                return null;
            
            foreach (var changedParcel in changedParcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(changedParcel.Id);
                changedParcel.ParcelItems = (List<ParcelItem>)parcelItems;
                var scannedCodesHistory = await _scannedCodesHistoryDataController.GetNotSyncByParcelIdAsync(changedParcel.Id);
                
                var parcel = new ParcelScanedCodeHistory()
                {
                    Parcel = changedParcel,
                    ScannedCodesHistory = scannedCodesHistory
                };

                parcels.Add(parcel);
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return null;
        }
    }

    /// <summary>
    /// Same loop again, pairing each parcel with the GetNotSyncByParcelIdAsync open-box records;
    /// exceptions, including from the list cast, give null.
    /// </summary>
    public async Task<IEnumerable<ParcelOpenBoxHistory>?> GetAllChangedParcelsWithOpenBoxHistory()
    {
        try
        {
            var parcels = new List<ParcelOpenBoxHistory>();
            
            var changedParcels = await _changedParcelsDataController.GetAllParcelsAsync();

            if (changedParcels == null)
                return null;
            
            foreach (var changedParcel in changedParcels)
            {
                var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(changedParcel.Id);
                changedParcel.ParcelItems = (List<ParcelItem>)parcelItems;
                var offlineOpenBoxHistory = await _offlineOpenBoxHistoryDataController.GetNotSyncByParcelIdAsync(changedParcel.Id);
                
                var parcel = new ParcelOpenBoxHistory()
                {
                    Parcel = changedParcel,
                    OfflineOpenBoxHistory = offlineOpenBoxHistory
                };

                parcels.Add(parcel);
            }
            
            return parcels;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns the controller's flat list as is, not grouped by parcel; on error, null.
    /// </summary>
    public async Task<IEnumerable<ParcelItemStatusHistoryModel>?> GetAllParcelItemsStatusHistory()
    {
        try
        {
            var parcelItemsStatusHistory = await _parcelItemStatusHistoryDataController.GetNotSyncParcelItemsStatusHistoryAsync();
            return parcelItemsStatusHistory;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return null;
        }
    }

    /// <summary>
    /// Returns the controller's item for the box, which may be null; exceptions are logged and
    /// rethrown.
    /// </summary>
    public async Task<ParcelItem?> GetParcelItemByBoxId(Guid boxId)
    {
        try
        {
            var parcelItem = await _parcelItemDataController.GetByBoxId(boxId);
            return parcelItem;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Returns the parcel for a customer code only when it has items and every one is
    /// ReadyToPickUp; otherwise null.
    /// </summary>
    public async Task<Parcel?> RecognizeCustomerCode(string code)
    {
        try
        {
            var parcel = await _parcelDataController.GetParcelByCustomerCodeAsync(code);

            if (parcel == null)
                return null;
            
            var parcelItems = await _parcelItemDataController.GetByParcelIdAsync(parcel.Id);

            // This check is needed because All on an empty list is true; without it, a parcel with
            // no items would be recognized.
            if (parcelItems == null || !parcelItems.Any())
                return null;
            
            parcel.ParcelItems = (List<ParcelItem>)parcelItems;
            
            // Example: statuses [ReadyToPickUp, ReadyToPickUp] return the parcel; [ReadyToPickUp,
            // any other status] return null.
            var areAllParcelItemsReady = parcel.ParcelItems.All(item => item.Status is ParcelItemStatusEnum.ReadyToPickUp);
            return areAllParcelItemsReady ? parcel : null;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
