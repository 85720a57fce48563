/*
 * Lists parcel item lifecycle statuses with explicit values 0 to 16, so reordering the entries
 * does not change any member's numeric value.
 */
namespace IxdaFen.ParcelManagement.Enums
{
    public enum ParcelItemStatusEnum
    {
        New = 0,
        Received = 1,
        InProcessDelivery = 2,
        ReadyToPickUp = 3,
        InProcessAssembly = 4,
        LoadingToStackBox = 5,
        Canceled = 6,
        InProcessCancel = 7,
        Reserved = 8,
        LoadingToDeliveryStackBox = 9,
        ReadyToDelivery = 10,
        DeliveryCanceled = 11,
        ReadyForCourierPickUp = 12,
        ReceivedByCourier = 13,
        Overdue = 14,
        SuspendedDelivery = 15,
        LoadingToDropStackBox = 16
    }
}
