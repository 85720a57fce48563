/*
 * Holds the SQL text that DbCreator.CheckDb runs, SchemaQuery first and then InsertVersionInTable,
 * to build the SQLite schema and record this library's version. SchemaQuery drops each table
 * before creating it inside one transaction, so running it discards every stored row. VersionTable
 * creates only the Versions table and drops nothing. Static initializers run in textual order, so
 * Version is set from GetVersion before InsertVersionInTable interpolates it, together with
 * DateTime.Now, once per process. The upsert keys on one fixed Id, so the table keeps a single
 * version row; on conflict only Version changes and the first CreatedAt stays.
 */
using System;
using System.Diagnostics;
using System.Reflection;




/// <summary>
/// main namespace
/// </summary>
namespace IxdaFen.ParcelManagement.DataAccess
{
    /// <summary>
    /// contain queries for create db, database structures
    /// </summary>
    public static class DbStructure
    {
        /// <summary>
        /// schema query
        /// </summary>
        public const string SchemaQuery = @"
				BEGIN TRANSACTION;					
					DROP TABLE IF EXISTS ""Parcels"";
					CREATE TABLE IF NOT EXISTS ""Parcels"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelNumber""	TEXT NOT NULL,
						""CustomerCode""	TEXT NOT NULL,
                		""StartDeliveryAt""		TEXT,
                		""EndDeliveryAt""	TEXT,
                		""CreatedAt""	TEXT,
                		""UpdatedAt""	TEXT,
                		PRIMARY KEY(""Id"")
	                );  
					DROP TABLE IF EXISTS ""ChangedParcels"";
					CREATE TABLE IF NOT EXISTS ""ChangedParcels"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""	TEXT NOT NULL,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
                		""CreatedAt""	TEXT,
                		""UpdatedAt""	TEXT,
                		PRIMARY KEY(""Id""),
						FOREIGN KEY(""ParcelId"") REFERENCES ""Parcels""(""Id"")
	                );  
					DROP TABLE IF EXISTS ""ParcelItems"";
					CREATE TABLE IF NOT EXISTS ""ParcelItems"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""  TEXT NOT NULL,
						""StackId""  TEXT NOT NULL,
						""BoxId""	TEXT NOT NULL,
						""ParcelItemNumber""	TEXT,
						""CourierCode""		TEXT,
						""CancelCode""	TEXT,
						""Descriptions""	TEXT,
						""Status""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt"" TEXT,
						""UpdatedAt"" TEXT,
                		PRIMARY KEY(""Id""),
						FOREIGN KEY(""ParcelId"") REFERENCES ""Parcels""(""Id"")
	                );

					DROP TABLE IF EXISTS ""ParcelItemStatusHistory"";
					CREATE TABLE IF NOT EXISTS ""ParcelItemStatusHistory"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""  TEXT NOT NULL,
						""ParcelItemId""  TEXT NOT NULL,
						""BoxId""	TEXT NOT NULL,
						""Status""	INTEGER NOT NULL DEFAULT 0,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt"" TEXT,
                		PRIMARY KEY(""Id""),
						FOREIGN KEY(""ParcelItemId"") REFERENCES ""ParcelItems""(""Id"")
	                );

					DROP TABLE IF EXISTS ""ScannedCodesHistory"";
					CREATE TABLE IF NOT EXISTS ""ScannedCodesHistory"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""  TEXT NOT NULL,
						""UserId""  TEXT,
						""Code"" TEXT,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt"" TEXT,
                		PRIMARY KEY(""Id"")
	                );

					DROP TABLE IF EXISTS ""OfflineOpenBoxHistory"";
					CREATE TABLE IF NOT EXISTS ""OfflineOpenBoxHistory"" (
						""Id""	TEXT NOT NULL UNIQUE,
						""ParcelId""  TEXT NOT NULL,
						""BoxId""  TEXT NOT NULL,
						""UserId""  TEXT,
						""Action"" TEXT,
						""Description"" TEXT,
						""IsSync""	INTEGER NOT NULL DEFAULT 0,
						""CreatedAt"" TEXT,
                		PRIMARY KEY(""Id"")
	                );

					DROP TABLE IF EXISTS ""Versions"";
					CREATE TABLE IF NOT EXISTS ""Versions"" (
						""Id""	TEXT NOT NULL UNIQUE,			
						""Version""	TEXT NOT NULL,
						""Description""	TEXT,
						""CreatedAt"" TEXT,
						""UpdatedAt"" TEXT,
						PRIMARY KEY(""Id"")
					);	

				COMMIT;
			";

        /// <summary>
        /// get dll version
        /// </summary>
        /// <returns>version</returns>
        private static string GetVersion()
        {
            // GetExecutingAssembly returns the assembly that contains this code, so the version
            // read below is this library's own, not the host application's.
            Assembly thisAssembly = Assembly.GetExecutingAssembly();
            // The version is read from the file at the assembly's Location on disk, not from the
            // assembly's metadata version, so the two can differ.
            FileVersionInfo fileVersionInfo = FileVersionInfo.GetVersionInfo(thisAssembly.Location);
            // This string becomes Version and is placed inside double quotes in the insert and
            // update SQL, so it must not itself contain a double quote.
            return fileVersionInfo.FileVersion;
        }

        /// <summary>
        /// display current version
        /// </summary>
        private static readonly string Version = GetVersion();

        /// <summary>
        /// version table
        /// </summary>
        public const string VersionTable = @"BEGIN TRANSACTION;	
				CREATE TABLE IF NOT EXISTS ""Versions"" (
					""Id""	TEXT NOT NULL UNIQUE,			
					""Version""	TEXT NOT NULL,
					""Description""	TEXT,
					""CreatedAt"" TEXT,
					""UpdatedAt"" TEXT,
					PRIMARY KEY(""Id"")
				);				
			COMMIT;
			";

        /// <summary>
        /// insert version query foe element added into db
        /// </summary>
        public static readonly string InsertVersionInTable = $@"
				BEGIN TRANSACTION;
					INSERT INTO ""Versions"" 
						(Id, Version, Description, CreatedAt, UpdatedAt) 
					VALUES 
					    (""A1316B31-1756-469C-8964-8572E385E8C7"", ""{Version}"", ""Info"", ""{DateTime.Now}"", ""{DateTime.Now}"")
					ON CONFLICT(Id) 
					DO UPDATE SET 
					    Version=""{Version}""
					WHERE Id=""A1316B31-1756-469C-8964-8572E385E8C7"";		
				COMMIT;
			";
    }
}
