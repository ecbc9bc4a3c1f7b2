/*
 * Appointment booking states with DataAnnotations Display names. NotRequired is 0, so an unset
 * value reads as not required; the other states run from slot fetch to confirmed.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

public enum AppointmentBookingStatus
{
    [Display(Name = "Not Required")]
    NotRequired = 0,

    [Display(Name = "Pending Slot Fetch")]
    PendingSlotFetch = 1,

    [Display(Name = "Awaiting Selection")]
    AwaitingSelection = 2,

    [Display(Name = "Selected")]
    Selected = 3,

    [Display(Name = "Pending Manual Booking")]
    PendingManualBooking = 4,

    [Display(Name = "Confirmed")]
    Confirmed = 5
}
