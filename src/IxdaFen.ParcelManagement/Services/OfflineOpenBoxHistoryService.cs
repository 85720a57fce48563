/*
 * Passes offline open-box history reads and writes straight through to its data controller and
 * logs any exception under this class's Serilog context. The two methods handle failure
 * differently. Create logs the exception and reports false. GetByParcelId logs the exception and
 * then rethrows it.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using IxdaFen.ParcelManagement.DataAccess.Controller;
using IxdaFen.ParcelManagement.Entities;
using IxdaFen.ParcelManagement.Helpers;
using IxdaFen.ParcelManagement.Interfaces;
using Serilog;

namespace IxdaFen.ParcelManagement.Services
{
	public class OfflineOpenBoxHistoryService : IOfflineOpenBoxHistoryService
	{
		#region Private Variables
		private readonly OfflineOpenBoxHistoryDataController _offlineOpenBoxHistoryDataController;
		#endregion

		#region Private Properties
		/// <summary>
		/// This is rebuilt from the global Serilog logger on each access, so it uses whatever
		/// logger is configured at the time of the call.
		/// </summary>
		private static Serilog.ILogger Logger =>
			Serilog.Log.Logger
				.ForContext<OfflineOpenBoxHistoryService>();
		#endregion

		#region Constructor
		public OfflineOpenBoxHistoryService(OfflineOpenBoxHistoryDataController offlineOpenBoxHistoryDataController) =>
			_offlineOpenBoxHistoryDataController = offlineOpenBoxHistoryDataController;

		#endregion

		#region Public Methods

		public async Task<bool> Create(OfflineOpenBoxHistoryModel model)
		{
			try
			{
				var res = await _offlineOpenBoxHistoryDataController.CreateAsync(model);

				return res;
			}
			catch (Exception e)
			{
				Logger.Here().Error(e, e.Message);
				// A caught exception becomes false, so callers cannot tell it from a false result
				// of CreateAsync.
				return false;
			}
		}

		public async Task<IEnumerable<OfflineOpenBoxHistoryModel>> GetByParcelId(Guid parcelId)
		{
			try
			{
				var offlineOpenBoxHistory = await _offlineOpenBoxHistoryDataController.GetNotSyncByParcelIdAsync(parcelId);

				return offlineOpenBoxHistory;
			}
			catch (Exception e)
			{
				Logger.Here().Error(e, e.Message);
				// The bare throw keeps the original stack trace after logging.
				throw;
			}
		}
		#endregion Public Methods
	}
}
