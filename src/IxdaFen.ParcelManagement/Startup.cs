/*
 * Holds extension methods for host startup. One registers the parcel management SQLite repository,
 * data controllers and services with dependency injection. The other hooks into the application
 * builder. Every registration is a singleton, so each one yields a single shared instance for the
 * container's lifetime.
 */
using System;
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using IxdaFen.ParcelManagement.Services;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Serilog;

namespace IxdaFen.ParcelManagement
{
	public static class Startup
	{
		private static ILogger Logger =>
			Serilog.Log.Logger
				.ForContext(typeof(Startup));

		/// <summary>
		/// Add parcel management data access services to the application
		/// </summary>
		/// <param name="services">Collection of services</param>
		public static IServiceCollection AddParcelsManagementDataAccess(this IServiceCollection services)
		{
			// Order here does not affect resolution, because the container builds each instance
			// from its constructor on first request.
			services.AddSingleton<IParcelManagementSqLiteRepository, ParcelManagementSqLiteRepository>();
			services.AddSingleton<ParcelDataController>();
			services.AddSingleton<ParcelItemDataController>();
			services.AddSingleton<ChangedParcelsDataController>();
			services.AddSingleton<ParcelItemStatusHistoryDataController>();
			services.AddSingleton<ScannedCodesHistoryDataController>();
			services.AddSingleton<OfflineOpenBoxHistoryDataController>();
			// Services are resolved through their interfaces, while data controllers are
			// registered and injected as concrete classes.
			services.AddSingleton<IParcelService, ParcelService>();
			services.AddSingleton<IScannedCodesHistoryService, ScannedCodesHistoryService>();
			services.AddSingleton<IOfflineOpenBoxHistoryService, OfflineOpenBoxHistoryService>();
			services.AddSingleton<IParcelItemStatusHistoryService, ParcelItemStatusHistoryService>();
			// Returning the collection lets registration calls be chained.
			return services;
		}
		
		public static void UseParcelsManagementHubs(this IApplicationBuilder app)
		{
			try
			{
				
			}
			catch (Exception ex)
			{
				Logger.Here().Error(ex, ex.Message);
			}
		}
	}
}
