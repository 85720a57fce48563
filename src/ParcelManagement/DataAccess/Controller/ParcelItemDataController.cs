/*
 * Maps rows of the SQLite ParcelItems table to and from the ParcelItem entity, using Dapper
 * parameters and an injected repository that runs the SQL. Each method builds a DynamicParameters
 * set and turns Guid keys into their string form, so they compare as text against the stored ids.
 * It then returns the repository's task without awaiting it. Writes come as a plain insert, an
 * update by Id, or an insert-or-update keyed on Id. Reads and deletes filter by parcel, box or
 * item id. Errors caught here are logged with their message and rethrown unchanged.
 */
using Dapper;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Serilog;
using System;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.DataAccess.Controller
{
    public class ParcelItemDataController
    {
        /// <summary>
        /// The only instance state; every query in the class goes through this repository.
        /// </summary>
        private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;
        /// <summary>
        /// Expression-bodied, so each access builds a context logger from whatever Log.Logger is at
        /// that moment, including a logger configured after this class was first used.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<ParcelItemDataController>();

		public ParcelItemDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository)
		{
			_parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;
		}

		public Task<bool> CreateAsync(ParcelItem parcelItem)
		{
			// The task is returned rather than awaited, so this catch only sees exceptions raised
			// while building parameters or starting the call. A failure inside the returned task
			// reaches the awaiting caller without being logged here.
			try
			{
				var parameters = new DynamicParameters();
				// Guid.ToString() gives the 36-character hyphenated lowercase form, and every
				// lookup and delete below converts the same way, so stored ids and query ids match
				// as equal text.
				parameters.Add("@Id", parcelItem.Id.ToString());
				parameters.Add("@ParcelId", parcelItem.ParcelId.ToString());
				parameters.Add("@StackId", parcelItem.StackId.ToString());
				parameters.Add("@BoxId", parcelItem.BoxId.ToString());
				parameters.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
				parameters.Add("@CourierCode", parcelItem.CourierCode);
				parameters.Add("@CancelCode", parcelItem.CancelCode);
				parameters.Add("@Descriptions", parcelItem.Descriptions);
				parameters.Add("@Status", parcelItem.Status);

				// The upsert below names Id as its conflict target, so Id is unique. A second call
				// here with an existing Id hits that constraint instead of changing the row.
				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ParcelItems 
                        (Id, ParcelId, StackId, BoxId, ParcelItemNumber, CourierCode, CancelCode, Descriptions, Status) 
                    VALUES 
                        (@Id, @ParcelId, @StackId, @BoxId, @ParcelItemNumber, @CourierCode, @CancelCode, @Descriptions, @Status)
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				// A bare throw rethrows the same exception with its original stack trace, so
				// callers still see the real failure after it is logged.
				throw;
			}

		}

		/// <summary>
		/// Inserts a new row, or, when a row with the same Id exists, overwrites every non-key
		/// column with the entity's current values.
		/// </summary>
		public Task<bool> InsertOrUpdateAsync(ParcelItem parcelItem)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", parcelItem.Id.ToString());
				parameters.Add("@ParcelId", parcelItem.ParcelId.ToString());
				parameters.Add("@StackId", parcelItem.StackId.ToString());
				parameters.Add("@BoxId", parcelItem.BoxId.ToString());
				parameters.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
				parameters.Add("@CourierCode", parcelItem.CourierCode);
				parameters.Add("@CancelCode", parcelItem.CancelCode);
				parameters.Add("@Descriptions", parcelItem.Descriptions);
				parameters.Add("@Status", parcelItem.Status);

				// SQLite accepts ON CONFLICT(Id) only when Id has a unique or primary key
				// constraint. The DO UPDATE branch reads the same named parameters as the insert,
				// so one parameter set serves both paths.
				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    INSERT INTO ParcelItems 
                        (Id, ParcelId, StackId, BoxId, ParcelItemNumber, CourierCode, CancelCode, Descriptions, Status) 
                    VALUES 
                        (@Id, @ParcelId, @StackId, @BoxId, @ParcelItemNumber, @CourierCode, @CancelCode, @Descriptions, @Status)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelId = @ParcelId,
                        StackId = @StackId, 
                        BoxId = @BoxId,
                        ParcelItemNumber = @ParcelItemNumber,
                        CourierCode = @CourierCode,
                        CancelCode = @CancelCode,
                        Descriptions = @Descriptions,
                        Status = @Status
                    WHERE Id = @Id
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Returns every item whose stored ParcelId text equals this Guid's string form. The query
		/// has no ORDER BY, so rows come back in whatever order SQLite yields.
		/// </summary>
		public Task<System.Collections.Generic.IEnumerable<ParcelItem>> GetByParcelIdAsync(Guid parcelId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@ParcelId", parcelId.ToString());
				return _parcelManagementSqLiteRepository.GetManyAsync<ParcelItem>(@"
                    SELECT * FROM ParcelItems 
                    WHERE ParcelId=$ParcelId
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}

		}

		/// <summary>
		/// Looks up a single item by its box. The repository's GetOneAsync decides what comes back
		/// when no row or several rows match, which is why the result is nullable.
		/// </summary>
		public Task<ParcelItem?> GetByBoxId(Guid boxId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@BoxId", boxId.ToString());
				return _parcelManagementSqLiteRepository.GetOneAsync<ParcelItem>(@"
                    SELECT * FROM ParcelItems 
                    WHERE BoxId=$BoxId
                ", parameters);
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
				throw;
			}
		}

		/// <summary>
		/// Removes at most one row, because Id is the unique conflict key used by the upsert.
		/// </summary>
		public Task<bool> DeleteById(Guid parcelItemId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", parcelItemId.ToString());

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ParcelItems 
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
		/// Removes every item of the parcel in one statement; SQLite applies a single statement
		/// atomically, so the items go together or not at all.
		/// </summary>
		public Task<bool> DeleteByParcelId(Guid parcelId)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@ParcelId", parcelId.ToString());

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    DELETE FROM ParcelItems 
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
		/// Changes only an existing row matched by Id and never creates one. For an unknown Id the
		/// statement matches no rows; use InsertOrUpdateAsync when the row may be missing.
		/// </summary>
		public Task<bool> UpdateAsync(ParcelItem parcelItem)
		{
			try
			{
				var parameters = new DynamicParameters();
				parameters.Add("@Id", parcelItem.Id.ToString());
				parameters.Add("@ParcelId", parcelItem.ParcelId.ToString());
				parameters.Add("@StackId", parcelItem.StackId.ToString());
				parameters.Add("@BoxId", parcelItem.BoxId.ToString());
				parameters.Add("@ParcelItemNumber", parcelItem.ParcelItemNumber);
				parameters.Add("@CourierCode", parcelItem.CourierCode);
				parameters.Add("@CancelCode", parcelItem.CancelCode);
				parameters.Add("@Descriptions", parcelItem.Descriptions);
				parameters.Add("@Status", parcelItem.Status);

				return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(@"
                    UPDATE ParcelItems SET 
                        ParcelId = @ParcelId,
                        StackId = @StackId, 
                        BoxId = @BoxId,
                        ParcelItemNumber = @ParcelItemNumber,
                        CourierCode = @CourierCode,
                        CancelCode = @CancelCode,
                        Descriptions = @Descriptions,
                        Status = @Status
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
