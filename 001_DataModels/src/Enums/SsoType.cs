/*
 * Lists single sign-on protocols numbered 1 to 3, each with a display Description.
 */
using System.ComponentModel;

namespace DataModels.Enums
{
    public enum SsoType
    {
        [Description("SAML 2.0")]
        SAML2 = 1,

        [Description("OAuth 2.0")]
        OAuth2 = 2,

        [Description("OpenID Connect")]
        OIDC = 3
    }
}
