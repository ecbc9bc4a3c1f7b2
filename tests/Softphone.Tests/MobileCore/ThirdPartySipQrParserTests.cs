using Softphone.Mobile.Core.Services.QrCode;

namespace Softphone.Tests.MobileCore;

public class ThirdPartySipQrParserTests
{
    /// <summary>
    /// Each row traces one rule. Percent-escapes in scsc values are decoded (s%3Dcret becomes
    /// s=cret), a port may be given on the domain, and sips, tls and wss count as secure. An
    /// omitted password reads as empty, and a missing port falls back to 5060. In the last row the
    /// JSON port is a string, so 5060 is used, and the account name is the bare username.
    /// </summary>
    [Theory]
    [InlineData("scsc://user=201&pass=s%3Dcret&domain=pbx.example.com&port=5061&transport=tls", "201", "s=cret", "pbx.example.com", 5061, true, "201@pbx.example.com")]
    [InlineData("sip:201:secret@pbx.example.com:5080;transport=tcp", "201", "secret", "pbx.example.com", 5080, false, "201@pbx.example.com")]
    [InlineData("sips:201@pbx.example.com", "201", "", "pbx.example.com", 5060, true, "201@pbx.example.com")]
    [InlineData("""{"username":"201","password":"secret","domain":"pbx.example.com","port":5062,"transport":"wss","displayName":"Desk"}""", "201", "secret", "pbx.example.com", 5062, true, "Desk")]
    [InlineData("scsc://user=201&domain=pbx.example.com:5070", "201", "", "pbx.example.com", 5070, false, "201@pbx.example.com")]
    [InlineData("""{"username":"201","domain":"pbx.example.com","port":"5062"}""", "201", "", "pbx.example.com", 5060, false, "201")]
    public void ReadsTheCredentialsOfEachFormat(string code, string user, string password, string domain, int port, bool secure, string accountName)
    {
        // The null-forgiving operator assumes a result, so a null here fails the test with a
        // NullReferenceException rather than an assertion message.
        var request = ThirdPartySipQrParser.TryParse(code)!;

        // Comparing one tuple reports every mismatched field in a single failure message.
        Assert.Equal((user, password, domain, port, secure, accountName),
            (request.Username, request.Password, request.Domain, request.ProxyPort, request.UseSecureTransport, request.AccountName));
    }

    [Theory]
    [InlineData("sip:pbx.example.com")]
    [InlineData("scsc://pass=secret&domain=pbx.example.com")]
    [InlineData("""{"username":"201","password":"secret"}""")]
    [InlineData("{not json}")]
    [InlineData("https://example.com/")]
    [InlineData("   ")]
    public void MalformedCodeGivesNothing(string code) => Assert.Null(ThirdPartySipQrParser.TryParse(code));
}
