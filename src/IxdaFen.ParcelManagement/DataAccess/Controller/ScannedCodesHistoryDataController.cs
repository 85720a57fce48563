/*
 * Stores and reads scanned-code history rows in the ScannedCodesHistory table through the
 * repository interface. Guids are passed as their string form, and the creation time is stamped in
 * UTC at insert. Rows with IsSync 0 are returned by the GetNotSync queries until MarkIsSyncAsync
 * sets the flag for their Id.
 */
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Dapper;
using Serilog;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.DataAccess.Controller
{
    public class ScannedCodesHistoryDataController
    {
        private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;

        private static ILogger Logger => Log.Logger.ForContext<ScannedCodesHistoryDataController>();

        public ScannedCodesHistoryDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository)
        {
            _parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;
        }

        /// <summary>
        /// Each method returns the repository task without awaiting it, so its catch block logs
        /// only errors raised while building the call, such as a null model here; database errors
        /// reach the caller through the task without being logged.
        /// </summary>
        public Task<bool> CreateAsync(ScannedCodesHistoryModel scannedCodesHistoryModel)
        {
            try
            {
                var parameters = new DynamicParameters();
                // Guids are stored as their default hyphenated text, and the lookup, delete and
                // update methods below convert their Guid arguments the same way so that the
                // values match.
                parameters.Add("@Id", scannedCodesHistoryModel.Id.ToString());
                parameters.Add("@ParcelId", scannedCodesHistoryModel.ParcelId.ToString());
                parameters.Add("@UserId", scannedCodesHistoryModel.UserId.ToString());
                parameters.Add("@Code", scannedCodesHistoryModel.Code);
                parameters.Add("@IsSync", scannedCodesHistoryModel.IsSync);
                // The timestamp is taken here at insert time, in UTC, rather than from the model.
                parameters.Add("@CreatedAt", DateTime.UtcNow);

                return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ScannedCodesHistory
                        (Id, ParcelId, UserId, Code, IsSync, CreatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @UserId, @Code, @IsSync, @CreatedAt)
                ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Takes every row whose IsSync is 0 across all parcels, with no parameters.
        /// </summary>
        public Task<IEnumerable<ScannedCodesHistoryModel>> GetNotSyncAsync()
        {
            try
            {
                return _parcelManagementSqLiteRepository.GetManyAsync<ScannedCodesHistoryModel>(@"
                    SELECT * FROM ScannedCodesHistory
                    WHERE IsSync=0
                ");
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Applies the same unsynchronised filter, narrowed to one parcel.
        /// </summary>
        public Task<IEnumerable<ScannedCodesHistoryModel>> GetNotSyncByParcelIdAsync(Guid parcelId)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@ParcelId", parcelId.ToString());

                return _parcelManagementSqLiteRepository.GetManyAsync<ScannedCodesHistoryModel>(@"
                    SELECT * FROM ScannedCodesHistory
                    WHERE IsSync=0 AND ParcelId=$ParcelId 
                ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns true when a row with that Id was removed; an unknown Id deletes nothing and
        /// gives false.
        /// </summary>
        public Task<bool> DeleteById(Guid id)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString());

                return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ScannedCodesHistory
                    WHERE Id = $Id
                ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Returns false when no row has this Id, because the repository reports success only when
        /// at least one row is affected.
        /// </summary>
        public Task<bool> MarkIsSyncAsync(Guid id)
        {
            try
            {
                var parameters = new DynamicParameters();
                parameters.Add("@Id", id.ToString());
                parameters.Add("@IsSync", true);

                return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    UPDATE ScannedCodesHistory SET 
                        IsSync = @IsSync
                    WHERE Id = @Id
                ", parameters);
            }
            catch (Exception ex)
            {
                Logger.Here().Error(ex, ex.Message);
                throw;
            }
        }
    }
}
