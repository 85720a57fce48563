/*
 * Keeps a SQLite log of box-opening actions recorded offline so they can be sent on later and
 * flagged or removed afterwards. Each method fills Dapper parameters, storing Guids as strings,
 * and passes fixed SQL to the injected repository, returning its task without awaiting it.
 * CreateAsync writes a row with the current UTC time. GetNotSyncAsync or GetNotSyncByParcelIdAsync
 * read rows whose IsSync is 0, and MarkIsSyncAsync sets the flag on a row or DeleteById removes
 * it.
 */
namespace IxdaFen.ParcelManagement.DataAccess.Controller;

using Dapper;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using Serilog;

/// <summary>
/// Контроллер данных истории операций по открытию ячеек
/// </summary>
public class OfflineOpenBoxHistoryDataController
{
    private readonly IParcelManagementSqLiteRepository _parcelManagementSqLiteRepository;

    /// <summary>
    /// Fetched anew on each use from the global Serilog logger, tagged with this class as the
    /// source context.
    /// </summary>
    private static ILogger Logger => Log.Logger.ForContext<OfflineOpenBoxHistoryDataController>();

    /// <summary>
    /// Инициализирует новый экземпляр класса <see cref="OfflineOpenBoxHistoryDataController" />.
    /// </summary>
    public OfflineOpenBoxHistoryDataController(IParcelManagementSqLiteRepository parcelManagementSqLiteRepository) => _parcelManagementSqLiteRepository = parcelManagementSqLiteRepository;

    /// <summary>
    /// Создает запись
    /// </summary>
    public Task<bool> CreateAsync(OfflineOpenBoxHistoryModel offlineOpenBoxHistoryModel)
    {
        // Only exceptions thrown before the repository task is returned are logged here; errors
        // while the insert runs surface through the returned task.
        try
        {
            var paramCollection = new DynamicParameters();
            // All four identifiers are stored as Guid strings, which the later lookups by Id and
            // ParcelId must match exactly.
            paramCollection.Add("@Id", offlineOpenBoxHistoryModel.Id.ToString());
            paramCollection.Add("@ParcelId", offlineOpenBoxHistoryModel.ParcelId.ToString());
            paramCollection.Add("@BoxId", offlineOpenBoxHistoryModel.BoxId.ToString());
            paramCollection.Add("@UserId", offlineOpenBoxHistoryModel.UserId.ToString());
            // Action and Description are passed through unchanged, with no check or conversion.
            paramCollection.Add("@Action", offlineOpenBoxHistoryModel.Action);

            paramCollection.Add("@Description", offlineOpenBoxHistoryModel.Description);
            // The caller's IsSync value is stored as given, so a row created already flagged never
            // appears in the unsynchronized queries.
            paramCollection.Add("@IsSync", offlineOpenBoxHistoryModel.IsSync);

            // The creation time is stamped here from the UTC clock rather than read from the
            // model, so each insert records when it was written.
            paramCollection.Add("@CreatedAt", DateTime.UtcNow);

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
                $@"
                    INSERT INTO OfflineOpenBoxHistory
                        (Id, ParcelId, BoxId, UserId, Action, Description, IsSync, CreatedAt) 
                    VALUES 
                        (@Id, @ParcelId, @BoxId, @UserId, @Action, @Description, @IsSync, @CreatedAt)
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
    /// Получить все не синхронизовыннные записи
    /// </summary>
    public Task<IEnumerable<OfflineOpenBoxHistoryModel>> GetNotSyncAsync()
    {
        try
        {
            // Returns every unsynchronized row across all parcels; an empty table gives an empty
            // sequence.
            return _parcelManagementSqLiteRepository.GetManyAsync<OfflineOpenBoxHistoryModel>(
                $@"
                    SELECT * FROM OfflineOpenBoxHistory
                    WHERE IsSync=0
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
    /// Получить все не синхронизовыннные записи по id посылки
    /// </summary>
    public Task<IEnumerable<OfflineOpenBoxHistoryModel>> GetNotSyncByParcelIdAsync(Guid parcelId)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@ParcelId", parcelId.ToString());

            // Narrows the unsynchronized rows to one parcel by comparing ParcelId with the Guid's
            // string form.
            return _parcelManagementSqLiteRepository.GetManyAsync<OfflineOpenBoxHistoryModel>(
                $@"
                    SELECT * FROM OfflineOpenBoxHistory
                    WHERE IsSync=0 AND ParcelId=$ParcelId 
                ",
                parameters
            );
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Удалить по id
    /// </summary>
    public Task<bool> DeleteById(Guid id)
    {
        try
        {
            var parameters = new DynamicParameters();
            parameters.Add("@Id", id.ToString());

            // Deletes only the row with this Id; an unknown Id matches no row.
            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
            $@"
                    DELETE FROM OfflineOpenBoxHistory
                    WHERE Id = $Id
                ",
                parameters);
        }
        catch (Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }

    /// <summary>
    /// Пометить синхронизированной (установить флаг)
    /// </summary>
    public Task<bool> MarkIsSyncAsync(Guid id)
    {
        try
        {
            var paramCollection = new DynamicParameters();
            paramCollection.Add("@Id", id.ToString());
            // The flag is always set to true here, so calling this twice leaves the same row
            // state.
            paramCollection.Add("@IsSync", true);

            return _parcelManagementSqLiteRepository.ExecuteNonQueryBoolAsync(
                $@"
                    UPDATE OfflineOpenBoxHistory SET 
                        IsSync = @IsSync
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
}
