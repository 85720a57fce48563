/*
 * Turns Parcel objects and ids into SQL against the Parcels, ParcelItems and ChangedParcels tables
 * and passes each statement to the injected repository, which runs it and yields a bool or mapped
 * Parcel rows. Each method fills a DynamicParameters set, or passes none, writes the SQL text and
 * returns the repository's task directly without awaiting it. The repository and the logger are
 * the only shared state. For that reason each catch block logs and rethrows only exceptions raised
 * before the task is returned; exceptions raised inside the returned task reach the caller through
 * the task.
 */
using Microsoft.Extensions.DependencyInjection;
using Dapper;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Serilog;
using IxdaFen.ParcelManagement.Enums;

namespace IxdaFen.ParcelManagement.DataAccess.Controller;

public class ParcelDataController
{
    private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;
    /// <summary>
    /// This is a property, not a field, so each access builds a contextual logger from whatever
    /// Serilog.Log.Logger is configured at that moment.
    /// </summary>
    private static ILogger Logger => Serilog.Log.Logger.ForContext<ParcelDataController>();

    public ParcelDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository)
    {
        _parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;
    }

    public Task<bool> CreateAsync(Parcel parcel)
    {
        try
        {
            var parameters = new DynamicParameters();
            // The Guid is stored as its default ToString text, and the other lookups here convert
            // ids the same way, so the format must stay consistent for matches to succeed.
            parameters.Add("@Id", parcel.Id.ToString());
            parameters.Add("@ParcelNumber", parcel.ParcelNumber);
            parameters.Add("@CustomerCode", parcel.CustomerCode);

            parameters.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parameters.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parameters.Add("@CreatedAt", parcel.CreatedAt);
            parameters.Add("@UpdatedAt", parcel.UpdatedAt);

            var query = @"
                    INSERT INTO Parcels 
                        (Id, ParcelNumber, CustomerCode, StartDeliveryAt, EndDeliveryAt, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelNumber, @CustomerCode,@StartDeliveryAt, @EndDeliveryAt, @CreatedAt, @UpdatedAt)
                ";

            // Unlike InsertOrUpdateAsync, this has no conflict clause, so an existing Id is not
            // turned into an update.
            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception exception)
        {
            // The bare throw keeps the original stack trace after the error is logged with the
            // caller location from Here().
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    public Task<bool> InsertOrUpdateAsync(Parcel parcel)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", parcel.Id.ToString());
            parameters.Add("@ParcelNumber", parcel.ParcelNumber);
            parameters.Add("@CustomerCode", parcel.CustomerCode);
            parameters.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parameters.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parameters.Add("@CreatedAt", parcel.CreatedAt);
            parameters.Add("@UpdatedAt", parcel.UpdatedAt);

            // In SQLite, ON CONFLICT(Id) needs a unique index or primary key on Id. In the update
            // branch the existing row already has Id equal to @Id, so the trailing WHERE filters
            // nothing. CreatedAt is overwritten too.
            var query = @"
                    INSERT INTO Parcels 
                        (Id, ParcelNumber, CustomerCode, StartDeliveryAt, EndDeliveryAt, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelNumber, @CustomerCode,@StartDeliveryAt, @EndDeliveryAt, @CreatedAt, @UpdatedAt)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelNumber = @ParcelNumber,
                        CustomerCode = @CustomerCode,
                        StartDeliveryAt = @StartDeliveryAt, 
                        EndDeliveryAt = @EndDeliveryAt,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    public Task<bool> UpdateAsync(Parcel parcel)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", parcel.Id.ToString());
            parameters.Add("@ParcelNumber", parcel.ParcelNumber);
            parameters.Add("@CustomerCode", parcel.CustomerCode);
            parameters.Add("@StartDeliveryAt", parcel.StartDeliveryAt);
            parameters.Add("@EndDeliveryAt", parcel.EndDeliveryAt);
            parameters.Add("@CreatedAt", parcel.CreatedAt);
            parameters.Add("@UpdatedAt", parcel.UpdatedAt);

            // Every column is rewritten from the passed object, including CreatedAt, so callers
            // must send the full current state and not only the changed fields.
            var query = @"
                    UPDATE Parcels 
                    SET 
                        ParcelNumber = @ParcelNumber,
                        CustomerCode = @CustomerCode,
                        StartDeliveryAt = @StartDeliveryAt, 
                        EndDeliveryAt = @EndDeliveryAt,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    public Task<IEnumerable<Parcel>> GetAllAsync()
    {
        try
        {
            var query = @"
                    SELECT * FROM Parcels;
                ";

            // SELECT * columns are mapped by name onto Parcel properties, so renaming a column or
            // property breaks that field's mapping.
            return _parcelManagementSqLiteRepository.GetManyAsync<Parcel>(query, null);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }

    }
    
    public Task<Parcel> GetParcelByBoxIdAsync(Guid boxId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@BoxId", boxId.ToString());

            // The subquery is scalar. If several ParcelItems share the BoxId, SQLite uses its
            // first row, and if none match it yields NULL, so no parcel is selected. SQLite treats
            // the P and p aliases as the same identifier.
            var query = @"
                    SELECT 
	                    p.* 
                    FROM Parcels p 
                    WHERE P.Id=(SELECT 
		 		                    pli.ParcelId 
			                    FROM ParcelItems pli
			                    WHERE BoxId=$BoxId)
                ";

            return _parcelManagementSqLiteRepository.GetOneAsync<Parcel>(query, parameters);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    public Task<bool> DeleteParcelByIdAsync(Guid parcelId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", parcelId.ToString());

            // Rows that point at the parcel are removed before the parcel row. If foreign keys are
            // enforced, deleting Parcels first would be rejected.
            var query = @"
                    DELETE FROM ChangedParcels WHERE ParcelId = @Id;
                    DELETE FROM ParcelItems WHERE ParcelId = @Id;
                    DELETE FROM Parcels WHERE Id = @Id;
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(query, parameters);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    public Task<bool> DeleteFinishedParcels()
    {
        try
        {
            // Only integer enum values are interpolated into the text. A parcel is deleted when it
            // has at least one item and none of its items has a status other than Canceled or
            // Received. For example, a parcel with items {Received, Canceled} goes, while a parcel
            // with {Received, another status} stays. Parcels with no items are kept by the first
            // IN. The item delete must run second: run first, it would empty finished parcels of
            // items and they would fail the IN test.
            var sql = $@"
                    DELETE FROM Parcels WHERE 
                          Id IN (SELECT ParcelId FROM ParcelItems) AND 
                          Id NOT IN (SELECT ParcelId FROM ParcelItems WHERE Status NOT IN ({(int)ParcelItemStatusEnum.Canceled}, {(int)ParcelItemStatusEnum.Received}));
                    DELETE FROM ParcelItems 
                    WHERE Status={(int)ParcelItemStatusEnum.Canceled} OR 
                          Status={(int)ParcelItemStatusEnum.Received};
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(sql, null);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    /// <summary>
    /// Items go before parcels for the same ordering reason as in DeleteParcelByIdAsync.
    /// ChangedParcels rows are left in place.
    /// </summary>
    public Task<bool> DeleteAllParcels()
    {
        try
        {
            var sql = @"
                    DELETE FROM ParcelItems;
                    DELETE FROM Parcels;
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(sql, null);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }

    public Task<bool> DeleteNotChangedParcelsAsync()
    {
        try
        {
            // Only parcels and items whose ParcelId appears in ChangedParcels survive. An empty
            // ChangedParcels table empties both tables. A NULL ParcelId in ChangedParcels makes
            // NOT IN evaluate to unknown, so nothing is deleted.
            var sql = @"
                    DELETE 
                    FROM ParcelItems
                    WHERE ParcelId 
                    NOT IN (SELECT cp.ParcelId FROM ChangedParcels cp);

                    DELETE 
                    FROM Parcels 
                    WHERE Id 
                    NOT IN (SELECT cp.ParcelId FROM ChangedParcels cp);
                ";

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(sql, null);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
    
    public Task<Parcel> GetParcelByCustomerCodeAsync(string customerCode)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@CustomerCode", customerCode);

            // There is no ORDER BY, so when several parcels share a customer code, SQLite returns
            // them in an unspecified order.
            var query = @"
                    SELECT 
                           * 
                    FROM Parcels 
                    WHERE CustomerCode=$CustomerCode;
                ";

            return _parcelManagementSqLiteRepository.GetOneAsync<Parcel>(query, parameters);
        }
        catch (Exception exception)
        {
            Logger.Here().Error(exception, exception.Message);
            throw;
        }
    }
}
