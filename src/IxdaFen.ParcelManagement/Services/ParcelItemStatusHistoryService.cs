/*
 * Passes parcel item status history reads and writes through to its data controller and logs any
 * exception under this class's Serilog context. Create turns a failure into false. GetByParcelId
 * logs the exception and rethrows it, so read failures still reach the caller.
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
	public class ParcelItemStatusHistoryService : IParcelItemStatusHistoryService
	{
		#region Private Variables
		/// <summary>
		/// Startup registers this controller as a singleton, so this service shares one instance
		/// with every other class that receives it.
		/// </summary>
		private readonly ParcelItemStatusHistoryDataController _parcelItemStatusHistoryDataController;
		#endregion

		#region Private Properties
		private static Serilog.ILogger Logger =>
			Serilog.Log.Logger
				.ForContext<ParcelItemStatusHistoryService>();
		#endregion

		#region Constructor
		public ParcelItemStatusHistoryService(ParcelItemStatusHistoryDataController parcelItemStatusHistoryDataController) =>
			_parcelItemStatusHistoryDataController = parcelItemStatusHistoryDataController;

		#endregion

		#region Public Methods

		public async Task<bool> Create(ParcelItemStatusHistoryModel model)
		{
			try
			{
				var res = await _parcelItemStatusHistoryDataController.CreateAsync(model);

				return res;
			}
			catch (Exception e)
			{
				Logger.Here().Error(e, e.Message);
				// The exception has already been logged, so false is the only failure signal the
				// caller gets.
				return false;
			}
		}

		public async Task<IEnumerable<ParcelItemStatusHistoryModel>> GetByParcelId(Guid parcelId)
		{
			try
			{
				var parcelItemStatusHistory = await _parcelItemStatusHistoryDataController.GetByParcelIdAsync(parcelId);

				return parcelItemStatusHistory;
			}
			catch (Exception e)
			{
				Logger.Here().Error(e, e.Message);
				// The exception is rethrown with its original stack trace once it has been logged.
				throw;
			}
		}
		#endregion Public Methods
	}
}
