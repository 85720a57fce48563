/*
 * Stores and reads the ChangedParcels change-tracking rows in SQLite and picks out the parcels
 * whose change rows are not yet synchronized. Every method builds Dapper parameters, passes a
 * fixed SQL string to the injected repository and returns the repository's task as it is. Guids
 * are written as their string form, so lookups by ParcelId only match rows written in that same
 * text form. CreateAsync or InsertOrUpdateAsync records a change, GetAllParcelsAsync reads the
 * unsynchronized ones, and DeleteByParcelId clears a parcel's records.
 */
namespace IxdaFen.ParcelManagement.DataAccess.Controller;

using Dapper;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Serilog;

/// <summary>
/// Контроллер данных для посылок
/// </summary>
public class ChangedParcelsDataController
{
    /// <summary>
    /// Single data source for every query here; the class keeps no other state between calls.
    /// </summary>
    private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;

    /// <summary>
    /// Built on each access from the current global Serilog logger, so a logger replaced after
    /// startup is still used.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<ChangedParcelsDataController>();

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="ChangedParcelsDataController" />.
    /// </summary>
    public ChangedParcelsDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository) => _parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;

    /// <summary>
    /// Создает посылку
    /// </summary>
    public Task<bool> CreateAsync(ChangedParcelModel parcel)
    {
        // The task is returned without being awaited, so this catch only sees exceptions raised
        // while parameters are built or before the repository hands back its task; failures inside
        // the query reach the caller through the returned task.
        try
        {
            var paramCollection = new DynamicParameters();
            // Guid.ToString() gives the hyphenated lowercase form, and both the Id and ParcelId
            // columns are compared as that text.
            paramCollection.Add("@Id", parcel.Id.ToString());
            paramCollection.Add("@ParcelId", parcel.ParcelId.ToString());
            paramCollection.Add("@IsSync", parcel.IsSync);
            paramCollection.Add("@CreatedAt", parcel.CreatedAt);
            paramCollection.Add("@UpdatedAt", parcel.UpdatedAt);

            // A plain insert with no conflict clause, so whether a repeated Id fails depends on
            // the table's constraints.
            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
                $@"
                    INSERT INTO ChangedParcels 
                        (Id, ParcelId, IsSync, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @IsSync, @CreatedAt, @UpdatedAt)
                ",
                paramCollection);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Создает посылку, если она уже есть, то обновляет
    /// </summary>
    public Task<bool> InsertOrUpdateAsync(ChangedParcelModel parcel)
    {
        // Same logging and rethrow behaviour as in CreateAsync.
        try
        {
            var paramCollection = new DynamicParameters();
            paramCollection.Add("@Id", parcel.Id.ToString());
            paramCollection.Add("@ParcelId", parcel.ParcelId.ToString());
            paramCollection.Add("@IsSync", parcel.IsSync);
            paramCollection.Add("@CreatedAt", parcel.CreatedAt);
            paramCollection.Add("@UpdatedAt", parcel.UpdatedAt);

            // SQLite's ON CONFLICT(Id) needs a primary key or unique index on Id; when a row with
            // this Id exists, all four other columns, CreatedAt included, are overwritten with the
            // model's values.
            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
                $@"
                    INSERT INTO ChangedParcels 
                        (Id, ParcelId, IsSync, CreatedAt, UpdatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @IsSync, @CreatedAt, @UpdatedAt)
                    ON CONFLICT(Id) 
                    DO UPDATE SET 
                        ParcelId = @ParcelId,
                        IsSync = @IsSync,
                        CreatedAt = @CreatedAt,
                        UpdatedAt = @UpdatedAt
                    WHERE Id = @Id
                ",
                paramCollection);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Получить все записи
    /// </summary>
    public Task<IEnumerable<ChangedParcelModel>> GetAllAsync()
    {
        try
        {
            // Dapper maps each column to the ChangedParcelModel property of the same name, so
            // renaming either side breaks the mapping without an error.
            return _parcelManagementSqLiteRepository.GetManyAsync<ChangedParcelModel>(
                $@"
                    SELECT * FROM ChangedParcels;
                "
            );
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Получить все записи измененных посылок
    /// </summary>
    public Task<IEnumerable<Parcel>> GetAllParcelsAsync()
    {
        try
        {
            // Because the WHERE tests cp.IsSync, parcels with no ChangedParcels row have NULL
            // there and drop out; a parcel with two unsynchronized change rows is returned twice.
            return _parcelManagementSqLiteRepository.GetManyAsync<Parcel>(
                $@"
                    SELECT p.* 
                    FROM Parcels p
                    LEFT JOIN ChangedParcels cp ON p.Id=cp.ParcelId 
                    WHERE cp.IsSync=0
                "
            );
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Удалить все записи об измененной посылке по id
    /// </summary>
    public Task<bool> DeleteByParcelId(Guid parcelId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@ParcelId", parcelId.ToString());

            // Removes every change row for the parcel, whatever its IsSync value; a parcel with no
            // rows is a valid input.
            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
            $@"
                    DELETE FROM ChangedParcels WHERE ParcelId = @ParcelId;
                ",
                parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
