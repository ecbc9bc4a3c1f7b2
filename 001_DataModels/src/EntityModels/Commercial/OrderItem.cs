/*
 * Entity for one priced line on an order. It holds Nrc and Mrc amounts, quantity, billing interval
 * and optional contract term, optional links to a product type, price book entry and carrier, and
 * its configuration as JSON text.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace DataModels.EntityModels.Commercial;

public class OrderItem
{
    public Guid Id { get; set; }

    public Guid OrderId { get; set; }

    [ForeignKey(nameof(OrderId))]
    public virtual Order? Order { get; set; }

    public Guid? ServiceProductTypeId { get; set; }

    [ForeignKey(nameof(ServiceProductTypeId))]
    public virtual ServiceProductType? ServiceProductType { get; set; }

    public Guid? PriceBookEntryId { get; set; }

    [ForeignKey(nameof(PriceBookEntryId))]
    public virtual PriceBookEntry? PriceBookEntry { get; set; }

    public Guid? CarrierId { get; set; }

    [ForeignKey(nameof(CarrierId))]
    public virtual DataModels.EntityModels.Platform.Carrier? Carrier { get; set; }

    [MaxLength(100)]
    public string? CarrierProductReference { get; set; }

    /// <summary>
    /// decimal(18, 2) keeps two places in the database, so a finer value held in memory won't come
    /// back unchanged after a save.
    /// </summary>
    [Column(TypeName = "decimal(18, 2)")]
    public decimal Nrc { get; set; }

    [Column(TypeName = "decimal(18, 2)")]
    public decimal Mrc { get; set; }

    /// <summary>
    /// Defaults to 1 for new instances, as Quantity does.
    /// </summary>
    public int BillingIntervalMonths { get; set; } = 1;

    public int? ContractTermMonths { get; set; }

    /// <summary>
    /// Starts as an empty JSON object rather than null, so a new item has text in this column.
    /// </summary>
    [Column(TypeName = "nvarchar(max)")]
    public string ConfigurationJson { get; set; } = "{}";

    public Guid? ProvisionedServiceId { get; set; }

    public int Quantity { get; set; } = 1;

    public DateTime CreatedAtUtc { get; set; } = DateTime.UtcNow;

}
