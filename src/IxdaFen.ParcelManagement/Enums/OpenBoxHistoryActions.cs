/*
 * Lists the outcomes of a box opening attempt, numbered from one.
 */
namespace IxdaFen.ParcelManagement.Enums
{
    public enum OpenBoxHistoryActions
    {
        Opened = 1,
        OpenFail = 2,
    }
}
