/*
 * Records parcel item status changes in the SQLite ParcelItemStatusHistory table and tracks which
 * entries still need syncing through an IsSync flag. New entries get a fresh id and a UTC
 * timestamp generated here rather than taken from the model. Rows returned by
 * GetNotSyncParcelItemsStatusHistoryAsync stay in that set until MarkIsSyncAsync sets their flag
 * by Id. Deletes remove a single entry or a parcel's whole history. Each method returns the
 * repository task unawaited, so only exceptions raised before the task is handed back are logged
 * and rethrown here.
 */
using Dapper;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Serilog;
using System;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.DataAccess.Controller
{
    public class ParcelItemStatusHistoryDataController
    {
        private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;
        /// <summary>
        /// Built on each access, so it uses whatever Log.Logger is configured at logging time.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<ParcelItemStatusHistoryDataController>();

		public ParcelItemStatusHistoryDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository)
		{
			_parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;
		}

		/// <summary>
		/// Each call adds a new row, even for identical input, because the Id is generated here and
		/// not read from the model.
		/// </summary>
		public Task<bool> CreateAsync(ParcelItemStatusHistoryModel parcelItemStatusHistory)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", Guid.NewGuid().ToString());
				parameters.Add("@ParcelId", parcelItemStatusHistory.ParcelId.ToString());
				parameters.Add("@ParcelItemId", parcelItemStatusHistory.ParcelItemId.ToString());
				parameters.Add("@BoxId", parcelItemStatusHistory.BoxId.ToString());
				parameters.Add("@Status", parcelItemStatusHistory.Status);
				parameters.Add("@IsSync", parcelItemStatusHistory.IsSync);
				// The timestamp is the insert time in UTC, not a time carried by the model.
				parameters.Add("@CreatedAt", DateTime.UtcNow);

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ParcelItemStatusHistory
                        (Id, ParcelId, ParcelItemId, BoxId, Status, IsSync, CreatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @ParcelItemId, @BoxId, @Status, @IsSync, @CreatedAt)
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Returns the full history of one parcel in whatever order SQLite yields, since there is
		/// no ORDER BY.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<ParcelItemStatusHistoryModel>> GetByParcelIdAsync(Guid parcelId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@ParcelId", parcelId.ToString());
				return _parcelManagementSqLiteRepository.GetManyAsync<ParcelItemStatusHistoryModel>(@"
                    SELECT * FROM ParcelItemStatusHistory 
                    WHERE ParcelId=@ParcelId
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}

		}

		public Task<System.Collections.Generic.IEnumerable<ParcelItemStatusHistoryModel>> GetNotSyncParcelItemsStatusHistoryAsync()
		{
			try
			{              
				// The query has no parameters, so null is passed. Entries remain in this result
				// until their flag is set.
				return _parcelManagementSqLiteRepository.GetManyAsync<ParcelItemStatusHistoryModel>(@"
                    SELECT * FROM ParcelItemStatusHistory 
                    WHERE IsSync=0
                ", null);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}

		}

		public Task<bool> DeleteById(Guid id)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ParcelItemStatusHistory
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
		/// Clears every history entry of the parcel, whether synced or not, in one atomic
		/// statement.
		/// </summary>
		public Task<bool> DeleteByParcelId(Guid parcelId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@ParcelId", parcelId.ToString());

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ParcelItemStatusHistory 
                    WHERE ParcelId = $ParcelId
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Sets IsSync to true for one entry so that it drops out of the IsSync=0 query, provided
		/// the provider stores true as a nonzero integer.
		/// </summary>
		public Task<bool> MarkIsSyncAsync(Guid id)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", id.ToString());
				parameters.Add("@IsSync", true);

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    UPDATE ParcelItemStatusHistory SET 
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
