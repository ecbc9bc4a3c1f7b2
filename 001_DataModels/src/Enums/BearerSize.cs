/*
 * Each value is the size in M: 1G is 1000 and 10G is 10000.
 */
using System.ComponentModel.DataAnnotations;

namespace DataModels.Enums;

public enum BearerSize
{
    [Display(Name = "100M")]
    OneHundredMeg = 100,
    [Display(Name = "1G")]
    OneGig = 1000,
    [Display(Name = "10G")]
    TenGig = 10000

}
