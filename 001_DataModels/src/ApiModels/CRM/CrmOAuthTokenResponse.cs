namespace DataModels.ApiModels.CRM
{
    /// <summary>
    /// OAuth token response from CRM system
    /// </summary>
    public class CrmOAuthTokenResponse
    {
        public string? AccessToken { get; set; }

        public string? RefreshToken { get; set; }

        /// <summary>
        /// Token lifetime in seconds; null when the CRM response leaves it out.
        /// </summary>
        public int? ExpiresIn { get; set; }

        public string? Scope { get; set; }

        public string? TokenType { get; set; }
    }
}
