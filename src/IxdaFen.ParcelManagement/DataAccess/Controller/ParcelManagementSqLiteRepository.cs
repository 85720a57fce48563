/*
 * Runs Dapper statements against one local SQLite database file in the application base directory.
 * Each query method takes a semaphore, opens a new connection from GetConnection, runs one
 * statement and disposes the connection before releasing the lock. GetConnection hands a missing
 * file to DbCreator.CheckDb and can also run a structure check first.
 */
using IxdaFen.ParcelManagement.DataAccess.Handlers;
using IxdaFen.ParcelManagement.Helpers;
using Dapper;
using System;
using System.Data.Common;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.IO;
using System.Data.SQLite;
using Serilog;
using IxdaFen.ParcelManagement.Entities;
using ILogger = Serilog.ILogger;

namespace IxdaFen.ParcelManagement.DataAccess.Controller
{
    public class ParcelManagementSqLiteRepository : IParcelManagementSqLiteRepository
    {
        /// <summary>
        /// Builds a logger tagged with this class from whatever global logger is current at each
        /// access.
        /// </summary>
        private static ILogger Logger => Log.Logger.ForContext<ParcelManagementSqLiteRepository>();

        static ParcelManagementSqLiteRepository()
        {
            // These handlers go into Dapper's process-wide mapper, so they affect every Dapper
            // call in the process.
            SqlMapper.AddTypeHandler(new DateTimeTypeHandler());
            SqlMapper.AddTypeHandler(new GuidTypeHandler());
            SqlMapper.AddTypeHandler(new GuidNullTypeHandler());
        }

        /// <summary>
        /// One permit means calls through this instance run one at a time, but another repository
        /// instance has its own semaphore.
        /// </summary>
        private SemaphoreSlim _databaseLock = new SemaphoreSlim(1, 1);

        public static SQLiteConnection GetConnection(bool checkStructure = false)
        {
            try
            {
                if (!File.Exists(Path.Combine(AppContext.BaseDirectory, "ParcelsManagement_DBSQLite.db")))
                    DbCreator.CheckDb("ParcelsManagement_DBSQLite.db");

                if (checkStructure)
                    DbCreator.CheckComplianceDb("ParcelsManagement_DBSQLite.db");

                // GetDirectoryName of a bare file name is empty, so this branch is taken and the
                // connection uses the same absolute base-directory path that was checked above.
                if (string.IsNullOrWhiteSpace(Path.GetDirectoryName("ParcelsManagement_DBSQLite.db")))
                {
                    return new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, "ParcelsManagement_DBSQLite.db") + "\";Foreign Keys=False");
                }

                return new SQLiteConnection("Data Source=\"" + "ParcelsManagement_DBSQLite.db" + "\";Foreign Keys=False");
            }
            catch (Exception exception)
            {
                // Failures are logged and then replaced by a new exception whose message holds the
                // inner message when there is one; the original exception is not attached to it.
                Logger.Here().Error(exception, exception.Message);

                throw new Exception("Can't access database. Database connection string is empty.\r\n " + (exception.InnerException?.Message ?? exception.Message));
            }
        }

        public Task ValidateDb()
        {
            try
            {
                // This is the blocking Wait, so the calling thread stops until no query of this
                // instance is running, and the structure check then runs under the lock.
                _databaseLock.Wait();

                GetConnection(true);

                return Task.FromResult(true);
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        public async Task<TModel> GetOneAsync<TModel>(string query, object? parameters = default)
        {
            try
            {
                await _databaseLock.WaitAsync();

                using var connection = GetConnection();
                await connection.OpenAsync();

                // Returns default(TModel), which is null for reference types, when the query
                // yields no row.
                var row = await connection.QueryFirstOrDefaultAsync<TModel>(query, parameters);

                return row;
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        public async Task<IEnumerable<TModel>> GetManyAsync<TModel>(string query, object? parameters = default)
        {
            try
            {
                await _databaseLock.WaitAsync();

                using var connection = GetConnection();
                await connection.OpenAsync();

                // Dapper buffers results by default, so the rows are read into memory before the
                // connection is disposed at the end of this scope.
                var rows = await connection.QueryAsync<TModel>(query, parameters);

                return rows;
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        public async Task<int> ExecuteNonQueryAsync(string query, object? parameters = default)
        {
            try
            {
                await _databaseLock.WaitAsync();

                using var connection = GetConnection();
                await connection.OpenAsync();

                var affectedRows = await connection.ExecuteAsync(query, parameters);

                return affectedRows;
            }
            finally
            {
                _databaseLock.Release();
            }
        }

        public async Task<bool> ExecuteNonQueryBoolAsync(string query, object? parameters = default)
        {
            try
            {
                await _databaseLock.WaitAsync();

                using var connection = GetConnection();
                await connection.OpenAsync();

                var affectedRows = await connection.ExecuteAsync(query, parameters);

                // An UPDATE or DELETE that matches no row yields 0 and so false; an INSERT of one
                // row yields 1 and true.
                return affectedRows >= 1;
            }
            finally
            {
                _databaseLock.Release();
            }
        }
    }
}
