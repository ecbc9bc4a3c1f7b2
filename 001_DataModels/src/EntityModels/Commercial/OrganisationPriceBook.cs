/*
 * Join entity assigning one price book to one organisation, recording the optional assigning
 * organisation and an assignment time set at construction.
 */
using System;

namespace DataModels.EntityModels.Commercial;

public class OrganisationPriceBook
{
    public Guid Id { get; set; }

    public Guid OrganisationId { get; set; }
    public virtual Organisation? Organisation { get; set; }

    public Guid PriceBookId { get; set; }
    public virtual PriceBook? PriceBook { get; set; }

    public Guid? AssignedByOrganisationId { get; set; }
    public virtual Organisation? AssignedByOrganisation { get; set; }

    public DateTime AssignedAtUtc { get; set; } = DateTime.UtcNow;
}
