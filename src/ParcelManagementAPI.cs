using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Runtime.Loader;
using Dapper;
using Serilog;
using IxdaFen.ParcelManagement.DataAccess.Handlers;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;




/// <summary>
/// parcel box management lib products
/// products operations
/// </summary>
namespace IxdaFen.ParcelManagement.Entities
{
    /// <summary>
    /// parcel base fields
    /// </summary>
    public class ParcelBase
    {
        /// <summary>
        /// id from guid
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// parcel locker id from guid
        /// </summary>
        public Guid ParcelLockerId { get; set; }

        /// <summary>
        /// company id form guid
        /// </summary>
        public Guid? CompanyId { get; set; }

        /// <summary>
        /// parcel number from api
        /// </summary>
        public string ParcelNumber { get; set; }

        /// <summary>
        /// parcel customer phone
        /// </summary>
        public string CustomerPhone { get; set; }

        /// <summary>
        /// parcel customer email
        /// </summary>
        public string CustomerEmail { get; set; }

        /// <summary>
        /// parcel customer full name
        /// </summary>
        public string CustomerFullName { get; set; }

        /// <summary>
        /// parcel sync crm 1 or 0
        /// </summary>
        public bool IsSyncCRM { get; set; }

        /// <summary>
        /// parcel start delivery datetime (for calculate delivery time)
        /// </summary>
        public DateTime? StartDeliveryAt { get; set; }

        /// <summary>
        /// parcel end delivery datetime (for calculate delivery time)
        /// </summary>
        public DateTime? EndDeliveryAt { get; set; }
    }

    /// <summary>
    /// parcel item history ext model
    /// </summary>
    public class ParcelHistoryExt
    {
        /// <summary>
        /// parcel fields
        /// </summary>
        public Parcel Parcel { get; set; }

        /// <summary>
        /// parcel item
        /// </summary>
        public IEnumerable<ParcelItemStatusHistoryModel> ParcelItemHistory { get; set; }
    }

    /// <summary>
    /// parcel item fields
    /// </summary>
    public class ParcelItem
    {
        /// <summary>
        /// parcel item id guid
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// parcel id guid
        /// </summary>
        public Guid ParcelId { get; set; }

        /// <summary>
        /// stack id guid
        /// </summary>
        public Guid StackId { get; set; }

        /// <summary>
        /// box id guid
        /// </summary>
        public Guid BoxId { get; set; }

        /// <summary>
        /// parcel box number
        /// </summary>
        public int BoxNumber { get; set; }

        /// <summary>
        /// parcelItemNumber property from actual api
        /// </summary>
        public string ParcelItemNumber { get; set; }

        /// <summary>
        /// parcel item status
        /// </summary>
        public Enums.ParcelItemStatusEnum Status { get; set; }

        /// <summary>
        /// courier code
        /// </summary>
        public string CourierCode { get; set; }

        /// <summary>
        /// parcel item cancel code
        /// </summary>
        public string CancelCode { get; set; }

        /// <summary>
        /// descriptions
        /// </summary>
        public string Descriptions { get; set; }
    }

    /// <summary>
    /// parcel item history model fields
    /// </summary>
    public class ParcelItemStatusHistoryModel
    {
        /// <summary>
        /// parcel history id
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// parcel id
        /// </summary>
        public Guid ParcelId { get; set; }

        /// <summary>
        /// parcel item id
        /// </summary>
        public Guid ParcelItemId { get; set; }

        /// <summary>
        /// box id
        /// </summary>
        public Guid BoxId { get; set; }

        /// <summary>
        /// statuses of operation
        /// </summary>
        public Enums.ParcelItemStatusEnum Status { get; set; }

        /// <summary>
        /// created datetime
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// have 2 statuses sync or not sync
        /// </summary>
        public bool IsSync { get; set; }
    }

    /// <summary>
    /// list offline open box history fields
    /// </summary>
    public class ParcelOpenBoxHistory
    {
        /// <summary>
        /// parcel for box history
        /// </summary>
        public Parcel Parcel { get; set; }

        /// <summary>
        /// offline open box history
        /// </summary>
        public IEnumerable<OfflineOpenBoxHistoryModel> OfflineOpenBoxHistory { get; set; }
    }

