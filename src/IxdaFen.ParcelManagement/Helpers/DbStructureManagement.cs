/*
 * Checks the database by opening a connection through GetConnection(true) and disposing it at
 * once. Success yields a completed true task; any failure is logged and rethrown, so the task
 * never holds false.
 */
using System.Threading.Tasks;
using IxdaFen.ParcelManagement.DataAccess.Controller;
using ILogger = Serilog.ILogger;

namespace IxdaFen.ParcelManagement.Helpers;

public class DbStructureManagement
{
    private static ILogger Logger => Serilog.Log.Logger.ForContext<DbStructureManagement>();

    public static Task<bool> ValidateDb()
    {
        try
        {
            using var db = ParcelManagementSqLiteRepository.GetConnection(true);
            return Task.FromResult(true);
        }
        catch (System.Exception e)
        {
            Logger.Here().Error(e, e.Message);
            throw;
        }
    }
}
