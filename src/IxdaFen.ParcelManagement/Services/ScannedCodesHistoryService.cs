/*
 * Wraps the scanned-codes data controller. Create logs failures and returns false, while
 * GetByParcelId logs and rethrows.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using ILogger = Serilog.ILogger;

namespace IxdaFen.ParcelManagement.Services;

public class ScannedCodesHistoryService : IScannedCodesHistoryService
{
    private readonly ScannedCodesHistoryDataController _scannedCodesHistoryDataController;
    /// <summary>
    /// Built fresh from the global Serilog logger on each access.
    /// </summary>
    private static ILogger Logger => Serilog.Log.Logger.ForContext<ScannedCodesHistoryService>();
    
    public ScannedCodesHistoryService(ScannedCodesHistoryDataController scannedCodesHistoryDataController)
    {
        _scannedCodesHistoryDataController = scannedCodesHistoryDataController;
    }

    /// <summary>
    /// Returns the controller's result as is; an exception is logged and also becomes false, so
    /// callers can't tell a failed write from a false result.
    /// </summary>
    public async Task<bool> Create(ScannedCodesHistoryModel model)
    {
        try
        {
            var res = await _scannedCodesHistoryDataController.CreateAsync(model);
            return res;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            return false;
        }
    }

    /// <summary>
    /// Reads through GetNotSyncByParcelIdAsync, the same not-synced lookup ParcelService uses for
    /// its scanned-code bundles.
    /// </summary>
    public async Task<IEnumerable<ScannedCodesHistoryModel>?> GetByParcelId(Guid parcelId)
    {
        try
        {
            var scannedCodesHistory = await _scannedCodesHistoryDataController.GetNotSyncByParcelIdAsync(parcelId);
            return scannedCodesHistory;
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
