using DataModels.ApiModels.SoftPhone;

namespace Softphone.Tests.DataModels;

public class ProvisioningUriTests
{
    [Fact]
    public void CreatedLinkParsesBackToItsToken()
    {
        string link = BeaconProvisioningUri.Create("abc123");
        Assert.True(BeaconProvisioningUri.TryParseDeepLink(link, out string token));
        Assert.Equal("abc123", token);
    }
}
