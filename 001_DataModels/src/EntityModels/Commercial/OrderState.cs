/*
 * Order states; INPROGRESS is 4, after CANCELLED, not between PLACED and COMPLETED.
 */
namespace DataModels.EntityModels.Commercial;

public enum OrderState
{
    DRAFT = 1,

    PLACED = 2,

    CANCELLED = 3,

    INPROGRESS = 4,

    COMPLETED = 5
}
