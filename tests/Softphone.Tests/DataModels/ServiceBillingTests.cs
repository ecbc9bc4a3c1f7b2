/*
 * Checks how each service kind builds its billing description from its identifiers. When the
 * preferred field is empty, the description falls back to the reference. The file also checks the
 * aggregation keys that group charges.
 */
using DataModels.EntityModels.Platform;

namespace Softphone.Tests.DataModels;

public class ServiceBillingTests
{
    [Theory]
    [InlineData("LINE1", "REF9", "Broadband - LINE1")]
    [InlineData("", "REF9", "Broadband - REF9")]
    public void Broadband_DescribesLineOrReference(string line, string reference, string expected)
    {
        Assert.Equal(expected, new BroadbandLine { LineIdentifier = line, Reference = reference }.GetBillingDescription());
    }

    [Theory]
    [InlineData("PO77", "SPL1", "Ethernet - PO77 (SPL1)")]
    [InlineData("", "SPL1", "Ethernet - SPL1")]
    [InlineData("PO77", "", "Ethernet - PO77 (REF9)")]
    public void Ethernet_DescribesOwnerAndLine(string owner, string line, string expected)
    {
        // With an owner, the description puts the line in brackets, or the reference when the line
        // is empty: PO77 with no line gives "PO77 (REF9)". Without an owner, only the line follows
        // the dash.
        var service = new EthernetLine { OwnerReference = owner, LineIdentifier = line, Reference = "REF9" };

        Assert.Equal(expected, service.GetBillingDescription());
    }

    [Theory]
    [InlineData("Weblink Redirect Service", "Weblink Redirect Service")]
    [InlineData("", "Metered Service - REF9")]
    public void Metered_UsesNameOrReference(string name, string expected)
    {
        Assert.Equal(expected, new MeteredService { Name = name, Reference = "REF9" }.GetBillingDescription());
    }

    [Fact]
    public void AggregationKeys_GroupByKindAndPeriod()
    {
        var period = new DateTime(2024, 3, 1);
        var metered = new MeteredService();

        // A broadband key is the bare kind. A metered key carries the service id and the period's
        // year and month, so each metered service groups per month.
        Assert.Equal("broadband", new BroadbandLine().GetAggregationReference());
        Assert.Equal($"metered_{metered.Id}_202403", metered.GetAggregationReference(period));
    }
}
