/*
 * Approval modes with Display names, numbered 1 to 3; zero matches no member.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

public enum ApprovalMode
{
    [Display(Name = "Auto-Approve")]
    AutoApprove = 1,

    [Display(Name = "Manual Approval")]
    ManualApproval = 2,

    [Display(Name = "Conditional Approval")]
    ConditionalApproval = 3
}