    /// <summary>
    /// parcel scanned code history fields
    /// </summary>
    public class ParcelScanedCodeHistory
    {
        /// <summary>
        /// parcel for scanned code history
        /// </summary>
        public Parcel Parcel { get; set; }

        /// <summary>
        /// scanned code history
        /// </summary>
        public IEnumerable<ScannedCodesHistoryModel> ScannedCodesHistory { get; set; }
    }

    /// <summary>
    /// scanned code history model fields
    /// </summary>
    public class ScannedCodesHistoryModel
    {
        /// <summary>
        /// scanned code history
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// parcel id
        /// </summary>
        public Guid? ParcelId { get; set; }

        /// <summary>
        /// user id
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// recipients code
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// created datetime
        /// </summary>
        public DateTime CreatedAt { get; set; }

        /// <summary>
        /// is sync = 1 or not sync = 0
        /// </summary>
        public bool IsSync { get; set; }
    }
}


namespace IxdaFen.ParcelManagement.DataAccess
{
    /// <summary>
    /// check and create new database file
    /// </summary>
    internal class DbCreator
    {
        /// <summary>
        /// logger
        /// </summary>
        private static ILogger Logger
        {
            // Built on each access, so it uses whatever Log.Logger is current at that moment,
            // including one configured after this class was first used.
            get { return Log.Logger.ForContext<DbCreator>(); }
        }

        /// <summary>
        /// opens (and so creates, if missing) the database file,
        /// recreates the schema and writes the current version
        /// </summary>
        /// <param name="dataBaseFile"></param>
        public static void CheckDb(string dataBaseFile)
        {
            // Logged before the name check, so it appears even when nothing else is done.
            Logger.Here().Information("DbCreator CheckDb Start");

            // A null or empty name returns silently, with no file opened and no schema written.
            if (string.IsNullOrEmpty(dataBaseFile)) return;

            // This only logs; the schema below is rebuilt whether or not the file already exists.
            if (File.Exists(Path.Combine(AppContext.BaseDirectory, dataBaseFile)))
            {
                Logger.Here().Information("existDBOnInit");
            }

            IDbConnection cnn;

            // A bare file name resolves against the application base directory, and a name with a
            // directory part is passed as given; the quotes keep spaces in the path inside the
            // Data Source value.
            if (string.IsNullOrWhiteSpace(Path.GetDirectoryName(dataBaseFile)))
                cnn = new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, dataBaseFile) + "\"");
            else
                cnn = new SQLiteConnection("Data Source=\"" + dataBaseFile + "\"");

            // The finally block releases the connection even when Open or a query throws; the
            // exception still reaches the caller.
            try
            {
                // SQLite creates the file here when it does not exist.
                cnn.Open();

                Logger.Here().Information("Create Schema Database Start");

                // SchemaQuery drops every table before creating it, so all existing rows are lost
                // on each call; it must run first because it also recreates Versions.
                cnn.Execute(DbStructure.SchemaQuery);
                // Runs after the schema so Versions exists; it inserts or updates the single row
                // with the fixed id.
                cnn.Execute(DbStructure.InsertVersionInTable);
            }
            finally
            {
                // Close and Dispose both run on the failure path as well.
                cnn.Close();
                cnn.Dispose();
            }
        }

        /// <summary>
        /// opens and closes a connection to the database file
        /// </summary>
        /// <param name="dataBaseFile"></param>
        public static void CheckComplianceDb(string dataBaseFile)
        {
            // Same path rule as CheckDb, but with no guard for a null or empty name.
            IDbConnection cnn = string.IsNullOrWhiteSpace(Path.GetDirectoryName(dataBaseFile)) ?
                new SQLiteConnection("Data Source=\"" + Path.Combine(AppContext.BaseDirectory, dataBaseFile) + "\"") :
                new SQLiteConnection("Data Source=\"" + dataBaseFile + "\"");

            // Only shows that the file can be opened, creating it if missing; neither tables nor
            // version are checked, and any exception from Open goes to the caller.
            cnn.Open();
            cnn.Close();
            cnn.Dispose();
        }
    }
}
