/*
 * Approval kinds numbered 1 to 4, each with a Display name spaced for presentation.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

public enum ApprovalType
{
    [Display(Name = "Hierarchy Approval")]
    HierarchyApproval = 1,

    [Display(Name = "Internal Review")]
    InternalReview = 2,

    [Display(Name = "Customer Signoff")]
    CustomerSignoff = 3,

    [Display(Name = "Carrier Confirmation")]
    CarrierConfirmation = 4
}
