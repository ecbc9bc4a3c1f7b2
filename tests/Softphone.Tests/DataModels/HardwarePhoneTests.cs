/*
 * Checks that provisioning credentials take the MAC address as the user name and get a new
 * 24-character password on each call.
 */
using DataModels.EntityModels.Voice;

namespace Softphone.Tests.DataModels;

public class HardwarePhoneTests
{
    [Fact]
    public void GenerateProvisioningCredentials_UsesMacAndFreshPassword()
    {
        var phone = new HardwarePhone { MacAddress = "aabbccddeeff" };

        phone.GenerateProvisioningCredentials();
        var first = phone.ProvisioningPassword;
        phone.GenerateProvisioningCredentials();

        Assert.Equal("aabbccddeeff", phone.ProvisioningUsername);
        Assert.Equal(24, first!.Length);
        Assert.DoesNotContain(first, c => "0O1lIo".Contains(c));
        Assert.NotEqual(first, phone.ProvisioningPassword);
    }
}
