/*
 * Approval outcomes numbered 1 to 6 with Display names; AutoApproved and Bypassed are kept
 * separate from a manual Approved.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

public enum ApprovalStatus
{
    [Display(Name = "Pending")]
    Pending = 1,

    [Display(Name = "Approved")]
    Approved = 2,

    [Display(Name = "Rejected")]
    Rejected = 3,

    [Display(Name = "Auto-Approved")]
    AutoApproved = 4,

    [Display(Name = "Escalated")]
    Escalated = 5,

    [Display(Name = "Bypassed")]
    Bypassed = 6
}
