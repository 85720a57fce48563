/*
 * Lists the occupancy states of a box, with explicit values 0 to 2 and display names.
 */
using System.ComponentModel.DataAnnotations;

namespace IxdaFen.ParcelManagement.Enums
{
    public enum BoxStatus
    {
        [Display(Name = "Free")]
        Free = 0,

        [Display(Name = "Busy")]
        Busy = 1,

        [Display(Name = "Reserved")]
        Reserved = 2,
    }
}
