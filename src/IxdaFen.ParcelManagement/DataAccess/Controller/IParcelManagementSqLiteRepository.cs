/*
 * Declares asynchronous access to one SQLite database: a structure check, queries mapped to a
 * model type returning one or many rows, and statements returning an affected-row count or a flag.
 */
using IxdaFen.ParcelManagement.Entities;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace IxdaFen.ParcelManagement.DataAccess.Controller
{
    public interface IParcelManagementSqLiteRepository
    {
        Task ValidateDb();
        Task<TModel> GetOneAsync<TModel>(string query, object? parameters = default);
        Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, object? parameters = default);
        Task<int> ExecuteNonQueryAsync(string query, object? parameters = default);
        Task<bool> ExecuteNonQueryBoolAsync(string query, object? parameters = default);
    }
}
