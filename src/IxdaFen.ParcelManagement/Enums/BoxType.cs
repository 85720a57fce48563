/*
 * Lists box equipment kinds, with implicit values numbered from zero in declaration order.
 */
namespace IxdaFen.ParcelManagement.Enums
{
    public enum BoxType
    {
        Default,
        Fridge,
        WithLighting,
        FridgeWithLighting,
        Freezer,
    }
}
